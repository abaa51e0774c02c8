using System.Windows;
using System.Windows.Controls;

namespace VisioTask
{
    /// <summary>
    /// Interaction logic for PreviewMailControl.xaml
    /// </summary>
    public partial class PreviewMailControl : UserControl
    {
        /// <summary>
        /// The WebBrowser is a Windows Forms control hosted through WindowsFormsHost in the XAML.
        /// </summary>
        public PreviewMailControl()
        {
            InitializeComponent();
        }
    }
}
