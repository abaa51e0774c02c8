using System;
using System.Windows;

namespace VisioTask
{
    /// <summary>
    /// A message box with an optional check box under the text. An empty checkBoxText hides the
    /// check box, and empty button texts keep the standard captions.
    /// </summary>
    public partial class CheckedMessageBox : Window
    {
        /// <summary>
        /// Stays None when the window is closed without a button. Show then maps it to the
        /// cancelling result of the button set.
        /// </summary>
        MessageBoxResult result = MessageBoxResult.None;

        /// <summary>
        /// Private, so boxes are only made and shown through Show.
        /// </summary>
        CheckedMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the box modally over the main window. affirmativeText and negativeText replace the
        /// captions of OK/Yes and Cancel/No. Closing the window counts as Cancel (or No).
        /// </summary>
        public static MessageBoxResult Show(string message, string caption, string checkBoxText, MessageBoxButton button, string affirmativeText, string negativeText, bool isChecked)
        {
            try
            {
                CheckedMessageBox box = new CheckedMessageBox();
                box.textMessage.Text = message;
                if (!String.IsNullOrEmpty(caption))
                {
                    box.Title = caption;
                }
                if (!String.IsNullOrEmpty(checkBoxText))
                {
                    box.checkBoxOption.Content = checkBoxText;
                    box.checkBoxOption.IsChecked = isChecked;
                    box.checkBoxOption.Visibility = Visibility.Visible;
                }

                bool yesNo = (button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel);
                box.buttonOK.Visibility = yesNo ? Visibility.Collapsed : Visibility.Visible;
                box.buttonYes.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
                box.buttonNo.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
                box.buttonCancel.Visibility = (button == MessageBoxButton.OKCancel || button == MessageBoxButton.YesNoCancel) ? Visibility.Visible : Visibility.Collapsed;
                // Enter picks Yes only for the Yes/No sets.
                box.buttonYes.IsDefault = yesNo;
                // With YesNo, Escape presses No. With YesNoCancel it does not press No.
                box.buttonNo.IsCancel = (button == MessageBoxButton.YesNo);

                if (!String.IsNullOrEmpty(affirmativeText))
                {
                    box.buttonOK.Content = affirmativeText;
                    box.buttonYes.Content = affirmativeText;
                }
                if (!String.IsNullOrEmpty(negativeText))
                {
                    box.buttonCancel.Content = negativeText;
                    box.buttonNo.Content = negativeText;
                }

                // The box gets the main window as owner only while that window is visible.
                // Otherwise it is centred on the screen.
                if (MainWindow.mainWnd != null && MainWindow.mainWnd.IsVisible)
                {
                    box.Owner = MainWindow.mainWnd;
                }
                else
                {
                    box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                box.ShowDialog();

                if (box.result == MessageBoxResult.None)
                {
                    // Example: OK gives OK, YesNo gives No, and OKCancel or YesNoCancel gives
                    // Cancel.
                    box.result = (button == MessageBoxButton.OK) ? MessageBoxResult.OK :
                        (button == MessageBoxButton.YesNo) ? MessageBoxResult.No : MessageBoxResult.Cancel;
                }
                return box.result;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "CheckedMessageBox.Show", true);
            }
            // None is returned only when making or showing the box failed.
            return MessageBoxResult.None;
        }

        void CloseWith(MessageBoxResult _result)
        {
            result = _result;
            // Close ends ShowDialog in Show, which then reads result.
            Close();
        }

        private void buttonYes_Click(object sender, RoutedEventArgs e)
        {
            CloseWith(MessageBoxResult.Yes);
        }

        private void buttonNo_Click(object sender, RoutedEventArgs e)
        {
            CloseWith(MessageBoxResult.No);
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            CloseWith(MessageBoxResult.OK);
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseWith(MessageBoxResult.Cancel);
        }
    }
}
