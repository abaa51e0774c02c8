using System.Linq;
using DataProviders.Enums;

namespace VisioTask
{
    /// <summary>
    /// Maps MailData to two tables: MailData holds keys, flags and times, and MailFTS holds the
    /// searchable text, escaped with SQLiteCoder.Escape on write and reversed with UnEscape on
    /// read.
    /// </summary>
    public class MailDataSQLiteCoder
    {
        /// <summary>
        /// Fills md from the reader's current row. Any exception is handed to ExceptionHandler, and
        /// md is then filled only up to the failing column.
        /// </summary>
        public static void LoadFromDataReader(MailData md, System.Data.SQLite.SQLiteDataReader dr)
        {
            try
            {
                // mailId must be numeric; int.Parse throws otherwise and none of the columns after
                // it is loaded.
                md.Key = int.Parse(dr["mailId"].ToString());
                md.mailGuid = dr["mailGuid"].ToString();
                md.areaGuid = dr["areaGuid"].ToString();
                md.EntryId = dr["entryId"].ToString();
                md.groupGuid = dr["groupGuid"].ToString();
                md.body = null; // not loaded: a later save keeps the stored body
                md.subject = SQLiteCoder.UnEscape(dr["subject"].ToString());
                md.senderName = SQLiteCoder.UnEscape(dr["senderName"].ToString());
                md.receivedByName = SQLiteCoder.UnEscape(dr["receivedByName"].ToString());
                md.cc = SQLiteCoder.UnEscape(dr["cc"].ToString());
                md.bcc = SQLiteCoder.UnEscape(dr["bcc"].ToString());
                md.senderAddress = SQLiteCoder.UnEscape(dr["senderAddress"].ToString());
                md.recipientsString = SQLiteCoder.UnEscape(dr["recipients"].ToString());
                md.attachmentsString = SQLiteCoder.UnEscape(dr["attachments"].ToString());

                // TryParse writes 0 on failure, so an empty or bad column becomes enum value 0 or
                // false and never carries over the previous column's number.
                int tmp;
                int.TryParse(dr["priority"].ToString(), out tmp);
                md.priority = (DataProviders.Enums.PriorityConst)tmp;

                int.TryParse(dr["mailItemType"].ToString(), out tmp);
                md.mailItemType = (MailItemType)tmp;

                int.TryParse(dr["unread"].ToString(), out tmp);
                // Flags are stored as "1" or "0"; only 1 reads as true.
                md.IsUnread = tmp == 1 ? true : false;
                int.TryParse(dr["urgency"].ToString(), out tmp);
                md.urgency = (UrgencyConst)tmp;

                int.TryParse(dr["mailStatus"].ToString(), out tmp);
                md.mailStatus = (DataProviders.Enums.MailStatus)tmp;

                int.TryParse(dr["mailTrackingStatus"].ToString(), out tmp);
                md.mailTrackingStatus = (DataProviders.Enums.MailTrackingStatus)tmp;

                int.TryParse(dr["inRecycle"].ToString(), out tmp);
                md.inRecycle = tmp == 1 ? true : false;
                // Reads back the fixed format written by Insert and Update; seven fractional
                // digits keep full tick precision.
                md.receivedTimeUTC = System.DateTime.Parse(dr["receivedTime"].ToString());
                md.parsedSubject = SQLiteCoder.UnEscape(dr["parsedSubject"].ToString());

                // An empty isIncoming maps to Undefined; any other non-numeric value throws and is
                // handled below.
                md.MailType = (DataProviders.Enums.MailSendReceiveType)(string.IsNullOrEmpty(dr["isIncoming"].ToString()) ? (int)DataProviders.Enums.MailSendReceiveType.Undefined : int.Parse(dr["isIncoming"].ToString()));
            }
            catch(System.Exception elp)
            {
                ExceptionHandler.HandleException(elp, "MailDataSQLiteCoder.LoadFromDataReader", true);
            }
        }
        
