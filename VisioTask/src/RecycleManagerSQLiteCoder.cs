using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Data;
using System.Data.SQLite;
using VtExtensions;
using VtWpfLibrary;

namespace VisioTask
{
	public class RecycleManagerSQLiteCoder
	{
		/// <summary>
		/// Runs on the database queue thread. When a transaction is open, its connection is reused
		/// and left open. Otherwise a connection is opened here and closed after reading.
		/// </summary>
		public static void LoadAllData(RecycleManager recycleManager)
		{
			try
			{
				DataTable recycleTable = new DataTable();
				DataSet ds = new DataSet();

				// initialize string
				string query = "SELECT * FROM RecycleData";

				SQLiteConnection conn;
				if (SQLiteCoder.isTransactionOpen == false)
				{
					conn = SQLiteCoder.OpenConnection();
				}
				else
				{
					conn = SQLiteCoder.sqliteConnection;
				}

				//Load recycled items
				// Create the command and set its properties

				SQLiteCommand cmd = new SQLiteCommand(conn);
				cmd.CommandText = query;

				// Execute the query and load the data into the datatable
				SQLiteDataReader reader = cmd.ExecuteReader();
				recycleTable.Load(reader);
				// close datareader
				reader.Close();

				for (int i = 0; i < recycleTable.Rows.Count; i++)
				{
					RecycleData recycleData = new RecycleData();
					RecycleDataSQLiteCoder.LoadFromDataRow(recycleData, recycleTable.Rows[i]);

					// Rows are appended without clearing the list first, so loading twice lists
					// every item twice.
					recycleManager.recycleList.Add(recycleData);
				}

				// Clean up
				cmd.Dispose();
				if (SQLiteCoder.isTransactionOpen == false)
				{
					SQLiteCoder.CloseConnection();
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "LoadAllData", true);
			}
		}
	}
}
