using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace VisioTask.Tests.VisioTask
{
    /// <summary>
    /// The DB queue's rules and error paths that every job rests on.
    /// </summary>
    public class DbQueueTests
    {
        [Fact]
        public void SearchesAndLoads_RunBeforeSavesQueuedEarlier()
        {
            using (new TestDatabase())
            {
                DBQueryQueue queue = DbQueue.Ready();
                ManualResetEvent busy = new ManualResetEvent(false);
                ManualResetEvent release = new ManualResetEvent(false);
                // This save holds the worker until release is set, so everything below is queued
                // while the worker is busy.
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
                // Queued before the load and the search. By the time it runs, both must already
                // have signalled.
                queue.EnqueueSaveTask(new CallbackSaveItem(p =>
                {
                    // WaitOne(0) reads the event's state without waiting.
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
        public void TransactionSave_WithAFailingItem_WritesNothingAndReleasesItsWaiter()
        {
            using (TestDatabase db = new TestDatabase())
            {
                StrategicObjectiveItem item = new StrategicObjectiveItem();
                item.strategic = "goal";
                ManualResetEvent saved = new ManualResetEvent(false);
                // The first item is valid and the second throws. The completion callback throws
                // too, yet the waiter must still be released.
                DbQueue.Ready().TransactionSave(
                    new List<object> { item, new CallbackSaveItem(p => { throw new InvalidOperationException("disk full"); }, null) },
                    saved, p => { throw new InvalidOperationException("callback failed"); }, null);

                Assert.True(saved.WaitOne(DbQueue.Bound), "the waiter on the save was never released");
                // No rows: the valid item is rolled back with the one that failed. COUNT(*) comes
                // back as a long, hence 0L.
                Assert.Equal(0L, db.Execute("SELECT COUNT(*) FROM StrategicObjective"));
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
                    // Each of the three queued saves must be written before FinalizeQueue returns
                    // and clears the instance.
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