        /// <summary>
        /// Null is stored as an empty string, so null and "" cannot be told apart once saved.
        /// </summary>
        private static void AddText(System.Data.SQLite.SQLiteCommand cmd, string name, string value)
        {
            cmd.Parameters.AddWithValue(name, value ?? "");
        }

        public static string GetMailDataBaseId(MailData md)
        {
            if (md == null)
                throw new System.ArgumentOutOfRangeException("md");
            return GetMailDataBaseId(md.mailGuid); 
        }

        /// <summary>
        /// Returns the row's mailId as text, or "" when no row has this guid; a failed lookup throws.
        /// </summary>
        public static string GetMailDataBaseId(string mailGuid)
        {
            try
            {
                // Inside an open transaction the shared connection is reused and left open so the
                // statement joins that transaction; otherwise a connection is opened and closed
                // around this call alone.
                System.Data.SQLite.SQLiteConnection conn;
                if (!SQLiteCoder.isTransactionOpen)
                    conn = SQLiteCoder.OpenConnection();
                else
                    conn = SQLiteCoder.sqliteConnection;

                string tmp = "SELECT [mailId] FROM MailData WHERE [mailGuid]=@mailGuid";

                Helpers.Log.Write(tmp);
                System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(conn);
                cmd.CommandText = tmp;
                cmd.Parameters.AddWithValue("@mailGuid", mailGuid);
                object queryResult = cmd.ExecuteScalar();
                cmd.Dispose();
                if (!SQLiteCoder.isTransactionOpen)
                    SQLiteCoder.CloseConnection();
                if (queryResult == null)
                    return "";
                else { Helpers.Log.Write(queryResult.ToString()); return queryResult.ToString(); }
            }
            catch (System.Exception elp)
            {
                ExceptionHandler.HandleException(elp, "GetMailDataBaseId", true);
                throw;
            }
        }

        /// <summary>
        /// Upsert keyed by mailGuid: an empty id from the lookup sends md to Insert.
        /// </summary>
        public static void Save(MailData md)
        {
            try
            {
                string mailDataBaseId = GetMailDataBaseId(md);
                if (mailDataBaseId == "")
                    Insert(md);
                else
                    Update(md, mailDataBaseId);
            }
            catch (System.Exception elp)
            {
                Helpers.Log.Write("MailDataSQLiteCoder.Save() Exception : " + elp.ToString());
            }
        }

