using System;

namespace VisioTask
{
    public class MailManagerSQLiteCoder
    {
        //////////////////////////////////////////////////////////// Load /////////////////////////////////////////
        public static void LoadAllData(MailManager mailManager)
        {
            try
            {
                // Each loader catches its own errors. Mail data therefore still loads after a
                // group failure, and the main window is notified even if either load failed.
                LoadMailGroups(mailManager);
                LoadMailData2(mailManager);
                mailManager.OnMailLoaded();
                // The main window is told only when loading runs in the background.
                if (mailManager.m_backgroundLoading)
                    MainWindow.mainWnd.AfterMailManagerLoaded();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "LoadAllData", true);
            }
        }


        public static void LoadMailGroups(MailManager mailManager)
        {
            try
            {
            System.Data.DataTable dt = new System.Data.DataTable();
            System.Data.DataSet ds = new System.Data.DataSet();

            string strSelCmd;

            // Recycled groups are left out entirely, while recycled mails are loaded into their
            // own list.
            strSelCmd = "SELECT * FROM MailGroupData as MGD  WHERE MGD.[inRecycle]='0'";

            System.Data.SQLite.SQLiteConnection oConnection;

            if (!SQLiteCoder.isTransactionOpen)
                oConnection = SQLiteCoder.OpenConnection();
            else
                oConnection = SQLiteCoder.sqliteConnection;


            System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(oConnection);
            cmd.CommandText = strSelCmd;

            System.Data.SQLite.SQLiteDataReader sdr = cmd.ExecuteReader();

            dt.Load(sdr);
            sdr.Close();

            // Rows are appended without clearing allGroupList, so a second call adds the same
            // groups again.
            for (int rowIndex = 0; rowIndex < dt.Rows.Count; rowIndex++)
            {
                MailGroupData record = new MailGroupData();
                MailGroupSQLiteCoder.LoadFromDataRow(record, dt.Rows[rowIndex]);
                mailManager.allGroupList.Add(record);
            }

            cmd.Dispose();

            if (!SQLiteCoder.isTransactionOpen)
                SQLiteCoder.CloseConnection();

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "LoadMailGroups", true);
            }
        }

        public static void LoadMailData2(MailManager mailManager)
        {
            try
            {
            string strSelCmd;

            // The LEFT JOIN on rowid keeps mails that have no MailFTS row; their text columns then
            // come back null. A mail's MailData and MailFTS rows must share a rowid.
            strSelCmd = "SELECT MD.mailId,MD.mailGuid,MD.areaGuid,MD.entryId,MD.groupGuid,MFTS.subject,MFTS.senderName,MFTS.receivedByName,MFTS.cc,MFTS.bcc,MFTS.senderAddress,MFTS.recipients,MFTS.attachments,MD.priority,MD.mailItemType,MD.unread,MD.urgency,MD.mailStatus,MD.mailTrackingStatus,MD.inRecycle,MD.receivedTime,MD.parsedSubject, MD.isIncoming FROM MailData as MD LEFT JOIN MailFTS as MFTS ON MD.[rowid]=MFTS.[rowid]";

            System.DateTime dtStart = System.DateTime.Now;

            System.Data.SQLite.SQLiteConnection oConnection;

            if (!SQLiteCoder.isTransactionOpen)
                oConnection = SQLiteCoder.OpenConnection();
            else
                oConnection = SQLiteCoder.sqliteConnection;


            System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(oConnection);
            cmd.CommandText = strSelCmd;

            System.Data.SQLite.SQLiteDataReader sdr = cmd.ExecuteReader();

            int itmCnt = 0;

            // Rows are read straight from the reader rather than buffered in a DataTable.
            while (sdr.Read())
            {
                MailData record = new MailData();
                MailDataSQLiteCoder.LoadFromDataReader(record, sdr);

                // Each mail goes to exactly one list, chosen by inRecycle.
                if (record.inRecycle)
                    mailManager.recycledMailList.Add(record);
                else
                    mailManager.AllMailListUnsafe.Add(record);
                itmCnt++;
            }
            sdr.Close();

            // Set only after every row has been read. An exception leaves the flag unset.
            mailManager.m_allMailListLoaded = true;

            Helpers.Log.WriteTime("LoadMailData2 : " + itmCnt.ToString() + " items", dtStart, System.DateTime.Now);

            cmd.Dispose();

            if (!SQLiteCoder.isTransactionOpen)
                SQLiteCoder.CloseConnection();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "LoadMailData2", true);
            }
        }
    }
}
