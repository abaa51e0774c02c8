using System;
using System.Windows;
using System.Windows.Input;

namespace VisioTask.VisioTaskWindow
{
	/// <summary>
	/// Interaction logic for SelectTrackingEndDateWindow.xaml
	/// </summary>
	public partial class SelectTrackingEndDateWindow : Window
	{
		/// <summary>
		/// Meaningful after ShowDialog returns true. Closing with the X button leaves DialogResult
		/// unset, so ShowDialog returns false.
		/// </summary>
		public DateTime? SelectedDateTime
		{
			get { return SelectDateCntrl == null ? null : (DateTime?)SelectDateCntrl.SelectedDate; }
		}

		
		public SelectTrackingEndDateWindow()
		{
			this.InitializeComponent();
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Window_MouseLeftButtonDown");
            }
        }

		private void OkBt_OnClick(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult also closes the dialog.
			DialogResult = true;
		}
	}
}
