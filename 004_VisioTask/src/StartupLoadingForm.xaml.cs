using System.Windows;

namespace VisioTask
{
	public partial class StartupLoadingForm : Window
	{
		public StartupLoadingForm()
		{
		    // Owner is set only when the main window exists, so this form can be created before
		    // it.
		    if (MainWindow.mainWnd != null) Owner = MainWindow.mainWnd;
		}
	}
}
