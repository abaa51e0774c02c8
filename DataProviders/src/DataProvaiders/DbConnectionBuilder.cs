using System;
using System.Data.SQLite;
using System.IO;

namespace DataProvaiders
{
    /// <summary>
    /// The one place that decides the database file (pdm.s3db beside the exe). A file that does
    /// not exist yet is created with the schema shipped in this assembly (Schema.sql).
    /// </summary>
    public class DbConnectionBuilder
    {
        private static readonly object SchemaLock = new object();

        public static string DbFilePath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pdm.s3db");

        public SQLiteConnection CreateConnection()
        {
            string path = DbFilePath;
            lock (SchemaLock)
            {
                if (!File.Exists(path))
                {
                    CreateDatabase(path);
                }
            }
            return new SQLiteConnection("Data Source=" + path);
        }

        private static void CreateDatabase(string path)
        {
            string schema;
            using (Stream stream = typeof(DbConnectionBuilder).Assembly.GetManifestResourceStream("DataProviders.Schema.sql"))
            using (var reader = new StreamReader(stream))
            {
                schema = reader.ReadToEnd();
            }
            string tempPath = path + ".new";
            File.Delete(tempPath);
            using (var connection = new SQLiteConnection("Data Source=" + tempPath))
            using (var command = new SQLiteCommand(schema, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
                connection.Close();
            }
            SQLiteConnection.ClearAllPools();
            File.Move(tempPath, path);
        }
    }
}
