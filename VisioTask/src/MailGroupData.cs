/*
 * Keeps one mail group's fields in memory and moves them to and from the SQLite tables
 * MailGroupData and MailData. MailGroupData.Save hands the object to DBQueryQueue;
 * MailGroupSQLiteCoder.Save looks up the row's groupId by guid and then chooses between Insert and
 * Update. Each database method checks SQLiteCoder.isTransactionOpen: while a transaction is open
 * it reuses the shared connection and leaves it open, otherwise it opens and closes its own. The
 * batch methods UpdateAreaGuid and DeleteMailGroups begin their own transaction when none is open,
 * commit on success and roll back on failure. Most methods log exceptions instead of passing them
 * to the caller.
 */
using System;
using System.Collections.Generic;
using RentaTix;

namespace VisioTask
{
    /// <summary>
    /// In-memory mail group. The lower-case properties wrap the capitalised private fields, and the
    /// two received-time properties keep each other in step.
    /// </summary>
    public class MailGroupData
    {
        public string mailGroupGuid
        {
            get { return MailGroupGuid; }
            set { MailGroupGuid = value; }
        }
        public string areaGuid
        {
            get { return AreaGuid; }
            set { AreaGuid = value; }
        }
        public string subject
        {
            get { return Subject; }
            set { Subject = value; }
        }
        public bool isExpanded
        {
            get { return IsExpanded; }
            set { IsExpanded = value; }
        }
        public System.DateTime receivedTimeLocal
        {
            get { return ReceivedTimeLocal; }
            // Each time setter also rewrites the other field, so the local and UTC times always
            // describe the same instant and the last one set wins. ToUniversalTime treats a value
            // of Unspecified kind as local time.
            set { ReceivedTimeLocal = value; ReceivedTimeUTC = ReceivedTimeLocal.ToUniversalTime(); }
        }
        public System.DateTime receivedTimeUTC
        {
            get { return ReceivedTimeUTC; }
            set { ReceivedTimeUTC = value; ReceivedTimeLocal = ReceivedTimeUTC.ToLocalTime(); }
        }
        private bool Unread;
        public bool unread { get { return Unread; } set { Unread = value; } }
        private bool InRecycle;
        public bool inRecycle { get { return InRecycle; } set { InRecycle = value; } }

        /// <summary>
        /// Every new instance gets a fresh guid. LoadFromDataRow overwrites it with the stored guid
        /// when a row is read back.
        /// </summary>
        private string MailGroupGuid = GuidGenerator.NewGuid();
        private string AreaGuid = "";
        private string Subject = "";
        private bool IsExpanded = true;
        private System.DateTime ReceivedTimeLocal = System.DateTime.MinValue;
        private System.DateTime ReceivedTimeUTC = System.DateTime.MinValue;

        /// <summary>
        /// Doesn't write at once: the object is passed to DBQueryQueue.instance.EnqueueSaveTask,
        /// and the actual database write happens wherever that queue runs it.
        /// </summary>
        public void Save()
        {
            DBQueryQueue.instance.EnqueueSaveTask(this);
        }
    }

    public class MailGroupList : ExtendedObservableCollection<MailGroupData>
    {
        public string areaGuid = "";

