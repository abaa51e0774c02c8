using System;
using System.Data;
using System.Data.SQLite;

namespace VisioTask
{
  /// <summary>
  /// Window layout for one area, keyed by areaGuid. Each private property backs the public
  /// camelCase property of the same name and holds the same value.
  /// </summary>
  public class AreaFormSettings
  {
    private string AreaGuid { get; set; }
    private int Width { get; set; }
    private int Height { get; set; }
    private bool EventVisible { get; set; }
    private bool OpenDateVisible { get; set; }
    private string SelectedSubtaskGuid { get; set; }
    private bool SubtaskVisible { get; set; }
    private int SortColumn { get; set; }
    private int SortDirection { get; set; }
    private int IdColumnWidth { get; set; }
    private int EventColumnWidth { get; set; }
    private int DateOpenColumnWidth { get; set; }
    private int TaskColumnWidth { get; set; }
    private int WhoColumnWidth { get; set; }
    private int DueDateColumnWidth { get; set; }
    private int StatusColumnWidth { get; set; }
    private int CommentColumnWidth { get; set; }

    public string areaGuid {
      get { return AreaGuid; }
      set { AreaGuid = value; }
    }
    public int width {
      get { return Width; }
      set { Width = value; }
    }
    public int height {
      get { return Height; }
      set { Height = value; }
    }
    public bool eventVisible {
      get { return EventVisible; }
      set { EventVisible = value; }
    }
    public bool openDateVisible {
      get { return OpenDateVisible; }
      set { OpenDateVisible = value; }
    }
    public string selectedSubtaskGuid {
      get { return SelectedSubtaskGuid; }
      set { SelectedSubtaskGuid = value; }
    }
    public bool subtaskVisible {
      get { return SubtaskVisible; }
      set { SubtaskVisible = value; }
    }
    public int sortColumn {
      get { return SortColumn; }
      set { SortColumn = value; }
    }
    public int sortDirection {
      get { return SortDirection; }
      set { SortDirection = value; }
    }
    public int idColumnWidth {
      get { return IdColumnWidth; }
      set { IdColumnWidth = value; }
    }
    public int eventColumnWidth {
      get { return EventColumnWidth; }
      set { EventColumnWidth = value; }
    }
    public int dateOpenColumnWidth {
      get { return DateOpenColumnWidth; }
      set { DateOpenColumnWidth = value; }
    }
    public int taskColumnWidth {
      get { return TaskColumnWidth; }
      set { TaskColumnWidth = value; }
    }
    public int whoColumnWidth {
      get { return WhoColumnWidth; }
      set { WhoColumnWidth = value; }
    }
    public int dueDateColumnWidth {
      get { return DueDateColumnWidth; }
      set { DueDateColumnWidth = value; }
    }
    public int statusColumnWidth {
      get { return StatusColumnWidth; }
      set { StatusColumnWidth = value; }
    }
    public int commentColumnWidth {
      get { return CommentColumnWidth; }
      set { CommentColumnWidth = value; }
    }
    /// <summary>
    /// Guids start as "" rather than null, so Load on a fresh object matches only rows whose
    /// areaGuid is empty.
    /// </summary>
    public AreaFormSettings()
    {
      areaGuid = "";
      selectedSubtaskGuid = "";
    }
  }

