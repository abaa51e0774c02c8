using System.Data;
using System.Data.SQLite;
using DataProvaiders;

namespace DataProviders
{
    /// <summary>
    /// Base of the providers. The forms that take a command run on the caller's open connection
    /// (and its transaction) and leave it open; the forms that take SQL text open and close a
    /// connection of their own.
    /// </summary>
    public abstract class SQLiteDataProvider
    {
        private readonly DbConnectionBuilder _dbConnectionBuilder = new DbConnectionBuilder();

        protected DbConnectionBuilder DbConnection
        {
            get { return _dbConnectionBuilder; }
        }

        protected DataTable ExecuteReader(SQLiteCommand command)
        {
            var dataTable = new DataTable();
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                dataTable.Load(reader);
            }
            return dataTable;
        }

        protected DataTable ExecuteReader(string sql)
        {
            using (SQLiteConnection connection = DbConnection.CreateConnection())
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                DataTable dataTable = ExecuteReader(command);
                connection.Close();
                return dataTable;
            }
        }

        protected void ExecuteNonQuery(SQLiteCommand command)
        {
            command.ExecuteNonQuery();
        }

        protected void ExecuteNonQuery(string sql)
        {
            using (SQLiteConnection connection = DbConnection.CreateConnection())
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
                connection.Close();
            }
        }
    }
}
