using System;
using System.Data;
using System.Data.SQLite;
using System.Windows.Threading;

namespace VisioTask
{
    public class AreasManagerSQLiteCoder
    {
        //-------------------------------------------------------------------
        public static void LoadAllData(AreasManager areasManager) {
            DataTable     tableAreaInfo = new DataTable();
            DataSet       dataSet       = new DataSet();
            SQLiteConnection connection;
            try {
                // LEFT JOINs keep areas that have no task text, accountable person or strategic
                // objective. Those columns come back null. Recycled areas are filtered out in SQL.
                string sqlCommandText = "SELECT "+
                                        "AID.[areaId], "+
                                        "AID.[areaGuid], "+
                                        "AID.[accountableId], "+
                                        "AID.[strategicId], "+
                                        "AID.[when], "+
                                        "AID.[priority], "+
                                        "AID.[importance], "+
                                        "AID.[urgency], "+
                                        "AID.[difficulty], "+
                                        "AID.[riskLate], "+
                                        "AID.[status], "+
                                        "AID.[mailSortStatus], "+
                                        "AID.[inRecycle], "+
                                        "AID.[newSubtaskOrder], "+
                                        "AID.[createDate], "+
                                        "AIFTS.[task], "+
                                        "ACC.[accountable], "+
                                        "STR.[strategic], "+
                                        "AID.[newMessageCount], "+
                                        "AID.[scheduledDate], "+
                                        "AID.[completedDate], "+
                                        "AID.[categoryId] "+
                                        "FROM AreaInfoData as AID " +
                                        "LEFT JOIN AreaInfoFTS as AIFTS ON AID.[areaId]=AIFTS.[areaId] " +
                                        "LEFT JOIN Accountable as ACC ON AID.[accountableId]=ACC.[accountableID] "+
                                        "LEFT JOIN StrategicObjective as STR ON AID.[strategicId]=STR.[strategicId] "+
                                        "WHERE AID.[inRecycle]='0'";
                // While a transaction is open, the shared connection is reused so this read runs
                // inside it. The connection is closed afterwards only when it was opened here.
                if (!SQLiteCoder.isTransactionOpen)
                    connection = SQLiteCoder.OpenConnection();
                else
                    connection = SQLiteCoder.sqliteConnection;
                SQLiteCommand command = new SQLiteCommand(connection);
                command.CommandText = sqlCommandText;
                SQLiteDataReader dataReader = command.ExecuteReader();
                // All rows are read and the reader is closed before the per-area category queries
                // run.
                tableAreaInfo.Load(dataReader);
                dataReader.Close();
                for (int areaInd = 0; areaInd < tableAreaInfo.Rows.Count; areaInd++) {
                    AreaCtrl areaCtrl = new AreaCtrl(areasManager.priorityControls, areasManager);
                    AreaInfoSQLiteCoder.LoadFromDataRow(areaCtrl.areaInfo, tableAreaInfo.Rows[areaInd]);
                    areaCtrl.areaInfo.CategoryesPriority = AreaInfoSQLiteCoder.LoadAreaCategoryPrioritys(areaCtrl.areaInfo.Id);
                    // A record with an empty areaGuid is not a real area: it only passes its
                    // unsorted-mail count to the inbox area and is never added to areasCtrlList.
                    // Its control and category priorities are still built before this check.
                    if (areaCtrl.areaInfo.areaGuid == "") {
                        areasManager.notSortedMailAreaCtrl.areaInfo.newMessageCount=areaCtrl.areaInfo.newMessageCount;
                        continue;
                    }
                    areasManager.areasCtrlList.Add(areaCtrl);
                }
                if (!SQLiteCoder.isTransactionOpen)
                    SQLiteCoder.CloseConnection();
            }
            catch (Exception ex) {
                // Areas added before a failure stay in the list.
                ExceptionHandler.HandleException(ex, "AreasManagerSQLiteCoder.LoadAllData", true);
            }
        }
    }
}
