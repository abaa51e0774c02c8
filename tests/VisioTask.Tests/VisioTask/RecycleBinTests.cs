using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using DataProvaiders;
using DataProviders.Enums;
using VisioTask.Tests.DataProviders;
using Xunit;

namespace VisioTask.Tests.VisioTask
{
    /// <summary>
    /// A task (with a mail and a file link), a subtask and a file link put in the recycle
    /// bin, one restored, the bin drained, with the records RecycleManager and AreaCtrl queue for it (RecycleManager holds
    /// WPF members, so its steps are taken here through what it calls).
    /// </summary>
    public class RecycleBinTests
    {
        /// <summary>
        /// The record RecycleManager.Recycle saves beside the recycled object.
        /// </summary>
        static RecycleData Record(string id, ObjectType type, string parentId, string name, string session)
        {
            RecycleData rd = new RecycleData();
            rd.objectId = id;
            rd.objectType = type;
            rd.objectParentId = parentId;
            // An empty parent id marks a top-level object with no parent type; any other parent is
            // a task (area).
            rd.objectParentType = parentId == "" ? ObjectType.none : ObjectType.area;
            rd.deleteDate = DateTime.Now;
            rd.objectName = name;
            rd.deleteSessionId = session;
            rd.Save();
            return rd;
        }

        /// <summary>
        /// A file record and a task's link to it, saved as FileManager.AddFileLinkData saves them.
        /// </summary>
        static FileLinkData Link(string areaGuid, string fileName)
        {
            FileInfoData file = new FileInfoData();
            file.fileName = fileName;
            file.Save();
            FileLinkData link = new FileLinkData();
            link.areaGuid = areaGuid;
            link.fileInfoGuid = file.fileInfoGuid;
            link.fileInfo = file;
            link.Save();
            return link;
        }

        static List<RecycleData> LoadBin(TestDatabase db)
        {
            DataTable table = new DataTable();
            using (SQLiteConnection connection = new DbConnectionBuilder().CreateConnection())
            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM RecycleData", connection))
            {
                connection.Open();
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    table.Load(reader);
                }
            }
            List<RecycleData> bin = new List<RecycleData>();
            foreach (DataRow row in table.Rows)
            {
                RecycleData rd = new RecycleData();
                RecycleDataSQLiteCoder.LoadFromDataRow(rd, row);
                bin.Add(rd);
            }
            return bin;
        }

