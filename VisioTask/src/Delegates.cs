using System.Collections.Generic;

namespace VisioTask
{
    public delegate void SimpleDelegate();
    public delegate void SimpleCallback();
    public delegate void SingleParamCallback(object param);

    /// <summary>
    /// FileInfoDataSQLiteCoder.DeleteCallback has this shape: one object parameter, which it
    /// type-checks itself.
    /// </summary>
    public delegate void DBQueryQueueCallback(object callbackParams);
    public delegate void DbQueryCallback<T>(T param);
    public delegate void DbQueryCallback<T1, T2>(T1 param1, T2 param2);

    /// <summary>
    /// A queued item that DBQueryQueue runs on its worker thread.
    /// </summary>
    public interface ICallbackItem
    {
        /// <summary>
        /// Runs later on the worker thread, not on the thread that queued it.
        /// </summary>
        void Execute();
    }

    public delegate void OnRecycleCompleteCallback(List<object> items);
    public delegate void OnSaveRestoredCallback(RecycleDragDropData rddd, TransactionSaveItem tsi);
    public delegate void OnRestoreCompleteCallback(RecycleDragDropData rddd);
    public delegate void OnSaveAreaCallback(AreaCtrl areaCtrl);

    public delegate void OnRenderChangedCallback(int horMax, int vertMax);
    public delegate void OnMouseWheelCallback(int delta);

    /// <summary>
    /// Start, progress and end callbacks of one mail receive. The end callback gets its status as
    /// an ErrCodesConst value.
    /// </summary>
    public delegate void MailReceiveStartingCallBack(int allMessageCount);
    public delegate void MailReceiveProgressCallback(int progressCount);
    public delegate void MailReceiveEndCallback(ErrCodesConst status);
}
