using System;
using System.Collections.Generic;
using System.Threading;
using DataProviders.Enums;

namespace VisioTask
{
    /// <summary>
    /// Carries mail state changes made in VisioTask over to Outlook on a worker thread of its own,
    /// one item at a time in the order queued. A MailData or a List&lt;MailData&gt; pushes the read
    /// state; a SyncMoveMailDataOutlookItem moves the mails' Outlook items.
    /// </summary>
    public class MailStatusSynchronizationQueue
    {
        private static MailStatusSynchronizationQueue Instance = new MailStatusSynchronizationQueue();

        public static MailStatusSynchronizationQueue instance
        {
            get
            {
                return Instance;
            }
        }

        object locker = new object();
        List<object> queueSync = new List<object>();
        Thread worker;

        private MailStatusSynchronizationQueue()
        {
            try
            {
                worker = new Thread(Consume);
                // Only the main window's closing stops this worker (FinalizeQueue), so elsewhere
                // it must not keep the process alive at exit.
                worker.IsBackground = true;
                worker.Start();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MailStatusSynchronizationQueue", true);
            }
        }

        /// <summary>
        /// A list is copied here, so the caller may change its own list afterwards.
        /// </summary>
        public void EnqueueSyncObject(object syncObject)
        {
            try
            {
                if (syncObject == null)
                {
                    return;
                }
                if (syncObject is List<MailData>)
                {
                    syncObject = new List<MailData>((List<MailData>)syncObject);
                }
                lock (locker)
                {
                    queueSync.Add(syncObject);
                    Monitor.PulseAll(locker);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "EnqueueSyncObject", true);
            }
        }

        /// <summary>
        /// The stop signal goes behind the queued items, so they reach Outlook before the worker
        /// ends.
        /// </summary>
        public static void FinalizeQueue()
        {
            try
            {
                lock (Instance.locker)
                {
                    Instance.queueSync.Add(null);
                    Monitor.PulseAll(Instance.locker);
                }
                Instance.worker.Join();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MailStatusSynchronizationQueue.FinalizeQueue", true);
            }
        }

        void Consume()
        {
            while (true)
            {
                object item = null;
                lock (locker)
                {
                    while (queueSync.Count == 0)
                    {
                        Monitor.Wait(locker);
                    }
                    item = queueSync[0];
                    queueSync.RemoveAt(0);
                }
                if (item == null)
                {
                    return;
                }

                try
                {
                    ProcessSyncObject(item);
                }
                catch (Exception ex)
                {
                    Helpers.Log.WriteError("MailStatusSynchronizationQueue.Consume :: " + ex.ToString(), true);
                }
            }
        }

        void ProcessSyncObject(object item)
        {
            if (item is MailData)
            {
                OutlookHelper.ChangeMailsReadStatus(new List<MailData>() { (MailData)item });
            }
            else if (item is List<MailData>)
            {
                OutlookHelper.ChangeMailsReadStatus((List<MailData>)item);
            }
            else if (item is SyncMoveMailDataOutlookItem)
            {
                MoveMails((SyncMoveMailDataOutlookItem)item);
            }
        }

        /// <summary>
        /// Recycling moves each item to Deleted Items; restoring moves a sent mail back to Sent Items
        /// and any other back to the Inbox. Outlook gives the moved item a new EntryID, which is
        /// stored in the mail and saved. A mail whose item can't be moved keeps its EntryID.
        /// </summary>
        void MoveMails(SyncMoveMailDataOutlookItem moveItem)
        {
            for (int i = 0; i < moveItem.mails.Count; i++)
            {
                MailData md = moveItem.mails[i];
                try
                {
                    string newEntryId;
                    bool moved;
                    if (!moveItem.restore)
                    {
                        moved = OutlookHelper.MoveOutlookItemToRecycle(md.EntryId, out newEntryId);
                    }
                    else if (md.MailType == MailSendReceiveType.Sended)
                    {
                        moved = OutlookHelper.MoveOutlookItemToSentMail(md.EntryId, out newEntryId);
                    }
                    else
                    {
                        moved = OutlookHelper.MoveOutlookItemToInbox(md.EntryId, out newEntryId);
                    }

                    if (moved && newEntryId != md.EntryId)
                    {
                        md.EntryId = newEntryId;
                        md.Save();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, "MailStatusSynchronizationQueue.MoveMails", false);
                }
            }
        }
    }

    /// <summary>
    /// Asks MailStatusSynchronizationQueue to move the Outlook items of these mails: to Deleted
    /// Items, or back out of it when restore is true.
    /// </summary>
    public class SyncMoveMailDataOutlookItem
    {
        public List<MailData> mails;
        public bool restore;

        public SyncMoveMailDataOutlookItem(List<MailData> _mails, bool _restore)
        {
            mails = new List<MailData>(_mails);
            restore = _restore;
        }
    }
}
