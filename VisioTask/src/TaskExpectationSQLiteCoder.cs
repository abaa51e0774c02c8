using System;
using System.Data;
using System.Data.SQLite;
using Helpers;

namespace VisioTask
{
    /// <summary>
    /// Persists TaskExpectation rows keyed by expectationGuid, with the same connection rule as the
    /// other coders. There is no exception handling here, so errors reach the caller.
    /// </summary>
    public class TaskExpectationSQLiteCoder
    {

        public static void LoadFromDataRow(TaskExpectation taskExp, DataRow dr)
        {
            // The text is stored escaped by Insert and Update, so it must be unescaped on load.
            taskExp.expectation = SQLiteCoder.UnEscape(dr["expectation"].ToString());
            taskExp.expectationGuid = dr["expectationGuid"].ToString();
        }

        public static string GetTaskExpectationBaseId(TaskExpectation taskExp)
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
            string sqlstr = "SELECT [expectationId] FROM TaskExpectation WHERE [expectationGuid]=@expectationGuid";
            SQLiteCommand cmd = new SQLiteCommand(sqlite);
            cmd.CommandText = sqlstr;
            cmd.Parameters.AddWithValue("@expectationGuid", taskExp.expectationGuid);
            Object result = cmd.ExecuteScalar();
            cmd.Dispose();
            if (SQLiteCoder.isTransactionOpen == false)
            {
                SQLiteCoder.CloseConnection();
            }
            // "" means no row with this guid exists. Save relies on that.
            if (result == null)
            {
                return "";
            }
            return result.ToString();
        }

        /// <summary>
        /// Upsert by guid: a new guid inserts, a known guid updates the found expectationId.
        /// </summary>
        public static void Save(TaskExpectation taskExp, AreaInfoData areaInfo)
        {
            string found = GetTaskExpectationBaseId(taskExp);
            if (found == "")
            {
                Insert(taskExp, areaInfo);
            }
            else
            {
                Update(taskExp, areaInfo, found);
            }
        }

        public static void Insert(TaskExpectation taskExp, AreaInfoData areaInfo)
        {
            string areaInfoBaseId = AreaInfoSQLiteCoder.GetAreaInfoDataBaseId(areaInfo);
            // An area with no database row is stored with areaId "0".
            if (areaInfoBaseId == "")
            {
                areaInfoBaseId = "0";
            }
            SQLiteConnection sqlite;
            if (SQLiteCoder.isTransactionOpen == false)
            {
                sqlite = SQLiteCoder.OpenConnection();
            }
            else
            {
                sqlite = SQLiteCoder.sqliteConnection;
            }
            string sqlstr = @"INSERT INTO TaskExpectation ([expectationGuid], [areaId], [expectation]) " +
                            "VALUES (@expectationGuid, @areaId, @expectation)";
            SQLiteCommand cmd = new SQLiteCommand(sqlite);
            cmd.CommandText = sqlstr;
            cmd.Parameters.AddWithValue("@expectationGuid", taskExp.expectationGuid);
            cmd.Parameters.AddWithValue("@areaId", areaInfoBaseId);
            // Escape here must stay paired with UnEscape in LoadFromDataRow.
            cmd.Parameters.AddWithValue("@expectation", SQLiteCoder.Escape(taskExp.expectation));
            cmd.ExecuteScalar();
            cmd.Dispose();
            if (SQLiteCoder.isTransactionOpen == false)
            {
                SQLiteCoder.CloseConnection();
            }
        }

        /// <summary>
        /// Only the expectation text is written. The row is chosen by expectationId, and areaId
        /// keeps the value it got at insert.
        /// </summary>
        public static void Update(TaskExpectation taskExp, AreaInfoData areaInfo, string taskExpectationBaseId)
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
            string areaInfoBaseId = AreaInfoSQLiteCoder.GetAreaInfoDataBaseId(areaInfo);
            if (areaInfoBaseId == "")
            {
                areaInfoBaseId = "0";
            }
            string sqlstr = "UPDATE TaskExpectation SET [expectation]=@expectation WHERE [expectationId]=@expectationId";
            SQLiteCommand cmd = new SQLiteCommand(sqlite);
            cmd.CommandText = sqlstr;
            cmd.Parameters.AddWithValue("@expectation", SQLiteCoder.Escape(taskExp.expectation));
            cmd.Parameters.AddWithValue("@expectationId", taskExpectationBaseId);
            cmd.ExecuteScalar();
            cmd.Dispose();
            if (SQLiteCoder.isTransactionOpen == false)
            {
                SQLiteCoder.CloseConnection();
            }
        }

    }
}
