using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using Ionic.Zip;

namespace VisioTaskInstaller
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Dispatcher.Invoke takes a Delegate, so anonymous methods need a concrete delegate type
        /// to be passed to it.
        /// </summary>
        private delegate void SimpleDelegate();

        /// <summary>
        /// Setting this also sets the window Title, so the two always match.
        /// </summary>
        public String formCaption
        {
            get { return _formCaption; }
            set
            {
                _formCaption = value;
                this.Title = _formCaption;
            }
        }

        public InstallationInfo installationInfo { get; set; }

        private String _formCaption = "";
        private int validationCount = 0;
        private Boolean registrationSucceded = false;
        private Boolean extractHandlerSetted = false;
        private System.Windows.Controls.TabItem previousTabItem;
        private Process initialLoadingProcess;
        private Timer initialLodingValidationTimer;
        private Timer extractValidationTimer;
        private int failedInitialValidationCount = 0;
        private Thread initialLoadingThread;
        private long initialLoadingFileSize = 0;
        private DateTime initialLoadingLastAccess = DateTime.MinValue;

        /// <summary>
        /// If construction throws, the error is only logged. The window still opens, with whatever
        /// state InitInstallationInfo managed to set.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            try
            {
                // The handler has to be subscribed before InstallationInfo is created and
                // InitInstallationInfo runs. Both touch DotNetZip types, and without the handler
                // that assembly cannot be found.
                AppDomain.CurrentDomain.AssemblyResolve +=
                    new ResolveEventHandler(CurrentDomain_AssemblyResolve);
                formCaption = "VisioTask Smooth Installer";
                installationInfo = new InstallationInfo();
                InitInstallationInfo();
                
            }
            catch (Exception e)
            {                
                Log.WriteError("MainWindow exception: " + e.ToString());
            }
        }

        /// <summary>
        /// Loads DotNetZip and the WSH interop assembly from resources embedded in the installer,
        /// so the installer runs as a single executable. It matches on a substring of the requested
        /// full name. Any other name gets null, and the runtime then reports its normal load
        /// failure. Exceptions are logged and also end in null.
        /// </summary>
        System.Reflection.Assembly CurrentDomain_AssemblyResolve(Object sender, ResolveEventArgs args)
        {
            try
            {
                AppDomain thisDomain = (AppDomain)sender;
                if (args.Name.Contains("Zip"))
                {
                    System.Reflection.Assembly loadedAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                    string[] names = loadedAssembly.GetManifestResourceNames();
                    var Stream = loadedAssembly.GetManifestResourceStream("VisioTaskInstaller.Ionic.Zip.Reduced.dll");
                    // The whole resource is read into one array sized from the stream length, and
                    // Assembly.Load takes the raw image bytes.
                    byte[] ba = new byte[(int)Stream.Length];
                    Stream.Read(ba, 0, (int)Stream.Length);
                    System.Reflection.Assembly retAsm = thisDomain.Load(ba);
                    return retAsm;
                }
                if (args.Name.Contains("Wsh"))
                {
                    System.Reflection.Assembly loadedAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                    string[] names = loadedAssembly.GetManifestResourceNames();
                    var Stream = loadedAssembly.GetManifestResourceStream("VisioTaskInstaller.Interop.IWshRuntimeLibrary.dll");
                    byte[] ba = new byte[(int)Stream.Length];
                    Stream.Read(ba, 0, (int)Stream.Length);
                    System.Reflection.Assembly retAsm = thisDomain.Load(ba);
                    return retAsm;
                }
            }
            catch (Exception e)
            {
                Log.WriteError("CurrentDomain_AssemblyResolve exception: " + e.ToString());
            }
            return null;
        }

        /// <summary>
        /// Returns an empty string when neither process is running, and also when the check throws.
        /// Callers treat an empty string as permission to go on. Process names are given without
        /// the ".exe" extension, as GetProcessesByName expects.
        /// </summary>
        public String CheckOutlookAndVisioTaskLaunched()
        {
            try
            {
                String errString = "I've detected some running applications which may prevent successful installation. Can you, please, close ";
                int count = 0;
                var outlookProcs = Process.GetProcessesByName("OUTLOOK");
                if (outlookProcs.Count() > 0)
                {
                    errString += "Outlook";
                    count++;
                }
                outlookProcs = Process.GetProcessesByName("VISIOTASK");
                if (outlookProcs.Count() > 0)
                {
                    if (count > 0)
                        errString += " and ";
                    errString += "VisioTask";
                    count++;
                }
                // With two running processes the sentence ends in the plural "applications"; with
                // one it ends in the singular.
                if (count > 1)
                    errString += " applications and let me know.";
                else
                    errString += " application and let me know.";

                // When count is 0 the text built so far is dropped and the empty string below is
                // returned.
                if (count > 0)
                    return errString;
            }
            catch (Exception e)
            {
                Log.WriteError("CheckOutlookAndVisioTaskLaunched: " + e.ToString());
            }
            return "";
        }

        private void button1_Click(object sender, EventArgs e)
        {
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Sets every wizard flag to a known state. The access and free-space flags stay false
        /// until CheckValidPaths has actually probed the folders. Returns true only when the
        /// embedded zip was found and opened.
        /// </summary>
        public Boolean InitInstallationInfo()
        {
            Boolean retValue = false;
            try
            {               
            //  specify default application installation path
                installationInfo.appPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            //  specify that path is not free, we don't even did check yet
                installationInfo.appPathFree = false;
            //  specify that not have access to folder, we don't even did check yet
                installationInfo.appPathAccess = false;
            //  specify default files location path
                installationInfo.filesPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            //  specify that files path is not free, we don't even did check yet
                installationInfo.filesPathFree = false;
            //  specify that not have access to folder, we don't even did check yet
                installationInfo.filesPathAccess = false;
            //  specify that application install mode is trial
                installationInfo.isTrial = true;
            //  application was not extracted yet
                installationInfo.alreadyExtracted = false;
            //  initial mail not loaded yet
                installationInfo.initialMailLoaded = false;
            //  application was not closed yet
                installationInfo.applicationClosed = false;
            //  emails loading is not failed yet
                installationInfo.initialMailLoadingFailed = false;
                // This starts as true. DeleteFilesFromAppPath clears it at the start of its run
                // and sets it again only if every deletion succeeded.
                installationInfo.filesDeleted = true;
                installationInfo.errorString = "";
                installationInfo.regName = "";
                installationInfo.regKey = "";
                installationInfo.regEmail = "";
                installationInfo.regInfoLoaded = false;

            //  visisbilty CheckOutLook label
                textCloseApps.Text = CheckOutlookAndVisioTaskLaunched();

            //  prefetch zip file from assembly
                System.Reflection.Assembly loadedAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                string[] names = loadedAssembly.GetManifestResourceNames();
            //  the "following line of code is for finding resourec file name
                Stream file1 = loadedAssembly.GetManifestResourceStream("VisioTaskInstaller.MainApplication.zip");
                if (file1 == null)
                {
                    MessageBox.Show("File in assembly was not found");
                }
                else
                {
                    // The resource stream is not disposed here, because the ZipFile reads entry
                    // data from it later, during ExtractAll. The same ZipFile instance is reused
                    // on every extraction attempt.
                    installationInfo.zipFile = ZipFile.Read(file1);
                    retValue = true;
                }
            }            
            catch (Exception e)
            {                
                Log.WriteError("InitInstallationInfo exception: " + e.ToString());
            }
            return retValue;
        }

        private void ExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            if (e.EventType != ZipProgressEventType.Extracting_AfterExtractEntry)
                return;
            int entriesExtracted = e.EntriesExtracted;
            this.Dispatcher.BeginInvoke(new SimpleDelegate(delegate
            {
                progressBarExtract.Value = entriesExtracted;
            }));
        }

