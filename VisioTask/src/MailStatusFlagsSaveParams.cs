using System;
using System.Data.SQLite;

namespace VisioTask
{
    /// <summary>
    /// Sets the read flag of every mail of one group in the database, and, with setMailStatus,
    /// moves those mails whose status is oldMailStatus to newMailStatus. Save queues it.
    /// </summary>
    public class MailStatusFlagsSaveParams
    {
        public string groupGuid = "";
        public bool unreadFlag;
        public bool setMailStatus;
        public int oldMailStatus;
        public int newMailStatus;

        public void Save()
        {
            try
            {
                DBQueryQueue.instance.EnqueueSaveTask(this);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MailStatusFlagsSaveParams.Save", true);
            }
        }
    }

    public class MailStatusFlagsSaveParamsSQLiteCoder
    {
        /// <summary>
        /// The values are written as text, as MailDataSQLiteCoder writes them.
        /// </summary>
        public static void Save(MailStatusFlagsSaveParams p)
        {
            try
            {
                // Inside an open transaction the shared connection is reused and left open for it;
                // otherwise this call opens its own connection and closes it at the end.
                SQLiteConnection connection = SQLiteCoder.isTransactionOpen ? SQLiteCoder.sqliteConnection : SQLiteCoder.OpenConnection();
                SQLiteCommand command = new SQLiteCommand(connection);
                // Every mail of the group gets the flag, whatever its status.
                command.CommandText = "UPDATE MailData SET [unread]=@unread WHERE [groupGuid]=@groupGuid";
                command.Parameters.AddWithValue("@unread", p.unreadFlag ? "1" : "0");
                command.Parameters.AddWithValue("@groupGuid", p.groupGuid);
                command.ExecuteNonQuery();
                command.Dispose();
                if (p.setMailStatus)
                {
                    command = new SQLiteCommand(connection);
                    // Only mails still at oldMailStatus move, so a mail already in another status
                    // keeps it. This runs after the read flag was set on the whole group.
                    command.CommandText = "UPDATE MailData SET [mailStatus]=@newMailStatus WHERE [groupGuid]=@groupGuid AND [mailStatus]=@oldMailStatus";
                    command.Parameters.AddWithValue("@newMailStatus", p.newMailStatus.ToString());
                    command.Parameters.AddWithValue("@oldMailStatus", p.oldMailStatus.ToString());
                    command.Parameters.AddWithValue("@groupGuid", p.groupGuid);
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
                if (!SQLiteCoder.isTransactionOpen)
                    SQLiteCoder.CloseConnection();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MailStatusFlagsSaveParamsSQLiteCoder.Save", true);
            }
        }
    }
}
