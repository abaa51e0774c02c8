using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace VisioTask.Tests.VisioTask
{
    /// <summary>
    /// The program's static DB queue as the tests use it: started when a test before has
    /// finalized it, drained of queued saves, and waited on with a bound.
    /// </summary>
    internal static class DbQueue
    {
        public static readonly TimeSpan Bound = TimeSpan.FromSeconds(20);

        public static DBQueryQueue Ready()
        {
            if (DBQueryQueue.instance == null)
            {
                DBQueryQueue.Init();
            }
            return DBQueryQueue.instance;
        }

        /// <summary>
        /// Returns once every save queued before it has run (saves run in order).
        /// </summary>
        public static void Flush()
        {
            ManualResetEvent done = new ManualResetEvent(false);
            Ready().TransactionSave(new List<object>(), done, null, null);
            Assert.True(done.WaitOne(Bound), "the DB queue did not reach the end of the saves");
        }

        /// <summary>
        /// The program's blocking load, given a bound so a hang fails the test.
        /// </summary>
        public static void Load(object loadObject)
        {
            Ready();
            Assert.True(Task.Run(() => DBQueryQueue.instance.EnqueLoadObject(loadObject)).Wait(Bound), "the load wait was never released");
        }

        public static void Run(Action action)
        {
            Ready();
            Assert.True(Task.Run(action).Wait(Bound), "the call did not return");
        }
    }
}
