using System;
using System.Data.SQLite;
using Helpers;
using System.Windows;

namespace VisioTask
{
    /// <summary>
    /// Reads and writes name/value pairs in the Settings table. Each method opens and closes its
    /// own connection, except while SQLiteCoder reports an open transaction; then it uses the
    /// shared connection and leaves it open for the transaction owner.
    /// </summary>
    public class SystemManagementSQLiteCoder
    {

        public static string GetDataBaseId(string name)
        {
            try
            {
                SQLiteConnection sqlite;
                // Only a connection opened here is closed below, so a caller's open transaction
                // keeps its connection.
                if (SQLiteCoder.isTransactionOpen == false)
                {
                    sqlite = SQLiteCoder.OpenConnection();
                }
                else
                {
                    sqlite = SQLiteCoder.sqliteConnection;
                }
                string sqlstr = "SELECT [id] FROM Settings WHERE [name]=@name";
                Log.Write(sqlstr);
                SQLiteCommand cmd = new SQLiteCommand(sqlite);
                cmd.CommandText = sqlstr;
                cmd.Parameters.AddWithValue("@name", name);
                Object result = cmd.ExecuteScalar();
                cmd.Dispose();
                if (SQLiteCoder.isTransactionOpen == false)
                {
                    SQLiteCoder.CloseConnection();
                }
                // No matching row gives null and is reported as "". Save reads "" as "not stored
                // yet".
                if (result == null)
                {
                    return "";
                }
                Log.Write(result.ToString());
                return result.ToString();
            }
            catch (Exception err)
            {
                // A failed lookup also returns "", so Save goes on to insert rather than update.
                ExceptionHandler.HandleException(err, "GetDataBaseId", true);
                return "";
            }

        }

        public static void Insert(string name, string value)
        {
            try
            {
                SQLiteConnection sqlite;
                if (SQLiteCoder.isTransactionOpen == false)
                {
                    sqlite = SQLiteCoder.OpenConnection();
                }
                else
                {
                    sqlite = SQLiteCoder.sqliteConnection;
                }
                string sqlstr;
                sqlstr = @"INSERT INTO Settings ([name], [value]) " +
                               "VALUES (@name, @value )";
                SQLiteCommand cmd = new SQLiteCommand(sqlite);
                cmd.CommandText = sqlstr;
                cmd.Parameters.AddWithValue("@name", name);
                cmd.Parameters.AddWithValue("@value", value);
                cmd.ExecuteScalar();
                cmd.Dispose();
                if (SQLiteCoder.isTransactionOpen == false)
                {
                    SQLiteCoder.CloseConnection();
                }
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err, "Insert", true);
            }

        }

        public static void Update(string name, string value)
        {
            try
            {
                SQLiteConnection sqlite;
                if (SQLiteCoder.isTransactionOpen == false)
                {
                    sqlite = SQLiteCoder.OpenConnection();
                }
                else
                {
                    sqlite = SQLiteCoder.sqliteConnection;
                }
                string sqlstr;
                sqlstr = "UPDATE Settings SET [value]=@value WHERE [name]=@name";
                SQLiteCommand cmd = new SQLiteCommand(sqlite);
                cmd.CommandText = sqlstr;
                cmd.Parameters.AddWithValue("@name", name);
                cmd.Parameters.AddWithValue("@value", value);
                cmd.ExecuteScalar();
                cmd.Dispose();
                if (SQLiteCoder.isTransactionOpen == false)
                {
                    SQLiteCoder.CloseConnection();
                }
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err, "Update", true);
            }
        }

        /// <summary>
        /// Upsert by name: look up the id, then insert or update. Outside a transaction the lookup
        /// and the write each use their own connection.
        /// </summary>
        public static void Save(SystemManagementSaveItem saveItem)
        {
            try
            {
                string sqlstr;
                sqlstr = GetDataBaseId(saveItem.name);
                if (sqlstr == "")
                {
                    Insert(saveItem.name, saveItem.value);
                }
                else
                {
                    Update(saveItem.name, saveItem.value);
                }
            }
            catch (Exception err)
            {
                // Insert, Update and GetDataBaseId handle their own exceptions, so this only
                // catches errors they let through.
                Log.Write("SystemManagementSQLiteCoder.Save() Exception : " + err.ToString());
            }

        }

        public static string Load(string name)
        {
            try
            {
                string sqlstr;
                sqlstr = "SELECT [value] FROM Settings WHERE [name]=@name";
                SQLiteConnection sqlite;
                if (SQLiteCoder.isTransactionOpen == false)
                {
                    sqlite = SQLiteCoder.OpenConnection();
                }
                else
                {
                    sqlite = SQLiteCoder.sqliteConnection;
                }
                SQLiteCommand cmd = new SQLiteCommand(sqlite);
                cmd.CommandText = sqlstr;
                cmd.Parameters.AddWithValue("@name", name);
                Object result = cmd.ExecuteScalar();
                cmd.Dispose();
                if (SQLiteCoder.isTransactionOpen == false)
                {
                    SQLiteCoder.CloseConnection();
                }
                // No row gives "". A stored NULL comes back as DBNull, whose ToString is also "".
                if (result == null)
                {
                    return "";
                }
                Log.Write(result.ToString());
                return result.ToString();
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err, "Load", true);
                // On error this returns the text "Load", not "", so callers get a non-empty value.
                return "Load";
            }
        }

    }

}
