//------------------------------------------------------------------------------
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Xml.Serialization;
using Helpers;
using RentaTix;


namespace VisioTask
{
    //------------------------------------------------------------------------------

    public class AccountableItem
    {
        /// <summary>
        /// A new item gets a fresh GUID, is active and has an empty name.
        /// </summary>
        public AccountableItem() {
            try {
                accountableGuid = GuidGenerator.NewGuid();
                deleted = false;
                accountable = "";
            }
            catch (Exception ex) { 
                ExceptionHandler.HandleException(ex, "AccountableItem"); 
            }
        }
        public string accountable { get; set; }
        public string accountableGuid { get; set; }
        public bool deleted { get; set; }
    }

    //------------------------------------------------------------------------------

    public class AccountableList
    {
        /// <summary>
        /// Deleted entries stay in the list with the flag set, so a name keeps its GUID when it is
        /// added again.
        /// </summary>
        public List<AccountableItem> list = new List<AccountableItem>();

        /// <summary>
        /// Exact, case-sensitive match; returns the first index, or -1 when absent or on error.
        /// </summary>
        private int FindAccountableByString(string accountable) {
            try {
                int i;
                int found = -1;
                for (i = 0; i < list.Count; i++) {
                    if (list[i].accountable == accountable) {
                        found = i; break;
                    }
                }
                return found;
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex, "FindAccountableByString");
            }
            return -1;
        }

        /// <summary>
        /// Returns true when a new item was added or a deleted one revived. Returns false for a
        /// name already active or on error. Each change is queued for saving.
        /// </summary>
        public bool AddString(string accountable) {
            try {
                int index = FindAccountableByString(accountable);
                if (index < 0) {
                    AccountableItem item = new AccountableItem();
                    item.accountable = accountable;
                    this.list.Add(item);
                    DBQueryQueue.instance.EnqueueSaveTask(item);
                    return true;
                }
                else {
                    AccountableItem item = list[index];
                    if (item.deleted) {
                        item.deleted = false;
                        DBQueryQueue.instance.EnqueueSaveTask(item);
                        return true;
                    }
                }
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex, "AddString");
            }            
            return false;
        }

        public AccountableItem GetAccountableByString(string str) {
            try {
                // An empty name returns null without searching; deleted items are returned too.
                if (str == "") return null;
                int index = FindAccountableByString(str);
                if (index < 0) return null;
                return list[index];
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex, "GetAccountableByString");
            }
            return null;
        }

        /// <summary>
        /// Only sets the flag, and the item stays in the list. Deleting an already deleted item
        /// still queues a save and returns true.
        /// </summary>
        public bool DeleteAccountable(string str) {
            try {
                if (str == "") return false;
                int index = FindAccountableByString(str);
                if (index < 0) return false;
                list[index].deleted = true;
                DBQueryQueue.instance.EnqueueSaveTask(list[index]);
                return true;
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex, "DeleteAccountable");
            }
            return false;
        }
    }
    //------------------------------------------------------------------------------

    public class AccountableListSQLiteCoder
    {
        //------------------------------------------------------------------------------

        public static void LoadAllData(AccountableList accountableList) {
            // Rows are appended, so calling this on a filled list adds duplicates.
            try {
                System.Data.DataTable table = new System.Data.DataTable();
                System.Data.DataSet dataSet = new System.Data.DataSet();

                string sqlText = @"SELECT * FROM Accountable";
                SQLiteConnection sqliteCon;
                // While a transaction is open, its shared connection is reused and left open;
                // otherwise a connection is opened just for this read.
                bool hasConnected = !SQLiteCoder.isTransactionOpen;
                if (hasConnected) {
                    sqliteCon = SQLiteCoder.OpenConnection();
                }
                else {
                    sqliteCon = SQLiteCoder.sqliteConnection;
                }
                SQLiteCommand sqCmd = new SQLiteCommand(sqliteCon);

                sqCmd.CommandText = sqlText;

                SQLiteDataReader sqReader = sqCmd.ExecuteReader();

                table.Load(sqReader);
                sqReader.Close();
                // Close only a connection opened here.
                if (hasConnected) {
                    SQLiteCoder.CloseConnection();
                }

                // The DataTable holds the rows, so they are read after the connection is released.
                for (int i = 0; i < table.Rows.Count; i++) {
                    AccountableItem item = new AccountableItem();
                    AccountableItemSQLiteCoder.LoadFromDataRow(item, table.Rows[i]);
                    accountableList.list.Add(item);
                }
 
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex, "LoadAllData");
            }            
        }
        //------------------------------------------------------------------------------
    }

}
//------------------------------------------------------------------------------