  /// <summary>
  /// Reads and writes AreaFormSettings rows. While SQLiteCoder has a transaction open, each method
  /// uses its shared connection and leaves it open; otherwise it opens its own connection and
  /// closes it at the end.
  /// </summary>
  public class AreaFormSettingsSQLiteCoder
  {
    public static void Load(AreaFormSettings settings)
    {
      try
      {
        DataTable tbl = new DataTable();
        DataSet ds = new DataSet();

        string sql = "SELECT * FROM AreaFormSettings as AFS WHERE AFS.areaGuid=@areaGuid";
        SQLiteConnection sqliteConnection;
        if (SQLiteCoder.isTransactionOpen == false) {
          sqliteConnection = SQLiteCoder.OpenConnection();
        }
        else {
          sqliteConnection = SQLiteCoder.sqliteConnection;
        }
        SQLiteCommand command = new SQLiteCommand(sqliteConnection);
        command.CommandText = sql;
        command.Parameters.AddWithValue("@areaGuid", settings.areaGuid);
        // The reader is drained into the table and closed before the connection is closed.
        SQLiteDataReader dr = command.ExecuteReader();
        tbl.Load(dr);
        dr.Close();
        // No matching row leaves settings unchanged. With several rows, each overwrites the one
        // before, so the last row wins.
        for (int i = 0; i < tbl.Rows.Count; i++)
        {
          LoadFromDataRow(settings, tbl.Rows[i]);
        }
        // Closing is skipped during a transaction so the shared connection stays usable for the
        // rest of it.
        if (SQLiteCoder.isTransactionOpen == false) {
          SQLiteCoder.CloseConnection();
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, "Load", true);
      }
    }

    /// <summary>
    /// Copies one row into settings. Numeric and flag columns that are NULL or not integer text
    /// leave the current value; the two guid columns are always overwritten, and NULL becomes "".
    /// </summary>
    public static void LoadFromDataRow(AreaFormSettings settings, DataRow dr)
    {
      try
      {
        int itmp;
        settings.areaGuid = dr["areaGuid"].ToString();
        if (int.TryParse(dr["width"].ToString(), out itmp)) settings.width = itmp;
        if (int.TryParse(dr["height"].ToString(), out itmp)) settings.height = itmp;
        // Flags are stored as integers and only 1 reads as true; 0 or 2 both give false.
        if (int.TryParse(dr["eventVisible"].ToString(), out itmp)) settings.eventVisible = (itmp == 1) ? true : false; ;
        if (int.TryParse(dr["openDateVisible"].ToString(), out itmp)) settings.openDateVisible = (itmp == 1) ? true : false; ;
        settings.selectedSubtaskGuid = dr["selectedSubtaskGuid"].ToString();
        if (int.TryParse(dr["subtaskVisible"].ToString(), out itmp)) settings.subtaskVisible = (itmp == 1) ? true : false; ;
        if (int.TryParse(dr["sortColumn"].ToString(), out itmp)) settings.sortColumn = itmp;
        if (int.TryParse(dr["sortDirection"].ToString(), out itmp)) settings.sortDirection = itmp;
        if (int.TryParse(dr["idColumnWidth"].ToString(), out itmp)) settings.idColumnWidth = itmp;
        if (int.TryParse(dr["eventColumnWidth"].ToString(), out itmp)) settings.eventColumnWidth = itmp;
        if (int.TryParse(dr["dateOpenColumnWidth"].ToString(), out itmp)) settings.dateOpenColumnWidth = itmp;
        if (int.TryParse(dr["taskColumnWidth"].ToString(), out itmp)) settings.taskColumnWidth = itmp;
        if (int.TryParse(dr["whoColumnWidth"].ToString(), out itmp)) settings.whoColumnWidth = itmp;
        if (int.TryParse(dr["dueDateColumnWidth"].ToString(), out itmp)) settings.dueDateColumnWidth = itmp;
        if (int.TryParse(dr["statusColumnWidth"].ToString(), out itmp)) settings.statusColumnWidth = itmp;
        if (int.TryParse(dr["commentColumnWidth"].ToString(), out itmp)) settings.commentColumnWidth = itmp;
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, "LoadFromDataRow", true);
      }
    }

