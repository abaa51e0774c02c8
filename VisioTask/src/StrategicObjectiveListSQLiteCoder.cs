using System.Data;
using System.Data.SQLite;

namespace VisioTask
{
    class StrategicObjectiveListSQLiteCoder
    {
        /// <summary>
        /// Appends to the list without clearing it, so a second call duplicates items. Deleted rows
        /// are loaded too. Exceptions are not caught here.
        /// </summary>
        public static void LoadAllData(StrategicObjectiveList strategicList)
        {
            DataTable dt;
            DataSet ds;
            ds = new DataSet();
            dt = new DataTable();
            string selectAllMemos = "SELECT * FROM StrategicObjective";
            SQLiteConnection sqliteConnection;
            if (SQLiteCoder.isTransactionOpen == false)
                sqliteConnection = SQLiteCoder.OpenConnection();
            else
                sqliteConnection = SQLiteCoder.sqliteConnection;

            SQLiteCommand sqlCmd = new SQLiteCommand(sqliteConnection);

            sqlCmd.CommandText = selectAllMemos;
            SQLiteDataReader reader = sqlCmd.ExecuteReader();
            dt.Load(reader);
            reader.Close();
            sqlCmd.Dispose();

            if (SQLiteCoder.isTransactionOpen == false)
                SQLiteCoder.CloseConnection();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                StrategicObjectiveItem sot = new StrategicObjectiveItem();
                // Replaces the GUID the constructor generated with the row's GUID.
                StrategicObjectiveItemSQLiteCoder.LoadFromDataRow(sot, dt.Rows[i]);

                strategicList.list.Add(sot);
            }    

        }
    }
}