//      Runs on a pool thread and signals the ManualResetEvent passed in waitHandle
//      once the files are deleted
        private void DeleteFilesFromAppPath(object waitHandle)
        {
            try
            {
                string appPath = installationInfo.appPath;
                string fullppPath = "";
                if (installationInfo.isUpdate)
                    fullppPath = appPath;
                else
                    fullppPath = appPath + "\\VisioTask";
                // Cleared so the caller sees the result of this run and not the preset value.
                installationInfo.filesDeleted = false;
                string[] fileList = null;
                fileList = Directory.GetFiles(fullppPath);
                foreach (string thisFileName in fileList)
                {
                    try
                    {
                        if (System.IO.Path.GetFileName(thisFileName) == "pdm.s3db")
                            continue;
                        string ext = System.IO.Path.GetExtension(thisFileName).ToLower();
                        if (ext != ".exe" && ext != ".dll" && ext != ".res")
                            continue;
                        File.Delete(thisFileName);

                    }
                    catch (Exception de)
                    {
                        installationInfo.errorString += thisFileName + "\n";
                    }
                }

                // filesDeleted becomes true only when errorString is empty, that is, when no
                // delete failed.
                if (installationInfo.errorString != "")
                {
                    installationInfo.errorString = "This files can't be deleted:\n" +
                        installationInfo.errorString +
                        "Try to delete all files except pdm.s3db (your database) " +
                        "in folder \"" + fullppPath + "\" and try install again";
                }
                else
                    installationInfo.filesDeleted = true;

                // The handle is signalled only when this try block finishes. If listing the
                // directory throws, the caller's wait ends only by its own timeout.
                if (waitHandle != null)
                {
                    ManualResetEvent mrs = (ManualResetEvent)waitHandle;
                    mrs.Set();
                }
            }
            catch (Exception e)
            {
                Log.WriteError("DeleteFilesFromAppPath ----> " + e.ToString());
            }
        }

        /// <summary>
        /// dllPath is the whole regsvr32 argument string, switches and quoting included, not a bare
        /// path. The method returns true whenever regsvr32 exits within 45 s, whatever its exit
        /// code. False means it was still running at the timeout and a kill was attempted; a failed
        /// kill is ignored.
        /// </summary>
        private Boolean RegistrDll(String dllPath)
        {
            if (string.IsNullOrEmpty(dllPath))
                throw new ArgumentOutOfRangeException("dllPath", "Cant't be empty");

            var processInfo = new ProcessStartInfo("regsvr32.exe", dllPath);
            var process = new Process();
            process.StartInfo = processInfo;
            process.Start();
            // 45000 ms = 45 s per attempt.
            var exitedByItself = process.WaitForExit(45000);
            if (exitedByItself)
                return true;
            try
            {
                process.Kill();
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Another attempt is made only after a timeout. Three attempts can take up to 3 × 45 = 135
        /// s per library, so the two libraries together can take up to 270 s. That is longer than
        /// the 180-second check that the Next handlers start against the extraction thread.
        /// </summary>
        private void RegistrDll(String dllPath, int attemptCount)
        {
            if (attemptCount <= 0)
                throw new ArgumentOutOfRangeException("attemptCount", "Must be > 0");
            for (int i = 0; i < attemptCount; ++i)
                if (RegistrDll(dllPath))
                    return;
        }

        /// <summary>
        /// Runs on a worker thread. Every UI access goes through Dispatcher.Invoke. Returns true
        /// only when extraction, library registration and the settings file all completed. A failed
        /// desktop shortcut does not count as a failure.
        /// </summary>
        private Boolean ExtractApplicationTo(String path)
        {
            Boolean retVal = false;
            try
            {                        

                this.Dispatcher.Invoke(new SimpleDelegate(delegate
                {
                    progressBarExtract.Minimum = 0;
                    // One progress step per zip entry; for example, a zip with 250 entries gives a
                    // range of 0–250.
                    progressBarExtract.Maximum = installationInfo.zipFile.Entries.Count;
                }));

                string appPath = installationInfo.appPath;
            //  when automatic update just extract files to application folder
                string extractPath = "";
                // An update extracts straight into the folder the user picked, because that folder
                // already holds the program. A fresh install adds the "\VisioTask" subfolder.
                if (installationInfo.isUpdate)
                    extractPath = appPath;
                else
                    extractPath = appPath  + "\\VisioTask";
                Log.Write("ExtractPath = " + extractPath);
                DirectoryInfo directoryInfo = null;
                if (!Directory.Exists(extractPath))
                {
                    Log.Write("Create directory " + extractPath);
                    directoryInfo = Directory.CreateDirectory(extractPath);
                    if (directoryInfo == null)
                        Log.Write("Directory not created! ");
                    else
                        Log.Write("Directory created!");
                }
                else
//              delete files in application path                
                {
                    // Old program files are removed first because ExtractAll below uses
                    // DoNotOverwrite. Without the delete, existing .exe/.dll/.res files would stay
                    // in place and the new versions would be skipped.
                    installationInfo.filesDeleted = true;
                    ManualResetEvent resetEvent = new ManualResetEvent(false);
                    ThreadPool.QueueUserWorkItem(DeleteFilesFromAppPath, resetEvent);
                    // Waits at most 20000 ms = 20 s for the deletion worker.
                    resetEvent.WaitOne(20000);
                    if (!installationInfo.filesDeleted)
                    {
                        if (installationInfo.errorString == "")
                            installationInfo.errorString = "I could not download application to your selected folder, it seems that one of files is used by another application. Will you please reboot your PC to free up files.";
                        installationInfo.errorString = "I could not download application to your selected folder, it seems that one of files is used by another application. Will you please reboot your PC to free up files.";
                        MessageBox.Show(installationInfo.errorString);
                        return false;
                    }                    
                }                

                // The progress handler is attached only once. Extraction can be retried from the
                // confirmation tab, and each extra attachment would add another call per progress
                // event.
                if (!extractHandlerSetted)
                {
                    extractHandlerSetted = true;
                //  set extraproc handler, which notify progress
                    installationInfo.zipFile.ExtractProgress += 
                        new EventHandler<ExtractProgressEventArgs>(ExtractProgress);
                }

                System.Threading.Thread thread = System.Threading.Thread.CurrentThread;
                if (thread == this.Dispatcher.Thread)
                    Log.Write("it is current thread");
                this.Dispatcher.Invoke(new SimpleDelegate(delegate
                {
                }));
                Log.Write("begin extraction files");
                // DoNotOverwrite keeps any file already present, such as the database, which the
                // delete step never removes.
                installationInfo.zipFile.ExtractAll(extractPath, ExtractExistingFileAction.DoNotOverwrite);
                Log.Write("end extraction files");
                Log.Write("FilesExtracted");
                Log.Write("Try create Files folder : " + installationInfo.filesPath + "\\My Files In VisioTask");
                // CreateDirectory does nothing when the folder already exists, so repeating the
                // install is harmless here.
                directoryInfo = Directory.CreateDirectory(installationInfo.filesPath + "\\My Files In VisioTask");
                Log.Write("extractPth = " + extractPath);
                Log.Write("Try start DLL registration");
                Log.Write("begin DLL registration");
                //  register redemption dll
                RegistrDll("/s \"" + extractPath + "\\Redemption.dll\"", 3/*times*/);
                //  register redemption 64x dll
                RegistrDll("/s \"" + extractPath + "\\Redemption64.dll\"", 3/*times*/);
                Log.Write("end DLL registration");

                // Writes a small XML file into the program folder that records where documents are
                // kept. Its form is <initialSettings><filesPath>…</filesPath></initialSettings>,
                // with the path ending in "\My Files In VisioTask".
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

            //  create initial settins file
                XmlWriter writer = XmlWriter.Create(extractPath + "\\initialSettings.res", settings);
                writer.WriteStartElement("initialSettings");
                writer.WriteElementString("filesPath", installationInfo.filesPath + "\\My Files In VisioTask");
                Log.WriteToFile("initialSettings.log", installationInfo.filesPath);
                writer.WriteEndElement();
                writer.Flush();
                writer.Close();

                Log.Write("begin creating shortcut");
                try
                {
                    // Creates the desktop shortcut through the Windows Script Host COM object. Its
                    // interop assembly is loaded by CurrentDomain_AssemblyResolve.
                    IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShellClass();
                    string windowsApplicationsShortcutPath = Environment.GetFolderPath(
                        Environment.SpecialFolder.DesktopDirectory);
                    IWshRuntimeLibrary.IWshShortcut shortcut =
                        (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(
                        windowsApplicationsShortcutPath +
                        @"\VisioTask.lnk");
                    shortcut.TargetPath = extractPath + "\\VisioTask.exe";
                    shortcut.Description = "Visio Task";
                    // The icon is taken from the executable the shortcut points to.
                    shortcut.IconLocation = shortcut.TargetPath;
                    shortcut.Save();
                }
                catch (Exception shortCutException)
                {
                    // A failed shortcut only shows a message. Installation still counts as
                    // successful.
                    System.Windows.MessageBox.Show("Oops. Due to some reason I could not create desktop shortcut. Please launch the application from your choosen folder.\n" + shortCutException.ToString());
                }
                Log.Write("end creating shortcut");
                Log.Write("Extraction done, update visual");
                // Set before the UI update, so the 180-second extraction check sees the finished
                // state and does not interrupt the thread.
                installationInfo.alreadyExtracted = true;
                this.Dispatcher.Invoke(new SimpleDelegate(delegate
                {
                    textExtractionProgress.Text = "All good, I've just unpacked application and stored it to the folder that you've selected.";
                    buttonNext5.Visibility = System.Windows.Visibility.Visible;
                }));
                retVal = true;
            }
            catch (Exception e)
            {
                Log.WriteError("ExtractApplicationTo exception: " + e.ToString());
                this.Dispatcher.Invoke(new SimpleDelegate(delegate
                {
                    buttonBack6.Visibility = System.Windows.Visibility.Visible;
                }));
                buttonBack6.Visibility = System.Windows.Visibility.Visible;
            }
            return retVal;
        }

        /// <summary>
        /// Recomputes the four folder flags and the free-space figures. All flags are reset first,
        /// so an exception leaves them false and the Next button on the folders tab stays blocked.
        /// </summary>
        private void CheckValidPaths()
        {
            ulong zipFileSize = 0;
            Boolean folderCreated = false;
                installationInfo.appPathFree = false;
                installationInfo.appPathAccess = false;
                installationInfo.appPathFreeSpace = 0;
                installationInfo.filesPathFree = false;
                installationInfo.filesPathAccess = false;
                installationInfo.filesPathFreeSpace = 0;
            try
            {
                foreach (ZipEntry zf in installationInfo.zipFile.Entries)
                {
                    // Required application space is the sum of the uncompressed entry sizes; for
                    // example, entries of 10 MB and 5 MB give 15 MB.
                    zipFileSize += (ulong)zf.UncompressedSize;
                }
                installationInfo.appSize = zipFileSize;
            //  should be defined during projects creation
                installationInfo.filesSize = 30 * 1024 * 1024;

                ulong l1, l2, l3;
                // For an update only the application folder is checked. The files-path flags stay
                // false, and the update branch of buttonNext3_Click does not look at them.
                if (installationInfo.isUpdate)
                {
                    Boolean pathExist = Directory.Exists(installationInfo.appPath);
                    Boolean pathInfoReaded = false;
                    if (pathExist)
                    {
                        pathInfoReaded = InstallationInfo.GetDiskFreeSpaceEx(
                            installationInfo.appPath, out l1, out l2, out l3);
                        if (pathInfoReaded)
                        {
                            // Free only when the required size is strictly below the value
                            // reported for the drive.
                            installationInfo.appPathFree = installationInfo.appSize < l1;
                            installationInfo.appPathFreeSpace = l1;
                        }
                        // For an update, "access" means the main executable already exists in the
                        // chosen folder. No write test is made.
                        if (installationInfo.appPath != "")
                            installationInfo.appPathAccess = (File.Exists(installationInfo.appPath + "\\VisioTask.exe"));
                    }
                }
                else
                {
                    // For a fresh install the target subfolder is created just for the probe if it
                    // is missing, and removed again afterwards. That way the check leaves nothing
                    // behind.
                    Boolean pathExist = Directory.Exists(installationInfo.appPath + "\\VisioTask");
                    if (!pathExist)
                    {
                        try
                        {
                            Directory.CreateDirectory(installationInfo.appPath + "\\VisioTask");
                            folderCreated = true;
                        }
                        catch
                        { }
                    }
                    Boolean pathInfoReaded = false;
                    if (pathExist || folderCreated)
                    {
                        pathInfoReaded = InstallationInfo.GetDiskFreeSpaceEx(
                            installationInfo.appPath, out l1, out l2, out l3);
                        if (pathInfoReaded)
                        {
                            installationInfo.appPathFree = installationInfo.appSize < l1;
                            installationInfo.appPathFreeSpace = l1;
                        }

                        if (installationInfo.appPath != "")
                            installationInfo.appPathAccess = (InstallationInfo.PathCanBeWritten(installationInfo.appPath + "\\VisioTask"));
                        // Only a folder created by this probe is deleted. folderCreated is reset
                        // so the files-path probe below starts from false.
                        if (folderCreated)
                        {
                            Directory.Delete(installationInfo.appPath + "\\VisioTask");
                            folderCreated = false;
                        }
                    }

                    //////// files path
                    pathExist = Directory.Exists(installationInfo.filesPath + "\\My Files In VisioTask");
                    if (!pathExist)
                    {
                        try
                        {
                            Directory.CreateDirectory(installationInfo.filesPath
                                    + "\\My Files In VisioTask");
                            folderCreated = true;
                        }
                        catch
                        { }
                    }
                    // If the documents subfolder neither existed nor could be created, both
                    // files-path flags stay false.
                    if (pathExist || folderCreated)
                    {
                        pathInfoReaded = InstallationInfo.GetDiskFreeSpaceEx(
                            installationInfo.filesPath, out l1, out l2, out l3);
                        if (pathInfoReaded)
                        {
                            installationInfo.filesPathFree = installationInfo.filesSize < l1;
                            installationInfo.filesPathFreeSpace = l1;
                        }
                        if (installationInfo.filesPath != "")
                            installationInfo.filesPathAccess = (InstallationInfo.PathCanBeWritten(installationInfo.filesPath + "\\My Files In VisioTask"));
                        if (folderCreated)
                            Directory.Delete(installationInfo.filesPath + "\\My Files In VisioTask");
                    }
                }    
            }
            catch (Exception e)
            {
                Log.WriteError("CheckValidPaths exception: " + e.ToString());
            }
             
        }

        /// <summary>
        /// Runs the folder checks again and redraws the folders tab each time it is shown or a
        /// folder is picked. In update mode the documents-folder controls are hidden, because only
        /// the program folder is used.
        /// </summary>
        private void SetTabControl3()
        {
            try
            {
                if (tabControl.SelectedItem != tabItem3)
                    tabControl.SelectedItem = tabItem3;
                CheckValidPaths();
                if (installationInfo.isUpdate)
                {
                    buttonNext3.Content = "Go ahead and update.";
                    textFilesPath.Visibility = System.Windows.Visibility.Hidden;
                    button2.Visibility = System.Windows.Visibility.Hidden;
                    textFilesFreeSpace.Visibility = System.Windows.Visibility.Hidden;
                    textWarningFilesPath.Visibility = System.Windows.Visibility.Hidden;
                    textBlockFilesDescription.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    buttonNext3.Content = "I'm OK with folders.";
                    textFilesPath.Visibility = System.Windows.Visibility.Visible;
                    button2.Visibility = System.Windows.Visibility.Visible;
                    textFilesFreeSpace.Visibility = System.Windows.Visibility.Visible;
                    textWarningFilesPath.Visibility = System.Windows.Visibility.Visible;
                    textBlockFilesDescription.Visibility = System.Windows.Visibility.Visible;
                }
                String free = "";
                String warning = "";
                Boolean useRedWarning = false;
                free += string.Format("Free space needed:     {0,15:D}\n",
                    InstallationInfo.ToFileSize(installationInfo.appSize));
                // A folder without access shows the rights message in install mode and the "not
                // found" message in update mode. In update mode free space is not reported as a
                // problem.
                if (installationInfo.appPathAccess)
                {
                    if (!installationInfo.isUpdate)
                    {
                        if (installationInfo.appPathFree)
                        {
                            warning += "Yep! There is enough space to store your application here.";
                        }
                        else
                        {
                            warning += "Mmm, I need a little more space to store application. Can you, please, choose another folder?";
                            useRedWarning = true;
                        }
                    }
                    else
                    {
                        warning += "Cool, I know now where the pervious version is stored and ready to run update.";
                    }
                }
                else if (installationInfo.isUpdate)
                {
                    warning += "Mmm, I can't find VisioTask application in the chosen folder. Please select folder where VisioTask is stored.";
                    useRedWarning = true;
                }
                else
                {
                    warning += "Mmm, I do not have sufficient rights to store application here. Can you, please, choose another folder?";
                    useRedWarning = true;
                }
                textAppFreeSpace.Text = free;
                textApplicationPath.Text = installationInfo.appPath;
                textWarningAppPath.Text = warning;
                // Red marks any message that should block the Next button; black marks an accepted
                // folder.
                if (useRedWarning)
                    textWarningAppPath.Foreground = new SolidColorBrush(Colors.Red);
                else
                    textWarningAppPath.Foreground = new SolidColorBrush(Colors.Black);

                free = "";
                warning = "";
                free += string.Format("Free space needed:     {0,15:D}\n",
                    InstallationInfo.ToFileSize(installationInfo.filesSize));
                useRedWarning = false;
                if (installationInfo.filesPathAccess)
                {
                    if (installationInfo.filesPathFree)
                    {
                        warning += "Yep! There is enough space to store your files here.";
                    }
                    else
                    {
                        warning += "Mmm, I need a little more space to store files. Can you, please, choose another folder?";
                        useRedWarning = true;
                    }
                }
                else
                {
                    warning += "Mmm, I do not have sufficient rights to store files here. Can you, please, choose another folder?";
                    useRedWarning = true;
                }
                textFilesFreeSpace.Text = free;
                textFilesPath.Text = installationInfo.filesPath;
                textWarningFilesPath.Text = warning;
                if (useRedWarning)
                    textWarningFilesPath.Foreground = new SolidColorBrush(Colors.Red);
                else
                    textWarningFilesPath.Foreground = new SolidColorBrush(Colors.Black);    
            }
            catch (Exception e)
            {
                Log.WriteError("SetTabControl3 exception: " + e.ToString());
            }
        }

        private void SetTabControl4()
        {
            try
            {
                if (tabControl.SelectedItem != tabItem4)
                    tabControl.SelectedItem = tabItem4;

                textPathToApplication.Text = "You've chosen following folder to store VisioTask application:\n" + installationInfo.appPath + "\\VisioTask";
                texPathToFiles.Text = "And here VisioTask will store your documents:\n" + installationInfo.filesPath + "\\My Files In VisioTask";
                
            }
            catch (Exception e)
            {
                Log.WriteError("SetTabControl4 exception: " + e.ToString());
            }
        }

        /// <summary>
        /// Thread entry point for extraction. On a fresh-install success nothing is switched here,
        /// because ExtractApplicationTo has already shown the Next button. An update goes straight
        /// to the finish tab. Failure shows errorString there.
        /// </summary>
        public void startExtract(Object state)
        {
            try
            {
                Boolean zipOk = ExtractApplicationTo(installationInfo.appPath);
                if (!zipOk)
                    this.Dispatcher.BeginInvoke(new SimpleDelegate(delegate
                    {
                        SetTabControlFinish(FinishTabMode.showErrorString);
                    }));
                else
                if (installationInfo.isUpdate)
                    this.Dispatcher.BeginInvoke(new SimpleDelegate(delegate
                    {
                        SetTabControlFinish(FinishTabMode.updateComplete);
                    }));
            }
            catch (Exception e)
            {
                // An abort from the extraction check is expected and is not logged.
                if (!(e is System.Threading.ThreadAbortException))
                    Log.Write("startExtract exception: " + e.ToString());
            }
        }

        /// <summary>
        /// Once extraction is done, Back is hidden so the user cannot return to the extraction
        /// tabs.
        /// </summary>
        private void SetTabControl6()
        {
            if (tabControl.SelectedItem != tabItem6)
                tabControl.SelectedItem = tabItem6;
            // once the application is extracted the 'Back' button is hidden
            if (!installationInfo.alreadyExtracted)
                return;
            buttonBack6.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Clears any message left from an earlier registration attempt before the tab is shown.
        /// </summary>
        private void SetTabControlRegister()
        {
            textRegistrationError.Text = "";
            if (tabControl.SelectedItem != tabItemRegister)
                tabControl.SelectedItem = tabItemRegister;
        }


        /// <summary>
        /// One-shot timer callback that re-arms itself. Progress of the mail import is judged by
        /// growth of today's log file under the program folder. Three checks in a row without
        /// growth end the wait. With 60-second spacing and no growth at all, that happens about 180
        /// s after the first check (60, 120, 180 s). Any growth resets the failure count.
        /// </summary>
        private void InitialLoadingValidationTimerProc(Object state)
        {
            // The file name uses the current date in yyyy-MM-dd form. It is built on every tick
            // and appended to appPath.
            String logPath = String.Format("\\VisioTask\\logs\\{0}.log",
                DateTime.Now.ToString("yyyy-MM-dd"));
            FileInfo fileInfo;
                try
                {
                    // Once the loading thread has finished, the timer is not re-armed and checking
                    // stops.
                    if (installationInfo.applicationClosed)
                        return;
                    // If the log file does not exist yet, reading Length throws
                    // FileNotFoundException. The catch below then retries after 5 s.
                    fileInfo = new FileInfo(installationInfo.appPath + logPath);
                    if (fileInfo.Length <= initialLoadingFileSize)
                    {
                        ++failedInitialValidationCount;
                        String msg = "validation #" + validationCount.ToString() + " failed failed count = " + 
                                failedInitialValidationCount.ToString() +
                                ", fileSize=" + fileInfo.Length.ToString();
                        Log.Write(msg);
                        // The count never passes 3, because reaching it returns without re-arming
                        // the timer.
                        if (failedInitialValidationCount == 3)
                        {
                            installationInfo.initialMailLoadingFailed = true;
                            initialLoadingProcess.Kill();
                            // Marked as loaded so the next click on Next goes to the finish tab
                            // instead of starting the import again.
                            installationInfo.initialMailLoaded = true;
                            this.Dispatcher.Invoke(new SimpleDelegate(delegate
                            {
                                textBlockMailLoading.Text = LocalStrings.initialMailLoadingFailed;
                                this.Cursor = Cursors.Arrow;
                                buttonNext8.IsEnabled = true;
                                buttonBack8.IsEnabled = true;
                            }));
                            return;
                        }
                        this.Dispatcher.Invoke(new SimpleDelegate(delegate
                        {
                            String text = "";
                            // The message changes with the number of checks: the first, the
                            // second, and every later one.
                            if (validationCount == 0)
                                text += "Downloading may take longer depend on how many emails you've got. Please hold on.";
                            else if (validationCount == 1)
                                text += "I am alive, still working on downloading of your emails. Please hold on.";
                            else if (validationCount >= 2)
                                text += "I am busy busy. Seems you've got plenty of emails :) Hold on.";
                            textBlockMailLoading.Text = text;
                        }));
                        validationCount++;
                    }
                    else
                    {
                        failedInitialValidationCount = 0;
                        String msg = "validation #" + validationCount.ToString() + " succeeded, failed count = " + failedInitialValidationCount.ToString() +
                            ", fileSize=" + fileInfo.Length.ToString();
                        initialLoadingFileSize = fileInfo.Length;
                        Log.Write(msg);
                        this.Dispatcher.Invoke(new SimpleDelegate(delegate
                        {
                            String text = "";
                            if (validationCount == 0)
                                text += "Downloading may take longer depend on how many emails you've got. Please hold on.";
                            else if (validationCount == 1)
                                text += "I am alive, still working on downloading of your emails. Please hold on.";
                            else if (validationCount >= 2)
                                text += "I am busy busy. Seems you've got plenty of emails :) Hold on.";
                            textBlockMailLoading.Text = text;
                        }));
                        validationCount++;
                    }
                    // set new interval timer to next try
                    initialLodingValidationTimer.Change(60000, System.Threading.Timeout.Infinite);
                }
                catch (Exception e)
                {
                    Log.WriteError("InitialLoadingValidationTimerProc exception: " + e.ToString());
                    // Errors are retried sooner, after 5 s, which covers a log file that has not
                    // been created yet.
                    initialLodingValidationTimer.Change(5000, System.Threading.Timeout.Infinite);
                }
        }



        /// <summary>
        /// Runs the main program in import mode and waits with no time limit.
        /// InitialLoadingValidationTimerProc is what ends a stalled run. This path assumes the
        /// fresh-install layout; the update flow ends at the finish tab before this step.
        /// </summary>
        private void InitialLoadingThreadProc(Object state)
        {
            try
            {
                String errorString = "";
                this.Dispatcher.Invoke(new SimpleDelegate(delegate
                {
                    this.Cursor = Cursors.Wait;
                }));
            Log.Write("Loading process started");
            ProcessStartInfo initialLoading = new ProcessStartInfo(installationInfo.appPath + "\\VisioTask\\VisioTask.exe", "--initialloading");
            initialLoadingProcess = new Process();
            initialLoadingProcess.StartInfo = initialLoading;
            if (!initialLoadingProcess.Start())
                Log.Write("Start Initial loading failed: " + installationInfo.appPath + "\\VisioTask\\VisioTask.exe");
            initialLoadingProcess.WaitForExit();
            Log.Write("Loading process ended");
            this.Dispatcher.Invoke(new SimpleDelegate(delegate
            {
                this.Cursor = Cursors.Arrow;
            }));
            // Tells the check timer to stop on its next tick.
            installationInfo.applicationClosed = true;
            installationInfo.initialMailLoaded = true;
            // If the timer already gave up, the results file is not read.
            if (installationInfo.initialMailLoadingFailed)
                return;
            Log.Write("Check loading process results");
            XmlReader initialLoadingResult = XmlReader.Create(installationInfo.appPath +
                @"\VisioTask\initialLoading.res");
            // ReadElementString moves past each element it reads, so the results file must list
            // these elements in exactly this order.
            initialLoadingResult.ReadToDescendant("outlookInstalled");
        
            String outlookInstalled = initialLoadingResult.ReadElementString("outlookInstalled");
            String outlookVersion = initialLoadingResult.ReadElementString("outlookVersion");
            String accountPresent = initialLoadingResult.ReadElementString("accountPresent");
            String initialMailCount = initialLoadingResult.ReadElementString("initialMailCount");
            String progressCount = initialLoadingResult.ReadElementString("progressCount");
            String result = initialLoadingResult.ReadElementString("result");
            initialLoadingResult.Close();
            errorString = "";
            int initialMailCountInt = 0;
            // Counts that cannot be parsed become 0.
            int.TryParse(initialMailCount, out initialMailCountInt);
            int progressCountInt = 0;
            int.TryParse(progressCount, out progressCountInt);
            // Fewer mails processed than found marks the import as failed; for example, 80 of 120
            // counts as failed.
            if (progressCountInt < initialMailCountInt)
                installationInfo.initialMailLoadingFailed = true;
            errorString = "";
            if (outlookInstalled != "1")
            {
                Log.WriteError("Outlook is not installed. ");
                errorString += "At least Outlook 2007 must be installed and default account must be configured.\n";
            }
            else
            {
                // The major version is the text before the first dot; for example, "12.0.4518"
                // gives 12. A version with no dot, or a non-numeric major part, adds no error.
                int dotIndex = outlookVersion.IndexOf('.');
                if (dotIndex > 0)
                {
                    int majorVersion = 0;
                    if (int.TryParse(outlookVersion.Substring(0, dotIndex), out majorVersion))
                    {
                        // Versions below 12 get the same message as a missing mail client.
                        if (majorVersion < 12)
                        {
                            errorString += "At least Outlook 2007 must be installed and default account must be configured.\n";
                        }
                        else if (accountPresent != "1")
                        {
                            errorString += "Default Outlook account must be configured.\n";
                        }
                    }
                }
            }
            installationInfo.initialMailLoaded = true;
            this.Dispatcher.Invoke(new SimpleDelegate(delegate
            {
                // On a configuration error the wizard stays on this tab with Next and Back
                // enabled. The program will do its setup later.
                if (errorString != "")
                {
                    textBlockMailLoading.Text = errorString + " Initial settings will be done by VisioTask later.";
                    buttonNext8.IsEnabled = true;
                    buttonBack8.IsEnabled = true;
                    return;
                }
                if (installationInfo.initialMailLoadingFailed)
                {
                    Log.Write("Initial emails downloading failed");
                    SetTabControlFinish(FinishTabMode.installedButMailNotLoaded);
                    return;
                }
                Log.Write("Initial emails downloading succeeded");
                SetTabControlFinish(FinishTabMode.ok);
            }));
            }
            catch (Exception e)
            {
                if (!( e is System.Threading.ThreadAbortException ))
                    Log.WriteError("InitialLoadingTimerProc exception: " + e.ToString());
            }
        }
        /// <summary>
        /// Remembers the tab the user came from, for buttonBack9_Click. A registered user cannot go
        /// Back from here.
        /// </summary>
        private void SetTabControlMailDownload(Boolean isRegistered = false)
        {
            previousTabItem = (System.Windows.Controls.TabItem)tabControl.SelectedItem;
            if (tabControl.SelectedItem != tabItem8)
                tabControl.SelectedItem = tabItem8;
            textBlockMailLoading.Text = "Now, let me make initial settings in order to start application. ";
            textBlockMailLoading.Text += "I am going to load and link your emails with VisioTask. Please note that your information is safe and kept untouched in Outlook. ";
            textBlockMailLoading.Text += "Please be aware that I will load only your recent emails for the last 4 months. Your older emails will not be downloaded. ";
            textBlockMailLoading.Text += "If you need them, please find them in Outlook. ";
            textBlockMailLoading.Text += "It may take some time, please hold on for a few minutes. This is the last step of installation.";
            if (isRegistered)
                buttonBack8.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// In ok mode only a log line is written and the tab is switched. The finish text and
        /// buttons keep their current content. Every other mode hides or shows the run button and
        /// sets the finish text.
        /// </summary>
        private void SetTabControlFinish(FinishTabMode mode)
        {
            try
            {
                String text = "";
                if (mode == FinishTabMode.ok)
                {
                    Log.Write("Application installed successfully");
                }
                else if (mode == FinishTabMode.notInstalled)
                {
                    Log.Write("VisioTask wasn't installed.");
                    text = "Installation was not successful. Please reboot your PC and try again. Let us know if problem persist.";
                    buttonRunApplication.Visibility = System.Windows.Visibility.Hidden;
                    textBlockFinish.Text = text;
                }
                else if (mode == FinishTabMode.installedButMailNotLoaded)
                {
                    Log.Write("Installation was OK, yet without downloading your emails.");
                    text = "Installation of your FREE VisioTask has been completed successfully, yet without downloading your emails. Can you, please, check that your Outlook account is working properly. Just in case please reboot your PC. Once you launch VisioTask, it will try to download your emails again in order to start working in a full scale. You will find VisioTask icon on your desktop, please launch it from there after checking Outlook account and reboot.";
                    buttonRunApplication.Visibility = System.Windows.Visibility.Hidden;
                    textBlockFinish.Text = text;
                    buttonJustClose.Content = "Thanks, exit please.";
                }
                else if (mode == FinishTabMode.showErrorString)
                {
                    text = installationInfo.errorString;
                    Log.Write(text);
                    buttonRunApplication.Visibility = System.Windows.Visibility.Hidden;
                    textBlockFinish.Text = text;
                    buttonJustClose.Content = "Thanks, exit please.";
                }
                else if (mode == FinishTabMode.updateComplete)
                {
                    Log.Write("VisioTask was updated successfully.");
                    text = "VisioTask was updated successfully. We are now ready to launch VisioTask. Enjoy your Projects and Tasks management!";
                    buttonRunApplication.Visibility = System.Windows.Visibility.Visible;
                    textBlockFinish.Text = text;
                    buttonJustClose.Content = "Thanks, exit please.";
                }
                // Switched last so the tab appears with its text already set.
                if (tabControl.SelectedItem != tabItemFinish)
                    tabControl.SelectedItem = tabItemFinish;
                }
            catch(Exception e)
            {
                Log.WriteError("button1_Click exception: " + e.ToString());
            }
        }
        /// <summary>
        /// Shows the Windows Forms folder picker, starting at the current path. Cancel keeps the
        /// old path; OK stores the new one and runs the folder checks again.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
//              set selected path to existing appPath
                dialog.SelectedPath = installationInfo.appPath;

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    installationInfo.appPath = dialog.SelectedPath;
                    SetTabControl3();
                }

                dialog.Dispose();
            }
            catch (Exception ex)
            {
                Log.WriteError("button1_Click exception: " + ex.ToString());
            }

        }

        /// <summary>
        /// Same as button1_Click, but for the documents folder.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
//              set selected path to existing filesPath
                dialog.SelectedPath = installationInfo.filesPath;

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    installationInfo.filesPath = dialog.SelectedPath;
                    SetTabControl3();
                }

                dialog.Dispose();
            }
            catch (Exception ex)
            {
                Log.WriteError("SelectFilesPath exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Next stays on this tab and refreshes the message while the mail client or the program is
        /// still running. The trial text set here is replaced with the free text by
        /// buttonInstall_Click.
        /// </summary>
        private void buttonNext1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String errString =  CheckOutlookAndVisioTaskLaunched();
                textCloseApps.Text = errString;
                if (errString  == "")
                {
                    tabControl.SelectedItem = tabItemInstallUpdate;
                    textLicence.Text = trialLicence;
                }
            }
            catch (Exception exc)
            {
                Log.WriteError("buttonNext1_Click ---->" + exc.ToString());
            }
        }

        private void buttonBack1_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// This button can only be pressed once the licence checkbox has enabled it.
        /// </summary>
        private void buttonNext2_Click(object sender, RoutedEventArgs e)
        {
            SetTabControl3();
        }

        private void buttonBack2_Click(object sender, RoutedEventArgs e)
        {
            tabControl.SelectedItem = tabItemInstallUpdate;
        }

        /// <summary>
        /// An update skips the confirmation tab and starts extraction at once. A fresh install
        /// needs all four folder flags before it moves to confirmation. The log path is switched to
        /// the program folder first, so later log lines are written there.
        /// </summary>
        private void buttonNext3_Click(object sender, RoutedEventArgs e)
        {
            if (installationInfo.isUpdate)
            {
                if (installationInfo.appPathFree && installationInfo.appPathAccess)
                {
                    Log.logPath = installationInfo.appPath + @"\";
                    Thread thread = new Thread(new ParameterizedThreadStart(startExtract));
                    thread.Start();
                    tabControl.SelectedItem = tabItem5;
                    // After 180000 ms = 180 s, validationTimerTimerProc interrupts the extraction
                    // thread unless alreadyExtracted is set.
                    extractValidationTimer = new Timer(validationTimerTimerProc, thread, 180000, Timeout.Infinite);
                }
            }
            else
            {
                if (installationInfo.appPathFree && 
                    installationInfo.appPathAccess &&
                    installationInfo.filesPathFree &&
                    installationInfo.filesPathAccess)
                {
                    Log.logPath = installationInfo.appPath + @"\VisioTask\";
                    SetTabControl4();
                }
                else
                {
                    String text = "I still can't use this folder. Will you, please, choose another one.";
                    if (!installationInfo.appPathFree || !installationInfo.appPathAccess)
                        textWarningAppPath.Text = text;
                    if (!installationInfo.filesPathFree || !installationInfo.filesPathAccess)
                        textWarningFilesPath.Text = text;
                }
            }

        }

        /// <summary>
        /// Update mode came here from the install/update choice, not from the licence tab.
        /// </summary>
        private void buttonBack3_Click(object sender, RoutedEventArgs e)
        {
            if (installationInfo.isUpdate)
                tabControl.SelectedItem = tabItemInstallUpdate;
            else
                tabControl.SelectedItem = tabItem2;
        }

        /// <summary>
        /// The timer state is the extraction thread. Once extraction has completed, nothing is
        /// done.
        /// </summary>
        private void validationTimerTimerProc(Object state)
        {
            try
            {
                if (installationInfo.alreadyExtracted)
                    return;
                Thread thread = (Thread)state;
                thread.Interrupt();
                this.Dispatcher.Invoke(new SimpleDelegate(delegate
                {
                    textExtractionProgress.Text = "Installation process failed. Please reboot your PC and try again.";
                    buttonBack5.Visibility = System.Windows.Visibility.Visible;
                }));
            }
            catch (Exception e)
            {
                Log.WriteError("validationTimerTimerProc ---> " + e.ToString());
            }
        }

        /// <summary>
        /// Resets the progress tab, hides Back while work runs, and starts extraction with the same
        /// 180-second check as the update path.
        /// </summary>
        private void buttonNext4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                textBlockProgressStatus.Text = "";
                textExtractionProgress.Text = "Please wait a minute, the application is being installed.";
                buttonBack5.Visibility = System.Windows.Visibility.Hidden;
                Thread thread = new Thread(new ParameterizedThreadStart(startExtract));
                thread.Start();
                tabControl.SelectedItem = tabItem5;
                extractValidationTimer = new Timer(validationTimerTimerProc, thread, 180000, Timeout.Infinite);
            }
            catch (Exception ex)
            {
                Log.WriteError("buttonNext4_Click ---> " + ex.ToString());
            }
        }

        private void buttonBack4_Click(object sender, RoutedEventArgs e)
        {
            SetTabControl3();
        }

        private void buttonNext5_Click(object sender, RoutedEventArgs e)
        {
            SetTabControlMailDownload(false);
        }

        private void buttonBack5_Click(object sender, RoutedEventArgs e)
        {
            SetTabControl4();
        }

        private void buttonNext6_Click(object sender, RoutedEventArgs e)
        {
        }

        private void buttonBack6_Click(object sender, RoutedEventArgs e)
        {
            tabControl.SelectedItem = tabItem5;
        }


                /// <summary>
                /// Reads key.txt from the installer's own folder. Prefixes are matched
                /// case-insensitively, but the value keeps the original text after the prefix,
                /// spaces included. For example, "licence key: AB12" gives " AB12". A later line
                /// with the same prefix replaces an earlier one. All three values must be non-empty
                /// for the load to count as successful.
                /// </summary>
                private Boolean LoadLicenceKeyFromFile()
        {
            try
            {
                String dirPath = System.IO.Path.GetDirectoryName(
                System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + "\\";
                String filePath = dirPath + "key.txt";
                if (File.Exists(filePath))
                {
                    String[] strings = File.ReadAllLines(filePath);
                    String prefixKey = "LICENCE KEY:";
                    String prefixEmail = "EMAIL:";
                    String prefixName = "REGISTERED TO:";
                    foreach (String line in strings)
                    {
                        if (line.ToUpper().StartsWith(prefixKey))
                            installationInfo.regKey = line.Substring(prefixKey.Length);
                        else if (line.ToUpper().StartsWith(prefixEmail))
                            installationInfo.regEmail = line.Substring(prefixEmail.Length);
                        else if (line.ToUpper().StartsWith(prefixName))
                            installationInfo.regName = line.Substring(prefixName.Length);
                    }    
                }
                installationInfo.regInfoLoaded = (installationInfo.regKey.Length > 0) &&
                    (installationInfo.regEmail.Length > 0) &&
                    (installationInfo.regName.Length > 0);
                return installationInfo.regInfoLoaded;
            }
            catch (Exception e)
            {                
                Log.WriteError("LoadLicenceKeyFromFile ----> " + e.ToString());
            }
            return false;
        }

                /// <summary>
                /// true hides the key, email and name fields and shows the hint about the key file;
                /// false does the reverse.
                /// </summary>
                void SetRegisterControlsVisisibility(Boolean fileNotReaded)
        {
            try
            {
                Visibility visFlag = fileNotReaded ? Visibility.Hidden : Visibility.Visible;
                Visibility visFlag2 = fileNotReaded ? Visibility.Visible : Visibility.Hidden;
                textRegisterCode.Visibility = visFlag;
                textRegisterEmail.Visibility = visFlag;
                textRegisteredTo.Visibility = visFlag;
                textBlockRegisteredTo.Visibility = visFlag;
                textBlockEmail.Visibility = visFlag;
                textBlockRegister.Visibility = visFlag;
                textCheckRegFile.Visibility = visFlag2;
            }
            catch (Exception e)
            {
                Log.WriteError("SetRegisterControlsVisisibility ----> " + e.ToString());
            }
        }

        /// <summary>
        /// Quotes one value for a Windows command line. Backslashes stay literal unless they come
        /// before a quote. Before an embedded quote they are doubled and one more is added to
        /// escape it. Trailing backslashes are doubled so the closing quote is not escaped.
        /// Examples: a"b becomes "a\"b", C:\dir\ becomes "C:\dir\\", and null becomes "".
        /// </summary>
        private static String QuoteArgument(String value, Boolean trim)
        {
            String text = value ?? "";
            if (trim)
                text = text.Trim();
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in text)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                quoted.Append(c);
                backslashes = 0;
            }
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        /// <summary>
        /// Runs the main program in registration mode with key, email and name. It reads the
        /// outcome from the same initialLoading.res file that the import uses. Key and email are
        /// trimmed and the name is not. The wait handle is signalled after the catch, so it is set
        /// whether or not an exception occurred.
        /// </summary>
        private void RegisterThreadProc(Object waitHandle)
        {
            try
            {
                this.Dispatcher.BeginInvoke(new SimpleDelegate(delegate
                {
                    this.Cursor = Cursors.Wait;
                }));
                ProcessStartInfo registerBase = new ProcessStartInfo(installationInfo.appPath + "\\VisioTask\\VisioTask.exe",
                    "--registerbase " + QuoteArgument(installationInfo.regKey, true) + " " + QuoteArgument(installationInfo.regEmail, true) + " " + QuoteArgument(installationInfo.regName, false));
                initialLoadingProcess = new Process();
                initialLoadingProcess.StartInfo = registerBase;
                initialLoadingProcess.Start();
                initialLoadingProcess.WaitForExit();

                this.Dispatcher.Invoke(new SimpleDelegate(delegate
                {
                    this.Cursor = Cursors.Arrow;
                }));
                XmlReader registeringResult = XmlReader.Create(installationInfo.appPath + @"\VisioTask\initialLoading.res");
                
                if (registeringResult != null)
                {
                    registeringResult.ReadToDescendant("result");
                    String result = registeringResult.ReadElementString("result");
                    registeringResult.Close();
                    int intResult = 0;
                    this.Dispatcher.Invoke(new SimpleDelegate(delegate
                    {
                        buttonNext7.IsEnabled = true;
                        buttonBack7.IsEnabled = true;
                        // Only codes 100 and 116 set registrationSucceded. Every other code leaves
                        // the user on this tab to try again.
                        if (int.TryParse(result, out intResult))
                        {
                        // Successful registration
                        // 100 - Full licence is installed
                        // 116 - New collaborator licence is installed
                            if ((intResult == 100) || (intResult == 116))
                            {
                                registrationSucceded = true;
                                textRegistrationError.Text = "Your registration is successfull. Thank you for using VisioTask! We will do our best to make you happy user.";
                                textRegistrationError.Foreground = new SolidColorBrush(
                                    Color.FromRgb((byte)0, (byte)0, (byte)0));
                                textRegisterCode.IsEnabled = false;
                                textRegisterEmail.IsEnabled = false;
                                buttonBack7.Visibility = System.Windows.Visibility.Hidden;
                                buttonNext7.Content = "Next";
                            }
                        // Failed registration
                        // 103 - Key does not correspond to the definition
                            else if (intResult == 103)
                            {
                                textRegistrationError.Text = "Key does not seem to be correct. Can you, please, ensure that you saved key.txt file your received from us in folder from where you launched installer. If problem persist, please contact us at info@mimetia.com. Thank you.";
                            }
                        // Failed registration
                        // 104 - Key has expired
                            else if (intResult == 104)
                            {
                                textRegistrationError.Text = "Key does not seem to be correct. Can you, please, ensure that you saved key.txt file your received from us in folder from where you launched installer. If problem persist, please contact us at info@mimetia.com. Thank you.";
                            }
                        // Failed registration  
                        // 105 - Key was used too many times
                            else if (intResult == 105)
                            {
                                textRegistrationError.Text = "Ouch! This key was used too many times. If you purchased this key from us, possibly, it was stolen and misused. Please contact us at info@mimetia.com and we will help you with the issue. Alternativly, please use another key or launch trial version for now. Thank you.";
                            }
                        // Failed registration
                        // any other code - Other error in function
                            else
                            {
                                textRegistrationError.Text = "Oops. Unknown error occured. Can you, please, ensure that you saved key.txt file received from us in the folder where you launched installer from. If problem persist, please contact us at info@mimetia.com. Thank you.";
                            }
                        }
                    }));    
                }                
            }
            catch (Exception e)
            {                
                Log.WriteError("RegisterThreadProc ----> " + e.ToString());
            }

         // send event to caller function
             if (waitHandle != null)
            {
                ManualResetEvent mrs = (ManualResetEvent)waitHandle;
                mrs.Set();
            }
        }

        /// <summary>
        /// If no key has been accepted yet, one click loads key.txt, fills the boxes and starts
        /// registration. Once registration has succeeded, the next click moves on to the mail
        /// import. The text boxes only gate the call when empty; the values actually passed come
        /// from installationInfo.
        /// </summary>
        private void buttonNext7_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!registrationSucceded)
                {
                    if (LoadLicenceKeyFromFile())
                    {
                        textRegistrationError.Text = "";
                        textRegisterCode.Text = installationInfo.regKey;
                        textRegisterEmail.Text = installationInfo.regEmail;
                        textRegisteredTo.Text = installationInfo.regName;
                        SetRegisterControlsVisisibility(false);
                    }
                    else
                    {
                        textRegistrationError.Text = "I was unable to find key in the installer folder. Can you, please, ensure that you saved key.txt file your received from us in folder where you launched installer from. If problem persist, please contact us at info@mimetia.com. Thank you.";
                        return;
                    }
                }

                if (registrationSucceded)
                {
                    SetTabControlMailDownload(true);
                    return;
                }
                String regCode = textRegisterCode.Text;
                String regEmail = textRegisterEmail.Text;
                if (regCode == "")
                    return;
                if (regEmail == "")
                    return;
                ManualResetEvent resetEvent = new ManualResetEvent(false);
                // Disabled until RegisterThreadProc enables them again on the UI thread.
                buttonNext7.IsEnabled = false;
                buttonBack7.IsEnabled = false;
                ThreadPool.QueueUserWorkItem(RegisterThreadProc, resetEvent);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The first click starts the import thread and the first check, 60 s later. Both buttons
        /// stay disabled until the thread or the timer enables them. After the import has ended,
        /// the click goes to the finish tab that matches the result.
        /// </summary>
        private void buttonNext8_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!installationInfo.initialMailLoaded)
                {
                    buttonNext8.IsEnabled = false;
                    buttonBack8.IsEnabled = false;
                    Log.Write("Start mail downloading");
                    initialLoadingThread = new Thread(new ParameterizedThreadStart(InitialLoadingThreadProc));
                    initialLoadingThread.Start();
                    SetTabControlMailDownload(false);
                    initialLodingValidationTimer = new Timer(InitialLoadingValidationTimerProc, initialLoadingThread, 60000, Timeout.Infinite);
                }
                else
                {
                    SetTabControlFinish(installationInfo.initialMailLoadingFailed?
                        FinishTabMode.installedButMailNotLoaded : FinishTabMode.ok);
                }
            }
            catch (Exception ex)
            {
                Log.WriteError("buttonNext8_Click ----> " + ex.ToString());
            }
        }

        private void buttonBack8_Click(object sender, RoutedEventArgs e)
        {

        }

        private void buttonTrial_Click(object sender, RoutedEventArgs e)
        {
            SetTabControlMailDownload(false);
        }

        private void buttonRegistered_Click(object sender, RoutedEventArgs e)
        {
            SetTabControlRegister();
        }

        /// <summary>
        /// Clears the loaded key data so the file is read again on the next visit to the
        /// registration tab.
        /// </summary>
        private void buttonBack7_Click(object sender, RoutedEventArgs e)
        {
            SetRegisterControlsVisisibility(true);
            installationInfo.regEmail = "";
            installationInfo.regKey = "";
            installationInfo.regName = "";
            installationInfo.regInfoLoaded = false;
            SetTabControl6();
        }

        private void buttonBack9_Click(object sender, RoutedEventArgs e)
        {
            tabControl.SelectedItem = previousTabItem;
        }

        private void buttonNext9_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// An update installs into appPath itself, so the executable is not under the "\VisioTask"
        /// subfolder.
        /// </summary>
        private void buttonRunApplication_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                String executableToRun = installationInfo.appPath + "\\VisioTask\\VisioTask.exe";
                if (installationInfo.isUpdate)
                    executableToRun = installationInfo.appPath + "\\VisioTask.exe";

                var processInfo = new ProcessStartInfo(executableToRun, "");
                var process = new Process();
                process.StartInfo = processInfo;
                process.Start();
               Close();
            }
            catch (Exception ex)
            {
                Log.WriteError("buttonRunApplication_Click exception: " + ex.ToString());
            }

        }

        /// <summary>
        /// Toggles instead of reading IsChecked. Button and checkbox stay in step only if they
        /// start in matching states.
        /// </summary>
        private void checkAgree_Click(object sender, RoutedEventArgs e)
        {
           buttonNext2.IsEnabled = !buttonNext2.IsEnabled;
        }


        /// <summary>
        /// Resets appPath to Documents, because choosing update first would have added "\VisioTask"
        /// to it. The free licence text replaces the trial text set on the first tab.
        /// </summary>
        private void buttonInstall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                installationInfo.appPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                installationInfo.isUpdate = false;

                    tabControl.SelectedItem = tabItem2;
                    textLicence.Text = freeLicence;
            }
            catch (Exception exc)
            {
                Log.WriteError("buttonNext1_Click ---->" + exc.ToString());
            }            
        }

        /// <summary>
        /// In update mode appPath is the existing program folder itself, and the licence tab is
        /// skipped.
        /// </summary>
        private void buttonUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                installationInfo.isUpdate = true;
                installationInfo.appPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\VisioTask";

                SetTabControl3();
            }
            catch (Exception exc)
            {
                Log.WriteError("buttonNext1_Click ---->" + exc.ToString());
            }            
        }

        private void buttonBackInstallUpdate_Click(object sender, RoutedEventArgs e)
        {
            tabControl.SelectedItem = tabItem1;
        }

        /// <summary>
        /// Both licence texts are made of this shared head and the tail below, with a different
        /// middle paragraph. They are joined at compile time as constants.
        /// </summary>
        private const String licenceHead =
            "Your Agreement to this License\n\n" +
            "This License only applies to the executable code for the English-language version of any edition of VisioTask software and any accompanying distributable files, data and materials (\"VisioTask\"). You should carefully read the following terms and conditions before using, installing, copying, or distributing VisioTask. Unless otherwise agreed in a writing signed by an authorized representative of MimeTia, LLC (\"MimeTia\"), your use, installation, copying, or distribution of VisioTask indicates your acceptance of this agreement (\"License\"). You understand and agree that the terms and conditions of this License are the only terms and conditions applicable to your purchase of this License or use of VisioTask and any additional or different terms specified, referenced, and/or incorporated by any document provided by you or on your behalf are hereby rejected by MimeTia.\n\n" +
            "Please read the license terms below. If you do not agree to all of the terms and conditions of this License, then do not use, install, copy, or distribute VisioTask. \n\n" +
            "The terms and conditions of this License describe the permitted use and user(s) of each copy for which you have paid a license fee or acquired by purchasing qualifying hardware (\"Licensed Copy\") of VisioTask. ";

        private const String licenceTail =
            "Scope of License\n\n" +
            "Subject to the terms of this License, MimeTia grants to you, for each Licensed Copy, a limited, non-exclusive, non-transferable, royalty-free, license to install and use VisioTask, solely for your personal or internal business purposes.\n\n" +
            "If you have received a VisioTask OEM License you are deemed to have a single Licensed Copy of VisioTask and you have the right to install and use a single copy of VisioTask on the hardware with which you received VisioTask. If you have paid for a VisioTask single-user license and received a valid Registration Code, you are deemed to have a single Licensed Copy of VisioTask and you have the right to install and use a single copy of VisioTask on one computer or workstation for non-simultaneous use by one or more persons and install a second copy of VisioTask on another computer or workstation for the exclusive use of the person who is the primary user of the first copy of VisioTask. If you have paid for a multi-user license and received a valid Registration File or Code, you or your organization are deemed to have acquired the number of Licensed Copies as indicated in the documents issued by MimeTia and you have the right to install or access a copy of your licensed version of VisioTask on multiple computers up to the number of Licensed Copies that you have acquired.\n\n" +
            "You may not give, transfer or sell copies of VisioTask to your customer(s), or any third party, in whole or in part, nor include copies of VisioTask, in whole or in part, in, or with, products you sell.\n\n" +
            "Each Licensed Copy may be accessed through a network, provided that you have purchased a Licensed Copy for each workstation that will access VisioTask through the network. For instance, if 9 different workstations will access VisioTask on the network, you must purchase 9 Licensed Copies of VisioTask, regardless of whether the 8 workstations will access VisioTask at different times, or concurrently.\n\n" +
            "If you have purchased a Multi-User Standard License, you are responsible for duplicating and distributing VisioTask for use in accordance with the terms of this License, and for monitoring the number of copies of VisioTask installed and used by your organization and you agree that upon request from MimeTia or MimeTia authorized representative, you will within thirty (30) days fully document and certify the number of copies of VisioTask you have installed. Under a Multi-User License, you may install VisioTask only on computers operated by, or on behalf of, your organization. Subject to United States export restrictions referenced below, other applicable laws and regulations, including the laws of countries other than the United States of America, and the other limitations set forth in this License, you may install and access Licensed Copies of VisioTask on computers located anywhere in the world. \n\n" +
            "All rights of any kind in VisioTask which are not expressly granted in this License are entirely and exclusively reserved to and by MimeTia. VisioTask is protected by the United States copyright laws and other applicable national and international laws and treaties.\n\n" +
            "You may use, install and distribute VisioTask solely as expressly provided in this License. You may not rent, lease, loan, sublicense, modify, translate, reverse engineer, decompile, disassemble, or create derivative works based on, VisioTask, in whole or in part, nor permit anyone else to do so. You may not make access to VisioTask available to others in connection with a service bureau, application service provider, or similar business, nor permit anyone else to do so. The license granted hereunder includes no rights in or to the source code version of VisioTask.\n\n" +
            "Warranty Disclaimers and Liability Limitations\n\n" +
            "VisioTask, and any and all accompanying software, files, data and materials, are distributed and provided \"AS IS\" and with no warranties of any kind, whether express or implied, including, without limitation, any warranty of merchantability or fitness for a particular purpose. Neither MimeTia nor any of its affiliates or licensors warrant, guarantee, or make any representations regarding the use of, or the results of the use of, VisioTask. Neither MimeTia nor any of its affiliates or licensors warrants that the operation of VisioTask will be uninterrupted or error-free, or that the use of any passwords and/or encryption features will be effective in preventing the unintentional disclosure of information contained in any file. You acknowledge that good data processing procedure dictates that any program, including VisioTask, must be thoroughly tested with non-critical data before there is any reliance on it, and you hereby assume the entire risk of all use of the copies of VisioTask covered by this License. This disclaimer of warranty constitutes an essential part of this License.\n\n" +
            "Except to the extent expressly prohibited by applicable statutes, MimeTia, its affiliates or licensors shall not be liable for any damage or financial loss arising out of the use of, or inability to use, VisioTask. Any liability of MimeTia, its affiliates or licensors will be limited exclusively to refund of any license or registration fee paid to MimeTia. Except to the extent expressly prohibited by applicable statutes, in no event shall MimeTia, or its principals, shareholders, officers, employees, affiliates, licensors, contractors, subsidiaries, or parent organizations, be liable for any direct, indirect, incidental, consequential, special, or punitive damages whatsoever relating to the use of VisioTask, or to your relationship with, MimeTia, its affiliates or licensors (including, without limitation, loss or disclosure of data or information, loss of profit, revenue, business opportunity or business advantage, or business interruption), whether based upon a claim or action of contract, warranty, negligence, strict liability, contribution, indemnity, or any other legal theory or cause of action, even if advised of the possibility of such damages.\n\n" +
            "In addition, in no event does MimeTia authorize you or anyone else to use VisioTask in applications or systems where VisioTask's failure to perform can reasonably be expected to result in a significant physical injury, or in loss of property, or loss of life. Any such use is entirely at your own risk, and you agree to hold MimeTia, its affiliates or licensors harmless from any and all claims or losses relating to such unauthorized use.\n\n" +
            "U.S. Government End Users\n\n" +
            "VisioTask is a \"commercial item\" as that term is defined at 48 C.F.R. 2.101. Consistent with 48 C.F.R. 12.212 and 48 C.F.R. 227.7202-1 through 227.7202-4, all U.S. Government end users acquire VisioTask and any related documentation with only those rights set forth in this License.\n\n" +
            "Export Restrictions\n\n" +
            "VisioTask is subject to certain export restrictions of the United States Government. If you are (a) in a country to which export from the United States is restricted for anti-terrorism reasons, or a national of any such country, wherever located, (b) in a country to which the United States has embargoed or restricted the export of goods or services, or a national of any such country, wherever located, or (c) a person or entity who has been prohibited from participating in United States export transactions by any agency of the United States Government, then you may not install, download, access, use, or license VisioTask. By accepting this License, you warrant and represent to MimeTia that (1) you do not match the criteria set forth in (a), (b), or (c) above, (2) that you will not export or re-export VisioTask to any country, person, or entity subject to U.S. export restrictions, including those persons and entities that match the criteria set forth in (a), (b), or (c) above, and (3) that neither the United States Bureau of Industry and Security, nor any other U.S. federal agency, has suspended, revoked, or denied your export privileges.\n\n" +
            "General\n\n" +
            "VisioTask, including, without limitation, the information included in its accompanying distributable files, data and materials and any activation code and registration code files or information, and the know-how embodied in VisioTask, is confidential and trade secret information (the \"Proprietary Information\") that is proprietary to and solely owned or licensed by MimeTia, together with all related copyrights and trademarks relating thereto. You agree to maintain the Proprietary Information in strictest confidence for the benefit of MimeTia and its licensors. You shall not sell, license, publish, display, distribute, disclose, or otherwise make available or allow to be made available the Proprietary Information, including, without limitation, any activation codes, registration codes, or registration files, to any third party nor use such Proprietary Information except as authorized by this License. The obligations under this paragraph shall survive any termination or cancellation of the License.\n\n" +
            "This License is the complete statement of the agreement between the parties on the subject matter, and merges and supersedes all other or prior understandings, purchase orders, agreements, and arrangements.\n\n" +
            "You may not assign, sublicense, subcontract, or otherwise transfer any of your rights or obligations or delegate any of your duties under this License, in whole or in part, without the prior written consent of MimeTia. Notwithstanding anything to the contrary, any assignment of this License or any rights or obligations hereunder is contingent upon the intended assignee agreeing to be bound by the terms of this License and all responsibilities and obligations of the assignor hereunder.\n\n" +
            "This License shall be governed by the laws of the State of Nevada, without regard to Nevada choice-of-law rules. Exclusive jurisdiction and venue for all matters relating to this License shall be in courts and fora located in the State of Nevada, and you consent to such jurisdiction and venue.\n\n" +
            "There are no third-party beneficiaries of any promises, obligations, or representations made by MimeTia herein.\n\n" +
            "Any waiver by MimeTia of any violation of this License by you shall not constitute, nor contribute to, a waiver by MimeTia of any other or future violation by you of the same provision, or any other provision, of this License.\n\n" +
            "If any part of this License or the application thereof to any person or circumstance is for any reason held invalid or unenforceable, it shall be deemed severable, and the validity of the remainder of this License, or the applications of such provision to other persons or circumstances, shall not be affected thereby.\n\n";

        private const String trialLicence = licenceHead +
            "In event you downloaded and installed trial version of VisioTask you are permitted to use it for period of 30 days from date of installation without subject of license fee. In event you downloaded and installed trial version of VisioTask you are permitted to use for period of 30 days from date of installation without subject of license fee. All statements of License are fully applicable to trial versions. \n\n" +
            licenceTail;

        private const String freeLicence = licenceHead +
            "In case you downloaded and installed BETA or FREE version of VisioTask you are permitted to use it without subject of license fee. All statements of the License are applicable in full to BETA or FREE versions. \n\n" +
            licenceTail;
    }
}