        /// <summary>
        /// Linear scan that returns the first group whose guid matches, compared ordinally and
        /// case-sensitively with ==. Returns null when nothing matches or the list is empty.
        /// </summary>
        public MailGroupData GetItemById(string id)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].mailGroupGuid == id) { return this[i]; }
            }
            return null;
        }
    }

    public class MailGroupSQLiteCoder
    {
        public static void LoadFromDataRow(MailGroupData mgd, System.Data.DataRow dr)
        {
            // If a column is missing or a conversion throws, the error is logged and mgd keeps the
            // fields already assigned before the failure, so it may be only partly loaded.
            try
            {
                mgd.mailGroupGuid = dr["mailGroupGuid"].ToString();
                // Subject is stored escaped by Insert and Update, so it is unescaped here to get
                // the original text back.
                mgd.subject = SQLiteCoder.UnEscape(dr["subject"].ToString());
                mgd.areaGuid = dr["areaGuid"].ToString();

                int tmp;
                // TryParse leaves tmp at 0 when parsing fails, so an empty or non-numeric value
                // reads as false. Only 1 counts as true: "1" gives true, while "0", "2" and ""
                // give false. This matches the "1"/"0" strings written by Insert and Update.
                int.TryParse(dr["isExpanded"].ToString(), out tmp);
                mgd.isExpanded = tmp == 1 ? true : false;
                int.TryParse(dr["inRecycle"].ToString(), out tmp);
                mgd.inRecycle = tmp == 1 ? true : false;
            }
            catch (System.Exception elp)
            {
                Helpers.Log.WriteError("MailGroupDataSQLiteCoder.LoadFromDataRow :: " + elp.ToString(), true);
            }
        }

        /// <summary>
        /// Returns the row's groupId as a string, or "" when no row has this guid. There is no try
        /// block here, so exceptions go to the caller.
        /// </summary>
        public static string GetMailGroupDataBaseId(MailGroupData mgd)
        {
            System.Data.SQLite.SQLiteConnection conn;
            if (!SQLiteCoder.isTransactionOpen)
                conn = SQLiteCoder.OpenConnection();
            else
                conn = SQLiteCoder.sqliteConnection;

            string tmp = "SELECT [groupId] FROM MailGroupData WHERE [mailGroupGuid]=@mailGroupGuid";
            System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(conn);
            cmd.CommandText = tmp;
            cmd.Parameters.AddWithValue("@mailGroupGuid", mgd.mailGroupGuid);
            object queryResult = cmd.ExecuteScalar();
            cmd.Dispose();
            if (!SQLiteCoder.isTransactionOpen)
                SQLiteCoder.CloseConnection();
            // ExecuteScalar returns null when no row matches. A NULL groupId comes back as DBNull,
            // whose ToString is also "", so both cases read as not found.
            if (queryResult == null)
                return "";
            else return queryResult.ToString();
        }

        public static void Save(MailGroupData mgd)
        {
            // The lookup runs outside the try, so a database error here reaches Save's caller
            // instead of being logged.
            string mailGroupDataBaseId = GetMailGroupDataBaseId(mgd);
            try
            {
                // An empty id means no row exists yet, so the group is inserted. Otherwise the
                // existing row is updated by its groupId.
                if (mailGroupDataBaseId == "")
                    Insert(mgd);
                else
                    Update(mgd, mailGroupDataBaseId);
            }
            catch (System.Exception elp)
            {
                Helpers.Log.Write("MailGroupSQLiteCoder.Save() Exception : " + elp.ToString());
            }
        }
        public static void Insert(MailGroupData mgd)
        {
            try
            {
                System.Data.SQLite.SQLiteConnection conn;
                if (!SQLiteCoder.isTransactionOpen)
                    conn = SQLiteCoder.OpenConnection();
                else
                    conn = SQLiteCoder.sqliteConnection;

                // groupId isn't in the column list, so the insert leaves it to the table. The row
                // is later found again through mailGroupGuid.
                string tmp = "INSERT INTO MailGroupData ([mailGroupGuid], [areaGuid], [subject], [isExpanded], [inRecycle] ) VALUES (@mailGroupGuid, @areaGuid, @subject, @isExpanded, @inRecycle )";


                Helpers.Log.Write("MailGroupData.Insert : " + tmp);

                System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(conn);
                cmd.CommandText = tmp;
                cmd.Parameters.AddWithValue("@mailGroupGuid", mgd.mailGroupGuid ?? "");
                cmd.Parameters.AddWithValue("@areaGuid", mgd.areaGuid ?? "");
                // The ?? "" applies to what Escape returns, not to mgd.subject itself.
                cmd.Parameters.AddWithValue("@subject", SQLiteCoder.Escape(mgd.subject) ?? "");
                cmd.Parameters.AddWithValue("@isExpanded", mgd.isExpanded ? "1" : "0");
                cmd.Parameters.AddWithValue("@inRecycle", mgd.inRecycle ? "1" : "0");
                object obj = cmd.ExecuteScalar();
                cmd.Dispose();
                if (!SQLiteCoder.isTransactionOpen)
                    SQLiteCoder.CloseConnection();
            }
            catch (System.Exception elp)
            {
                Helpers.Log.WriteError("MailGroupDataSQLiteCoder.Insert :: " + elp.ToString(), true);
            }
        }
        public static void Update(MailGroupData mgd, string mailGroupDataBaseId)
        {
            try
            {
                System.Data.SQLite.SQLiteConnection conn;
                if (!SQLiteCoder.isTransactionOpen)
                    conn = SQLiteCoder.OpenConnection();
                else
                    conn = SQLiteCoder.sqliteConnection;

                // The row is matched by groupId, and mailGroupGuid is not in the SET list, so an
                // update never changes a row's guid.
                string tmp = "UPDATE MailGroupData SET [areaGuid]=@areaGuid, [subject]=@subject, [isExpanded]=@isExpanded, [inRecycle]=@inRecycle  WHERE [groupId]=@groupId";


                Helpers.Log.Write("MailGroupData.Update : " + tmp);

                System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(conn);
                cmd.CommandText = tmp;
                cmd.Parameters.AddWithValue("@areaGuid", mgd.areaGuid ?? "");
                cmd.Parameters.AddWithValue("@subject", SQLiteCoder.Escape(mgd.subject) ?? "");
                cmd.Parameters.AddWithValue("@isExpanded", mgd.isExpanded ? "1" : "0");
                cmd.Parameters.AddWithValue("@inRecycle", mgd.inRecycle ? "1" : "0");
                cmd.Parameters.AddWithValue("@groupId", mailGroupDataBaseId ?? "");
                object obj = cmd.ExecuteScalar();
                cmd.Dispose();
                if (!SQLiteCoder.isTransactionOpen)
                    SQLiteCoder.CloseConnection();
            }
            catch (System.Exception elp)
            {
                Helpers.Log.WriteError("MailGroupDataSQLiteCoder.Update :: " + elp.ToString(), true);
            }
        }

        /// <summary>
        /// Takes an object so it can be used as a callback. It ignores null and anything that isn't
        /// a MailGroupData. It copies the group's areaGuid onto every MailData row whose groupGuid
        /// matches, and leaves the MailGroupData table unchanged.
        /// </summary>
        public static void SaveMailAreaGuidCallback(object saveParam)
        {
            try
            {
                if (saveParam == null)
                    return;
                if (!(saveParam is MailGroupData))
                    return;
                MailGroupData MailGroupData = (MailGroupData)saveParam;
                System.Data.SQLite.SQLiteConnection conn;
                if (!SQLiteCoder.isTransactionOpen)
                    conn = SQLiteCoder.OpenConnection();
                else
                    conn = SQLiteCoder.sqliteConnection;

                string tmp = "UPDATE MailData SET [areaGuid]=@areaGuid WHERE [groupGuid]=@groupGuid";

                System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(conn);
                cmd.CommandText = tmp;
                cmd.Parameters.AddWithValue("@areaGuid", MailGroupData.areaGuid);
                cmd.Parameters.AddWithValue("@groupGuid", MailGroupData.mailGroupGuid);
                object obj = cmd.ExecuteScalar();
                cmd.Dispose();
                if (!SQLiteCoder.isTransactionOpen)
                    SQLiteCoder.CloseConnection();
            }
            catch (System.Exception elp)
            {
                Helpers.Log.WriteError("MailGroupSQLiteCoder :: SaveMailAreaGuidCallback.Save :: " + elp.ToString(), true);
            }
        }

        /// <summary>
        /// For each guid, moves the group's MailData rows and its MailGroupData row to newAreaGuid.
        /// With two guids that is four UPDATE statements. When this call owns the transaction, all
        /// of them are committed together or rolled back together. An empty sequence runs no
        /// statements but still begins and commits a transaction when it owns one.
        /// </summary>
        public static void UpdateAreaGuid(IEnumerable<string> mailGroupsGuid, string newAreaGuid)
        {
            // Read before anything is opened, so the commit and close below only happen when this
            // call began them. Under an outer transaction, that transaction's owner decides when
            // to commit.
            bool ownsTransaction = !SQLiteCoder.isTransactionOpen;
            try
            {
                if (ownsTransaction)
                {
                    SQLiteCoder.OpenConnection();
                    SQLiteCoder.BeginTransaction();
                }
                System.Data.SQLite.SQLiteConnection conn = SQLiteCoder.sqliteConnection;

                // One command is reused for every statement. Parameters.Clear is needed before
                // each AddWithValue pair, or parameters with the same names would pile up on the
                // command.
                using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(conn))
                {
                    foreach (string mailGroupGuid in mailGroupsGuid)
                    {
                        string tmp = "UPDATE MailData SET [areaGuid]=@areaGuid WHERE [groupGuid]=@groupGuid";
                        cmd.CommandText = tmp;
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@areaGuid", newAreaGuid);
                        cmd.Parameters.AddWithValue("@groupGuid", mailGroupGuid);
                        object obj = cmd.ExecuteNonQuery();

                        tmp = "UPDATE MailGroupData SET [areaGuid]=@areaGuid where [mailGroupGuid] = @mailGroupGuid ";
                        cmd.CommandText = tmp;
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@areaGuid", newAreaGuid);
                        cmd.Parameters.AddWithValue("@mailGroupGuid", mailGroupGuid);
                        obj = cmd.ExecuteNonQuery();
                    }
                }
                if (ownsTransaction)
                {
                    SQLiteCoder.CommitTransaction();
                    SQLiteCoder.CloseConnection();
                }
            }
            catch (System.Exception elp)
            {
                // A transaction this call began is rolled back and its connection closed, so
                // later calls do not take it as still open.
                if (ownsTransaction && SQLiteCoder.isTransactionOpen)
                    SQLiteCoder.RollbackTransaction();
                if (ownsTransaction)
                    SQLiteCoder.CloseConnection();
                Helpers.Log.WriteError("MailGroupSQLiteCoder :: UpdateAreaGuid :: " + elp, true);
            }
        }

        /// <summary>
        /// Deletes only the MailGroupData rows for the given guids. MailData rows that refer to
        /// those groups are left as they are. The transaction handling is the same as in
        /// UpdateAreaGuid.
        /// </summary>
        public static void DeleteMailGroups(IEnumerable<string> mailGroupsGuids)
        {
            bool ownsTransaction = !SQLiteCoder.isTransactionOpen;
            try
            {
                if (ownsTransaction)
                {
                    SQLiteCoder.OpenConnection();
                    SQLiteCoder.BeginTransaction();
                }
                System.Data.SQLite.SQLiteConnection conn = SQLiteCoder.sqliteConnection;

                using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(conn))
                {
                    foreach (string mailGroupGuid in mailGroupsGuids)
                    {
                        string tmp;

                        tmp = "DELETE FROM MailGroupData WHERE [mailGroupGuid]=@mailGroupGuid";
                        cmd.CommandText = tmp;
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@mailGroupGuid", mailGroupGuid);
                        cmd.ExecuteNonQuery();
                    }
                }
                if (ownsTransaction)
                {
                    SQLiteCoder.CommitTransaction();
                    SQLiteCoder.CloseConnection();
                }
            }
            catch (System.Exception elp)
            {
                // As in UpdateAreaGuid.
                if (ownsTransaction && SQLiteCoder.isTransactionOpen)
                    SQLiteCoder.RollbackTransaction();
                if (ownsTransaction)
                    SQLiteCoder.CloseConnection();
                Helpers.Log.WriteError("MailGroupDataSQLiteCoder.Delete :: " + elp.ToString(), true);
            }
        }
        /// <summary>
        /// The cast sits outside Delete's try, so a parameter that isn't a MailGroupData throws
        /// InvalidCastException to the caller. A null parameter passes the cast and fails inside
        /// Delete, where the error is logged.
        /// </summary>
        public static void DeleteGroupCallback(object saveParam)
        {
            Delete((MailGroupData)saveParam);
        }
        /// <summary>
        /// Removes the single row with this group's guid, using the shared connection when a
        /// transaction is open and its own connection otherwise.
        /// </summary>
        public static void Delete(MailGroupData mgd)
        {
            try
            {
                System.Data.SQLite.SQLiteConnection conn;
                if (!SQLiteCoder.isTransactionOpen)
                    conn = SQLiteCoder.OpenConnection();
                else
                    conn = SQLiteCoder.sqliteConnection;

                string tmp = "DELETE FROM MailGroupData WHERE [mailGroupGuid]=@mailGroupGuid";

                Helpers.Log.Write("MailGroupData.Delete : " + tmp);

                System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(conn);
                cmd.CommandText = tmp;
                cmd.Parameters.AddWithValue("@mailGroupGuid", mgd.mailGroupGuid);
                object obj = cmd.ExecuteScalar();
                cmd.Dispose();
                if (!SQLiteCoder.isTransactionOpen)
                    SQLiteCoder.CloseConnection();
            }
            catch (System.Exception elp)
            {
                Helpers.Log.WriteError("MailGroupDataSQLiteCoder.Delete :: " + elp.ToString(), true);
            }
        }
    }
}
