using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Helpers;
using DataViewModels.Dictionarys;

namespace VisioTask {
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window {
        /// <summary>
        /// Set only by the registration worker on success; from then on the Next button leads back
        /// to the About tab instead of asking for a key file.
        /// </summary>
        private bool registrationSucceded = false;
        public string formCaption { get; set; } = "";

        public About() {
            try {
                // Built before InitializeComponent; if the version lookup fails, the caption still
                // forms, with an empty version.
                formCaption = "About VisioTask (version " + GetAssemblyMajorVersion() + ")";

                InitializeComponent();
                textTitle.Text = formCaption;
                // An owner is needed so that CenterOwner in the XAML centres this window over the
                // main window.
                Owner = MainWindow.mainWnd;
                ShowInTaskbar = false; // so that it does not appear in alt+tab manager
                // Must follow InitializeComponent, since it writes to named controls.
                SetRegisteredStatus();                
            }
            catch(Exception ex) {
                ExceptionHandler.HandleException(ex, "About");
            }         
        }

        /// <summary>
        /// Returns an empty string when the version cannot be read, so callers never see an
        /// exception.
        /// </summary>
        string GetAssemblyMajorVersion() {
            try {
                return new AssemblyVersion().MajorMinor();

            }
            catch(Exception ex) {
                ExceptionHandler.HandleException(ex, "GetAssemblyMajorVersion");
            }
            return "";
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// With UseShellExecute, ProcessStartInfo hands the URL to the shell, which opens it in the
        /// default browser.
        /// </summary>
        private void textBlock1_MouseDown(object sender, MouseButtonEventArgs e) {
            try {
                System.Diagnostics.ProcessStartInfo sInfo = new System.Diagnostics.ProcessStartInfo("http://www.product-site.example");
                sInfo.UseShellExecute = true;
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo = sInfo;
                p.Start();
            }
            catch(Exception ex) {
                ExceptionHandler.HandleException(ex, "textBlock1_MouseDown");
            }            
        }

        /// <summary>
        /// DragMove throws unless the left mouse button is down, so right or middle clicks on the
        /// grid end in the handler below.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e) {
            try {
                DragMove();
            }
            catch(Exception ex) {
                ExceptionHandler.HandleException(ex, "Grid_MouseDown");
            }
        }

        private void buttonBuy_Click(object sender, RoutedEventArgs e) {
            try {
                System.Diagnostics.ProcessStartInfo sInfo = new System.Diagnostics.ProcessStartInfo("http://www.product-site.example/offer.html");
                sInfo.UseShellExecute = true;
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo = sInfo;
                p.Start();
            }
            catch(Exception ex) {
                ExceptionHandler.HandleException(ex, "buttonBuy_Click");
            }            
        }

        /// <summary>
        /// Clears any previous error and shows the key-file prompt before switching tabs, so the
        /// tab never opens with stale results.
        /// </summary>
        void SetTabControlRegister() {
            textRegistrationError.Text = "";
            SetRegisterControlsVisisibility(true);
            if (tabControl.SelectedItem != tabItemRegister) tabControl.SelectedItem = tabItemRegister;
        }

        private void buttonRegister_Click(object sender, RoutedEventArgs e) {
            SetTabControlRegister();

        }

        /// <summary>
        /// Reads lines of the form "TOKEN: value". The token match ignores case, while the value
        /// keeps its case and is trimmed. Lines without a token are ignored, and a later line with
        /// the same token overwrites an earlier one. Fields not found in the file keep their
        /// previous values.
        /// </summary>
        private bool LoadLicenceKeyFromFile() {
            try {
                string strFileName = RegistrationInfo.regFileName;

                if (System.IO.File.Exists(strFileName)) {
                    string[] lines = System.IO.File.ReadAllLines(strFileName);

                    string startKeyToken = "LICENCE KEY:";
                    string startEmailToken = "EMAIL:";
                    string startNameToken = "REGISTERED TO:";

                    foreach (string line in lines) {
                        if (line.ToUpper().StartsWith(startKeyToken)) {
                            // Example: "licence key:  ABC-123 " yields "ABC-123".
                            RegistrationInfo.regKey = line.Substring(startKeyToken.Length).Trim();
                        }
                        else if (line.ToUpper().StartsWith(startEmailToken)) {
                            RegistrationInfo.regEmail = line.Substring(startEmailToken.Length).Trim() ;
                        }
                        else if (line.ToUpper().StartsWith(startNameToken)) {
                            RegistrationInfo.regName = line.Substring(startNameToken.Length).Trim();
                        }
                    }                   
                }
                // Success needs all three fields non-empty, and this is evaluated even when the
                // file does not exist.
                RegistrationInfo.regInfoLoaded = RegistrationInfo.regKey.Length > 0 && RegistrationInfo.regEmail.Length > 0 && RegistrationInfo.regName.Length > 0;
                return RegistrationInfo.regInfoLoaded;
            }
            catch(Exception ex) {
                Log.WriteError("LoadLicenceKeyFromFile ----> " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// True shows only the key-file prompt, false only the six loaded fields. The prompt and
        /// the "Registered to" row share one position, so exactly one set is visible.
        /// </summary>
        void SetRegisterControlsVisisibility(bool fileNotReaded) {
            try {
                Visibility loadInfoVisibility = fileNotReaded ? Visibility.Hidden : Visibility.Visible;
                Visibility fileLoadVisibility = fileNotReaded ? Visibility.Visible : Visibility.Hidden;
                textRegisterCode.Visibility = loadInfoVisibility;
                textRegisterEmail.Visibility = loadInfoVisibility;
                textRegisteredTo.Visibility = loadInfoVisibility;
                textBlockRegisteredTo.Visibility = loadInfoVisibility;
                textBlockEmail.Visibility = loadInfoVisibility;
                textBlockRegister.Visibility = loadInfoVisibility;
                textCheckRegFile.Visibility = fileLoadVisibility;
            }
            catch(Exception ex) {
                Log.WriteError("SetRegisterControlsVisisibility ----> " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread so the HTTP registration does not block the window; every
        /// control access is posted to the UI thread through the dispatcher.
        /// </summary>
        void RegisterThreadProc(Object waitHandle) {
            try {
                SimpleDelegate setBusy = delegate () { this.Cursor = System.Windows.Input.Cursors.Wait; };
                this.Dispatcher.BeginInvoke(setBusy);
                // Reads the shared RegistrationInfo fields while Next and Back stay disabled, so
                // the UI cannot change them during the call.
                ErrCodesConst registerStatus = SystemManagement.HttpBaseRegister(RegistrationInfo.regKey, RegistrationInfo.regEmail, RegistrationInfo.regName);
                SimpleDelegate setStatus = delegate () {
                    // errOK and errRegisteredLocal both count as success; any code not listed
                    // below leaves the message text as it was.
                    if (registerStatus == ErrCodesConst.errOK || registerStatus == ErrCodesConst.errRegisteredLocal) {
                        registrationSucceded = true;
                        textRegistrationError.Text = "Your registration is successful. Thank you for using VisioTask! We will do our best to make you happy user. Please now restart VisioTask to activate all functions.";
                        SpBox.SetStatus("Registration was completed successfully. Please close and restart VisioTask in order to activate all functions. Thank you for using our products.");

                        // The message block is red in the XAML for errors; success is shown in
                        // black.
                        textRegistrationError.Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0));
                        textRegisterCode.IsEnabled = false;
                        textRegisterEmail.IsEnabled = false;
                        // Back is hidden and Next relabelled because the next click, with
                        // registrationSucceded set, returns to the About tab.
                        buttonBack7.Visibility = Visibility.Hidden;
                        buttonNext7.Content = "Next";
                    }
                    else if (registerStatus == ErrCodesConst.errWrongRegKey) {
                        textRegistrationError.Text = "Oops! Incorrect key is provided. Please re-save key from attachment of email you received when you purchased VisioTask. Then select the key in folder you saved it in. If problem persist, please contact us at info@vendor.example or seller to resend you activation key. Apologies for inconvenience.";
                    }
                    else if (registerStatus == ErrCodesConst.errInvalidKey) {
                        textRegistrationError.Text = "Oops! Incorrect key is provided. Please re-save key from attachment of email you received when you purchased VisioTask. Then select the key in folder you saved it in. If problem persist, please contact us at info@vendor.example or seller to resend you activation key. Apologies for inconvenience.";
                    }
                    else if (registerStatus == ErrCodesConst.errKeyLimitReached) {
                        textRegistrationError.Text = "Ouch! This key was used too many times. If you purchased this key from us and trust that key is ok, then it possibly was stolen and misused. Please contact us at info@vendor.example and we will help with the issue. Alternativly please use another key or launch trial version for now. Thank you.";
                    }
                    else if (registerStatus == ErrCodesConst.errUnknown) {
                        textRegistrationError.Text = "Oops! Unknown error has occured. Please re-save key from attachment of email you received when you purchased VisioTask. Then select the key in folder you saved it in. If problem persist, please contact us at info@vendor.example and we will help you with the issue. Thank you.";
                    }

                    // Runs for every outcome, so the buttons and cursor recover even for an
                    // unlisted status.
                    this.buttonNext7.IsEnabled = true;
                    this.buttonBack7.IsEnabled = true;
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                };
                // BeginInvoke returns at once, so the wait handle below may be set before this
                // update has run.
                this.Dispatcher.BeginInvoke(setStatus);
            }
            catch(Exception ex) {
                Log.WriteError("RegisterThreadProc ----> " + ex.ToString());
            }
            // Reached even when the try block failed, so a waiting caller is always released; the
            // handle is null when queued from buttonNext7_Click.
            if (waitHandle != null) {
                ((System.Threading.ManualResetEvent)waitHandle).Set();
            }
        }

        /// <summary>
        /// Both branches hide Buy and Register and move Check updates and History into their places
        /// by copying their margins.
        /// </summary>
        void SetRegisteredStatus() {
            if (SystemManagement.baseStatus == ErrCodesConst.errFreeVersion) {
                textStatus1.Text = "You are using FREE version of VisioTask. Enjoy!";
                textStatus2.Text = "We are working hard to make it helpful for you. We very appreciate any your feedback, please drop us an email at info@vendor.example or leave it at www.product-site.example\\contacts.html. Thank you!";
                buttonBuy.Visibility = Visibility.Hidden;
                buttonRegister.Visibility = Visibility.Hidden;
                buttonCheckUpdates.Margin = new Thickness(buttonBuy.Margin.Left, buttonBuy.Margin.Top, buttonBuy.Margin.Right, buttonBuy.Margin.Bottom);
                buttonHistory.Margin = new Thickness(buttonRegister.Margin.Left, buttonRegister.Margin.Top, buttonRegister.Margin.Right, buttonRegister.Margin.Bottom);
                if (SystemManagement.CheckIsExpired()) {
                    textStatus1.Text = VtMessages.msgAboutExpired;
                    textStatus2.Text = VtMessages.msgAboutExpired2;
                }
            }
            else {
                textStatus1.Text = "";
                textStatus2.Text = "This copy is licensed to:\n" + SystemManagement.RegName;
                buttonBuy.Visibility = Visibility.Hidden;
                buttonRegister.Visibility = Visibility.Hidden;
                buttonCheckUpdates.Margin = new Thickness(buttonBuy.Margin.Left, buttonBuy.Margin.Top, buttonBuy.Margin.Right, buttonBuy.Margin.Bottom);
                buttonHistory.Margin = new Thickness(buttonRegister.Margin.Left, buttonRegister.Margin.Top, buttonRegister.Margin.Right, buttonRegister.Margin.Bottom);

            }
        }

        /// <summary>
        /// One click both loads the key file and starts registration. Cancelling the dialog, or
        /// choosing a file without all three fields, stops before any network call.
        /// </summary>
        private void buttonNext7_Click(object sender, RoutedEventArgs e) {
            try {
                if (!registrationSucceded) {
                    // load key file;
                    Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();
                    openFileDlg.Title = "Please find and select your activation key file - key.txt";
                    openFileDlg.Filter = "Licence File (key.txt)|key.txt;";
                    openFileDlg.Multiselect = false;

                    Nullable<bool> result = openFileDlg.ShowDialog();
                    // ShowDialog returns a nullable bool, so a null result is treated like Cancel.
                    if (result == true) { RegistrationInfo.regFileName = openFileDlg.FileName; }
                    else { return; }

                    // On the path that goes on to register, the Wait cursor stays until the worker
                    // resets it.
                    this.Cursor = System.Windows.Input.Cursors.Wait;
                    if (LoadLicenceKeyFromFile()) {
                        textRegistrationError.Text = "";
                        textRegisterCode.Text = RegistrationInfo.regKey;
                        textRegisterEmail.Text = RegistrationInfo.regEmail;
                        textRegisteredTo.Text = RegistrationInfo.regName;
                        SetRegisterControlsVisisibility(false);
                    }
                    else {
                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                        textRegistrationError.Text = "I was unable to find key in the specified folder. Can you please check that you saved activation key there?";
                        return;
                    }
                }

                // Only true here when the click follows a completed registration, since the flag
                // is set by the worker, not by the file load above.
                if (registrationSucceded) {
                    SetRegisteredStatus();
                    tabControl.SelectedItem = tabItem1;
                    return;
                }

                string regCode = textRegisterCode.Text;
                string regEmail = textRegisterEmail.Text;
                // The name is not checked here; LoadLicenceKeyFromFile already required all three
                // fields.
                if (regCode == "") {
                    return;
                }
                if (regEmail == "") {
                    return;
                }

                // Disabled until the worker's status update re-enables them, which keeps a second
                // registration from starting meanwhile.
                buttonNext7.IsEnabled = false;
                buttonBack7.IsEnabled = false;
                this.Cursor = System.Windows.Input.Cursors.Wait;
                // No state object is passed, so the worker's wait handle is null.
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(RegisterThreadProc));
            }
            catch(Exception) {

            }
        }

        /// <summary>
        /// LoadLicenceKeyFromFile does not reset these fields, so without this a later key file
        /// missing a line would inherit the old value.
        /// </summary>
        private void buttonBack7_Click(object sender, RoutedEventArgs e) {
            tabControl.SelectedItem = tabItem1;
            RegistrationInfo.regName = "";
            RegistrationInfo.regEmail = "";
            RegistrationInfo.regKey = "";
            RegistrationInfo.regInfoLoaded = false;
            RegistrationInfo.regFileName = "";
        }

        private void tbTermsOfUse_MouseDown(object sender, MouseButtonEventArgs e) {
            try {
                System.Diagnostics.ProcessStartInfo sInfo = new System.Diagnostics.ProcessStartInfo("http://www.product-site.example/License.html");
                sInfo.UseShellExecute = true;
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo = sInfo;
                p.Start();
            }
            catch(Exception ex) {
                ExceptionHandler.HandleException(ex, "tbTermsOfUse_MouseDown");
            }         
        }

        private void buttonCheckUpdates_Click(object sender, RoutedEventArgs e) {
            try {
                System.Diagnostics.ProcessStartInfo sInfo = new System.Diagnostics.ProcessStartInfo("http://www.product-site.example/news_updates.html");
                sInfo.UseShellExecute = true;
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo = sInfo;
                p.Start();
            }
            catch(Exception ex) {
                ExceptionHandler.HandleException(ex, "buttonCheckUpdates_Click");
            }            
        }

        private void historyButton_Click(object sender, RoutedEventArgs e) {
            CheckUpdateManager.ShowHistoryChanges(false);
        }
    }


    /// <summary>
    /// Static state shared by the file loader, the UI and the registration worker thread; it lives
    /// for the whole process, not per window.
    /// </summary>
    public class RegistrationInfo
    {
        public static string regName = "";
        public static string regEmail = "";
        public static string regKey = "";
        public static string regFileName = "";
        public static bool regInfoLoaded = false;

    }
}
