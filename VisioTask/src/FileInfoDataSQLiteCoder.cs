using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Data;
using DataProviders.Enums;

namespace VisioTask
{
    /// <summary>
    /// Stores FileInfoData in two tables joined by fileInfoId. FileInfoData holds the guid, dates
    /// and entryId, and FileInfoFTS holds the searchable name and path.
    /// </summary>
    public class FileInfoDataSQLiteCoder
    {

        public static void LoadFromDataRow(FileInfoData fid, DataRow dr)
        {
            try
            {
                // A bad column stops the remaining assignments; fields set before it stay set, and
                // the error is only logged.
                try
                {
                    fid.fileInfoGuid = dr["fileInfoGuid"].ToString();
                    // Insert and Update store name and path escaped, so they are unescaped here.
                    fid.fileName = SQLiteCoder.UnEscape(dr["fileName"].ToString());
                    fid.filePath = SQLiteCoder.UnEscape(dr["filePath"].ToString());
                    fid.entryId = dr["entryId"].ToString();
                    // Dates are written as "yyyy-MM-dd HH:mm:ss.fffffff", and DateTime.Parse reads
                    // that form back.
                    fid.createDate = DateTime.Parse(dr["createDate"].ToString());
                    fid.lastOpenDate = DateTime.Parse(dr["lastOpenDate"].ToString());
                }
                catch (Exception ex)
                {
                    Helpers.Log.WriteError("FileInfoDataSQLiteCoder.LoadFromDataRow :: " + ex.ToString(), true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "LoadFromDataRow", true);
            }
        }


        /// <summary>
        /// Returns the numeric row id as text, or "" when no row has this guid or the lookup fails.
        /// Save reads "" as a new record.
        /// </summary>
        public static string GetFileInfoDataBaseId(FileInfoData fid)
        {
            try
            {
                SQLiteConnection sqliteConnection;
                // Inside an open transaction the shared connection is reused and left open.
                // Otherwise one is opened here and closed below.
                if (!SQLiteCoder.isTransactionOpen)
                {
                    sqliteConnection = SQLiteCoder.OpenConnection();
                }
                else
                {
                    sqliteConnection = SQLiteCoder.sqliteConnection;
                }

                SQLiteCommand commandObj;
                string sqlString = "SELECT [fileInfoId] FROM FileInfoData WHERE [fileInfoGuid]=@fileInfoGuid";
                Helpers.Log.Write(sqlString);

                commandObj = new SQLiteCommand(sqliteConnection);
                commandObj.CommandText = sqlString;
                // A null guid is looked up as "".
                commandObj.Parameters.AddWithValue("@fileInfoGuid", fid.fileInfoGuid ?? "");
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
                ExceptionHandler.HandleException(ex, "GetFileInfoDataBaseId", true);
            }
            return "";
        }

        public static void Save(FileInfoData fid)
        {
            // GetFileInfoDataBaseId handles its own errors, so the call sits outside this try.
            string fileInfoDataBaseId = GetFileInfoDataBaseId(fid);

            try
            {
                if (fileInfoDataBaseId == "")
                {
                    Insert(fid);
                }
                else
                {
                    Update(fid, fileInfoDataBaseId);
                }
            }
            catch (Exception ex)
            {
                Helpers.Log.Write("FileInfoDataSQLiteCoder.Save() Exception : " + ex.ToString());
            }
        }

        public static void Insert(FileInfoData fid)
        {
            try
            {
                if (fid == null)
                {
                     Helpers.Log.Write("FileInfoDataSQLiteCoder.Insert md==null!!! ");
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

                string sqlString = "INSERT INTO FileInfoData ([fileInfoGuid], [createDate], [lastOpenDate]," +
                " [entryId]) VALUES (@fileInfoGuid, @createDate, @lastOpenDate, @entryId)";

                // Seven fraction digits keep full tick precision. The fixed-width form also sorts
                // as text in time order, which the ORDER BY lastOpenDate in Search depends on.
                string createDate = fid.createDate.ToString("yyyy-MM-dd HH:mm:ss.fffffff");
                string lastOpenDate = fid.lastOpenDate.ToString("yyyy-MM-dd HH:mm:ss.fffffff");

                Helpers.Log.Write("FileInfoDataSQliteCoder.Insert : " + sqlString);

                SQLiteCommand commandObj = new SQLiteCommand(sqliteConnection);
                commandObj.CommandText = sqlString;
                commandObj.Parameters.AddWithValue("@fileInfoGuid", fid.fileInfoGuid ?? "");
                commandObj.Parameters.AddWithValue("@createDate", createDate);
                commandObj.Parameters.AddWithValue("@lastOpenDate", lastOpenDate);
                commandObj.Parameters.AddWithValue("@entryId", fid.entryId ?? "");
                object tempObj = commandObj.ExecuteScalar();

                // get id
                sqlString = "SELECT [fileInfoId] FROM FileInfoData ORDER BY [fileInfoId] DESC LIMIT 1";

                // The row with the highest fileInfoId is taken as the one just inserted, and its
                // id keys the FileInfoFTS row.
                commandObj = new SQLiteCommand(sqliteConnection);
                commandObj.CommandText = sqlString;
                tempObj = commandObj.ExecuteScalar();

                string fileInfoDataBaseId = tempObj.ToString();

                // Name and path live only in FileInfoFTS, so each insert writes both tables.
                sqlString = "INSERT INTO FileInfoFTS ([rowid], [fileInfoId], [fileName], [filePath]) VALUES (@rowid, @fileInfoId, @fileName, @filePath )";

                Helpers.Log.Write("FileInfoDataSQLitecoder.Insert : " + sqlString);
                commandObj = new SQLiteCommand(sqliteConnection);
                commandObj.CommandText = sqlString;
                commandObj.Parameters.AddWithValue("@fileInfoId", fileInfoDataBaseId);
                // The FileInfoFTS row takes the rowid of its FileInfoData row.
                commandObj.Parameters.AddWithValue("@rowid", long.Parse(fileInfoDataBaseId));
                // Escaped before storing; LoadFromDataRow reverses it.
                commandObj.Parameters.AddWithValue("@fileName", SQLiteCoder.Escape(fid.fileName) ?? "");
                commandObj.Parameters.AddWithValue("@filePath", SQLiteCoder.Escape(fid.filePath) ?? "");
                tempObj = commandObj.ExecuteScalar();
                commandObj.Dispose();

                if (!SQLiteCoder.isTransactionOpen)
                {
                    SQLiteCoder.CloseConnection();
                }
            }
            catch (Exception ex)
            {
                Helpers.Log.WriteError("FileInfoDataSQLiteCoder.Insert :: " + ex.ToString(), true);
            }
        }

        public static void Update(FileInfoData fid, string fileInfoDataBaseId)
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

                // The row is matched by row id, not guid, so the guid column is rewritten too.
                string sqlString = "UPDATE FileInfoData SET [fileInfoGuid]=@fileInfoGuid, [createDate]=@createDate, [lastOpenDate]=@lastOpenDate," +
                    " [entryId]=@entryId" +
                    "  WHERE [fileInfoId]=@fileInfoId";

                string createDate = fid.createDate.ToString("yyyy-MM-dd HH:mm:ss.fffffff");
                string lastOpenDate = fid.lastOpenDate.ToString("yyyy-MM-dd HH:mm:ss.fffffff");

                Helpers.Log.Write("FileInfoDataSQLitecoder.Update : " + sqlString);
                SQLiteCommand commandObj = new SQLiteCommand(sqliteConnection);
                commandObj.CommandText = sqlString;
                commandObj.Parameters.AddWithValue("@fileInfoId", fileInfoDataBaseId ?? "");
                commandObj.Parameters.AddWithValue("@fileInfoGuid", fid.fileInfoGuid ?? "");
                commandObj.Parameters.AddWithValue("@createDate", createDate);
                commandObj.Parameters.AddWithValue("@lastOpenDate", lastOpenDate);
                commandObj.Parameters.AddWithValue("@entryId", fid.entryId ?? "");
                object tempObj = commandObj.ExecuteScalar();



                // The FTS row is matched by the same fileInfoId, so both tables must carry it.
                sqlString = "UPDATE FileInfoFTS SET [filePath]=@filePath, [fileName]=@fileName  WHERE [fileInfoId]=@fileInfoId";

                Helpers.Log.Write("FileInfoDataSQliteCoder.Update : " + sqlString);
                commandObj = new SQLiteCommand(sqliteConnection);
                commandObj.CommandText = sqlString;
                commandObj.Parameters.AddWithValue("@fileInfoId", fileInfoDataBaseId ?? "");
                commandObj.Parameters.AddWithValue("@filePath", SQLiteCoder.Escape(fid.filePath) ?? "");
                commandObj.Parameters.AddWithValue("@fileName", SQLiteCoder.Escape(fid.fileName) ?? "");
                tempObj = commandObj.ExecuteScalar();

                commandObj.Dispose();

                if (!SQLiteCoder.isTransactionOpen)
                {
                    SQLiteCoder.CloseConnection();
                }
            }
            catch (Exception ex)
            {
                Helpers.Log.WriteError("FileInfoDataSQLiteCoder.Update :: " + ex.ToString(), true);
            }
        }

