using System.Data;
using System.Data.SQLite;

namespace VisioTask
{
	public class UserSettingsSQLiteCoder
	{
		/// <summary>
		/// Reads the row whose userGuid is '1' into us; with no row, us keeps its current values.
		/// </summary>
		public static void Load(UserSettings us)
		{
			DataTable dt;
			DataSet ds;

			dt = new DataTable();
			ds = new DataSet();

			string sql;
			SQLiteConnection conn;
			SQLiteCommand com;
			SQLiteDataReader dr;

			sql = "SELECT * FROM UserSettings WHERE [userGuid]='1'";
			// Inside an open transaction the shared connection is reused and left open; otherwise
			// a connection is opened and closed around the query.
			if (!SQLiteCoder.isTransactionOpen)
			{
				conn = SQLiteCoder.OpenConnection();
			}
			else
			{
				conn = SQLiteCoder.sqliteConnection;
			}
			com = new SQLiteCommand(conn);
			com.CommandText = sql;
			dr = com.ExecuteReader();
			dt.Load(dr);
			dr.Close();
			com.Dispose();

			if (!SQLiteCoder.isTransactionOpen)
			{
				SQLiteCoder.CloseConnection();
			}

			if (dt.Rows.Count > 0)
			{
				LoadFromDataRow(us, dt.Rows[0]);
			}
		}

		public static void LoadFromDataRow(UserSettings us, DataRow dr)
		{
			// Flags are stored as integers and only exactly 1 reads as true; a failed TryParse
			// sets answer to 0, so a null or non-numeric column reads as false.
			int answer;
			int.TryParse(dr["showCancelAreaFormMessage"].ToString(), out answer);
			us.showCancelAreaFormMessage = answer == 1 ? true : false;
			int.TryParse(dr["mailListTooltipsEnabled"].ToString(), out answer);
			us.mailListTooltipsEnabled = answer == 1 ? true : false;
			int.TryParse(dr["openAttachmentFromTaskFolder"].ToString(), out answer);
			us.alwaysOpenAttachmentFromTaskFolder = answer == 1 ? true : false;
			int.TryParse(dr["saveAttachmentBeforeOpening"].ToString(), out answer);
			// Stored as a plain integer; an unparsable value becomes 0.
			us.alwaysSaveAttachmentBeforeOpening = answer;
			int.TryParse(dr["doNotRemindAttachmentNotSorted"].ToString(), out answer);
			us.doNotRemindAttachmentNotSorted = answer == 1 ? true : false;
			int.TryParse(dr["deleteAreaRequestEnabled"].ToString(), out answer);
			us.deleteAreaRequestEnabled = answer == 1 ? true : false;
			int.TryParse(dr["applicationTooltipsEnabled"].ToString(), out answer);
			us.applicationTooltipsEnabled = answer == 1 ? true : false;
			// The height changes only when the column parses; values below 24 are raised to 24,
			// e.g. 10 becomes 24 while 36 stays 36.
			if (int.TryParse(dr["attachmentListHeight"].ToString(), out answer))
			{
				if (answer < 24)
				{
					answer = 24;
				}
				us.attachmentListHeight = answer;
			}
			// The column name differs from the property name; Insert and Update write the same
			// column.
			int.TryParse(dr["showAreaFromAreaSliderMessage"].ToString(), out answer);
			us.ShowAreaSliderMessageInAreaForm = answer == 1 ? true : false;
		}

		/// <summary>
		/// Chooses INSERT or UPDATE depending on whether a row with this userGuid already exists.
		/// </summary>
		public static void Save(UserSettings us)
		{
			string userSettingsBaseId = GetUserSettingsBaseId(us);
			if (userSettingsBaseId == "")
			{
				Insert(us);
			}
			else
			{
				Update(us, userSettingsBaseId);
			}
		}

		/// <summary>
		/// Returns the id of the row matching us.userGuid, or "" when ExecuteScalar finds no row
		/// and returns null; Save treats "" as the signal to insert.
		/// </summary>
		public static string GetUserSettingsBaseId(UserSettings us)
		{
			SQLiteCommand com;
			string sql;
			object answer;
			SQLiteConnection conn;
			if (!SQLiteCoder.isTransactionOpen)
			{
				conn = SQLiteCoder.OpenConnection();
			}
			else
			{
				conn = SQLiteCoder.sqliteConnection;
			}
			sql = "SELECT [id] FROM UserSettings WHERE [userGuid]=@userGuid";
			com = new SQLiteCommand(conn);
			com.CommandText = sql;
			com.Parameters.AddWithValue("@userGuid", us.userGuid ?? "");
			answer = com.ExecuteScalar();
			com.Dispose();
			if (!SQLiteCoder.isTransactionOpen)
			{
				SQLiteCoder.CloseConnection();
			}

			if (answer == null)
			{
				return "";
			}
			else
			{
				return answer.ToString();
			}
		}