    /// <summary>
    /// Returns the settingsId of the row for settings.areaGuid as text, or "" when no row matches
    /// or the lookup throws.
    /// </summary>
    public static string GetAreaFormSettingsBaseId(AreaFormSettings settings)
    {
      try
      {
        string sql;
        object res;

        SQLiteConnection sqliteConnection;
        if (SQLiteCoder.isTransactionOpen == false) {
          sqliteConnection = SQLiteCoder.OpenConnection();
        }
        else {
          sqliteConnection = SQLiteCoder.sqliteConnection;
        }

        sql = "SELECT [settingsId] FROM AreaFormSettings WHERE [areaGuid]=@areaGuid";
        SQLiteCommand cmd = new SQLiteCommand(sqliteConnection);
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@areaGuid", settings.areaGuid);
        // ExecuteScalar gives the first column of the first row, or null when no row matches.
        res = cmd.ExecuteScalar();

        if (SQLiteCoder.isTransactionOpen == false) {
          SQLiteCoder.CloseConnection();
        }

        if (res == null)
        {
          return "";
        }
        else
        {
          return res.ToString();
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, "GetAreaFormSettingsBaseId", true);
      }
      return "";
    }

    /// <summary>
    /// Insert-or-update keyed by areaGuid: an empty id means no row exists yet, so a new one is
    /// added; otherwise the existing row is rewritten.
    /// </summary>
    public static void Save(AreaFormSettings settings)
    {
      try
      {
        string id = GetAreaFormSettingsBaseId(settings);
        if (id == "")
        {
          Insert(settings);
        }
        else
        {
          Update(settings, id);
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, "Save", true);
      }
    }

    public static void Insert(AreaFormSettings settings)
    {
      try
      {
        string sql;
        SQLiteConnection sqliteConnection;
        if (SQLiteCoder.isTransactionOpen == false) {
          sqliteConnection = SQLiteCoder.OpenConnection();
        }
        else {
          sqliteConnection = SQLiteCoder.sqliteConnection;
        }

        // settingsId is not in the column list, so this statement never sets it.
        string V = "INSERT INTO AreaFormSettings ([areaGuid], [width], [height], [eventVisible], [openDateVisible], [selectedSubtaskGuid], [subtaskVisible], [sortColumn], [sortDirection], [idColumnWidth], [eventColumnWidth], [dateOpenColumnWidth], [taskColumnWidth], [whoColumnWidth], [dueDateColumnWidth], [statusColumnWidth], [commentColumnWidth]) VALUES (@areaGuid, @width, @height, @eventVisible, @openDateVisible, @selectedSubtaskGuid, @subtaskVisible, @sortColumn, @sortDirection, @idColumnWidth, @eventColumnWidth, @dateOpenColumnWidth, @taskColumnWidth, @whoColumnWidth, @dueDateColumnWidth, @statusColumnWidth, @commentColumnWidth )";
        sql = V;
        SQLiteCommand cmd = new SQLiteCommand(sqliteConnection);
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@areaGuid", settings.areaGuid);
        cmd.Parameters.AddWithValue("@width", settings.width);
        cmd.Parameters.AddWithValue("@height", settings.height);
        // Booleans are written as 1 or 0, the form LoadFromDataRow reads back.
        cmd.Parameters.AddWithValue("@eventVisible", (settings.eventVisible) ? 1 : 0);
        cmd.Parameters.AddWithValue("@openDateVisible", (settings.openDateVisible) ? 1 : 0);
        cmd.Parameters.AddWithValue("@selectedSubtaskGuid", settings.selectedSubtaskGuid);
        cmd.Parameters.AddWithValue("@subtaskVisible", (settings.subtaskVisible) ? 1 : 0);
        cmd.Parameters.AddWithValue("@sortColumn", settings.sortColumn);
        cmd.Parameters.AddWithValue("@sortDirection", settings.sortDirection);
        cmd.Parameters.AddWithValue("@idColumnWidth", settings.idColumnWidth);
        cmd.Parameters.AddWithValue("@eventColumnWidth", settings.eventColumnWidth);
        cmd.Parameters.AddWithValue("@dateOpenColumnWidth", settings.dateOpenColumnWidth);
        cmd.Parameters.AddWithValue("@taskColumnWidth", settings.taskColumnWidth);
        cmd.Parameters.AddWithValue("@whoColumnWidth", settings.whoColumnWidth);
        cmd.Parameters.AddWithValue("@dueDateColumnWidth", settings.dueDateColumnWidth);
        cmd.Parameters.AddWithValue("@statusColumnWidth", settings.statusColumnWidth);
        cmd.Parameters.AddWithValue("@commentColumnWidth", settings.commentColumnWidth);
        // The scalar result is discarded; the call only runs the statement.
        cmd.ExecuteScalar();
        if (SQLiteCoder.isTransactionOpen == false) {
          SQLiteCoder.CloseConnection();
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, "Insert", true);
      }
    }

