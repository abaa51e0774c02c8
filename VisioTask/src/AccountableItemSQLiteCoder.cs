using System;
using System.Data;
using System.Data.SQLite;

namespace VisioTask
{
    /// <summary>
    /// Stores an AccountableItem in the Accountable table, keyed by accountableGuid, as
    /// StrategicObjectiveItemSQLiteCoder stores a strategic objective: the name escaped, isDeleted as
    /// 1 or 0.
    /// </summary>
    public class AccountableItemSQLiteCoder
    {
        /// <summary>
        /// A row that fails part way leaves the earlier fields set and the rest at their
        /// constructor values, because the exception goes to the handler.
        /// </summary>
        public static void LoadFromDataRow(AccountableItem item, DataRow dr)
        {
            try
            {
                item.accountableGuid = dr["accountableGuid"].ToString();
                item.accountable = SQLiteCoder.UnEscape(dr["accountable"].ToString());
                int result;
                // A value that does not parse leaves result at 0, so only exactly 1 marks the item
                // deleted; 0, empty or any other number loads it as active.
                Int32.TryParse(dr["isDeleted"].ToString(), out result);
                item.deleted = result == 1;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AccountableItemSQLiteCoder.LoadFromDataRow", true);
            }
        }

        /// <summary>
        /// Inserts the item when its guid has no row yet, else updates name and flag.
        /// </summary>
        public static void Save(AccountableItem item)
        {
            try
            {
                // Inside an open transaction the shared connection is used and left open; the
                // close at the end is skipped under the same test.
                SQLiteConnection connection = SQLiteCoder.isTransactionOpen ? SQLiteCoder.sqliteConnection : SQLiteCoder.OpenConnection();
                SQLiteCommand command = new SQLiteCommand(connection);
                command.CommandText = "SELECT [accountableID] FROM Accountable WHERE [accountableGuid]=@accountableGuid";
                command.Parameters.AddWithValue("@accountableGuid", item.accountableGuid);
                // ExecuteScalar returns null when no row has this guid, which selects the insert
                // branch below.
                object id = command.ExecuteScalar();
                command.Dispose();

                command = new SQLiteCommand(connection);
                if (id == null)
                {
                    command.CommandText = "INSERT INTO Accountable ([accountableGuid], [accountable], [isDeleted]) VALUES (@accountableGuid, @accountable, @isDeleted)";
                    command.Parameters.AddWithValue("@accountableGuid", item.accountableGuid);
                }
                else
                {
                    command.CommandText = "UPDATE Accountable SET [accountable]=@accountable, [isDeleted]=@isDeleted WHERE [accountableID]=@accountableID";
                    // Only the update is keyed by the row id; the guid is not rewritten.
                    command.Parameters.AddWithValue("@accountableID", id.ToString());
                }
                // These two parameters are added after the branch, so both the insert and the
                // update receive them.
                command.Parameters.AddWithValue("@accountable", SQLiteCoder.Escape(item.accountable));
                command.Parameters.AddWithValue("@isDeleted", item.deleted ? 1 : 0);
                command.ExecuteNonQuery();
                command.Dispose();

                if (!SQLiteCoder.isTransactionOpen)
                    SQLiteCoder.CloseConnection();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AccountableItemSQLiteCoder.Save", true);
            }
        }
    }
}