        /// <summary>
        /// Writes the MailData row, then its MailFTS row, then the recipient addresses for sent
        /// mail, all on the same connection.
        /// </summary>
        public static void Insert(MailData md)
        {
            try
            {
                if (md == null)
                    Helpers.Log.Write("MailDataSQLiteCoder.Insert md==null!!! ");
                System.Data.SQLite.SQLiteConnection conn;
                if (!SQLiteCoder.isTransactionOpen)
                    conn = SQLiteCoder.OpenConnection();
                else
                    conn = SQLiteCoder.sqliteConnection;

                string tmp = "INSERT INTO MailData ([mailGuid], [entryId], [areaGuid], [groupGuid], [receivedTime], [priority], [urgency], [unread], [parsedSubject], [mailItemType], [mailStatus], [mailTrackingStatus], [inRecycle], [isIncoming]) VALUES (@mailGuid, @entryId, @areaGuid, @groupGuid, @receivedTime, @priority, @urgency, @unread, @parsedSubject, @mailItemType, @mailStatus, @mailTrackingStatus, @inRecycle, @isIncoming )";

                // Fixed-width, year-first text sorts in time order, which the ORDER BY
                // receivedTime in Search depends on.
                string receivedTimeUTC = md.receivedTimeUTC.ToString("yyyy-MM-dd HH:mm:ss.fffffff");

                Helpers.Log.Write("MailDataSQliteCoder.Insert : " + tmp);

                System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(conn);
                cmd.CommandText = tmp;
                AddText(cmd, "@mailGuid", md.mailGuid);
                AddText(cmd, "@entryId", md.EntryId);
                AddText(cmd, "@areaGuid", md.areaGuid);
                AddText(cmd, "@groupGuid", md.groupGuid);
                AddText(cmd, "@receivedTime", receivedTimeUTC);
                AddText(cmd, "@priority", ((int)md.priority).ToString());
                AddText(cmd, "@urgency", ((int)md.urgency).ToString());
                AddText(cmd, "@unread", md.IsUnread ? "1" : "0");
                AddText(cmd, "@parsedSubject", SQLiteCoder.Escape(md.parsedSubject));
                AddText(cmd, "@mailItemType", ((int)md.mailItemType).ToString());
                AddText(cmd, "@mailStatus", ((int)md.mailStatus).ToString());
                AddText(cmd, "@mailTrackingStatus", ((int)md.mailTrackingStatus).ToString());
                AddText(cmd, "@inRecycle", md.inRecycle ? "1" : "0");
                cmd.Parameters.AddWithValue("@isIncoming", (int)md.MailType);
                object obj = cmd.ExecuteScalar();
                // The new id is taken as the highest mailId in the table, so this relies on no
                // other insert into MailData landing between the insert above and this query.
                tmp = "SELECT [mailId] FROM MailData ORDER BY [mailId] DESC LIMIT 1";
                cmd = new System.Data.SQLite.SQLiteCommand(conn);
                cmd.CommandText = tmp;
                obj = cmd.ExecuteScalar();

                int mailId = int.Parse(obj.ToString());
                string rowId = obj.ToString();
                // With a null body the body column is left out of the insert.
                if (md.body != null)
                {
                    tmp = "INSERT INTO MailFTS ([rowid], [mailId], [subject], [body], [senderName], [receivedByName], [cc], [bcc], [senderAddress], [recipients], [attachments]) VALUES (@rowid, @mailId, @subject, @body, @senderName, @receivedByName, @cc, @bcc, @senderAddress, @recipients, @attachments )";
                }
                else
                {
                    tmp = "INSERT INTO MailFTS ([rowid], [mailId], [subject], [senderName], [receivedByName], [cc], [bcc], [senderAddress], [recipients], [attachments]) VALUES (@rowid, @mailId, @subject, @senderName, @receivedByName, @cc, @bcc, @senderAddress, @recipients, @attachments )";
                }

                Helpers.Log.Write("MailDataSQLitecoder.Insert : " + tmp);

                cmd = new System.Data.SQLite.SQLiteCommand(conn);
                cmd.CommandText = tmp;
                AddText(cmd, "@mailId", rowId);
                // The MailFTS row takes the rowid of its MailData row, which the loads join on.
                cmd.Parameters.AddWithValue("@rowid", mailId);
                AddText(cmd, "@subject", SQLiteCoder.Escape(md.subject));
                if (md.body != null)
                    AddText(cmd, "@body", SQLiteCoder.Escape(md.body));
                AddText(cmd, "@senderName", SQLiteCoder.Escape(md.senderName));
                AddText(cmd, "@receivedByName", SQLiteCoder.Escape(md.receivedByName));
                AddText(cmd, "@cc", SQLiteCoder.Escape(md.cc));
                AddText(cmd, "@bcc", SQLiteCoder.Escape(md.bcc));
                AddText(cmd, "@senderAddress", SQLiteCoder.Escape(md.senderAddress));
                AddText(cmd, "@recipients", SQLiteCoder.Escape(md.recipientsString));
                AddText(cmd, "@attachments", SQLiteCoder.Escape(md.attachmentsString));
                obj = cmd.ExecuteScalar();
                cmd.Dispose();

                // md.Key is set only after both rows are written, so a failure above leaves the
                // key as it was.
                md.Key = mailId;

                var model = md.ToMailModel();
                // Only sent mail gets its recipient addresses stored; passing conn keeps them in
                // the same transaction when one is open.
                if (model.MailType == DataProviders.Enums.MailSendReceiveType.Sent)
                {
                    var provider = new DataProviders.MailsDataProvider();
                    provider.InsertMailRecipientAdresses(md.Key, md.RecipientAddresses, conn);
                }
                // A new mail that answers a mail under follow-up ends its tracking tasks.
                new DataProviders.TrackingTasksDataProvider().CompliteTasksForChildMail(model, conn);

                cmd.Dispose();
                if (!SQLiteCoder.isTransactionOpen)
                    SQLiteCoder.CloseConnection();
            }
            catch (System.Exception elp)
            {
                Helpers.Log.WriteError("MailDataSQLiteCoder.Insert :: " + elp.ToString(), true);
            }
        }