    public static void Update(AreaFormSettings settings, string areaFormSettingsBaseId)
    {
      try
      {
        string sql;
        SQLiteConnection sqliteConnection;
        if (SQLiteCoder.isTransactionOpen == false) {
          sqliteConnection = SQLiteCoder.OpenConnection();
        }
        else {
          sqliteConnection = SQLiteCoder.sqliteConnection;
        }

        // areaGuid is not in SET, so an update never moves a row to another area; the row is found
        // by the settingsId that GetAreaFormSettingsBaseId returned.
        string V = "UPDATE AreaFormSettings SET [width]=@width, [height]=@height, [eventVisible]=@eventVisible, [openDateVisible]=@openDateVisible, [selectedSubtaskGuid]=@selectedSubtaskGuid, [subtaskVisible]=@subtaskVisible, [sortColumn]=@sortColumn, [sortDirection]=@sortDirection, [idColumnWidth]=@idColumnWidth, [eventColumnWidth]=@eventColumnWidth, [dateOpenColumnWidth]=@dateOpenColumnWidth, [taskColumnWidth]=@taskColumnWidth, [whoColumnWidth]=@whoColumnWidth, [dueDateColumnWidth]=@dueDateColumnWidth, [statusColumnWidth]=@statusColumnWidth, [commentColumnWidth]=@commentColumnWidth WHERE [settingsId]=@settingsId";
        sql = V;
        SQLiteCommand cmd = new SQLiteCommand(sqliteConnection);
        cmd.CommandText = sql;
        cmd.Parameters.AddWithValue("@width", settings.width);
        cmd.Parameters.AddWithValue("@height", settings.height);
        cmd.Parameters.AddWithValue("@eventVisible", (settings.eventVisible) ? 1 : 0);
        cmd.Parameters.AddWithValue("@openDateVisible", (settings.openDateVisible) ? 1 : 0);
        cmd.Parameters.AddWithValue("@selectedSubtaskGuid", settings.selectedSubtaskGuid);
        cmd.Parameters.AddWithValue("@subtaskVisible", (settings.subtaskVisible) ? 1 : 0);
        cmd.Parameters.AddWithValue("@sortColumn", settings.sortColumn);
        cmd.Parameters.AddWithValue("@sortDirection", settings.sortDirection);
        cmd.Parameters.AddWithValue("@idColumnWidth", settings.idColumnWidth);
        cmd.Parameters.AddWithValue("@eventColumnWidth", settings.eventColumnWidth);
        cmd.Parameters.AddWithValue("@dateOpenColumnWidth", settings.dateOpenColumnWidth);
        cmd.Parameters.AddWithValue("@taskColumnWidth", settings.taskColumnWidth);
        cmd.Parameters.AddWithValue("@whoColumnWidth", settings.whoColumnWidth);
        cmd.Parameters.AddWithValue("@dueDateColumnWidth", settings.dueDateColumnWidth);
        cmd.Parameters.AddWithValue("@statusColumnWidth", settings.statusColumnWidth);
        cmd.Parameters.AddWithValue("@commentColumnWidth", settings.commentColumnWidth);
        cmd.Parameters.AddWithValue("@settingsId", areaFormSettingsBaseId);
        cmd.ExecuteScalar();
        if (SQLiteCoder.isTransactionOpen == false) {
          SQLiteCoder.CloseConnection();
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, "Update", true);
      }
    }
  }
}