        [Fact]
        public void Recycled_Restored_AndDrained()
        {
            using (TestDatabase db = new TestDatabase())
            {
                AreaInfoData task = AreaStorageTests.NewArea("Keep", "Draft", "Review");
                AreaInfoData dropped = AreaStorageTests.NewArea("Drop", "Gone");
                // The expectation lets the test check that draining the task also removes its
                // TaskExpectation rows.
                dropped.expectations.Add(new TaskExpectation("none"));
                AreaStorageTests.SaveArea(task);
                AreaStorageTests.SaveArea(dropped);
                FileLinkData link = Link(task.areaGuid, "/tmp/report.txt");
                Link(dropped.areaGuid, "/tmp/notes.txt");
                // The queued saves must be written before MailRows writes to the database
                // directly.
                DbQueue.Flush();
                MailRows.Mail(db, task.areaGuid, MailRows.Group(db, task.areaGuid, "Kept"), 1);
                MailRows.Mail(db, dropped.areaGuid, MailRows.Group(db, dropped.areaGuid, "Dropped"), 2);

                // Recycle: the object is flagged and saved, and its record is saved.
                string session = Guid.NewGuid().ToString();
                SubTaskData draft = task.subtaskList[0];
                draft.inRecycle = true;
                draft.Save();
                // The shared session id ties the three recycle records to one deletion; the count
                // below relies on it.
                RecycleData draftRecord = Record(draft.subtaskGuid, ObjectType.subtask, task.areaGuid, draft.taskText, session);
                link.inRecycle = true;
                link.Save();
                Record(link.fileLinkGuid, ObjectType.fileLink, task.areaGuid, "report.txt", session);
                dropped.inRecycle = true;
                AreaStorageTests.SaveArea(dropped);
                Record(dropped.areaGuid, ObjectType.area, "", dropped.task, session);
                DbQueue.Flush();

                // A recycled subtask is left out when its task is loaded.
                Assert.Equal(new[] { "Review" }, AreaStorageTests.LoadArea(task.areaGuid).subtaskList.Select(s => s.taskText));
                Assert.True(AreaStorageTests.LoadArea(dropped.areaGuid).inRecycle);
                FileLinkData loadedLink = new FileLinkData();
                DbQueue.Run(() => loadedLink.Load(link.fileLinkGuid));
                Assert.True(loadedLink.inRecycle);
                Assert.Equal(3L, db.Execute("SELECT COUNT(*) FROM RecycleData WHERE [deleteSessionId]=@s", "@s", session));

                // The bin as RecycleManagerSQLiteCoder.LoadAllData reads it at start.
                List<RecycleData> bin = LoadBin(db);
                RecycleData binArea = bin.Single(r => r.objectType == ObjectType.area);
                Assert.Equal(dropped.areaGuid, binArea.objectId);
                Assert.Equal("Drop", binArea.objectName);
                Assert.Equal(ObjectType.none, binArea.objectParentType);
                RecycleData binSubtask = bin.Single(r => r.objectType == ObjectType.subtask);
                Assert.Equal(draft.subtaskGuid, binSubtask.objectId);
                Assert.Equal(task.areaGuid, binSubtask.objectParentId);
                Assert.Equal(ObjectType.area, binSubtask.objectParentType);
                Assert.Equal(session, binSubtask.deleteSessionId);
                // Only the day is compared; the time of day read back is not checked.
                Assert.Equal(draftRecord.deleteDate.Date, binSubtask.deleteDate.Date);
                Assert.Equal("report.txt", bin.Single(r => r.objectType == ObjectType.fileLink).objectName);

                // Restore of the subtask by drag onto its task (AreaCtrl.RestoreSubtaskFromRecycle):
                // read from the DB, unflagged, saved with the removal of its record.
                SubTaskData restored = new SubTaskData();
                DbQueue.Run(() => restored.Load(draftRecord.objectId));
                Assert.Equal("Draft", restored.taskText);
                // The flag read from the DB is still set; only the save below clears it.
                Assert.True(restored.inRecycle);
                restored.parentAreaInfo = task;
                restored.inRecycle = false;
                TransactionSaveItem restore = new TransactionSaveItem();
                restore.itemsToSave.Add(restored);
                // The record is removed in the same transaction that saves the unflagged subtask,
                // so both are written or neither is.
                restore.itemsToSave.Add(new CallbackSaveItem(RecycleDataSQLiteCoder.DeleteCallback, draftRecord));
                restore.endSaveEvent = new ManualResetEvent(false);
                DbQueue.Ready().EnqueueSaveTask(restore);
                Assert.True(restore.endSaveEvent.WaitOne(DbQueue.Bound));
                Assert.Equal(new[] { "Draft", "Review" }, AreaStorageTests.LoadArea(task.areaGuid).subtaskList.Select(s => s.taskText));

                // Drain (RecycleManager.Drain): the links, the recycled one and the dropped task's,
                // are connected to their files as loaded at start, and one transaction deletes
                // the objects (the task with its mails and groups) and the records.
                FileManager files = new FileManager();
                DbQueue.Load(files);
                files.ConnectLinks();
                // loadedLink was read separately from the FileManager's list, so it is connected
                // on its own to get its fileInfo.
                files.ConnectLink(loadedLink);
                Assert.Equal("/tmp/report.txt", loadedLink.fileInfo.fileName);
                TransactionSaveItem drain = new TransactionSaveItem();
                // This takes the recycled link plus every link of the dropped task; each file goes
                // with its link.
                foreach (FileLinkData fld in new[] { loadedLink }.Concat(files.fileLinkList.Where(t => t.areaGuid == dropped.areaGuid)))
                {
                    fld.Delete(drain);
                    fld.fileInfo.Delete(drain);
                }
                // These records carry the ids of the bin's remaining two entries. After the drain
                // no RecycleData row may be left.
                RecycleData[] rest = { Record(link.fileLinkGuid, ObjectType.fileLink, task.areaGuid, "", session), Record(dropped.areaGuid, ObjectType.area, "", "", session) };
                // Only the task gets an object delete. Its mails, groups, expectations, subtasks
                // and FTS rows go with it, while the links were deleted above.
                drain.itemsToSave.Add(new CallbackSaveItem(RecycleDrainSQLiteCoder.DeleteObjectCallback, rest[1]));
                foreach (RecycleData rd in rest)
                {
                    drain.itemsToSave.Add(new CallbackSaveItem(RecycleDataSQLiteCoder.DeleteCallback, rd));
                }
                DbQueue.Ready().EnqueueSaveTask(drain);
                DbQueue.Flush();

                Assert.Equal(0L, db.Execute("SELECT COUNT(*) FROM RecycleData"));
                Assert.Equal(0L, db.Execute("SELECT COUNT(*) FROM FileLinkData"));
                Assert.Equal(0L, db.Execute("SELECT COUNT(*) FROM FileInfoData"));
                Assert.Equal(0L, db.Execute("SELECT COUNT(*) FROM AreaInfoData WHERE [areaGuid]=@g", "@g", dropped.areaGuid));
                // The kept task's mail, group and FTS body stay.
                Assert.Equal(new object[] { task.areaGuid, task.areaGuid, "Body text" }, new[] { db.Execute("SELECT group_concat([areaGuid]) FROM MailData"),
                    db.Execute("SELECT group_concat([areaGuid]) FROM MailGroupData"), db.Execute("SELECT group_concat([body]) FROM MailFTS") });
                Assert.Equal(0L, db.Execute("SELECT COUNT(*) FROM TaskExpectation WHERE [expectation]='none'"));
                // The single row left belongs to the kept task.
                Assert.Equal(1L, db.Execute("SELECT COUNT(*) FROM AreaInfoFTS"));
                Assert.Equal(0L, db.Execute("SELECT COUNT(*) FROM SubtaskData WHERE [subtaskGuid]=@g", "@g", dropped.subtaskList[0].subtaskGuid));
                // These two rows are the kept task's Draft and Review; the dropped task's subtask
                // is gone.
                Assert.Equal(2L, db.Execute("SELECT COUNT(*) FROM SubtaskFTS"));
                Assert.Equal(2, AreaStorageTests.LoadArea(task.areaGuid).subtaskList.Count);
            }
        }
    }
}
