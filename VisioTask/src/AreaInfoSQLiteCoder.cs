using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using DataProviders.Enums;

namespace VisioTask
{
    /// <summary>
    /// Maps an AreaInfoData onto AreaInfoData (plain fields), AreaInfoFTS (task text),
    /// TaskExpectation and AreaCategoryPriority, keyed by areaId. The accountable person and the
    /// strategic objective are stored as ids of their rows, looked up by their (escaped) text.
    /// Like the other coders, it reuses the shared connection while a transaction is open and
    /// otherwise opens and closes it around each call.
    /// </summary>
    public class AreaInfoSQLiteCoder
    {
        /// <summary>
        /// Inside a transaction every statement must run on the one shared connection, so it is
        /// neither opened here nor closed in Disconnect.
        /// </summary>
        static SQLiteConnection Connect()
        {
            return SQLiteCoder.isTransactionOpen ? SQLiteCoder.sqliteConnection : SQLiteCoder.OpenConnection();
        }

        static void Disconnect()
        {
            if (!SQLiteCoder.isTransactionOpen)
                SQLiteCoder.CloseConnection();
        }

        static object Scalar(string sql, params object[] nameValues)
        {
            SQLiteConnection connection = Connect();
            SQLiteCommand command = new SQLiteCommand(connection);
            command.CommandText = sql;
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
                command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
            object result = command.ExecuteScalar();
            command.Dispose();
            Disconnect();
            return result;
        }

        /// <summary>
        /// Takes the same name and value pairs as Scalar. The whole result is loaded into memory
        /// before the connection is released.
        /// </summary>
        static DataTable Table(string sql, params object[] nameValues)
        {
            DataTable table = new DataTable();
            SQLiteConnection connection = Connect();
            SQLiteCommand command = new SQLiteCommand(connection);
            command.CommandText = sql;
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
                command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
            SQLiteDataReader reader = command.ExecuteReader();
            table.Load(reader);
            reader.Close();
            command.Dispose();
            Disconnect();
            return table;
        }

        /// <summary>
        /// Null, DBNull and unparsable text give defaultValue. Parsing follows the current culture,
        /// so stored dates must be in a form it can read.
        /// </summary>
        static DateTime ParseDate(object value, DateTime defaultValue)
        {
            DateTime result;
            return DateTime.TryParse(value == null ? "" : value.ToString(), out result) ? result : defaultValue;
        }

        /// <summary>
        /// Null, DBNull, empty, non-numeric or out-of-range text all give 0. "12.5" also gives 0.
        /// </summary>
        static int ParseInt(object value)
        {
            int result;
            int.TryParse(value == null ? "" : value.ToString(), out result);
            return result;
        }