        /// <summary>
        /// mailGuid, mailTrackingStatus and isIncoming are not in the SET list, so they keep the
        /// values written at insert. mailDataBaseId is the text id from GetMailDataBaseId.
        /// </summary>
        public static void Update(MailData md, string mailDataBaseId)
        {
            try
            {
                System.Data.SQLite.SQLiteConnection conn;
                if (!SQLiteCoder.isTransactionOpen)
                    conn = SQLiteCoder.OpenConnection();
                else
                    conn = SQLiteCoder.sqliteConnection;

                string tmp = "UPDATE MailData SET [entryId]=@entryId, [areaGuid]=@areaGuid, [groupGuid]=@groupGuid, [receivedTime]=@receivedTime, [priority]=@priority, [urgency]=@urgency, [unread]=@unread, [parsedSubject]=@parsedSubject, [mailItemType]=@mailItemType, [mailStatus]=@mailStatus,  [inRecycle]=@inRecycle  WHERE [mailId]=@mailId";
                string receivedTimeUTC = md.receivedTimeUTC.ToString("yyyy-MM-dd HH:mm:ss.fffffff");

                Helpers.Log.Write("MailDataSQLitecoder.Update : " + tmp);

                System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(conn);
                cmd.CommandText = tmp;
                AddText(cmd, "@mailId", mailDataBaseId);
                AddText(cmd, "@entryId", md.EntryId);
                AddText(cmd, "@areaGuid", md.areaGuid);
                AddText(cmd, "@groupGuid", md.groupGuid);
                AddText(cmd, "@receivedTime", receivedTimeUTC);
                AddText(cmd, "@priority", ((int)md.priority).ToString());
                AddText(cmd, "@urgency", ((int)md.urgency).ToString());
                AddText(cmd, "@unread", md.IsUnread ? "1" : "0");
                AddText(cmd, "@parsedSubject", SQLiteCoder.Escape(md.parsedSubject));
                AddText(cmd, "@mailItemType", ((int)md.mailItemType).ToString());
                AddText(cmd, "@mailStatus", ((int)md.mailStatus).ToString());
                AddText(cmd, "@inRecycle", md.inRecycle ? "1" : "0");
                object obj = cmd.ExecuteScalar();

                // Leaving body out of the SET list keeps the stored body when md has none, so
                // saving a MailData without a body does not clear it.
                if (md.body != null)
                {
                    tmp = "UPDATE MailFTS SET [subject]=@subject, [body]=@body, [senderName]=@senderName, [receivedByName]=@receivedByName, [cc]=@cc, [bcc]=@bcc, [senderAddress]=@senderAddress, [recipients]=@recipients, [attachments]=@attachments  WHERE [mailId]=@mailId";
                }
                else
                {
                    tmp = "UPDATE MailFTS SET [subject]=@subject, [senderName]=@senderName, [receivedByName]=@receivedByName, [cc]=@cc, [bcc]=@bcc, [senderAddress]=@senderAddress, [recipients]=@recipients, [attachments]=@attachments  WHERE [mailId]=@mailId";
                }

                Helpers.Log.Write("MailDataSQliteCoder.Update : " + tmp);

                cmd = new System.Data.SQLite.SQLiteCommand(conn);
                cmd.CommandText = tmp;
                AddText(cmd, "@mailId", mailDataBaseId);
                AddText(cmd, "@subject", SQLiteCoder.Escape(md.subject));
                if (md.body != null)
                    AddText(cmd, "@body", SQLiteCoder.Escape(md.body));
                AddText(cmd, "@senderName", SQLiteCoder.Escape(md.senderName));
                AddText(cmd, "@receivedByName", SQLiteCoder.Escape(md.receivedByName));
                AddText(cmd, "@cc", SQLiteCoder.Escape(md.cc));
                AddText(cmd, "@bcc", SQLiteCoder.Escape(md.bcc));
                AddText(cmd, "@senderAddress", SQLiteCoder.Escape(md.senderAddress));
                AddText(cmd, "@recipients", SQLiteCoder.Escape(md.recipientsString));
                AddText(cmd, "@attachments", SQLiteCoder.Escape(md.attachmentsString));
                obj = cmd.ExecuteScalar();

                cmd.Dispose();
                if (!SQLiteCoder.isTransactionOpen)
                    SQLiteCoder.CloseConnection();
            }
            catch (System.Exception elp)
            {
                Helpers.Log.WriteError("MailDataSQLiteCoder.Update :: " + elp.ToString(), true);
            }
        }