		public static void Insert(UserSettings us)
		{
			SQLiteCommand com;
			string sql;
			SQLiteConnection conn;
			if (!SQLiteCoder.isTransactionOpen)
			{
				conn = SQLiteCoder.OpenConnection();
			}
			else
			{
				conn = SQLiteCoder.sqliteConnection;
			}
			// Each column pairs with the VALUES entry at the same position, so both lists must
			// change together.
			sql = "INSERT INTO UserSettings ([userGuid], [showCancelAreaFormMessage], [mailListTooltipsEnabled], [openAttachmentFromTaskFolder], "
				+ "[saveAttachmentBeforeOpening], [doNotRemindAttachmentNotSorted], [attachmentListHeight], [deleteAreaRequestEnabled], [applicationTooltipsEnabled], [showAreaFromAreaSliderMessage] ) "
				+ "VALUES (@userGuid, @showCancelAreaFormMessage, @mailListTooltipsEnabled, @openAttachmentFromTaskFolder, @saveAttachmentBeforeOpening, "
				+ "@doNotRemindAttachmentNotSorted, @attachmentListHeight, @deleteAreaRequestEnabled, @applicationTooltipsEnabled, @showAreaFromAreaSliderMessage )";
			com = new SQLiteCommand(conn);
			com.CommandText = sql;
			com.Parameters.AddWithValue("@userGuid", us.userGuid ?? "");
			com.Parameters.AddWithValue("@showCancelAreaFormMessage", us.showCancelAreaFormMessage ? 1 : 0);
			com.Parameters.AddWithValue("@mailListTooltipsEnabled", us.mailListTooltipsEnabled ? 1 : 0);
			com.Parameters.AddWithValue("@openAttachmentFromTaskFolder", us.alwaysOpenAttachmentFromTaskFolder ? 1 : 0);
			com.Parameters.AddWithValue("@saveAttachmentBeforeOpening", us.alwaysSaveAttachmentBeforeOpening);
			com.Parameters.AddWithValue("@doNotRemindAttachmentNotSorted", us.doNotRemindAttachmentNotSorted ? 1 : 0);
			com.Parameters.AddWithValue("@attachmentListHeight", us.attachmentListHeight);
			com.Parameters.AddWithValue("@deleteAreaRequestEnabled", us.deleteAreaRequestEnabled ? 1 : 0);
			com.Parameters.AddWithValue("@applicationTooltipsEnabled", us.applicationTooltipsEnabled ? 1 : 0);
			com.Parameters.AddWithValue("@showAreaFromAreaSliderMessage", us.ShowAreaSliderMessageInAreaForm ? 1 : 0);
			com.ExecuteScalar();
			com.Dispose();
			if (!SQLiteCoder.isTransactionOpen)
			{
				SQLiteCoder.CloseConnection();
			}
		}

		/// <summary>
		/// Matches by the id from GetUserSettingsBaseId, not by userGuid, so userGuid itself is
		/// never changed here.
		/// </summary>
		public static void Update(UserSettings us, string userSettingsBaseId)
		{
			SQLiteCommand com;
			string sql;
			SQLiteConnection conn;
			if (!SQLiteCoder.isTransactionOpen)
			{
				conn = SQLiteCoder.OpenConnection();
			}
			else
			{
				conn = SQLiteCoder.sqliteConnection;
			}
			sql = "UPDATE UserSettings SET "
				+ "[showCancelAreaFormMessage]=@showCancelAreaFormMessage, [mailListTooltipsEnabled]=@mailListTooltipsEnabled, [openAttachmentFromTaskFolder]=@openAttachmentFromTaskFolder, [saveAttachmentBeforeOpening]=@saveAttachmentBeforeOpening, "
				+ "[doNotRemindAttachmentNotSorted]=@doNotRemindAttachmentNotSorted, [attachmentListHeight]=@attachmentListHeight,  [deleteAreaRequestEnabled]=@deleteAreaRequestEnabled, [applicationTooltipsEnabled]=@applicationTooltipsEnabled, "
				+ "[showAreaFromAreaSliderMessage] = @showAreaFromAreaSliderMessage"
				+ " WHERE [id]=@id";
			com = new SQLiteCommand(conn);
			com.CommandText = sql;
			com.Parameters.AddWithValue("@id", userSettingsBaseId ?? "");
			com.Parameters.AddWithValue("@showCancelAreaFormMessage", us.showCancelAreaFormMessage ? 1 : 0);
			com.Parameters.AddWithValue("@mailListTooltipsEnabled", us.mailListTooltipsEnabled ? 1 : 0);
			com.Parameters.AddWithValue("@openAttachmentFromTaskFolder", us.alwaysOpenAttachmentFromTaskFolder ? 1 : 0);
			com.Parameters.AddWithValue("@saveAttachmentBeforeOpening", us.alwaysSaveAttachmentBeforeOpening);
			com.Parameters.AddWithValue("@doNotRemindAttachmentNotSorted", us.doNotRemindAttachmentNotSorted ? 1 : 0);
			com.Parameters.AddWithValue("@attachmentListHeight", us.attachmentListHeight);
			com.Parameters.AddWithValue("@deleteAreaRequestEnabled", us.deleteAreaRequestEnabled ? 1 : 0);
			com.Parameters.AddWithValue("@applicationTooltipsEnabled", us.applicationTooltipsEnabled ? 1 : 0);
			com.Parameters.AddWithValue("@showAreaFromAreaSliderMessage", us.ShowAreaSliderMessageInAreaForm ? 1 : 0);
			com.ExecuteScalar();
			com.Dispose();
			if (!SQLiteCoder.isTransactionOpen)
			{
				SQLiteCoder.CloseConnection();
			}
		}
	}
}