        /// <summary>
        /// Fills the area from a row of the AreasManagerSQLiteCoder select, then reads its
        /// expectations and its subtasks that are not in the recycle bin.
        /// </summary>
        public static void LoadFromDataRow(AreaInfoData areaInfo, DataRow dr)
        {
            try
            {
                // Id is read first because the expectation and subtask queries below are keyed by
                // it.
                areaInfo.Id = ParseInt(dr["areaId"]);
                areaInfo.areaGuid = dr["areaGuid"].ToString();
                areaInfo.task = SQLiteCoder.UnEscape(dr["task"].ToString());
                areaInfo.accountable = SQLiteCoder.UnEscape(dr["accountable"].ToString());
                areaInfo.strategic = SQLiteCoder.UnEscape(dr["strategic"].ToString());
                areaInfo.when = ParseDate(dr["when"], areaInfo.when);
                // The casts do not check the value. A number with no enum member is kept as it is,
                // and an empty column becomes 0.
                areaInfo.priority = (PriorityConst)ParseInt(dr["priority"]);
                areaInfo.importance = (ImportanceConst)ParseInt(dr["importance"]);
                areaInfo.urgency = (UrgencyConst)ParseInt(dr["urgency"]);
                areaInfo.difficulty = (DifficultyConst)ParseInt(dr["difficulty"]);
                areaInfo.riskLate = (RiskConst)ParseInt(dr["riskLate"]);
                areaInfo.status = ParseInt(dr["status"]);
                areaInfo.mailSortStatus = ParseInt(dr["mailSortStatus"]);
                // Only the value 1 means recycled. An empty column or any other value reads as not
                // recycled.
                areaInfo.inRecycle = ParseInt(dr["inRecycle"]) == 1;
                areaInfo.newSubtaskOrder = ParseInt(dr["newSubtaskOrder"]);
                areaInfo.CreateDate = ParseDate(dr["createDate"], areaInfo.CreateDate);
                areaInfo.newMessageCount = ParseInt(dr["newMessageCount"]);
                areaInfo.ScheduledDate = ParseDate(dr["scheduledDate"], areaInfo.ScheduledDate);
                // An empty completedDate means not completed. A non-empty value that does not
                // parse becomes the current time.
                areaInfo.CompliteDate = string.IsNullOrEmpty(dr["completedDate"].ToString()) ? null : (DateTime?)ParseDate(dr["completedDate"], DateTime.Now);
                // An empty categoryId reads as 0, which replaces the default category set by the
                // constructor.
                areaInfo.CategoryId = ParseInt(dr["categoryId"]);

                // Cleared first so that loading into an already filled object does not duplicate
                // entries.
                areaInfo.expectations.Clear();
                DataTable expectations = Table("SELECT * FROM TaskExpectation WHERE [areaId]=@areaId ORDER BY [expectationId]", "@areaId", areaInfo.Id);
                foreach (DataRow row in expectations.Rows)
                {
                    TaskExpectation te = new TaskExpectation();
                    TaskExpectationSQLiteCoder.LoadFromDataRow(te, row);
                    areaInfo.expectations.Add(te);
                }

                areaInfo.subtaskList.Clear();
                // Recycled subtasks are left out, so they never enter subtaskList. The LEFT JOIN
                // keeps a subtask that has no SubtaskFTS row; its text then reads as empty.
                DataTable subtasks = Table("SELECT SD.[subtaskId], SD.[subtaskGuid], SD.[eventSource], SD.[dateOpen], SD.[who], SD.[when], SD.[status], SD.[order], SD.[inRecycle], " +
                    "SD.[scheduledDate], SD.[completedDate], SD.[categoryId], SD.[timeTablePriority], SFTS.[taskText], SFTS.[comment] " +
                    "FROM SubtaskData as SD LEFT JOIN SubtaskFTS as SFTS ON SD.[subtaskId]=SFTS.[subtaskId] " +
                    "WHERE SD.[areaId]=@areaId AND SD.[inRecycle]='0' ORDER BY SD.[subtaskId]", "@areaId", areaInfo.Id.ToString());
                foreach (DataRow row in subtasks.Rows)
                {
                    SubTaskData subtask = new SubTaskData();
                    SubtaskDataSQLiteCoder.LoadFromDataRow(subtask, row);
                    // Each subtask points back to the area that holds it.
                    subtask.parentAreaInfo = areaInfo;
                    areaInfo.subtaskList.Add(subtask);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreaInfoSQLiteCoder.LoadFromDataRow", true);
            }
        }

        /// <summary>
        /// Category id to the area's priority within that time-table category.
        /// </summary>
        public static Dictionary<int, int> LoadAreaCategoryPrioritys(int areaId)
        {
            Dictionary<int, int> result = new Dictionary<int, int>();
            try
            {
                DataTable table = Table("SELECT [categoryId], [priority] FROM AreaCategoryPriority WHERE [areaId]=@areaId", "@areaId", areaId);
                foreach (DataRow row in table.Rows)
                {
                    // If a category appears in more than one row, the last row read wins.
                    result[ParseInt(row["categoryId"])] = ParseInt(row["priority"]);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreaInfoSQLiteCoder.LoadAreaCategoryPrioritys", true);
            }
            // After an error, the entries read so far are returned, possibly none.
            return result;
        }

        /// <summary>
        /// The areaId of the row with this areaGuid as text, or "" when there is none.
        /// </summary>
        public static string GetAreaInfoDataBaseId(AreaInfoData areaInfo)
        {
            try
            {
                if (areaInfo == null)
                    return "";
                // ExecuteScalar reads only the first row, so if several rows share the guid, the
                // first one's id is used.
                object result = Scalar("SELECT [areaId] FROM AreaInfoData WHERE [areaGuid]=@areaGuid", "@areaGuid", areaInfo.areaGuid);
                return result == null ? "" : result.ToString();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GetAreaInfoDataBaseId", true);
            }
            return "";
        }

        /// <summary>
        /// Reads the area with areaInfo.areaGuid, recycled or not. Nothing changes when it is not
        /// found.
        /// </summary>
        public static void Load(AreaInfoData areaInfo)
        {
            try
            {
                // The LEFT JOINs keep the area when its text, accountable or strategic row is
                // missing; those columns then read as empty.
                DataTable table = Table("SELECT AID.*, AIFTS.[task], ACC.[accountable], STR.[strategic] FROM AreaInfoData as AID " +
                    "LEFT JOIN AreaInfoFTS as AIFTS ON AID.[areaId]=AIFTS.[areaId] " +
                    "LEFT JOIN Accountable as ACC ON AID.[accountableId]=ACC.[accountableID] " +
                    "LEFT JOIN StrategicObjective as STR ON AID.[strategicId]=STR.[strategicId] " +
                    "WHERE AID.[areaGuid]=@areaGuid", "@areaGuid", areaInfo.areaGuid);
                if (table.Rows.Count == 0)
                    return;
                LoadFromDataRow(areaInfo, table.Rows[0]);
                // Replaces the dictionary with a new one, so holders of the old dictionary keep
                // the old values.
                areaInfo.CategoryesPriority = LoadAreaCategoryPrioritys(areaInfo.Id);
                int priority;
                // Without an entry for the current category, TimeTablePriority keeps the value it
                // had.
                if (areaInfo.CategoryesPriority.TryGetValue(areaInfo.CategoryId, out priority))
                    areaInfo.TimeTablePriority = priority;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreaInfoSQLiteCoder.Load", true);
            }
        }

        /// <summary>
        /// Inserts the area when its guid has no row yet, else updates it. Its expectations are
        /// written anew and its time-table priority is kept as the priority of its category.
        /// </summary>
        public static void Save(AreaInfoData areaInfo)
        {
            try
            {
                // Looked up by the escaped text, the form in which it is stored. When no row
                // matches, the id 0 is stored.
                object accountableId = Scalar("SELECT [accountableID] FROM Accountable WHERE [accountable]=@accountable", "@accountable", SQLiteCoder.Escape(areaInfo.accountable ?? ""));
                object strategicId = Scalar("SELECT [strategicId] FROM StrategicObjective WHERE [strategic]=@strategic", "@strategic", SQLiteCoder.Escape(areaInfo.strategic ?? ""));
                // Whether to insert or update depends only on whether a row has this guid.
                string areaId = GetAreaInfoDataBaseId(areaInfo);
                // One parameter set serves both statements: the INSERT does not use @areaId, which
                // is "" for a new area, and the UPDATE does not change areaGuid. completedDate is
                // written as "" when not completed, which LoadFromDataRow reads back as null.
                // inRecycle is written as the text "1" or "0", matching the '0' filters of the
                // queries.
                object[] values = new object[] {
                    "@areaGuid", areaInfo.areaGuid,
                    "@accountableId", accountableId == null ? 0 : ParseInt(accountableId),
                    "@strategicId", strategicId == null ? 0 : ParseInt(strategicId),
                    "@when", SQLiteCoder.FormatDateTime(areaInfo.when),
                    "@priority", (int)areaInfo.priority,
                    "@importance", (int)areaInfo.importance,
                    "@urgency", (int)areaInfo.urgency,
                    "@difficulty", (int)areaInfo.difficulty,
                    "@riskLate", (int)areaInfo.riskLate,
                    "@status", areaInfo.status,
                    "@mailSortStatus", areaInfo.mailSortStatus,
                    "@inRecycle", areaInfo.inRecycle ? "1" : "0",
                    "@newSubtaskOrder", areaInfo.newSubtaskOrder,
                    "@createDate", SQLiteCoder.FormatDateTime(areaInfo.CreateDate),
                    "@newMessageCount", areaInfo.newMessageCount,
                    "@scheduledDate", SQLiteCoder.FormatDateTime(areaInfo.ScheduledDate),
                    "@completedDate", areaInfo.CompliteDate.HasValue ? SQLiteCoder.FormatDateTime(areaInfo.CompliteDate.Value) : "",
                    "@categoryId", areaInfo.CategoryId,
                    "@areaId", areaId };
                if (areaId == "")
                {
                    Scalar("INSERT INTO AreaInfoData ([areaGuid], [accountableId], [strategicId], [when], [priority], [importance], [urgency], [difficulty], [riskLate], [status], " +
                        "[mailSortStatus], [inRecycle], [newSubtaskOrder], [createDate], [newMessageCount], [scheduledDate], [completedDate], [categoryId]) VALUES " +
                        "(@areaGuid, @accountableId, @strategicId, @when, @priority, @importance, @urgency, @difficulty, @riskLate, @status, " +
                        "@mailSortStatus, @inRecycle, @newSubtaskOrder, @createDate, @newMessageCount, @scheduledDate, @completedDate, @categoryId)", values);
                    // The new areaId is read back by guid, since the INSERT run through Scalar
                    // returns no id. The AreaInfoFTS row needs that id.
                    areaId = GetAreaInfoDataBaseId(areaInfo);
                    Scalar("INSERT INTO AreaInfoFTS ([areaId], [task]) VALUES (@areaId, @task)", "@areaId", areaId, "@task", SQLiteCoder.Escape(areaInfo.task ?? ""));
                }
                else
                {
                    Scalar("UPDATE AreaInfoData SET [accountableId]=@accountableId, [strategicId]=@strategicId, [when]=@when, [priority]=@priority, [importance]=@importance, " +
                        "[urgency]=@urgency, [difficulty]=@difficulty, [riskLate]=@riskLate, [status]=@status, [mailSortStatus]=@mailSortStatus, [inRecycle]=@inRecycle, " +
                        "[newSubtaskOrder]=@newSubtaskOrder, [createDate]=@createDate, [newMessageCount]=@newMessageCount, [scheduledDate]=@scheduledDate, " +
                        "[completedDate]=@completedDate, [categoryId]=@categoryId WHERE [areaId]=@areaId", values);
                    Scalar("UPDATE AreaInfoFTS SET [task]=@task WHERE [areaId]=@areaId", "@areaId", areaId, "@task", SQLiteCoder.Escape(areaInfo.task ?? ""));
                }
                // Parsed from text, so an empty areaId gives 0.
                areaInfo.Id = ParseInt(areaId);

                // Expectations are replaced wholesale: the old rows are deleted and each one in
                // memory is saved anew, after Id has been set.
                Scalar("DELETE FROM TaskExpectation WHERE [areaId]=@areaId", "@areaId", areaId);
                foreach (TaskExpectation te in areaInfo.expectations)
                {
                    TaskExpectationSQLiteCoder.Save(te, areaInfo);
                }

                // Stores the current TimeTablePriority under the current category before the rows
                // are rewritten, so Load finds it again through CategoryesPriority.
                areaInfo.CategoryesPriority[areaInfo.CategoryId] = areaInfo.TimeTablePriority;
                // All category priorities of the area are deleted and then rewritten from the
                // dictionary.
                Scalar("DELETE FROM AreaCategoryPriority WHERE [areaId]=@areaId", "@areaId", areaId);
                foreach (KeyValuePair<int, int> pair in areaInfo.CategoryesPriority.ToList())
                {
                    Scalar("INSERT INTO AreaCategoryPriority ([areaId], [categoryId], [priority]) VALUES (@areaId, @categoryId, @priority)",
                        "@areaId", areaId, "@categoryId", pair.Key, "@priority", pair.Value);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreaInfoSQLiteCoder.Save", true);
            }
        }

        /// <summary>
        /// Runs on the DB queue (CallbackSaveItem): writes only newMessageCount. An area with no
        /// row yet, such as the inbox of unsorted mail, is saved whole.
        /// </summary>
        public static void UpdateNewMessageCountCallback(object param)
        {
            try
            {
                AreaInfoData areaInfo = (AreaInfoData)param;
                // The inbox has an empty guid. If no row has its guid yet, the area is saved whole
                // so the next call has a row to update.
                if (GetAreaInfoDataBaseId(areaInfo) == "")
                {
                    Save(areaInfo);
                    return;
                }
                Scalar("UPDATE AreaInfoData SET [newMessageCount]=@newMessageCount WHERE [areaGuid]=@areaGuid",
                    "@newMessageCount", areaInfo.newMessageCount, "@areaGuid", areaInfo.areaGuid);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "UpdateNewMessageCountCallback", true);
            }
        }

        /// <summary>
        /// Appends one result per area, not in the recycle bin, whose task text contains every
        /// term of the search string.
        /// </summary>
        public static void Search(SearchObject so)
        {
            try
            {
                // With no terms, nothing is added to the results.
                List<string> terms = SQLiteCoder.ParseSearchString(so.searchString);
                if (terms.Count == 0)
                    return;
                // The inRecycle filter on AID also drops FTS rows with no matching AreaInfoData
                // row, since their AID columns are null. The text '0' matches how Save writes
                // inRecycle.
                string sql = "SELECT AID.[areaGuid] FROM AreaInfoFTS as AIFTS LEFT JOIN AreaInfoData as AID ON AIFTS.[areaId]=AID.[areaId] WHERE AID.[inRecycle]='0'";
                List<object> values = new List<object>();
                for (int i = 0; i < terms.Count; i++)
                {
                    // Each term gets its own parameter, @term0, @term1 and so on, and every term
                    // must match. For the terms "plan" and "draft" the query ends "AND
                    // (AIFTS.[task] like @term0) AND (AIFTS.[task] like @term1)", bound to
                    // "%plan%" and "%draft%".
                    sql += " AND (AIFTS.[task] like @term" + i + ")";
                    values.Add("@term" + i);
                    values.Add("%" + terms[i] + "%");
                }
                DataTable table = Table(sql, values.ToArray());
                foreach (DataRow row in table.Rows)
                {
                    string guid = row["areaGuid"].ToString();
                    // Rows with an empty guid, such as the inbox, never become results.
                    if (guid == "")
                        continue;
                    so.searchResults.Add(new SearchResultObject { objectGuid = guid, objectType = ObjectType.area });
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreaInfoSQLiteCoder.Search", true);
            }
        }
    }
}