        public static void Delete(FileInfoData fid)
        {
            try
            {
                string fileInfoDataBaseId = FileInfoDataSQLiteCoder.GetFileInfoDataBaseId(fid);

                // "" means no stored row, so no connection is opened and nothing is deleted.
                if (fileInfoDataBaseId == "")
                {
                    return; // dblocation not found nowhere is a delete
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

                // Both tables are cleared by the same fileInfoId, so no FTS row is left without
                // its data row.
                string sqlString = "DELETE FROM FileInfoData WHERE [fileInfoId]=@fileInfoId";

                Helpers.Log.Write("FileInfoDataSQLitecoder.Delete : " + sqlString);
                SQLiteCommand commandObj = new SQLiteCommand(sqliteConnection);
                commandObj.CommandText = sqlString;
                commandObj.Parameters.AddWithValue("@fileInfoId", fileInfoDataBaseId);
                commandObj.ExecuteScalar();

                sqlString = "DELETE FROM FileInfoFTS WHERE [fileInfoId]=@fileInfoId";

                Helpers.Log.Write("FileInfoDataSQliteCoder.Delete : " + sqlString);
                commandObj = new SQLiteCommand(sqliteConnection);
                commandObj.CommandText = sqlString;
                commandObj.Parameters.AddWithValue("@fileInfoId", fileInfoDataBaseId);
                commandObj.ExecuteScalar();

                commandObj.Dispose();

                if (!SQLiteCoder.isTransactionOpen)
                {
                    SQLiteCoder.CloseConnection();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Delete", true);
            }
        }

        // delete callback from delete queue
        public static void DeleteCallback(object callbackParam)
        {
            try
            {
                // Any other parameter type is ignored.
                if (callbackParam is FileInfoData)
                    FileInfoDataSQLiteCoder.Delete((FileInfoData)callbackParam);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "", true);
            }
        }



        /// <summary>
        /// For each matching file, adds a result carrying its fileInfoGuid to so.searchResults,
        /// most recently opened first. Results are appended to the list, not replacing it.
        /// </summary>
        public static void Search(SearchObject so)
        {
            try
            {
                DataTable dt = new DataTable();
                DataSet ds = new DataSet();

                List<string> searchParts = SQLiteCoder.ParseSearchString(so.searchString);
                // No search parts means no query runs and no results are added.
                if (searchParts.Count == 0) return;

                string sqlString = "SELECT * FROM FileInfoFTS  as FIFTS " +
                                   "LEFT JOIN FileInfoData as FID " +
                                   "ON FIFTS.[fileInfoId]=FID.[fileInfoId] " +
                                   "WHERE inRecycle='0' ";

                if (searchParts.Count() > 0)
                    sqlString += " AND (";

                for (int i = 0; i < searchParts.Count(); i++)
                {
                    if (i > 0)
                        sqlString += " AND ";

                    // Parts are joined with AND, and each may match either path or name. If the
                    // search string yields two parts, a row must contain both, each in either
                    // column.
                    sqlString += "(FIFTS.filePath like @searchPart" + i + " OR FIFTS.fileName like @searchPart" + i + ") ";
                }

                if (searchParts.Count() > 0)
                    sqlString += ") ";

                sqlString += " ORDER BY FID.lastOpenDate DESC";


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
                for (int i = 0; i < searchParts.Count(); i++)
                {
                    // The % wildcards make each part a substring match. Values go in as
                    // parameters, not into the SQL text.
                    commandObj.Parameters.AddWithValue("@searchPart" + i, "%" + searchParts[i] + "%");
                }
                SQLiteDataReader rd = commandObj.ExecuteReader();
                dt.Load(rd);
                rd.Close();

                commandObj.Dispose();

                if (!SQLiteCoder.isTransactionOpen)
                {
                    SQLiteCoder.CloseConnection();
                }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    SearchResultObject sro = new SearchResultObject();
                    DataRow dr = dt.Rows[i];

                    // The LEFT JOIN can leave the FileInfoData columns null, which gives "" here;
                    // those rows are dropped below.
                    sro.objectGuid = dr["fileInfoGuid"].ToString();
                    sro.objectType = ObjectType.fileInfo;

                    if(sro.objectGuid != "") // we need the guid...!
                        so.searchResults.Add(sro);
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MailDataSQLiteCoder.Search", true);
            }
        }
    }
}
