using System;
using System.Data;
using System.Data.SQLite;

namespace VisioTask
{
    /// <summary>
    /// Each method opens and closes the shared connection itself, unless a transaction is open, in
    /// which case it uses that connection and leaves it open.
    /// </summary>
    public class StrategicObjectiveItemSQLiteCoder
    {
        public static void LoadFromDataRow(StrategicObjectiveItem strategic, DataRow dr)
        {
            try
            {
                strategic.strategicGuid = dr["strategicGuid"].ToString();
                // The text is stored escaped, and this reverses the Escape done in Insert and
                // Update.
                strategic.strategic = SQLiteCoder.UnEscape(dr["strategic"].ToString());
                int result;
                // A missing or non-numeric isDeleted parses as 0. Any value other than 1 means not
                // deleted.
                Int32.TryParse(dr["isDeleted"].ToString(), out result);
                strategic.deleted = result == 1 ? true : false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "LoadFromDataRow", true);
            }
        }

        /// <summary>
        /// Returns the row's strategicId as text, or "" when no row has this GUID or the lookup
        /// failed.
        /// </summary>
        public static string GetStrategicObjectiveBaseId(StrategicObjectiveItem strategic)
        {
            try
            {
                SQLiteConnection sqliteConn = null; ;
                if (SQLiteCoder.isTransactionOpen == false)
                    sqliteConn = SQLiteCoder.OpenConnection();
                else
                    sqliteConn = SQLiteCoder.sqliteConnection;

                string sqlStrategicId = "SELECT [strategicId] FROM StrategicObjective WHERE [strategicGuid]=@strategicGuid";
                SQLiteCommand sqlWhoCmd = new SQLiteCommand(sqliteConn);
                sqlWhoCmd.CommandText = sqlStrategicId;
                sqlWhoCmd.Parameters.AddWithValue("@strategicGuid", strategic.strategicGuid);
                object objCount = sqlWhoCmd.ExecuteScalar();
                sqlWhoCmd.Dispose();

                if (SQLiteCoder.isTransactionOpen == false)
                    SQLiteCoder.CloseConnection();
                

                if (objCount != null)
                {
                    return objCount.ToString();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GetStrategicObjectiveBaseId", true);
            }
            return "";
        }

        /// <summary>
        /// Upserts by GUID, inserting when the id is empty. A failed lookup also gives "" and so
        /// leads to an insert.
        /// </summary>
        public static void Save(StrategicObjectiveItem strategic)
        {
            try
            {
                string strategicBaseId = "";

                strategicBaseId = GetStrategicObjectiveBaseId(strategic);
                
                if (strategicBaseId == "")
                    Insert(strategic);
                else
                    Update(strategic, strategicBaseId);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Save", true);
            }
        }

        public static void Update(StrategicObjectiveItem strategic, string strategicBaseId)
        {
            try
            {
                SQLiteConnection sqliteConn = null;
                if (SQLiteCoder.isTransactionOpen == false)
                    sqliteConn = SQLiteCoder.OpenConnection();
                else
                    sqliteConn = SQLiteCoder.sqliteConnection;

                string sqlUpdateStrategic = "UPDATE StrategicObjective SET [strategic]=@strategic, [isDeleted]=@isDeleted WHERE [strategicId]=@strategicId";
                SQLiteCommand sqlWhoCmd = new SQLiteCommand(sqliteConn);
                sqlWhoCmd.CommandText = sqlUpdateStrategic;
                // Escaped even though it is passed as a parameter, so the stored text matches what
                // LoadFromDataRow unescapes.
                sqlWhoCmd.Parameters.AddWithValue("@strategic", SQLiteCoder.Escape(strategic.strategic));
                // Stored as 1 or 0, the values LoadFromDataRow reads back.
                sqlWhoCmd.Parameters.AddWithValue("@isDeleted", strategic.deleted ? 1 : 0);
                sqlWhoCmd.Parameters.AddWithValue("@strategicId", strategicBaseId);
                sqlWhoCmd.ExecuteScalar();
                sqlWhoCmd.Dispose();

                if (SQLiteCoder.isTransactionOpen == false)
                    SQLiteCoder.CloseConnection();

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Update", true);
            }
        }

        public static void Insert(StrategicObjectiveItem strategic)
        {
            try
            {
                SQLiteConnection sqliteConn = null;
                if (SQLiteCoder.isTransactionOpen == false)
                    sqliteConn = SQLiteCoder.OpenConnection();
                else
                    sqliteConn = SQLiteCoder.sqliteConnection;

                // strategicId is not supplied here. GetStrategicObjectiveBaseId reads it back
                // later by GUID.
                string sqlInsertObjective = "INSERT INTO StrategicObjective ([strategicGuid], [strategic], [isDeleted]) VALUES (@strategicGuid, @strategic, @isDeleted)";
                SQLiteCommand sqlWhoCmd = new SQLiteCommand(sqliteConn);
                sqlWhoCmd.CommandText = sqlInsertObjective;
                sqlWhoCmd.Parameters.AddWithValue("@strategicGuid", strategic.strategicGuid);
                sqlWhoCmd.Parameters.AddWithValue("@strategic", SQLiteCoder.Escape(strategic.strategic));
                sqlWhoCmd.Parameters.AddWithValue("@isDeleted", strategic.deleted ? 1 : 0);
                sqlWhoCmd.ExecuteScalar();
                sqlWhoCmd.Dispose();

                if (SQLiteCoder.isTransactionOpen == false)
                    SQLiteCoder.CloseConnection();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Insert", true);
            }
        }
    }
}
