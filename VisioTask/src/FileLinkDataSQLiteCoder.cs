using System;
using System.Data.SQLite;
using System.Data;

namespace VisioTask
{
    /// <summary>
    /// Stores FileLinkData in the FileLinkData table, one row per fileLinkGuid. Only the guid of
    /// fileInfo is stored, not the object.
    /// </summary>
    public class FileLinkDataSQLiteCoder
    {
        /// <summary>
        /// Fields are assigned in order; a failure leaves the later fields unchanged.
        /// </summary>
        public static void LoadFromDataRow(FileLinkData fld, DataRow dr)
        {
            try
            {
                fld.fileLinkGuid = dr["fileLinkGuid"].ToString();
                fld.areaGuid = dr["areaGuid"].ToString();
                fld.fileInfoGuid = dr["fileInfoGuid"].ToString();
                int inRecycle;
                // Only 1 means recycled. A missing or unparsable value leaves 0, so the link reads
                // as not recycled.
                int.TryParse(dr["inRecycle"].ToString(), out inRecycle);
                fld.inRecycle = inRecycle == 1 ? true : false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "FileLinkDataSQLiteCoder.LoadFromDataRow", true);
            }
        }


        /// <summary>
        /// Returns the row id as text, or "" when no row has this guid or the lookup fails.
        /// </summary>
        public static string GetFileLinkDataBaseId(FileLinkData fld)
        {
            try
            {
                SQLiteConnection sqliteConnection;
                // Inside an open transaction the shared connection is reused and stays open.
                // Otherwise this method opens its own and closes it below.
                if (!SQLiteCoder.isTransactionOpen)
                {
                    sqliteConnection = SQLiteCoder.OpenConnection();
                }
                else
                {
                    sqliteConnection = SQLiteCoder.sqliteConnection;
                }

                SQLiteCommand commandObj;
                string sqlString = "SELECT [fileLinkId] FROM FileLinkData WHERE [fileLinkGuid]=@fileLinkGuid";
                Helpers.Log.Write(sqlString);

                commandObj = new SQLiteCommand(sqliteConnection);
                commandObj.CommandText = sqlString;
                commandObj.Parameters.AddWithValue("@fileLinkGuid", fld.fileLinkGuid ?? "");
                object temp = commandObj.ExecuteScalar();
                commandObj.Dispose();

                if (!SQLiteCoder.isTransactionOpen)
                {
                    SQLiteCoder.CloseConnection();
                }

                if (temp == null)
                {
                    return "";
                }
                else
                {
                    Helpers.Log.Write(temp.ToString());

                    return temp.ToString();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GetFileLinkDataBaseId", true);
            }
            return "";
        }

        public static void Save(FileLinkData fld)
        {
            try
            {
                string fileLinkDataBaseId = GetFileLinkDataBaseId(fld);

                // "" covers both a missing row and a failed lookup; either way a new row is
                // inserted.
                if (fileLinkDataBaseId == "")
                {
                    Insert(fld);
                }
                else
                {
                    Update(fld, fileLinkDataBaseId);
                }
            }
            catch (Exception ex)
            {
                Helpers.Log.Write("FileLinkDataSQLiteCoder.Save() Exception : " + ex.ToString());
            }
        }

        public static void Insert(FileLinkData fld)
        {
            try
            {
                if (fld == null)
                {
                    Helpers.Log.Write("FileLinkDataSQLiteCoder.Insert md==null!!! ");
                }

                SQLiteConnection sqliteConnection;
                if (!SQLiteCoder.isTransactionOpen)
                {
                    sqliteConnection = SQLiteCoder.OpenConnection();
                }
                else
                {
                    sqliteConnection = SQLiteCoder.sqliteConnection;
                }

                string sqlString = "INSERT INTO FileLinkData ([fileLinkGuid], [areaGuid], [fileInfoGuid], [inRecycle]) VALUES (@fileLinkGuid, @areaGuid, @fileInfoGuid, @inRecycle)";

                Helpers.Log.Write("FileLinkDataSQliteCoder.Insert : " + sqlString);

                SQLiteCommand commandObj = new SQLiteCommand(sqliteConnection);
                commandObj.CommandText = sqlString;
                commandObj.Parameters.AddWithValue("@fileLinkGuid", fld.fileLinkGuid ?? "");
                commandObj.Parameters.AddWithValue("@areaGuid", fld.areaGuid ?? "");
                commandObj.Parameters.AddWithValue("@fileInfoGuid", fld.fileInfoGuid ?? "");
                // Stored as 1 or 0, the form LoadFromDataRow reads back.
                commandObj.Parameters.AddWithValue("@inRecycle", fld.inRecycle ? 1 : 0);
                commandObj.ExecuteScalar();

                commandObj.Dispose();

                if (!SQLiteCoder.isTransactionOpen)
                {
                    SQLiteCoder.CloseConnection();
                }
            }
            catch (Exception ex)
            {
                Helpers.Log.WriteError("FileLinkDataSQLiteCoder.Insert :: " + ex.ToString(), true);
            }
        }

        public static void Update(FileLinkData fld, string FileLinkDataBaseId)
        {
            try
            {
                SQLiteConnection sqliteConnection;
                if (!SQLiteCoder.isTransactionOpen)
                {
                    sqliteConnection = SQLiteCoder.OpenConnection();
                }
                else
                {
                    sqliteConnection = SQLiteCoder.sqliteConnection;
                }

                // The row is matched by row id, and every column, the guid included, is rewritten.
                string sqlString = "UPDATE FileLinkData SET [fileLinkGuid]=@fileLinkGuid, [areaGuid]=@areaGuid, [fileInfoGuid]=@fileInfoGuid, [inRecycle]=@inRecycle" +
                   "  WHERE [fileLinkId]=@fileLinkId";

                Helpers.Log.Write("FileLinkDataSQLitecoder.Update : " + sqlString);
                SQLiteCommand commandObj = new SQLiteCommand(sqliteConnection);
                commandObj.CommandText = sqlString;
                commandObj.Parameters.AddWithValue("@fileLinkId", FileLinkDataBaseId ?? "");
                commandObj.Parameters.AddWithValue("@fileLinkGuid", fld.fileLinkGuid ?? "");
                commandObj.Parameters.AddWithValue("@areaGuid", fld.areaGuid ?? "");
                commandObj.Parameters.AddWithValue("@fileInfoGuid", fld.fileInfoGuid ?? "");
                commandObj.Parameters.AddWithValue("@inRecycle", fld.inRecycle ? 1 : 0);
                commandObj.ExecuteScalar();

                commandObj.Dispose();

                if (!SQLiteCoder.isTransactionOpen)
                {
                    SQLiteCoder.CloseConnection();
                }
            }
            catch (Exception ex)
            {
                Helpers.Log.WriteError("FileLinkDataSQLiteCoder.Update :: " + ex.ToString(), true);
            }
        }

        public static void Delete(FileLinkData fld)
        {
            try
            {
                SQLiteConnection sqliteConnection;
                if (!SQLiteCoder.isTransactionOpen)
                {
                    sqliteConnection = SQLiteCoder.OpenConnection();
                }
                else
                {
                    sqliteConnection = SQLiteCoder.sqliteConnection;
                }

                // Deletes by guid with no id lookup, so a link that was never saved removes zero
                // rows.
                string sqlString = "DELETE FROM FileLinkData WHERE [fileLinkGuid]=@fileLinkGuid";

                Helpers.Log.Write("FileLinkSQliteCoder.Delete : " + sqlString);
                SQLiteCommand commandObj = new SQLiteCommand(sqliteConnection);
                commandObj.CommandText = sqlString;
                commandObj.Parameters.AddWithValue("@fileLinkGuid", fld.fileLinkGuid ?? "");
                commandObj.ExecuteScalar();

                commandObj.Dispose();

                if (!SQLiteCoder.isTransactionOpen)
                {
                    SQLiteCoder.CloseConnection();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "", true);
            }
        }

        /// <summary>
        /// Any parameter that is not a FileLinkData is ignored.
        /// </summary>
        public static void DeleteCallback(object callbackParam)
        {
            try
            {
                if(callbackParam is FileLinkData)
                    FileLinkDataSQLiteCoder.Delete((FileLinkData)callbackParam);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "", true);
            }
        }


