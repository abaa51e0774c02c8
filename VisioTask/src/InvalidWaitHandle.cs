using System.Threading;

namespace VisioTask
{
    /// <summary>
    /// A handle that nobody waits on, handed to Timer.Dispose(WaitHandle) so that Dispose returns at
    /// once; the timer signals it when a callback that is still running has finished.
    /// </summary>
    public class InvalidWaitHandle : WaitHandle
    {
        public InvalidWaitHandle()
        {
            SafeWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset).SafeWaitHandle;
        }
    }
}
