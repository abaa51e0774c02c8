namespace VisioTask
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using VtExtensions;

    /// <summary>
    /// Логика взаимодействия для WaitMessageForm.xaml
    /// </summary>
    public partial class WaitMessageForm : Window
    {
        #region Поля
        /// <summary>
        /// Счетчик точек прогрессбара
        /// </summary>
        public int progressCount = 0;
        /// <summary>
        /// Сообщение в бусиформе
        /// </summary>
        public string busyString = "";
        /// <summary>
        /// Уже открытая бусиформа
        /// </summary>
        public static WaitMessageForm busyForm;
        /// <summary>
        /// Таймер, дописывающий точки к сообщению
        /// </summary>
        private System.Threading.Timer progressTimer;
        #endregion

        #region Конструкторы
        /// <summary>
        /// Конструктор с текстом сообщения
        /// </summary>
        public WaitMessageForm(string _stringBusy)
        {
                // Kept apart from the text block so every tick rebuilds from the bare message
                // instead of appending dots to dots already shown.
                busyString = _stringBusy;
                InitializeComponent();
                textBusy.Text = busyString;
                // Without an owner, CenterOwner has nothing to center on, and the form is not kept
                // in front of the main window.
                if (MainWindow.mainWnd != null)
                {
                    this.Owner = MainWindow.mainWnd;
                }
                // Only the most recently constructed form is tracked; a second form replaces the
                // reference.
                busyForm = this;
            
        }
        #endregion

        # region Методы событий интерфейса

        /// <summary>
        /// Обработчик нажатия мыши на форме
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Обработчик таймера, дописывающий точки к сообщению
        /// </summary>
        /// <param name="state"></param>
        private void OnProgressTimerProc(Object state)
        {
            try
            {
                // The counter cycles 1, 2, 3, 1; it starts at 0, so the first tick shows one dot.
                // For "Saving": "Saving.", "Saving..", "Saving...", "Saving.".
                progressCount += 1;
                if (progressCount > 3)
                    progressCount = 1;
                var progressText = busyString;
                switch (progressCount)
                {
                    case 1:
                        progressText += ".";
                        break;
                    case 2:
                        progressText += "..";
                        break;
                    case 3:
                        progressText += "...";
                        break;
                }
                // The text block may only be touched on the window's dispatcher thread, so the
                // update is queued there rather than set from the calling thread.
                SimpleDelegate d = delegate()
                {
                    textBusy.Text = progressText;
                };
                this.Dispatcher.BeginInvoke(d);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "OnProgressTimerProc", true);
            }
        }

        /// <summary>
        /// Обработчик события загрузки
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            progressTimer = new System.Threading.Timer(OnProgressTimerProc, null, 500, 500);
        }

        /// <summary>
        /// Обработчик закрытия формы
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Clearing the static reference stops callers from reaching a form that is
                // closing.
                busyForm = null;
                if (progressTimer != null)
                {
                    progressTimer.Dispose();
                    progressTimer = null;
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "Window_Closing", true);
            }
        }

        #endregion
    }
}