        /// <summary>
        /// Fills fld from the row matching its fileLinkGuid. With no matching row, fld is left
        /// unchanged.
        /// </summary>
        public static void Load(FileLinkData fld)
        {
            try
            {
                DataTable dt = new DataTable();
                DataSet ds = new DataSet();

                string sqlString = "SELECT * FROM FileLinkData WHERE [fileLinkGuid]=@fileLinkGuid";

                SQLiteConnection sqliteConnection;
                if (!SQLiteCoder.isTransactionOpen)
                {
                    sqliteConnection = SQLiteCoder.OpenConnection();
                }
                else
                {
                    sqliteConnection = SQLiteCoder.sqliteConnection;
                }

                SQLiteCommand commandObj = new SQLiteCommand(sqliteConnection);
                commandObj.CommandText = sqlString;
                // A null guid is searched as "", the same value Insert stores for a null guid.
                commandObj.Parameters.AddWithValue("@fileLinkGuid", fld.fileLinkGuid ?? "");
                SQLiteDataReader rd = commandObj.ExecuteReader();
                // The table holds every row before the reader closes, so the connection can be
                // closed before the row is read into fld.
                dt.Load(rd);
                rd.Close();

                commandObj.Dispose();

                if (!SQLiteCoder.isTransactionOpen)
                {
                    SQLiteCoder.CloseConnection();
                }

                if (dt.Rows.Count > 0)
                {
                    // assume the fileLinkGuid is unique in the database..and just load the first
                    FileLinkDataSQLiteCoder.LoadFromDataRow(fld, dt.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                Helpers.Log.WriteError("FileLinkDataSQLiteCoder.Load :: " + ex.ToString(), true);
            }
        }
    }
}
