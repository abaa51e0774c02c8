using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using DataViewModels.Dictionarys;

namespace VisioTask
{
	public partial class DbNotLoadedForm : Window
	{
		private readonly AreaCtrl m_areaCtrl;
		private readonly EventHandler m_allMailListLoadedEventHandler;

		public DbNotLoadedForm(AreaCtrl areaCtrl)
		{
			m_areaCtrl = areaCtrl;
			InitializeComponent();
			textMessage1.Text = VtMessages.msgGenInitLoading3;
			button1.Content = "Close";
		    if (MainWindow.mainWnd != null) Owner = MainWindow.mainWnd;

			// Kept in a field so Window_Closing removes the same delegate that was added.
			m_allMailListLoadedEventHandler = OnAllMailListLoaded;
			MailManager.mailManager.AllMailListLoadedEvent += m_allMailListLoadedEventHandler;
		}

		private void OnAllMailListLoaded(object sender, EventArgs e)
		{
			// Closing first lets Window_Closing unsubscribe before the mail list is shown.
			Close();
			m_areaCtrl.ShowMailList();
		}

		/// <summary>
		/// Runs whether the window is closed by the button or by the loaded event.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			MailManager.mailManager.AllMailListLoadedEvent -= m_allMailListLoadedEventHandler;
		}

		private void button_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
		{
		    try
		    {
		        // DragMove throws unless the left button is down, and MouseDown also fires for the
		        // other buttons.
		        DragMove();
		    }
		    catch (Exception ex)
		    {
                ExceptionHandler.HandleException(ex, "Grid_MouseDown", true);
		    }
		}
	}
}
