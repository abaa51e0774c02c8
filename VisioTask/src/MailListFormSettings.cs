using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using DataProviders.Enums;

namespace VisioTask
{
    /// <summary>
    /// The numbers are what Save writes to sortField and what LoadFromDataRow casts back, so
    /// existing members must keep their values.
    /// </summary>
    public enum MailListSortField
    {
        receivedDateField = 0,
        subjectField = 1,
        addressField = 2
    }

    /// <summary>
    /// The layout of the mail list window of one task (areaGuid), stored in the
    /// MailListFormSettings table. loaded tells whether stored values were found.
    /// </summary>
    public class MailListFormSettings
    {
        public string areaGuid = "";
        public bool loaded;
        /// <summary>
        /// These defaults stay in place, with loaded false, when neither Read nor Load finds a
        /// stored layout.
        /// </summary>
        public int left = -1;
        public int top = -1;
        public int width = 800;
        public int height = 600;
        public bool formMaximized;
        public bool previewExpanded = true;
        public int previewWidth = 300;
        public int mailListWidth = 400;
        public bool showOnlyUnread;
        public bool sortAscending;
        public MailListSortField sortField = MailListSortField.receivedDateField;
        public string selectedItemGuid = "";
        public TrackingCondition TrackingStatus = TrackingCondition.All;
        public int MailAttachedFilesHeight = 24;

        /// <summary>
        /// Every field is copied, loaded included. A field added to the class must also be added
        /// here, to LoadFromDataRow and to both statements of Save, or it is lost on its way
        /// through the cache or the database.
        /// </summary>
        public void CopyTo(MailListFormSettings target)
        {
            target.areaGuid = areaGuid;
            target.loaded = loaded;
            target.left = left;
            target.top = top;
            target.width = width;
            target.height = height;
            target.formMaximized = formMaximized;
            target.previewExpanded = previewExpanded;
            target.previewWidth = previewWidth;
            target.mailListWidth = mailListWidth;
            target.showOnlyUnread = showOnlyUnread;
            target.sortAscending = sortAscending;
            target.sortField = sortField;
            target.selectedItemGuid = selectedItemGuid;
            target.TrackingStatus = TrackingStatus;
            target.MailAttachedFilesHeight = MailAttachedFilesHeight;
        }
    }

    /// <summary>
    /// The stored layouts of all mail list windows, read once from the database in the background
    /// when Cache is first used; Loaded tells when that read is done. The windows read and update
    /// their task's layout here and save it through the DB queue themselves.
    /// </summary>
    public class MailListFormSettingsCache
    {
        static MailListFormSettingsCache cache;
        static readonly object cacheLock = new object();

        readonly Dictionary<string, MailListFormSettings> settings = new Dictionary<string, MailListFormSettings>();

        public bool Loaded { get; set; }
        public bool AllMailListCollapsed { get; set; }
        public int UnsortedAllMailsMode { get; set; }
        public int AttachmentsListRowHeight { get; set; }

        public static MailListFormSettingsCache Cache
        {
            get
            {
                // The instance is created and its load queued under cacheLock, so two first
                // callers can't queue two loads. The getter returns before the load ends; callers
                // check Loaded.
                lock (cacheLock)
                {
                    if (cache == null)
                    {
                        cache = new MailListFormSettingsCache();
                        DBQueryQueue.instance.EnqueueLoadTask(new DBLoadQueryItem { loadObject = cache });
                    }
                    return cache;
                }
            }
        }

        /// <summary>
        /// Copies the cached layout of s.areaGuid into s; s stays as it is when none is cached.
        /// </summary>
        public void Read(MailListFormSettings s)
        {
            // The dictionary is locked because the background load fills it while windows read and
            // update it.
            lock (settings)
            {
                MailListFormSettings cached;
                // A null areaGuid finds the same entry as an empty one, as in Update and Save.
                if (settings.TryGetValue(s.areaGuid ?? "", out cached))
                {
                    // s gets a copy, so later changes to s reach the cache only through Update.
                    cached.CopyTo(s);
                }
            }
        }

