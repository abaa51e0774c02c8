using System.Collections.Generic;
using System.Threading;
using DataProvaiders;
using Xunit;

namespace VisioTask.Tests.VisioTask
{
    /// <summary>
    /// The DB queue's rules and error paths that every job rests on.
    /// </summary>
    public class DbQueueTests
    {
        [Fact]
        public void LoadWait_IsReleased_WhenTheCoderThrows_AndTheQueueGoesOn()
        {
            using (TestDatabase db = new TestDatabase())
            {
                DbQueue.Ready();
                db.Execute("DROP TABLE UserSettings");
                UserSettings settings = new UserSettings();
                settings.attachmentListHeight = 50;

                DbQueue.Run(settings.Load);

                Assert.Equal(50, settings.attachmentListHeight);
                AccountableItem item = new AccountableItem();
                item.accountable = "Ann";
                DbQueue.Ready().EnqueueSaveTask(item);
                DbQueue.Flush();
                Assert.Equal(1L, db.Execute("SELECT COUNT(*) FROM Accountable"));
            }
        }

        [Fact]
        public void SaveWait_IsReleased_WhenTheDatabaseCannotBeOpened()
        {
            using (TestDatabase db = new TestDatabase())
            {
                DbQueue.Ready();
                AccountableItem item = new AccountableItem();
                item.accountable = "Ann";
                ManualResetEvent done = new ManualResetEvent(false);
                DbConnectionBuilder.DbFilePath = db.Folder;
                try
                {
                    DbQueue.Ready().TransactionSave(new List<object> { item }, done, null, null);
                    Assert.True(done.WaitOne(DbQueue.Bound));
                }
                finally
                {
                    DbConnectionBuilder.DbFilePath = db.FilePath;
                }

                DbQueue.Ready().TransactionSave(new List<object> { item }, null, null, null);
                DbQueue.Flush();
                Assert.Equal(1L, db.Execute("SELECT COUNT(*) FROM Accountable"));
            }
        }

        [Fact]
        public void SearchesAndLoads_RunBeforeSavesQueuedEarlier()
        {
            using (new TestDatabase())
            {
                DBQueryQueue queue = DbQueue.Ready();
                ManualResetEvent busy = new ManualResetEvent(false);
                ManualResetEvent release = new ManualResetEvent(false);
                queue.EnqueueSaveTask(new CallbackSaveItem(p => { busy.Set(); release.WaitOne(DbQueue.Bound); }, null));
                Assert.True(busy.WaitOne(DbQueue.Bound));

                SearchObject search = new SearchObject();
                search.searchString = "x";
                search.objectType = global::DataProviders.Enums.ObjectType.area;
                search.endEvent = new ManualResetEvent(false);
                DBLoadQueryItem load = new DBLoadQueryItem();
                load.loadObject = new UserSettings();
                load.endLoadEvent = new ManualResetEvent(false);
                bool searchDoneBeforeSave = false;
                bool loadDoneBeforeSave = false;
                ManualResetEvent saved = new ManualResetEvent(false);
                queue.EnqueueSaveTask(new CallbackSaveItem(p =>
                {
                    searchDoneBeforeSave = search.endEvent.WaitOne(0);
                    loadDoneBeforeSave = load.endLoadEvent.WaitOne(0);
                    saved.Set();
                }, null));
                queue.EnqueueLoadTask(load);
                queue.EnqueueSearchTask(search);
                release.Set();

                Assert.True(saved.WaitOne(DbQueue.Bound));
                Assert.True(searchDoneBeforeSave);
                Assert.True(loadDoneBeforeSave);
            }
        }

        [Fact]
        public void FinalizeQueue_WritesWhatIsQueuedBeforeItStops()
        {
            using (TestDatabase db = new TestDatabase())
            {
                DBQueryQueue queue = DbQueue.Ready();
                for (int i = 0; i < 3; i++)
                {
                    StrategicObjectiveItem item = new StrategicObjectiveItem();
                    item.strategic = "goal " + i;
                    queue.EnqueueSaveTask(item);
                }

                try
                {
                    DbQueue.Run(DBQueryQueue.FinalizeQueue);

                    Assert.Null(DBQueryQueue.instance);
                    Assert.Equal(3L, db.Execute("SELECT COUNT(*) FROM StrategicObjective"));
                }
                finally
                {
                    // Started again for the tests that follow.
                    DbQueue.Ready();
                }
            }
        }
    }
}
