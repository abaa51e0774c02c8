using System;
using System.IO;
using Xunit;

namespace VisioTask.Tests.DataProviders
{
    public class LogTests
    {
        /// <summary>
        /// The installer judges the first mail download by the growth of logs\yyyy-MM-dd.log
        /// beside the program, so every kind of entry goes to today's file there.
        /// </summary>
        [Fact]
        public void Entries_GoToTodaysFileInTheLogsFolder()
        {
            using (var db = new TestDatabase())
            {
                try
                {
                    Helpers.Log.logPath = db.Folder;
                    Helpers.Log.Write("one");
                    Helpers.Log.WriteTime("two");
                    Helpers.Log.WriteError("three", true);

                    string text = File.ReadAllText(Path.Combine(db.Folder, "logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
                    Assert.Contains("one", text);
                    Assert.Contains("two", text);
                    Assert.Contains("three", text);
                }
                finally
                {
                    Helpers.Log.InitLog();
                }
            }
        }
    }
}
