using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Security;
using System.Windows.Input;

namespace VisioTask
{
	public partial class UpdateForm : Window
	{
		/// <summary>
		/// Stays -1 until a button is clicked, then holds the zero-based index of the clicked
		/// button.
		/// </summary>
		public int answer = -1;
		public UpdateForm()
		{
			this.InitializeComponent();
			// Owned by the main window so the dialog stays above it.
			this.Owner = MainWindow.mainWnd;
		}
		public void Set7DaysDialog()
		{
			try
			{
				this.textMessage.Text = "I could not communicate with VisioTask updating service for the last 7 days, as internet connection was not available. Possibly, you are not connected or I can't get through your proxy. To check for updates will you please …";
				this.button1.Content = "Close VisioTask, check connection and re-launch.";
				this.button2.Content = "Let me check for updates manually on the site.";
				this.button3.Content = "Not now, please remind me tomorrow.";
				// Unused rows get zero height and their buttons collapse, so the remaining choices
				// sit together.
				this.row4.Height = new System.Windows.GridLength(0);
				this.button4.Visibility = System.Windows.Visibility.Collapsed;
				this.row5.Height = new System.Windows.GridLength(0);
				this.button5.Visibility = System.Windows.Visibility.Collapsed;
			}
			catch (Exception err)
			{
				ExceptionHandler.HandleException(err, "Set7DaysDialog", true);
			}
		}
		public void SetUpdateDialog()
		{
			try
			{
				this.textMessage.Text = "I've just found a new version at VisioTask site. What do you want me to do?";
				this.button1.Content = "Please download and update.";
				this.button2.Content = "Not now, please remind me tomorrow.";
				this.row3.Height = new System.Windows.GridLength(0);
				this.button3.Visibility = System.Windows.Visibility.Collapsed;
				this.row4.Height = new System.Windows.GridLength(0);
				this.button4.Visibility = System.Windows.Visibility.Collapsed;
				this.row5.Height = new System.Windows.GridLength(0);
				this.button5.Visibility = System.Windows.Visibility.Collapsed;
			}
			catch (Exception err)
			{
				ExceptionHandler.HandleException(err, "SetUpdateDialog", true);
			}
		}
		private void button_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The meaning depends on the dialog: in the 7-day dialog 0, 1 and 2 are relaunch,
				// manual check and remind tomorrow; in the update dialog 0 is download and 1 is
				// remind.
				if (sender == this.button1)
					this.answer = 0;
				if (sender == this.button2)
					this.answer = 1;
				if (sender == this.button3)
					this.answer = 2;
				if (sender == this.button4)
					this.answer = 3;
				if (sender == this.button5)
					this.answer = 4;
			}
			catch (Exception err)
			{
				ExceptionHandler.HandleException(err, "button_Click", true);
			}
			// Closes a dialog opened with ShowDialog, returning true whichever button was used.
			this.DialogResult = true;
		}
		private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				// DragMove throws when the left button is not pressed, e.g. on a right-click; the
				// catch absorbs that.
				this.DragMove();
			}
			catch (Exception err)
			{
				ExceptionHandler.HandleException(err, "Grid_MouseDown", true);
			}
		}
	}
}
