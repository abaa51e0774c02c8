using System;
using System.Data.SQLite;
using DataProviders.Enums;

namespace VisioTask
{
    /// <summary>
    /// Deletes for good what RecycleManager.Drain empties out of the recycle bin.
    /// </summary>
    public class RecycleDrainSQLiteCoder
    {
        /// <summary>
        /// Runs on the DB queue, in Drain's transaction: deletes the rows of one recycled task (with
        /// its subtasks, mails and mail groups), subtask or mail, text rows first, by the row id
        /// looked up from the guid.
        /// Other types are left alone.
        /// </summary>
        public static void DeleteObjectCallback(object param)
        {
            try
            {
                RecycleData rd = (RecycleData)param;
                string[] sql;
                if (rd.objectType == ObjectType.area)
                {
                    sql = new string[] { "SELECT [areaId] FROM AreaInfoData WHERE [areaGuid]=@guid",
                        "DELETE FROM AreaInfoFTS WHERE [areaId]=@id", "DELETE FROM TaskExpectation WHERE [areaId]=@id",
                        "DELETE FROM AreaCategoryPriority WHERE [areaId]=@id", "DELETE FROM AreaFormSettings WHERE [areaGuid]=@guid",
                        "DELETE FROM SubtaskFTS WHERE [subtaskId] IN (SELECT [subtaskId] FROM SubtaskData WHERE [areaId]=@id)", "DELETE FROM SubtaskData WHERE [areaId]=@id",
                        "DELETE FROM MailFTS WHERE [mailId] IN (SELECT [mailId] FROM MailData WHERE [areaGuid]=@guid)", "DELETE FROM MailData WHERE [areaGuid]=@guid",
                        "DELETE FROM MailGroupData WHERE [areaGuid]=@guid",
                        "DELETE FROM AreaInfoData WHERE [areaId]=@id" };
                }
                else if (rd.objectType == ObjectType.subtask)
                {
                    sql = new string[] { "SELECT [subtaskId] FROM SubtaskData WHERE [subtaskGuid]=@guid",
                        "DELETE FROM SubtaskFTS WHERE [subtaskId]=@id", "DELETE FROM SubtaskData WHERE [subtaskId]=@id" };
                }
                else if (rd.objectType == ObjectType.mail)
                {
                    sql = new string[] { "SELECT [mailId] FROM MailData WHERE [mailGuid]=@guid",
                        "DELETE FROM MailFTS WHERE [mailId]=@id", "DELETE FROM MailData WHERE [mailId]=@id" };
                }
                else
                {
                    return;
                }
                // Inside a transaction its connection is used and left open, as the other coders do.
                SQLiteConnection connection = SQLiteCoder.isTransactionOpen ? SQLiteCoder.sqliteConnection : SQLiteCoder.OpenConnection();
                SQLiteCommand command = new SQLiteCommand(connection);
                command.CommandText = sql[0];
                command.Parameters.AddWithValue("@guid", rd.objectId);
                object id = command.ExecuteScalar();
                for (int i = 1; id != null && i < sql.Length; i++)
                {
                    command = new SQLiteCommand(connection);
                    command.CommandText = sql[i];
                    if (sql[i].Contains("@guid"))
                    {
                        command.Parameters.AddWithValue("@guid", rd.objectId);
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@id", id.ToString());
                    }
                    command.ExecuteNonQuery();
                }
                if (!SQLiteCoder.isTransactionOpen)
                {
                    SQLiteCoder.CloseConnection();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "RecycleDrainSQLiteCoder.DeleteObjectCallback", true);
            }
        }
    }
}
