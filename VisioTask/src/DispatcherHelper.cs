using System;
using System.Windows.Threading;

namespace VisioTask
{
    public class DispatcherHelper
    {
        private static readonly DispatcherOperationCallback exitFrameCallback = new DispatcherOperationCallback(ExitFrame);

        /// <summary>
        /// Runs a nested dispatcher loop until everything queued above ApplicationIdle priority has
        /// been processed, then returns to the caller.
        /// </summary>
        public static void WaitForPriority()
        {
            try
            {
                DispatcherFrame frame = new DispatcherFrame();
                DispatcherOperation dispatcherOperation = Dispatcher.CurrentDispatcher.BeginInvoke
                    (DispatcherPriority.ApplicationIdle, exitFrameCallback, frame);
                Dispatcher.PushFrame(frame);
                if (dispatcherOperation.Status != DispatcherOperationStatus.Completed)
                {
                    // If the frame ended some other way, the queued callback is aborted so it
                    // cannot run later.
                    dispatcherOperation.Abort();
                }
            }
            catch (Exception e) { ExceptionHandler.HandleException(e, "WaitForPriority", true); }
        }

        private static object ExitFrame(object state)
        {
            try
            {
                DispatcherFrame frame = state as DispatcherFrame;
                frame.Continue = false;
            }
            catch (Exception e) { ExceptionHandler.HandleException(e, "ExitFrame", true); }
            return null;
        }
    }
}
