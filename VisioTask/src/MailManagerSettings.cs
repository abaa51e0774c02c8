using System;

namespace VisioTask
{
    /// <summary>
    /// Holds the mail tracking settings. The database keeps one row per userGuid in the
    /// MailManagerSettings table.
    /// </summary>
    public class MailManagerSettings
    {
        public string userGuid { get; set; }
        private DateTime LastReceivedTimeUTC = DateTime.MinValue;

        public DateTime lastReceivedTimeUTC
        {
            set { LastReceivedTimeUTC = value; }
            get { return LastReceivedTimeUTC; }
        }

        /// <summary>
        /// This value lives in memory only. The SQLite coder neither writes nor reads it.
        /// </summary>
        public DateTime ReceivePeriodStartTimeUTC = DateTime.MinValue;

        public DateTime receivePeriodStartTimeUTC
        {
            set { ReceivePeriodStartTimeUTC = value; }
            get { return ReceivePeriodStartTimeUTC; }
        }

        public MailManagerSettings()
        {
            // The coder's Load always selects userGuid '1', so this default ties the saved row to
            // the loaded one.
            userGuid = "1";
        }

        public void Save()
        {
            // Hands the object to DBQueryQueue. No database work happens in this method itself.
            DBQueryQueue.instance.EnqueueSaveTask(this);
        }

        public void Load()
        {
            try
            {
                DBQueryQueue.instance.EnqueLoadObject(this);
            }
            catch (Exception ex)
            {
                // Queueing failures go to ExceptionHandler instead of reaching the caller.
                ExceptionHandler.HandleException(ex, "", true);
            }
        }
    }

    public class MailManagerSettingsSQLiteCoder
    {
        /// <summary>
        /// Reads the row for userGuid '1' into mms. If there is no row, mms keeps its current
        /// values, which is DateTime.MinValue on a new instance.
        /// </summary>
        public static void Load(MailManagerSettings mms)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            System.Data.DataSet ds = new System.Data.DataSet();

            string strSelCmd;

            strSelCmd = "SELECT * FROM MailManagerSettings WHERE [userGuid]='1'";

            System.Data.SQLite.SQLiteConnection oConnection;

            // Inside an open transaction, the shared connection is reused and left open. Otherwise
            // each method opens and closes its own connection.
            if (!SQLiteCoder.isTransactionOpen)
                oConnection = SQLiteCoder.OpenConnection();
            else
                oConnection = SQLiteCoder.sqliteConnection;


            System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(oConnection);
            cmd.CommandText = strSelCmd;

            System.Data.SQLite.SQLiteDataReader sdr = cmd.ExecuteReader();

            dt.Load(sdr);
            sdr.Close();

            if (dt.Rows.Count > 0)
            {
                LoadFromDataRow(mms, dt.Rows[0]);
            }

            cmd.Dispose();

            if (!SQLiteCoder.isTransactionOpen)
                SQLiteCoder.CloseConnection();
        }

        public static void LoadFromDataRow(MailManagerSettings mms, System.Data.DataRow dr)
        {
            // Only lastReceivedTime is restored. DateTime.Parse throws on text it cannot read, so
            // the stored format must stay one that Parse accepts.
            mms.lastReceivedTimeUTC =  DateTime.Parse(dr["lastReceivedTime"].ToString());

        }

        public static void Save(MailManagerSettings mms)
        {
            // Works as an upsert by userGuid. An empty id means no row exists yet, so the row is
            // inserted.
            string strId = GetMailManagerSettingBaseId(mms);

            if (strId == "")
            {
                Insert(mms);
            }
            else
                Update(mms, strId);
        }

        public static string GetMailManagerSettingBaseId(MailManagerSettings mms)
        {
            string strResult;

            System.Data.SQLite.SQLiteConnection oConnection;

            if (!SQLiteCoder.isTransactionOpen)
                oConnection = SQLiteCoder.OpenConnection();
            else
                oConnection = SQLiteCoder.sqliteConnection;

            System.Data.SQLite.SQLiteCommand cmd;

            string strSelCmd;

            strSelCmd = "SELECT [id] FROM MailManagerSettings WHERE [userGuid]=@userGuid";

            cmd = new System.Data.SQLite.SQLiteCommand(oConnection);
            cmd.CommandText = strSelCmd;
            // A null userGuid is matched, and inserted, as an empty string.
            cmd.Parameters.AddWithValue("@userGuid", mms.userGuid ?? "");

            Object refId = cmd.ExecuteScalar();
            cmd.Dispose();

            if (!SQLiteCoder.isTransactionOpen)
                SQLiteCoder.CloseConnection();

            // ExecuteScalar returns null when no row matches. The empty string passes that on to
            // Save.
            if (refId == null)
                return "";

            strResult = refId.ToString();

            return strResult;
        }


        public static void Insert(MailManagerSettings mms)
        {
            string strCmd = "INSERT INTO MailManagerSettings ([userGuid], [lastReceivedTime] ) VALUES (@userGuid, @lastReceivedTime )";

            System.Data.SQLite.SQLiteConnection oConnection;

            if (!SQLiteCoder.isTransactionOpen)
                oConnection = SQLiteCoder.OpenConnection();
            else
                oConnection = SQLiteCoder.sqliteConnection;

            System.Data.SQLite.SQLiteCommand cmd;

            cmd = new System.Data.SQLite.SQLiteCommand(oConnection);
            cmd.CommandText = strCmd;
            cmd.Parameters.AddWithValue("@userGuid", mms.userGuid ?? "");
            cmd.Parameters.AddWithValue("@lastReceivedTime", SQLiteCoder.FormatDateTime(mms.lastReceivedTimeUTC));

            // The result is ignored; ExecuteScalar only serves to run the statement.
            cmd.ExecuteScalar();
            cmd.Dispose();

            if (!SQLiteCoder.isTransactionOpen)
                SQLiteCoder.CloseConnection();
        }
        public static void Update(MailManagerSettings mms, string mailManagerSettingsBaseId)
        {
            // Only lastReceivedTime changes. The row keeps the userGuid it was found by.
            string strCmd = "UPDATE MailManagerSettings SET [lastReceivedTime]=@lastReceivedTime  WHERE [id]=@id";

            System.Data.SQLite.SQLiteConnection oConnection;

            if (!SQLiteCoder.isTransactionOpen)
                oConnection = SQLiteCoder.OpenConnection();
            else
                oConnection = SQLiteCoder.sqliteConnection;

            System.Data.SQLite.SQLiteCommand cmd;

            cmd = new System.Data.SQLite.SQLiteCommand(oConnection);
            cmd.CommandText = strCmd;
            cmd.Parameters.AddWithValue("@lastReceivedTime", SQLiteCoder.FormatDateTime(mms.lastReceivedTimeUTC));
            cmd.Parameters.AddWithValue("@id", mailManagerSettingsBaseId ?? "");

            cmd.ExecuteScalar();
            cmd.Dispose();

            if (!SQLiteCoder.isTransactionOpen)
                SQLiteCoder.CloseConnection();
        }
    }
}
