/*
 * Stores subtask records in SQLite across two tables. SubtaskData holds the scalar fields under an
 * integer subtaskId, and SubtaskFTS holds taskText and comment under the same subtaskId. Save
 * looks up the integer id by the subtask's guid and then calls Insert or Update; Load and Search
 * read rows back, and Load passes the row to LoadFromDataRow. Every method checks
 * SQLiteCoder.isTransactionOpen: when it is false the method opens and closes its own connection,
 * otherwise it runs on the shared SQLiteCoder.sqliteConnection and leaves it open. Each method
 * catches its own errors and passes them to ExceptionHandler.HandleException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Data;
using DataProviders.Enums;

namespace VisioTask
{
    class SubtaskDataSQLiteCoder
    {
        /// <summary>
        /// Copies one joined SubtaskData/SubtaskFTS row into the subtask, converting each column
        /// from its string form; text columns go through SQLiteCoder.UnEscape to match the Escape
        /// that Insert and Update apply. Fields are assigned in order, so if a parse throws (for
        /// example int.Parse on an empty categoryId), the fields before it already hold the row's
        /// values and the later ones keep their old values.
        /// </summary>
        public static void LoadFromDataRow(SubTaskData subtask, DataRow dr)
        {
            try{
                subtask.Id = int.Parse(dr["subtaskId"].ToString());
                subtask.subtaskGuid = dr["subtaskGuid"].ToString();
                subtask.order = dr["order"].ToString();
                subtask.eventName = SQLiteCoder.UnEscape(dr["eventSource"].ToString());
                subtask.CreateDate = DateTime.Parse(dr["dateOpen"].ToString());
                subtask.who = SQLiteCoder.UnEscape(dr["who"].ToString());
                subtask.dueDate = DateTime.Parse(dr["when"].ToString());
                subtask.ScheduledDate = DateTime.Parse(dr["scheduledDate"].ToString());
                // An empty completedDate, which Insert and Update write when CompliteDate has no
                // value, reads back as null instead of reaching DateTime.Parse.
                subtask.CompliteDate = string.IsNullOrEmpty(dr["completedDate"].ToString()) ? null : (DateTime?)DateTime.Parse(dr["completedDate"].ToString());
                subtask.CategoryId = int.Parse(dr["categoryId"].ToString());
                subtask.ProgressStatus = dr["status"].ToString();
                int tmpDeleteInt;
                // TryParse leaves 0 on text it cannot parse, so only a stored value of exactly 1
                // marks the subtask as recycled; an empty or malformed inRecycle reads as not
                // recycled.
                int.TryParse(dr["inRecycle"].ToString(), out tmpDeleteInt);
                subtask.inRecycle = (tmpDeleteInt == 1) ? true : false;
                subtask.taskText = SQLiteCoder.UnEscape(dr["taskText"].ToString());
                subtask.comment = SQLiteCoder.UnEscape(dr["comment"].ToString());
                subtask.TimeTablePriority = int.Parse(dr["timeTablePriority"].ToString());
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err, "LoadFromDataRow", true);
            }
        }

        /// <summary>
        /// Returns the matching row's integer subtaskId as a string, or the empty string when no
        /// row has this guid; Save uses that empty string to choose Insert. If the handler returns
        /// after an error, the result is also the empty string.
        /// </summary>
        public static string GetSubtaskBaseId(SubTaskData subtask){
            try{
                string subtaskDataBaseId = "";
                SQLiteConnection sqliteConnection;
                // Outside a transaction the method owns a fresh connection and closes it at the
                // end; inside one it borrows the shared connection and leaves it open for the rest
                // of the caller's transaction.
                if(!SQLiteCoder.isTransactionOpen){
                    sqliteConnection = SQLiteCoder.OpenConnection();
                }
                else{
                    sqliteConnection = SQLiteCoder.sqliteConnection;
                }
                string sqlRequest = "SELECT [subtaskId] FROM SubtaskData WHERE [subtaskGuid]=@subtaskGuid";
                SQLiteCommand sqlComm = new SQLiteCommand(sqliteConnection);
                sqlComm.CommandText = sqlRequest;
                sqlComm.Parameters.AddWithValue("@subtaskGuid", subtask.subtaskGuid);
                // ExecuteScalar yields the first column of the first row, or null when no row
                // matches.
                object res = sqlComm.ExecuteScalar();
                sqlComm.Dispose();
                if(!SQLiteCoder.isTransactionOpen){
                    SQLiteCoder.CloseConnection();
                }
                if (res!=null)
                {
                    subtaskDataBaseId = res.ToString();
                }

                return subtaskDataBaseId;
            }
            catch(Exception err){
                ExceptionHandler.HandleException(err, "GetSubtaskBaseId", true);
            }
            return "";
        }

        /// <summary>
        /// Matches by guid: an existing row is updated in place under its subtaskId, and an unknown
        /// guid gets a new row. The parent area's database id is resolved first, so both paths
        /// store the same areaId link.
        /// </summary>
        public static void Save(SubTaskData subtask)
        {
            try{
                string areaBaseId = AreaInfoSQLiteCoder.GetAreaInfoDataBaseId(subtask.parentAreaInfo);
                string subtaskBaseId = GetSubtaskBaseId(subtask);
                if (subtaskBaseId == "")
                {
                    Insert(subtask, areaBaseId);
                }
                else
                {
                    Update(subtask, subtaskBaseId, areaBaseId);
                }
            }
            catch(Exception err){
                ExceptionHandler.HandleException(err, "Save", true);
            }
        }

        /// <summary>
        /// Rewrites the SubtaskData row and then its SubtaskFTS row, both matched on subtaskBaseId.
        /// subtaskGuid is not in the SET list because it is the key Save used to find the row.
        /// dateOpen and when are written as strings with seven fractional-second digits.
        /// </summary>
        public static void Update(SubTaskData subtask, string subtaskBaseId, string areaBaseId)
        {
            try{
                SQLiteConnection sqliteConnection;
                if(!SQLiteCoder.isTransactionOpen){
                    sqliteConnection = SQLiteCoder.OpenConnection();
                }
                else{
                    sqliteConnection = SQLiteCoder.sqliteConnection;
                }
                string sqlRequest = "UPDATE SubtaskData SET [areaId]=@areaId, [eventSource]=@eventSource, [dateOpen]=@dateOpen, [who]=@who, [when]=@when, [status]=@status, [order]=@order, [inRecycle]=@inRecycle, [scheduledDate] = @scheduledDate, [completedDate] = @completedDate, [categoryId] = @categoryId, [timeTablePriority] = @timeTablePriority WHERE [subtaskId]=@subtaskId";
                string dateOpen = subtask.CreateDate.ToString("yyyy-MM-dd HH:mm:ss.fffffff");
                string dueDate = subtask.dueDate.ToString("yyyy-MM-dd HH:mm:ss.fffffff");
                SQLiteCommand sqlComm = new SQLiteCommand(sqliteConnection);
                sqlComm.CommandText = sqlRequest;
                sqlComm.Parameters.AddWithValue("@areaId", areaBaseId);
                sqlComm.Parameters.AddWithValue("@eventSource", SQLiteCoder.Escape(subtask.eventName));
                sqlComm.Parameters.AddWithValue("@dateOpen", dateOpen);
                sqlComm.Parameters.AddWithValue("@who", SQLiteCoder.Escape(subtask.who));
                sqlComm.Parameters.AddWithValue("@when", dueDate);
                sqlComm.Parameters.AddWithValue("@status", subtask.ProgressStatus);
                sqlComm.Parameters.AddWithValue("@order", subtask.order);
                // inRecycle is stored as the text 1 or 0; Search filters on inRecycle='0', and
                // LoadFromDataRow treats only 1 as recycled.
                sqlComm.Parameters.AddWithValue("@inRecycle", (subtask.inRecycle ? 1 : 0).ToString());
                sqlComm.Parameters.AddWithValue("@subtaskId", subtaskBaseId);
                // Written in the fixed format of dateOpen and when, which Load reads back with
                // DateTime.Parse in any culture.
                sqlComm.Parameters.AddWithValue("@scheduledDate", subtask.ScheduledDate.ToString("yyyy-MM-dd HH:mm:ss.fffffff"));
                // A missing completion date is stored as an empty string, not NULL, and
                // LoadFromDataRow maps that back to null.
                sqlComm.Parameters.AddWithValue("@completedDate", subtask.CompliteDate.HasValue ? SQLiteCoder.FormatDateTime(subtask.CompliteDate.Value) : "");
                sqlComm.Parameters.AddWithValue("@categoryId", subtask.CategoryId);
                sqlComm.Parameters.AddWithValue("@timeTablePriority", subtask.TimeTablePriority);
                object resId = sqlComm.ExecuteScalar();

                // The text fields live only in SubtaskFTS, so a second statement against that
                // table, keyed by the same subtaskId, updates them.
                sqlRequest = "UPDATE SubtaskFTS SET [taskText]=@taskText, [comment]=@comment WHERE [subtaskId]=@subtaskId";
                sqlComm = new SQLiteCommand(sqliteConnection);
                sqlComm.CommandText = sqlRequest;
                sqlComm.Parameters.AddWithValue("@taskText", SQLiteCoder.Escape(subtask.taskText));
                sqlComm.Parameters.AddWithValue("@comment", SQLiteCoder.Escape(subtask.comment));
                sqlComm.Parameters.AddWithValue("@subtaskId", subtaskBaseId);
                resId = sqlComm.ExecuteScalar();

                sqlComm.Dispose();
                // The connection is closed only when this method opened it, which keeps a caller's
                // transaction alive across several calls.
                if(!SQLiteCoder.isTransactionOpen){
                    SQLiteCoder.CloseConnection();
                }
            }
            catch(Exception err){
                ExceptionHandler.HandleException(err, "Update", true);
            }
        }

        /// <summary>
        /// Adds a subtask in three steps on one connection: the SubtaskData row, a lookup of its
        /// new subtaskId, and the SubtaskFTS row that carries taskText and comment under that id.
        /// </summary>
        public static void Insert(SubTaskData subtask, string areaBaseId){
            try{
                SQLiteConnection sqliteConnection;
                if(!SQLiteCoder.isTransactionOpen){
                    sqliteConnection = SQLiteCoder.OpenConnection();
                }
                else{
                    sqliteConnection = SQLiteCoder.sqliteConnection;
                }
                string sqlRequest = "INSERT INTO SubtaskData ([subtaskGuid], [areaId], [eventSource], [dateOpen], [who], [when], [status], [order], [inRecycle],[scheduledDate],[completedDate],[categoryId], [timeTablePriority]) VALUES (@subtaskGuid, @areaId, @eventSource, @dateOpen, @who, @when, @status, @order, @inRecycle,@scheduledDate,@completedDate,@categoryId, @timeTablePriority)";
                string dateOpen = subtask.CreateDate.ToString("yyyy-MM-dd HH:mm:ss.fffffff");
                string dueDate = subtask.dueDate.ToString("yyyy-MM-dd HH:mm:ss.fffffff");
                SQLiteCommand sqlComm = new SQLiteCommand(sqliteConnection);
                sqlComm.CommandText = sqlRequest;
                sqlComm.Parameters.AddWithValue("@subtaskGuid", subtask.subtaskGuid);
                sqlComm.Parameters.AddWithValue("@areaId", areaBaseId);
                sqlComm.Parameters.AddWithValue("@eventSource", SQLiteCoder.Escape(subtask.eventName));
                sqlComm.Parameters.AddWithValue("@dateOpen", dateOpen);
                sqlComm.Parameters.AddWithValue("@who", SQLiteCoder.Escape(subtask.who));
                sqlComm.Parameters.AddWithValue("@when", dueDate);
                sqlComm.Parameters.AddWithValue("@status", subtask.ProgressStatus);
                sqlComm.Parameters.AddWithValue("@order", subtask.order);
                sqlComm.Parameters.AddWithValue("@inRecycle", (subtask.inRecycle ? 1 : 0).ToString());
                sqlComm.Parameters.AddWithValue("@scheduledDate", subtask.ScheduledDate.ToString("yyyy-MM-dd HH:mm:ss.fffffff"));
                sqlComm.Parameters.AddWithValue("@completedDate", subtask.CompliteDate.HasValue ? SQLiteCoder.FormatDateTime(subtask.CompliteDate.Value) : "");
                sqlComm.Parameters.AddWithValue("@categoryId", subtask.CategoryId);
                sqlComm.Parameters.AddWithValue("@timeTablePriority", subtask.TimeTablePriority);
                object resId = sqlComm.ExecuteScalar();

                // The new id is taken as the largest subtaskId in the table, so this step depends
                // on the row just inserted having the highest id. For example, if the existing ids
                // are 5 and 9 and the insert produced 10, this returns 10.
                sqlRequest = "SELECT [subtaskId] FROM SubtaskData ORDER BY [subtaskId] DESC LIMIT 1";
                sqlComm = new SQLiteCommand(sqliteConnection);
                sqlComm.CommandText = sqlRequest;
                resId = sqlComm.ExecuteScalar();
                // The id is passed on as a string and becomes the SubtaskFTS.subtaskId that Load
                // joins on and Update matches.
                string subtaskBaseId = resId.ToString();

                sqlRequest = "INSERT INTO SubtaskFTS ([subtaskId], [taskText], [comment]) VALUES (@subtaskId, @taskText, @comment)";

                sqlComm = new SQLiteCommand(sqliteConnection);
                sqlComm.CommandText = sqlRequest;
                sqlComm.Parameters.AddWithValue("@subtaskId", subtaskBaseId);
                sqlComm.Parameters.AddWithValue("@taskText", SQLiteCoder.Escape(subtask.taskText));
                sqlComm.Parameters.AddWithValue("@comment", SQLiteCoder.Escape(subtask.comment));
                resId = sqlComm.ExecuteScalar();

                sqlComm.Dispose();
                if(!SQLiteCoder.isTransactionOpen){
                    SQLiteCoder.CloseConnection();
                }
            }
            catch(Exception err){
                ExceptionHandler.HandleException(err, "Insert", true);
            }
        }

        /// <summary>
        /// Adds a SearchResultObject to so.searchResults for each non-recycled subtask row that
        /// matches every search term; results already in the list are kept. An empty term list
        /// returns without querying.
        /// </summary>
        public static void Search(SearchObject so)
        {
            try
            {
                DataTable dataTable = new DataTable();
                DataSet dataSet = new DataSet();

                List<string> searchStrings = SQLiteCoder.ParseSearchString(so.searchString);
                if (searchStrings.Count == 0)
                {
                    return;
                }
                string sqlRequest = "SELECT * FROM SubtaskFTS LEFT JOIN SubtaskData ON SubtaskFTS.subtaskId=SubtaskData.subtaskId WHERE inRecycle='0'";
                if (searchStrings.Count() > 0)
                    sqlRequest += " AND (";
                // Each term gets its own parameter and must match at least one of taskText,
                // comment, who or eventSource, and the terms are joined with AND. With two terms
                // the filter becomes inRecycle='0' AND ((... like @term0 ...) AND (... like @term1
                // ...)).
                for (int i = 0; i < searchStrings.Count(); i++)
                {
                    string paramName = "@term" + i;
                    if (i > 0)
                    {
                        sqlRequest += " AND ";
                    }
                    sqlRequest += "(SubtaskFTS.taskText like " + paramName + " OR SubtaskFTS.comment like " + paramName + " OR SubtaskData.who like " + paramName + " OR SubtaskData.eventSource like " + paramName + ") ";
                }
                if (searchStrings.Count() > 0)
                    sqlRequest += ") ";

                SQLiteConnection sqliteConnection;
                if(!SQLiteCoder.isTransactionOpen){
                    sqliteConnection = SQLiteCoder.OpenConnection();
                }
                else{
                    sqliteConnection = SQLiteCoder.sqliteConnection;
                }

                SQLiteCommand sqlComm = new SQLiteCommand(sqliteConnection);
                sqlComm.CommandText = sqlRequest;
                for (int i = 0; i < searchStrings.Count(); i++)
                {
                    string tmpS = searchStrings[i];
                    // Wrapping the term in % turns LIKE into a substring match: the term abc is
                    // bound as %abc% and matches any text that contains abc.
                    sqlComm.Parameters.AddWithValue("@term" + i, "%" + tmpS + "%");
                }
                SQLiteDataReader reader = sqlComm.ExecuteReader();
                dataTable.Load(reader);
                reader.Close();
                sqlComm.Dispose();
                if(!SQLiteCoder.isTransactionOpen){
                    SQLiteCoder.CloseConnection();
                }

                for(int i=0; i<dataTable.Rows.Count; i++)
                {
                    SearchResultObject sro = new SearchResultObject();
                    DataRow dr = dataTable.Rows[i];
                    sro.objectGuid = dr["subtaskGuid"].ToString();
                    sro.objectType = ObjectType.subtask;
                    // Rows whose subtaskGuid is empty or DBNull (DBNull.ToString gives an empty
                    // string) are skipped, so every result added carries a guid.
                    if(sro.objectGuid == ""){
                        continue;
                    }
                    so.searchResults.Add(sro);
                }
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err, "SubtaskDataSQLiteCoder.LoadAllData", true);
            }
        }

        /// <summary>
        /// Fills the subtask from the row whose subtaskGuid equals subtask.subtaskGuid, joining
        /// SubtaskFTS for taskText and comment. Only the first returned row is used; when none
        /// matches, the subtask is left unchanged.
        /// </summary>
        public static void Load(SubTaskData subtask)
        {
            try
            {
                DataTable dataTable = new DataTable();
                DataSet dataSet = new DataSet();
                // The LEFT JOIN keeps the SubtaskData row even when its SubtaskFTS row is absent;
                // taskText and comment then come back as DBNull and reach UnEscape as empty
                // strings.
                string sqlRequest = "SELECT SD.[subtaskGuid], SD.[eventSource], SD.[dateOpen], SD.[who], SD.[when], " +
                                    "SD.[status], SD.[order], SD.[inRecycle],SD.[scheduledDate],SD.[completedDate],SD.[categoryId],SD.[scheduledDate],SD.[completedDate],SD.[categoryId], SD.[timeTablePriority],SD.[subtaskId], " +
                                    "SFTS.[taskText], SFTS.[comment] FROM SubtaskData as SD LEFT JOIN SubtaskFTS as SFTS ON SD.[subtaskId]=SFTS.[subtaskId] " +
                                    "WHERE SD.[subtaskGuid]=@subtaskGuid";

                SQLiteConnection sqliteConnection;
                if(!SQLiteCoder.isTransactionOpen){
                    sqliteConnection = SQLiteCoder.OpenConnection();
                }
                else{
                    sqliteConnection = SQLiteCoder.sqliteConnection;
                }

                SQLiteCommand sqlComm = new SQLiteCommand(sqliteConnection);
                sqlComm.CommandText = sqlRequest;
                sqlComm.Parameters.AddWithValue("@subtaskGuid", subtask.subtaskGuid);
                SQLiteDataReader reader = sqlComm.ExecuteReader();
                dataTable.Load(reader);
                reader.Close();
                sqlComm.Dispose();
                if(!SQLiteCoder.isTransactionOpen){
                    SQLiteCoder.CloseConnection();
                }

                if (dataTable.Rows.Count>0)
                {
                    DataRow dr = dataTable.Rows[0];
                    LoadFromDataRow(subtask, dr);
                }
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err, "AreaInfoSQLiteCoder.Load", true);
            }
        }
    }
}