        public void Update(MailListFormSettings s)
        {
            lock (settings)
            {
                // A copy is stored, so the caller can go on changing s. The copy is marked loaded,
                // so a later Read reports loaded even if s was not.
                MailListFormSettings cached = new MailListFormSettings();
                s.CopyTo(cached);
                cached.loaded = true;
                settings[s.areaGuid ?? ""] = cached;
            }
        }
    }

    public class MailListFormSettingsSQLiteCoder
    {
        static DataTable Select(string sql, string areaGuid)
        {
            DataTable table = new DataTable();
            // Inside an open transaction the shared connection is used and left open; otherwise
            // the connection opened here is closed after the read.
            SQLiteConnection connection = SQLiteCoder.isTransactionOpen ? SQLiteCoder.sqliteConnection : SQLiteCoder.OpenConnection();
            SQLiteCommand command = new SQLiteCommand(connection);
            command.CommandText = sql;
            // LoadCache passes null to read all rows with no parameter.
            if (areaGuid != null)
                command.Parameters.AddWithValue("@areaGuid", areaGuid);
            SQLiteDataReader reader = command.ExecuteReader();
            table.Load(reader);
            reader.Close();
            command.Dispose();
            if (!SQLiteCoder.isTransactionOpen)
                SQLiteCoder.CloseConnection();
            return table;
        }

        static int Int(DataRow dr, string column)
        {
            int result;
            // A NULL or non-numeric value gives 0, because TryParse sets result to 0 when it
            // fails; a missing width reads as 0, not as the default 800.
            int.TryParse(dr[column].ToString(), out result);
            return result;
        }

        public static void LoadFromDataRow(MailListFormSettings s, DataRow dr)
        {
            s.areaGuid = dr["areaGuid"].ToString();
            s.left = Int(dr, "left");
            s.top = Int(dr, "top");
            s.width = Int(dr, "width");
            s.height = Int(dr, "height");
            // Flags are stored as 1 and 0 (see Save); any other number reads as false.
            s.formMaximized = Int(dr, "formMaximized") == 1;
            s.previewExpanded = Int(dr, "previewExpanded") == 1;
            s.previewWidth = Int(dr, "previewWidth");
            s.mailListWidth = Int(dr, "mailListWidth");
            s.showOnlyUnread = Int(dr, "showOnlyUnread") == 1;
            s.sortAscending = Int(dr, "sortAscending") == 1;
            // The casts don't check the range; an unknown number becomes an enum value with no
            // name.
            s.sortField = (MailListSortField)Int(dr, "sortField");
            s.selectedItemGuid = dr["selectedItemGuid"].ToString();
            s.TrackingStatus = (TrackingCondition)Int(dr, "trackingStatus");
            s.MailAttachedFilesHeight = Int(dr, "mailAttachedFilesHeight");
            s.loaded = true;
        }

