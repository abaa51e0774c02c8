using System;
using System.Data.SQLite;
using System.IO;
using DataProvaiders;
using VisioTask;
using Xunit;

// Every test shares the static DbConnectionBuilder.DbFilePath, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VisioTask.Tests
{
    /// <summary>
    /// Points DbConnectionBuilder.DbFilePath at a fresh file in a temp folder; the first
    /// connection creates it from the shipped schema. Dispose removes the folder and restores
    /// the previous path.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        private readonly string _previousPath;

        public string Folder { get; }

        public string FilePath { get; }

        public TestDatabase()
        {
            _previousPath = DbConnectionBuilder.DbFilePath;
            Folder = Path.Combine(Path.GetTempPath(), "VisioTaskTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            FilePath = Path.Combine(Folder, "pdm.s3db");
            DbConnectionBuilder.DbFilePath = FilePath;
        }

        /// <summary>
        /// Runs SQL with parameters given as name/value pairs, on a connection of its own, and
        /// returns the first column of the first row.
        /// </summary>
        public object Execute(string sql, params object[] nameValuePairs)
        {
            using (SQLiteConnection connection = new DbConnectionBuilder().CreateConnection())
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
                {
                    command.Parameters.AddWithValue((string)nameValuePairs[i], nameValuePairs[i + 1] ?? DBNull.Value);
                }
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            // The queue is finished as the program finishes it: the saves the test queued run on
            // this file, then its worker ends. A later test that needs it starts it again.
            DBQueryQueue.FinalizeQueue();
            DbConnectionBuilder.DbFilePath = _previousPath;
            SQLiteConnection.ClearAllPools();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