        /// <summary>
        /// Adds one result per matching mail to so.searchResults, newest first, without clearing
        /// earlier results. An empty word list returns before touching the database.
        /// </summary>
        public static void Search(SearchObject so)
        {
            try
            {
                System.Data.DataTable dt = new System.Data.DataTable();
                System.Collections.Generic.List<string> searchWordsTable = SQLiteCoder.ParseSearchString(so.searchString);
                if (searchWordsTable.Count == 0)
                    return;
                // Recycled mail is excluded; inRecycle is compared with the text '0' that Insert
                // writes.
                string tmp = "SELECT * FROM MailFTS  as MFTS LEFT JOIN MailData as MD ON MFTS.[rowid]=MD.[rowid] WHERE (MD.inRecycle='0') ";
                if (searchWordsTable.Count() > 0)
                    tmp += " AND (";
                // Every word must match (AND), but each may match in any of the nine text columns
                // (OR). Two words give @w0 and @w1, each bound as "%word%".
                for (int k = 0; k < searchWordsTable.Count(); k++)
                {
                    string searchword = "@w" + k;
                    if (k > 0)
                        tmp += " AND ";
                    tmp += "(MFTS.subject like " + searchword + " OR MFTS.body like " + searchword + " OR MFTS.senderName like " + searchword + " OR MFTS.receivedByName like " + searchword + " OR MFTS.cc like " + searchword + " OR MFTS.bcc like " + searchword + " OR MFTS.senderAddress like " + searchword + " OR MFTS.attachments like " + searchword + " OR MFTS.recipients like " + searchword + ") ";
                }
                if (searchWordsTable.Count() > 0)
                    tmp += ")";

                tmp += " ORDER BY MD.receivedTime DESC";

                System.Data.SQLite.SQLiteConnection conn;
                if (!SQLiteCoder.isTransactionOpen)
                    conn = SQLiteCoder.OpenConnection();
                else
                    conn = SQLiteCoder.sqliteConnection;

                System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(conn);
                command.CommandText = tmp;
                for (int k = 0; k < searchWordsTable.Count(); k++)
                    command.Parameters.AddWithValue("@w" + k, "%" + searchWordsTable[k] + "%");
                System.Data.SQLite.SQLiteDataReader dr = command.ExecuteReader();
                dt.Load(dr);
                dr.Close();
                command.Dispose();
                if (!SQLiteCoder.isTransactionOpen)
                    SQLiteCoder.CloseConnection();

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    SearchResultObject sro = new SearchResultObject();
                    System.Data.DataRow dr1 = dt.Rows[i];
                    sro.objectGuid = dr1["mailGuid"].ToString();
                    sro.objectType = ObjectType.mail;
                    // A DBNull mailGuid reads as "" here, so such rows are dropped.
                    if (sro.objectGuid == "") { continue; }
                    so.searchResults.Add(sro);
                }

            }
            catch (System.Exception elp)
            {
                ExceptionHandler.HandleException(elp, "MailDataSQLiteCoder.Search", true);
            }
        }
    }
}
