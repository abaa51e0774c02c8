using System;
using System.Windows;
using System.Windows.Threading;
using Mimetia.VisioTask.OutlookInterop;
using System.Linq;
using NLog;
using System.Data.SQLite;

namespace VisioTask
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Loghere

        private readonly Logger _logger = LogManager.GetLogger("VisioTask.App");
        #endregion

        public App()
        {
            _logger.Info("Запуск приложения");
            // Unhandled exceptions - last opportunity to catch them (for logging):
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            // проверка запуск на дубликат App
            _logger.Info("Проверяем, не запущенно ли уже экземпляр VT.");
            var currentProc = System.Diagnostics.Process.GetCurrentProcess();
            var currentMainModuleName = currentProc.MainModule.FileName.ToUpper();
            var countInstances = 0;
            
            System.Diagnostics.Process[] AllProcs = System.Diagnostics.Process.GetProcessesByName(currentProc.ProcessName);
            foreach (System.Diagnostics.Process p in AllProcs)
            {
                // The current process is in the list too, so one match is normal. Only the same
                // executable path counts, compared case-insensitively; a copy started from another
                // folder does not.
                if (p.MainModule.FileName.ToUpper() == currentMainModuleName)
                {
                    // Считаем кол-во таких процессов:
                    countInstances++;
                }
            }
            // A count above one means another copy of this exe is already running.
            if (countInstances > 1)
            {
                _logger.Info("Экземпляр VT уже работает.");
                MessageBox.Show("Oops! :) VisioTask has been already launched and should not be duplicated. Please switch to opened VisioTask or restart your PC and launch again.", 
                    "", 
                    MessageBoxButton.OK, 
                    MessageBoxImage.Hand);
                _logger.Debug("Закрываем приложение.");
                // Если нашлись повторы:
                isDuplicate = true;
                this.Shutdown();
                return;
            }
            

            #region Handling unhandled exceptions

            InitializeErrorHandling();

            #endregion

            // Обработка запуска KA:
            _logger.Debug("Проверка запуска по ключу");
            string[] args = Environment.GetCommandLineArgs();
            // GetCommandLineArgs puts the exe path at index 0, so the launch option is at index 1.
            if ((args.Count() > 1) && (args[1] == "--registerbase"))
            {
                _logger.Info("Запуск в режиме регистрации базы");

                GlobalParams.appMode = LaunchMode.modeAppRegistration;

                // The installer passes the licence key, the user's e-mail and the user's name.
                string dbpath = args[2].Trim();
                // This mode needs three values after the option: key, e-mail and name. With
                // fewer, this throws IndexOutOfRangeException.
                string login = args[3].Trim();
                string dep = args[4].Trim();

                // Работа КА:
                SystemManagement.InstallerRegisterBase(dbpath, login, dep);

                // Чтобы успели записаться события в очередь kaMode
                DBQueryQueue.FinalizeQueue();

                // Завершаем работу после окончания процедуры0
                this.Shutdown();
                // Здесь программа закрывается, т.к. нет главного окна
                return;
            }

            if ((args.Count() > 1) && (args[1] == "--initialloading"))
            {
                _logger.Info("Запуск в режиме загрузки писем");
                GlobalParams.appMode = LaunchMode.modeInitialMailLoading;

                InitialMailLoadingForm initialmailloadingform = new InitialMailLoadingForm();
                // Top below centres the form vertically, then moves it 80 down. For example, a
                // 1080 screen and a 200-high form give (1080 - 200) / 2 + 80 = 520.
                InitialMailLoading initialmailloading = new InitialMailLoading();
                //Перемещение ближе к нижней части экрана
                initialmailloadingform.Top = (System.Windows.SystemParameters.PrimaryScreenHeight - initialmailloadingform.Height) / 2 + 80;
                initialmailloadingform.Left = (System.Windows.SystemParameters.PrimaryScreenWidth - initialmailloadingform.Width) / 2;
                // The callbacks are attached before loading starts, so a fast first receive still
                // reaches the form. The window is shown only if loading started. Close and Dispose
                // run in both cases.
                initialmailloadingform.InitializeCallbacks(initialmailloading);
                if (initialmailloading.StartInitialLoading(null))
                {
                    initialmailloadingform.ShowDialog();
                }
                initialmailloadingform.Close();
                initialmailloading.Dispose();
                
                this.Shutdown();
                return;
            }
            // Дальше стандартный режим запуска пользователя VT с его окном

            if (args.Count() <= 1)
            {
                _logger.Debug("Приложение запущенно без ключей");
            }
        }

        /// <summary>
        /// Only logs. Handled stays false, so WPF still ends the application after this.
        /// </summary>
        void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            _logger.Error(e.Exception);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // A second copy and the installer's modes ended in the constructor and have no main
            // window.
            if (isDuplicate || GlobalParams.appMode != LaunchMode.modeNormal)
                StartupUri = null;
        }

        private bool isDuplicate;

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            UninitializeErrorHandling();
        }

        #region Handling unhandled exceptions

        private void InitializeErrorHandling()
        {
            _logger.Debug("Инициализируем обработку ошибок");
            // The handler is opened before it is passed to the interop layer and to Eh, so both
            // receive an open handler.
            m_applicationErrorHandler = new ApplicationErrorHandler();
            m_applicationErrorHandler.Open();
            MimetiaVisioTaskOutlookInteropErrorHandling.Initialize(m_applicationErrorHandler);
            Eh.SetErrorHandler(m_applicationErrorHandler);
        }

        private void UninitializeErrorHandling()
        {
            // Guard for an exit where InitializeErrorHandling never ran.
            if (m_applicationErrorHandler != null)
            {
                m_applicationErrorHandler.Close();
            }
        }

        private ApplicationErrorHandler m_applicationErrorHandler;

        #endregion

        #region Application initialization and uninitialization

        #region Public interface

        /// <summary>
        /// Expects App.Current to be this App. OutlookMgr stays null until this runs.
        /// </summary>
        public static void Initialize()
        {
            (App.Current as App).MyInitialize();
        }

        public static void Uninitialize()
        {
            (App.Current as App).MyUninitialize();
        }

        #endregion

        private void MyInitialize()
        {
            m_outlookManager = new OutlookManager();
            m_outlookManager.Start();
        }

        private void MyUninitialize()
        {
            // Must follow Initialize, otherwise m_outlookManager is null.
            m_outlookManager.Stop();
        }

        private OutlookManager m_outlookManager;

        public static OutlookManager OutlookMgr
        {
            get { return (App.Current as App).m_outlookManager; }
        }
        #endregion



    }

    public class ReplaceAttachmentInfo
    {
        /// <summary>
        /// Starts at -1, which is neither of the two values listed.
        /// </summary>
        public int answer = -1; //1 - replace
                                //0 - keep Both
        public FileLinkData replaceFileLinkData;//existing attachment
        public MailData replaceMailItem;//existing mail
        public MailGroupData replaceGroupData;//existing groupData
    }
}
