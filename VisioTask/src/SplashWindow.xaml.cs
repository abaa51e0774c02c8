using System;
using System.Windows;
using System.Windows.Controls;

namespace VisioTask {
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : Window {
        public SplashWindow() {
            InitializeComponent();
            // Stays empty until SetText or SetRegisteredInfo fills it.
            textHello.Text = "";

            // Shows only the major and minor parts of the version.
            textVersion.Text = "Version " + (new AssemblyVersion()).MajorMinor();
        }

        public void SetText(string sText) {
            textHello.Text = sText;
        }

        /// <summary>
        /// Any status other than the two checked leaves the current greeting unchanged.
        /// </summary>
        public void SetRegisteredInfo() {
            try {
                if (SystemManagement.baseStatus == ErrCodesConst.errRegistered) {
                    textHello.Text = "Welcome home, " + SystemManagement.RegName + "!";
                }
                else if (SystemManagement.baseStatus == ErrCodesConst.errFreeVersion) {
                    textHello.Text = "Hi! How are you today? You are using FREE version of VisioTask. Enjoy!";
                }
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex, "SplashWindow_SetRegisteredInfo", true);
            }
        }
    }
}
