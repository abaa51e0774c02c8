using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Mimetia.VisioTask.OutlookInterop;
using OutlookStandIn;
using Xunit;

namespace VisioTask.Tests.MailJobs
{
    /// <summary>
    /// A fresh database, a fresh running Outlook (the stand-in) and a new MailManager, which
    /// becomes MailManager.mailManager as at the program's start. The receive pass itself
    /// (ReceiveTimerThreadProc, LoadMailThreadLoop, AddDataCallback) names SpBox/MainWindow and
    /// can't be compiled here, so the tests run the steps it joins: Load converts an Outlook
    /// item as LoadMailThreadLoop does, Save queues a transaction as it does and waits for it.
    /// </summary>
    internal sealed class MailTestWorld : IDisposable
    {
        public const int Timeout = 10000;

        public readonly TestDatabase Db = new TestDatabase();
        public readonly MailManager Manager;

        public MailTestWorld()
        {
            RunningOutlook.Reset();
            if (DBQueryQueue.instance == null)
            {
                DBQueryQueue.Init();
            }
            Manager = new MailManager(false);
        }

        public RunningOutlook Outlook
        {
            get { return RunningOutlook.Current; }
        }

        public StandInMail Deliver(StandInFolder folder, string subject, int minutesAgo, string sender = "Ann")
        {
            return folder.Put(new StandInMail
            {
                Subject = subject, SenderName = sender, SenderEmailAddress = sender.ToLower() + "@example.com",
                ReceivedTime = DateTime.Now.AddMinutes(-minutesAgo), Body = "Body of " + subject
            });
        }

        /// <summary>
        /// The receiver's conversion of one Outlook mail (MailReceiverThread.GetMailItemFromOutlook
        /// with a Redemption.SafeMailItem, as LoadMailThreadLoop calls it); null when it adds nothing.
        /// </summary>
        public MailData Load(object mailItem, MailReceiverThread receiver = null)
        {
            List<MailData> readyList = new List<MailData>();
            object safeMailItem = OutlookAPI.outlookApplication.CreateObject("Redemption.SafeMailItem");
            typeof(MailReceiverThread).GetMethod("GetMailItemFromOutlook", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(receiver ?? Manager.receiver, new object[] { safeMailItem, mailItem, readyList, false, null });
            return readyList.Count == 0 ? null : readyList[0];
        }

        /// <summary>Saves in one transaction through the DB queue and waits for it.</summary>
        public void Save(IEnumerable<object> items, DBQueryQueueCallback callback = null, object callbackParams = null)
        {
            ManualResetEvent saved = new ManualResetEvent(false);
            DBQueryQueue.instance.TransactionSave(new List<object>(items), saved, callback, callbackParams);
            Assert.True(saved.WaitOne(Timeout), "the DB queue did not finish the transaction");
        }

        /// <summary>A column of the mail's MailData (MD) or MailFTS (F) row.</summary>
        public object Column(string column, MailData md)
        {
            return Db.Execute("SELECT " + column + " FROM MailData MD LEFT JOIN MailFTS F ON MD.rowid = F.rowid WHERE MD.mailGuid = @g", "@g", md.mailGuid);
        }

        /// <summary>Waits for work of the static workers; a read that meets a busy DB tries again.</summary>
        public static void WaitUntil(Func<bool> condition, string what)
        {
            Assert.True(SpinWait.SpinUntil(() =>
            {
                try
                {
                    return condition();
                }
                catch (System.Data.SQLite.SQLiteException)
                {
                    return false;
                }
            }, Timeout), what);
        }

        public void Dispose()
        {
            // Lets saves queued by the test (MailData.Save from the sync queue) end before the
            // database goes.
            Save(new object[0]);
            RunningOutlook.Reset();
            Db.Dispose();
        }
    }
}