        /// <summary>
        /// Inserts the layout of s.areaGuid, or updates it when it is stored already.
        /// </summary>
        public static void Save(MailListFormSettings s)
        {
            try
            {
                SQLiteConnection connection = SQLiteCoder.isTransactionOpen ? SQLiteCoder.sqliteConnection : SQLiteCoder.OpenConnection();
                SQLiteCommand command = new SQLiteCommand(connection);
                // The id is only tested for null: ExecuteScalar gives null when no row exists, and
                // the UPDATE then finds the row by areaGuid again.
                command.CommandText = "SELECT [settingsId] FROM MailListFormSettings WHERE [areaGuid]=@areaGuid";
                command.Parameters.AddWithValue("@areaGuid", s.areaGuid ?? "");
                object id = command.ExecuteScalar();
                command.Dispose();

                command = new SQLiteCommand(connection);
                if (id == null)
                    command.CommandText = "INSERT INTO MailListFormSettings ([areaGuid], [left], [top], [width], [height], [formMaximized], [previewExpanded], [previewWidth], " +
                        "[mailListWidth], [showOnlyUnread], [sortAscending], [sortField], [selectedItemGuid], [trackingStatus], [mailAttachedFilesHeight]) VALUES " +
                        "(@areaGuid, @left, @top, @width, @height, @formMaximized, @previewExpanded, @previewWidth, " +
                        "@mailListWidth, @showOnlyUnread, @sortAscending, @sortField, @selectedItemGuid, @trackingStatus, @mailAttachedFilesHeight)";
                else
                    command.CommandText = "UPDATE MailListFormSettings SET [left]=@left, [top]=@top, [width]=@width, [height]=@height, [formMaximized]=@formMaximized, " +
                        "[previewExpanded]=@previewExpanded, [previewWidth]=@previewWidth, [mailListWidth]=@mailListWidth, [showOnlyUnread]=@showOnlyUnread, " +
                        "[sortAscending]=@sortAscending, [sortField]=@sortField, [selectedItemGuid]=@selectedItemGuid, [trackingStatus]=@trackingStatus, " +
                        "[mailAttachedFilesHeight]=@mailAttachedFilesHeight WHERE [areaGuid]=@areaGuid";
                // The INSERT and the UPDATE use the same parameter names, so one list serves
                // whichever text was chosen.
                command.Parameters.AddWithValue("@areaGuid", s.areaGuid ?? "");
                command.Parameters.AddWithValue("@left", s.left);
                command.Parameters.AddWithValue("@top", s.top);
                command.Parameters.AddWithValue("@width", s.width);
                command.Parameters.AddWithValue("@height", s.height);
                command.Parameters.AddWithValue("@formMaximized", s.formMaximized ? 1 : 0);
                command.Parameters.AddWithValue("@previewExpanded", s.previewExpanded ? 1 : 0);
                command.Parameters.AddWithValue("@previewWidth", s.previewWidth);
                command.Parameters.AddWithValue("@mailListWidth", s.mailListWidth);
                command.Parameters.AddWithValue("@showOnlyUnread", s.showOnlyUnread ? 1 : 0);
                command.Parameters.AddWithValue("@sortAscending", s.sortAscending ? 1 : 0);
                command.Parameters.AddWithValue("@sortField", (int)s.sortField);
                command.Parameters.AddWithValue("@selectedItemGuid", s.selectedItemGuid ?? "");
                command.Parameters.AddWithValue("@trackingStatus", (int)s.TrackingStatus);
                command.Parameters.AddWithValue("@mailAttachedFilesHeight", s.MailAttachedFilesHeight);
                command.ExecuteNonQuery();
                command.Dispose();

                if (!SQLiteCoder.isTransactionOpen)
                    SQLiteCoder.CloseConnection();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MailListFormSettingsSQLiteCoder.Save", true);
            }
        }

        /// <summary>
        /// Reads the layout of s.areaGuid; s stays as it is, not loaded, when none is stored.
        /// </summary>
        public static void Load(MailListFormSettings s)
        {
            try
            {
                DataTable table = Select("SELECT * FROM MailListFormSettings WHERE [areaGuid]=@areaGuid", s.areaGuid ?? "");
                // Only the first row is used if the areaGuid is stored more than once.
                if (table.Rows.Count > 0)
                    LoadFromDataRow(s, table.Rows[0]);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MailListFormSettingsSQLiteCoder.Load", true);
            }
        }

        /// <summary>
        /// Reads every stored layout and the two list modes kept in Settings
        /// (SystemManagement.SaveIntParameter), then marks the cache loaded.
        /// </summary>
        public static void LoadCache(MailListFormSettingsCache cache)
        {
            try
            {
                DataTable table = Select("SELECT * FROM MailListFormSettings", null);
                foreach (DataRow row in table.Rows)
                {
                    MailListFormSettings s = new MailListFormSettings();
                    LoadFromDataRow(s, row);
                    // Update stores a copy of each row, marked loaded.
                    cache.Update(s);
                }
                int value;
                // A missing or unparsable value gives 0: the list is not collapsed and the mode is
                // 0.
                int.TryParse(SystemManagementSQLiteCoder.Load("AllMailListCollapsed"), out value);
                cache.AllMailListCollapsed = value == 1;
                // value is reused; TryParse overwrites it, with 0 on failure, so the first setting
                // can't carry into the second.
                int.TryParse(SystemManagementSQLiteCoder.Load("UnsortedAllMailsMode"), out value);
                cache.UnsortedAllMailsMode = value;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MailListFormSettingsSQLiteCoder.LoadCache", true);
            }
            // Outside the try, so Loaded is set even when the read failed; the windows then find
            // nothing cached and keep their defaults.
            cache.Loaded = true;
        }
    }
}
