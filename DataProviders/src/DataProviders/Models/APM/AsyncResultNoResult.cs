using System;
using System.Threading;

namespace DataProviders.Models.APM
{
    /// <summary>
    /// IAsyncResult for an asynchronous operation with no return value. The operation calls
    /// SetAsCompleted once; EndInvoke waits for that and rethrows the operation's exception.
    /// </summary>
    public class AsyncResultNoResult : IAsyncResult
    {
        private const int StatePending = 0;
        private const int StateCompletedSynchronously = 1;
        private const int StateCompletedAsynchronously = 2;

        private readonly AsyncCallback m_asyncCallback;
        private readonly Object m_asyncState;
        private int m_completedState = StatePending;
        private ManualResetEvent m_asyncWaitHandle;
        private Exception m_exception;

        public AsyncResultNoResult(AsyncCallback asyncCallback, Object state)
        {
            m_asyncCallback = asyncCallback;
            m_asyncState = state;
        }

        public void SetAsCompleted(Exception exception, Boolean completedSynchronously)
        {
            // The exception is stored before the state changes, so a thread that sees the
            // completed state also sees it.
            m_exception = exception;
            // Exchange lets exactly one caller move the state out of StatePending, and any later
            // call throws.
            int prevState = Interlocked.Exchange(ref m_completedState,
                completedSynchronously ? StateCompletedSynchronously : StateCompletedAsynchronously);
            if (prevState != StatePending)
            {
                throw new InvalidOperationException("You can set a result only once");
            }

            // The event exists only if AsyncWaitHandle was read. The getter covers a handle
            // created after this check.
            if (m_asyncWaitHandle != null)
            {
                m_asyncWaitHandle.Set();
            }

            if (m_asyncCallback != null)
            {
                // The callback runs on the completing thread, after the state and the event are
                // set.
                m_asyncCallback(this);
            }
        }

        public void EndInvoke()
        {
            if (!IsCompleted)
            {
                // Reading AsyncWaitHandle creates the event if needed. It is closed and dropped
                // once the wait returns.
                AsyncWaitHandle.WaitOne();
                AsyncWaitHandle.Close();
                m_asyncWaitHandle = null;
            }

            if (m_exception != null)
            {
                throw m_exception;
            }
        }

        public Object AsyncState
        {
            get { return m_asyncState; }
        }

        public Boolean CompletedSynchronously
        {
            get { return Volatile.Read(ref m_completedState) == StateCompletedSynchronously; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (m_asyncWaitHandle == null)
                {
                    Boolean done = IsCompleted;
                    var mre = new ManualResetEvent(done);
                    // Only one event is published. A thread that loses the race closes its own
                    // copy.
                    if (Interlocked.CompareExchange(ref m_asyncWaitHandle, mre, null) != null)
                    {
                        mre.Close();
                    }
                    else if (!done && IsCompleted)
                    {
                        // The operation finished between reading done and publishing the event,
                        // and SetAsCompleted may have seen no handle, so the event is set here.
                        m_asyncWaitHandle.Set();
                    }
                }
                return m_asyncWaitHandle;
            }
        }

        public Boolean IsCompleted
        {
            get { return Volatile.Read(ref m_completedState) != StatePending; }
        }
    }
}
