using System.Windows;
using DataViewModels.Dictionarys;

namespace VisioTask
{
	public partial class StartupLoadingForm : Window
	{
		public StartupLoadingForm()
		{
			InitializeComponent();
			textMessage1.Text = VtMessages.msgGenInitLoading1;
			textMessage2.Text = VtMessages.msgGenInitLoading2;
		    // Owner is set only when the main window exists, so this form can be created before
		    // it.
		    if (MainWindow.mainWnd != null) Owner = MainWindow.mainWnd;
		}
	}
}
