using System;
using System.IO;
using System.Linq;
using Xunit;

namespace VisioTask.Tests.VisioTask
{
    /// <summary>
    /// A file linked to a task, moved into the task folder and recycled, in FileManager's
    /// records, and read back as FileManager loads them at start. The steps that take an AreaCtrl
    /// (a WPF-bound class) are taken here through what they call.
    /// </summary>
    public class FileLinkTests
    {
        [Fact]
        public void FileLink_Added_MovedIntoTheTaskFolder_AndRecycled_IsLoadedBack()
        {
            using (TestDatabase db = new TestDatabase())
            {
                DbQueue.Ready();
                string taskGuid = Guid.NewGuid().ToString();
                string original = Path.Combine(db.Folder, "in", "Report 'Q1'.txt");
                Directory.CreateDirectory(Path.GetDirectoryName(original));
                File.WriteAllText(original, "numbers");
                FileManager files = new FileManager();

                // Added (AddFileByFileName): one record a path, whatever its case, and a link.
                FileInfoData added = files.CreateFileInfoData(original);
                Assert.Same(added, files.CreateFileInfoData(original.ToUpperInvariant()));
                FileLinkData link = new FileLinkData();
                link.areaGuid = taskGuid;
                link.fileInfoGuid = added.fileInfoGuid;
                link.fileInfo = added;
                files.fileLinkList.Add(link);
                link.Save();

                // Moved (SimplyMoveFile): the file goes to the task folder under a new record, the
                // links follow it and the old record goes, in one transaction.
                string moved = Path.Combine(db.Folder, "Task", Path.GetFileName(original));
                Directory.CreateDirectory(Path.GetDirectoryName(moved));
                File.Move(original, moved);
                TransactionSaveItem tsi = new TransactionSaveItem();
                FileInfoData movedInfo = new FileInfoData();
                movedInfo.fileName = moved;
                files.fileInfoList.Add(movedInfo);
                movedInfo.Save(tsi);
                files.AssignFileLinksToNewFileInfo(added, movedInfo, tsi);
                added.Delete(tsi);
                files.fileInfoList.Remove(added);
                DbQueue.Ready().EnqueueSaveTask(tsi);

                // Recycled (RecycleManager.Recycle).
                link.inRecycle = true;
                link.Save();
                DbQueue.Flush();

                FileManager loaded = new FileManager();
                DbQueue.Load(loaded);
                loaded.ConnectLinks();

                FileInfoData file = Assert.Single(loaded.fileInfoList);
                Assert.Equal(moved, file.fileName);
                Assert.Equal("Report 'Q1'.txt", file.onlyFileName);
                FileLinkData loadedLink = Assert.Single(loaded.fileLinkList);
                Assert.Same(file, loadedLink.fileInfo);
                Assert.Equal(taskGuid, loadedLink.areaGuid);
                Assert.True(loadedLink.inRecycle);
                Assert.True(File.Exists(file.fileName));
            }
        }
    }
}
