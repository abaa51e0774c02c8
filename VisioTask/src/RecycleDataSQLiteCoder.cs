using System;
using System.Linq;

using System.Data;
using System.Data.SQLite;
using DataProviders.Enums;
using VisioTask;

namespace VisioTask
{
    public class RecycleDataSQLiteCoder
    {
        public static void LoadFromDataRow(RecycleData rd, DataRow dr)
        {
            try
            {
                rd.objectId = dr["objectId"].ToString();
                int iResult;
                // If TryParse fails, iResult becomes 0, so an unreadable type maps to ObjectType
                // 0. The same applies to the parent type.
                int.TryParse(dr["objectType"].ToString(), out iResult);
                rd.objectType = (ObjectType)iResult;
                rd.objectParentId = dr["objectParentId"].ToString();
                rd.deleteSessionId = dr["deleteSessionId"].ToString();
                int.TryParse(dr["objectParentType"].ToString(), out iResult);
                rd.objectParentType = (ObjectType)iResult;
                rd.deleteDate = DateTime.Parse(dr["deleteDate"].ToString());
                // The name is escaped on insert, so it must be unescaped here.
                rd.objectName = SQLiteCoder.UnEscape(dr["objectName"].ToString());
                int.TryParse(dr["objectSize"].ToString(), out iResult);
                rd.objectSize = iResult;
                // Pointers are not stored, so they always come back null for the caller to
                // resolve.
                rd.objectPointer = null;
                rd.objectParentPointer = null;
            }
            catch (Exception e)
            {
                // The error is handled here, not rethrown, so rd may keep only the fields set
                // before the failure.
                ExceptionHandler.HandleException(e, "RecycleDataSQLiteCoder.LoadFromDataRow", true);
            }
        }

        /// <summary>
        /// Save never updates; each call inserts a new row.
        /// </summary>
        public static void Save(RecycleData rd)
        {
            Insert(rd);
        }

        public static void Insert(RecycleData rd)
        {
            try
            {
                SQLiteConnection conn;
                // Inside an open transaction, reuse its connection and leave it open. Otherwise
                // open one here and close it at the end.
                if (!SQLiteCoder.isTransactionOpen)
                    conn = SQLiteCoder.OpenConnection();
                else
                    conn = SQLiteCoder.sqliteConnection;

                String sql = "INSERT INTO RecycleData ([objectId], [objectType], [objectName], [objectSize]" +
                                ", [objectParentId], [objectParentType], [deleteDate], [deleteSessionId]) VALUES " +
                                                    "(@objectId, @objectType, @objectName, @objectSize, @objectParentId, @objectParentType, @deleteDate, @deleteSessionId)";

                // The date is stored as text to the second, so milliseconds are lost.
                // LoadFromDataRow reads it back with DateTime.Parse, and the two must stay in
                // step.
                String deleteDate = rd.deleteDate.ToString("yyyy-MM-dd HH:mm:ss");

                SQLiteCommand com = new SQLiteCommand(conn);
                com.CommandText = sql;
                com.Parameters.AddWithValue("@objectId", rd.objectId);
                com.Parameters.AddWithValue("@objectType", (int)rd.objectType);
                com.Parameters.AddWithValue("@objectName", SQLiteCoder.Escape(rd.objectName));
                com.Parameters.AddWithValue("@objectSize", rd.objectSize);
                com.Parameters.AddWithValue("@objectParentId", rd.objectParentId);
                com.Parameters.AddWithValue("@objectParentType", (int)rd.objectParentType);
                com.Parameters.AddWithValue("@deleteDate", deleteDate);
                com.Parameters.AddWithValue("@deleteSessionId", rd.deleteSessionId);
                com.ExecuteScalar();
                com.Dispose();

                if (!SQLiteCoder.isTransactionOpen)
                    SQLiteCoder.CloseConnection();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "RecycleDataSQLiteCoder.Insert", true);
            }
        }

        public static void Delete(RecycleData rd)
        {
            try
            {
                SQLiteConnection conn;
                if (!SQLiteCoder.isTransactionOpen)
                    conn = SQLiteCoder.OpenConnection();
                else
                    conn = SQLiteCoder.sqliteConnection;

                // Every row with this objectId is removed, whatever its other fields.
                String sql = "DELETE FROM RecycleData WHERE [objectId]=@objectId";
                SQLiteCommand com = new SQLiteCommand(conn);
                com.CommandText = sql;
                com.Parameters.AddWithValue("@objectId", rd.objectId);
                com.ExecuteScalar();
                com.Dispose();

                if (!SQLiteCoder.isTransactionOpen)
                    SQLiteCoder.CloseConnection();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "RecycleDataSQLiteCoder.Delete", true);
            }
        }

        /// <summary>
        /// Delete handles its own errors, so only a failed cast reaches this catch.
        /// </summary>
        public static void DeleteCallback(Object saveParam)
        {
            try
            {
                // Delete from database
                Delete((RecycleData)saveParam);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "DeletepCallback", true);
            }

        }
    }
}
