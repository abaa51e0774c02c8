using System;
using System.Data;
using System.Data.SQLite;

namespace VisioTask
{
    /// <summary>
    /// Loads every file record (FileInfoData with its FileInfoFTS row) and every file link into
    /// FileManager. FileManager.LoadAllData then connects the links to their records.
    /// </summary>
    public class FileManagerSQLiteCoder
    {
        public static void LoadAllData(FileManager fileManager)
        {
            try
            {
                DataTable fileInfoTable = new DataTable();
                DataTable fileLinkTable = new DataTable();
                // While a transaction is open, reuse its connection so these reads see its
                // uncommitted writes, and leave that connection open for the transaction's owner.
                SQLiteConnection connection = SQLiteCoder.isTransactionOpen ? SQLiteCoder.sqliteConnection : SQLiteCoder.OpenConnection();

                SQLiteCommand command = new SQLiteCommand(connection);
                // The LEFT JOIN keeps records that have no FileInfoFTS row; their fileName and
                // filePath columns then hold DBNull.
                command.CommandText = "SELECT FID.*, FIFTS.[fileName], FIFTS.[filePath] FROM FileInfoData as FID LEFT JOIN FileInfoFTS as FIFTS ON FID.[fileInfoId]=FIFTS.[fileInfoId]";
                SQLiteDataReader reader = command.ExecuteReader();
                fileInfoTable.Load(reader);
                reader.Close();
                command.Dispose();

                command = new SQLiteCommand(connection);
                command.CommandText = "SELECT * FROM FileLinkData";
                reader = command.ExecuteReader();
                fileLinkTable.Load(reader);
                reader.Close();
                command.Dispose();

                // Close only a connection opened by this method.
                if (!SQLiteCoder.isTransactionOpen)
                    SQLiteCoder.CloseConnection();

                foreach (DataRow row in fileInfoTable.Rows)
                {
                    FileInfoData fid = new FileInfoData();
                    FileInfoDataSQLiteCoder.LoadFromDataRow(fid, row);
                    fileManager.fileInfoList.Add(fid);
                }
                foreach (DataRow row in fileLinkTable.Rows)
                {
                    FileLinkData fld = new FileLinkData();
                    FileLinkDataSQLiteCoder.LoadFromDataRow(fld, row);
                    fileManager.fileLinkList.Add(fld);
                }
            }
            catch (Exception ex)
            {
                // Records added before a failure stay in the lists, so they may be only partly
                // filled.
                ExceptionHandler.HandleException(ex, "FileManagerSQLiteCoder.LoadAllData", true);
            }
        }
    }
}
