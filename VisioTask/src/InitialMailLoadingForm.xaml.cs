using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VisioTask
{
    /// <summary>
    /// Interaction logic for InitialMailLoadingForm.xaml
    /// </summary>
    public partial class InitialMailLoadingForm : Window
    {
        public String formCaption { get { return _formCaption; } 
                                    set { _formCaption = value; } }
        String _formCaption = "Intial downloading";
        InitialMailLoading initialLoading;

        public InitialMailLoadingForm()
        {
            InitializeComponent();
       }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();    
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Grid_MouseDown");

            }
            
        }

        /// <summary>
        /// Called by the receiver, possibly off the UI thread, so Dispatcher.Invoke runs the update
        /// on the window's thread, where WPF controls may be touched. The total becomes the bar's
        /// maximum so later progress values fill it in proportion.
        /// </summary>
        public void OnReceivingStart(int allMessageCount)
        {
            try
            {
                this.Dispatcher.Invoke(new SimpleDelegate(delegate()
                {
                    progressBar1.Maximum = allMessageCount;
                }));
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "OnReceivingStart");

            }
        }

        /// <summary>
        /// The count sets an absolute position, not an increment, so it should stay between zero
        /// and the maximum set at start.
        /// </summary>
        public void OnReceivingProgress(int _progressCount)
        {
            try
            {
                this.Dispatcher.Invoke(new SimpleDelegate(delegate()
                {
                    progressBar1.Value = _progressCount;
                }));
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "OnReceivingProgress");

            }
        }

        /// <summary>
        /// Hides the bar and closes the window on the UI thread. Closing runs Window_Closing, which
        /// detaches these handlers. The status argument is not inspected.
        /// </summary>
        public void OnReceivingEnd(ErrCodesConst initialStatus)
        {
            try
            {
                this.Dispatcher.Invoke(new SimpleDelegate(delegate()
                {
                    progressBar1.Visibility = System.Windows.Visibility.Hidden;
                    this.Close();
                }));
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "OnReceivingEnd");
            }
        }

        /// <summary>
        /// Call this after construction and before receiving starts, or the start and progress
        /// notifications are missed. Each call subscribes the handlers again.
        /// </summary>
        public void InitializeCallbacks(InitialMailLoading _initialLoading)
        {
            try
            {
                this.initialLoading = _initialLoading;

                initialLoading.mailManager.receiver.OnReceivingStart += new MailReceiveStartingCallBack(OnReceivingStart);
                initialLoading.mailManager.receiver.OnReceivingProgress += new MailReceiveProgressCallback(OnReceivingProgress);
                initialLoading.mailManager.receiver.OnReceivingEnd += new MailReceiveEndCallback(OnReceivingEnd);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "InitializeCallbacks");
            }
        }

        /// <summary>
        /// Removing new delegates with the same target and method detaches the ones added in
        /// InitializeCallbacks. Without this, the receiver keeps the closed window reachable and
        /// keeps calling into it.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (initialLoading != null && initialLoading.mailManager != null)
            {
                initialLoading.mailManager.receiver.OnReceivingStart -= new MailReceiveStartingCallBack(OnReceivingStart);
                initialLoading.mailManager.receiver.OnReceivingProgress -= new MailReceiveProgressCallback(OnReceivingProgress);
                initialLoading.mailManager.receiver.OnReceivingEnd -= new MailReceiveEndCallback(OnReceivingEnd);
            }
        }
    }
}
