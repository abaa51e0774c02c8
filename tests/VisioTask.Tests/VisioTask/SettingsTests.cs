using System;
using DataProviders.Enums;
using Xunit;

namespace VisioTask.Tests.VisioTask
{
    /// <summary>
    /// The user's settings and the layouts of the task and mail list windows, saved and
    /// read back through the DB queue as the windows do.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void UserSettings_SavedAndLoaded_KeepTipsAndAttachmentChoices()
        {
            using (TestDatabase db = new TestDatabase())
            {
                // The queue must be running before Save, which goes through it.
                DbQueue.Ready();
                UserSettings saved = new UserSettings();
                saved.applicationTooltipsEnabled = false;
                saved.mailListTooltipsEnabled = false;
                saved.alwaysSaveAttachmentBeforeOpening = 2;
                saved.alwaysOpenAttachmentFromTaskFolder = true;
                saved.doNotRemindAttachmentNotSorted = true;
                saved.ShowAreaSliderMessageInAreaForm = false;
                // 10 is under one row of 24.
                saved.attachmentListHeight = 10;
                // Saved twice. The count below shows the second save updates the single row
                // instead of adding one, and the true it wrote is what loads.
                saved.Save();
                saved.applicationTooltipsEnabled = true;
                saved.Save();
                DbQueue.Flush();

                UserSettings loaded = new UserSettings();
                // Load runs on the queue and returns once it has finished.
                DbQueue.Run(loaded.Load);

                Assert.Equal(1L, db.Execute("SELECT COUNT(*) FROM UserSettings"));
                Assert.True(loaded.applicationTooltipsEnabled);
                Assert.False(loaded.mailListTooltipsEnabled);
                Assert.Equal(2, loaded.alwaysSaveAttachmentBeforeOpening);
                Assert.True(loaded.alwaysOpenAttachmentFromTaskFolder);
                Assert.True(loaded.doNotRemindAttachmentNotSorted);
                Assert.False(loaded.ShowAreaSliderMessageInAreaForm);
                // A list lower than a row is raised to one row.
                Assert.Equal(24, loaded.attachmentListHeight);
            }
        }

        [Fact]
        public void FormLayouts_AreKeptPerTask()
        {
            using (new TestDatabase())
            {
                DbQueue.Ready();
                AreaFormSettings areaForm = new AreaFormSettings();
                areaForm.areaGuid = "task-1";
                areaForm.width = 640;
                areaForm.height = 480;
                areaForm.eventVisible = true;
                areaForm.selectedSubtaskGuid = "sub-1";
                areaForm.sortColumn = 3;
                areaForm.commentColumnWidth = 120;
                // The same task is saved twice with only the width changed. The stored layout must
                // hold 700 and still keep the first save's other fields.
                DbQueue.Ready().EnqueueSaveTask(areaForm);
                areaForm.width = 700;
                DbQueue.Ready().EnqueueSaveTask(areaForm);
                MailListFormSettings mailList = new MailListFormSettings();
                mailList.areaGuid = "task-1";
                mailList.width = 900;
                mailList.showOnlyUnread = true;
                mailList.sortField = MailListSortField.subjectField;
                mailList.TrackingStatus = TrackingCondition.Tracking;
                DbQueue.Ready().EnqueueSaveTask(mailList);
                DbQueue.Flush();

                AreaFormSettings loadedAreaForm = new AreaFormSettings();
                loadedAreaForm.areaGuid = "task-1";
                DbQueue.Load(loadedAreaForm);
                // Layouts are keyed by task guid, so task-2 finds nothing and its width stays 0.
                AreaFormSettings otherTask = new AreaFormSettings();
                otherTask.areaGuid = "task-2";
                DbQueue.Load(otherTask);
                // The mail list window reads its layout from the cache loaded at start.
                MailListFormSettingsCache cache = new MailListFormSettingsCache();
                DbQueue.Load(cache);
                Assert.True(cache.Loaded);
                MailListFormSettings loadedMailList = new MailListFormSettings();
                loadedMailList.areaGuid = "task-1";
                // Read copies the cached layout for task-1 and sets loaded, which the checks below
                // rely on.
                cache.Read(loadedMailList);

                Assert.Equal(700, loadedAreaForm.width);
                Assert.Equal(480, loadedAreaForm.height);
                Assert.True(loadedAreaForm.eventVisible);
                Assert.Equal("sub-1", loadedAreaForm.selectedSubtaskGuid);
                Assert.Equal(3, loadedAreaForm.sortColumn);
                Assert.Equal(120, loadedAreaForm.commentColumnWidth);
                Assert.Equal(0, otherTask.width);
                Assert.True(loadedMailList.loaded);
                Assert.Equal(900, loadedMailList.width);
                Assert.True(loadedMailList.showOnlyUnread);
                Assert.Equal(MailListSortField.subjectField, loadedMailList.sortField);
                Assert.Equal(TrackingCondition.Tracking, loadedMailList.TrackingStatus);
            }
        }
    }
}
