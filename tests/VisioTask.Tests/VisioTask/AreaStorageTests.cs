/*
 * Tests that a task and its subtasks survive a save and load through the DB queue, and that
 * subtask names are made unique. NewArea builds the task in memory, SaveArea queues it as one
 * transaction and waits on DbQueue.Flush, and LoadArea fills a fresh object that has only the guid
 * set. The database tests run inside a TestDatabase using block. The name test calls
 * SubTaskData.SetUniqueSubtaskName directly and needs no database.
 */
using System;
using System.Globalization;
using System.Linq;
using DataProviders.Enums;
using Xunit;

namespace VisioTask.Tests.VisioTask
{
    /// <summary>
    /// A task with its subtasks saved in one transaction through the DB queue, as
    /// AreasManager.SaveArea queues it, and loaded back as AreaCtrl.Load does.
    /// </summary>
    public class AreaStorageTests
    {
        internal static AreaInfoData NewArea(string task, params string[] subtaskTexts)
        {
            // Only the guid, the task text and plain subtasks are set here; each test sets any
            // other fields it checks.
            AreaInfoData area = new AreaInfoData(null);
            area.areaGuid = Guid.NewGuid().ToString();
            area.task = task;
            foreach (string text in subtaskTexts)
            {
                SubTaskData subtask = new SubTaskData();
                subtask.taskText = text;
                area.subtaskList.Add(subtask);
            }
            return area;
        }

        /// <summary>
        /// The transaction AreasManager.SaveArea queues: the area, then its subtasks.
        /// </summary>
        internal static void SaveArea(AreaInfoData area)
        {
            TransactionSaveItem tsi = new TransactionSaveItem();
            tsi.itemsToSave.Add(area);
            foreach (SubTaskData subtask in area.subtaskList)
            {
                // Each subtask gets its back-reference to this area object before it joins the
                // same transaction as the area.
                subtask.parentAreaInfo = area;
                tsi.itemsToSave.Add(subtask);
            }
            DbQueue.Ready().EnqueueSaveTask(tsi);
            // Flush comes right after the enqueue so that a following LoadArea reads what this
            // transaction wrote.
            DbQueue.Flush();
        }

        internal static AreaInfoData LoadArea(string areaGuid)
        {
            // Load fills this object in place from the stored rows, so anything it does not read
            // keeps the value the constructor gave it.
            AreaInfoData loaded = new AreaInfoData(null);
            loaded.areaGuid = areaGuid;
            DbQueue.Load(loaded);
            return loaded;
        }

        [Fact]
        public void Area_SavedAndLoadedBack_KeepsSubtasksExpectationsAccountableAndObjective()
        {
            using (new TestDatabase())
            {
                DbQueue.Ready();
                Settings settings = new Settings();
                // The names hold an apostrophe and double quotes, and the area below uses the same
                // strings, so these characters are stored and read back as they are.
                settings.accountables.AddString("Ann O'Neil");
                settings.strategics.AddString("Grow \"sales\"");

                // The task text also has quotes, and it has two subtasks so the load can be
                // checked for order as well as content.
                AreaInfoData area = NewArea("Launch 'v2'", "Draft", "Review");
                area.accountable = "Ann O'Neil";
                area.strategic = "Grow \"sales\"";
                area.expectations.Add(new TaskExpectation("Signed contract"));
                area.expectations.Add(new TaskExpectation("Paid invoice"));
                area.importance = ImportanceConst.high;
                area.urgency = UrgencyConst.medium;
                area.difficulty = DifficultyConst.low;
                area.riskLate = RiskConst.high;
                area.priority = PriorityConst.Critical;
                area.status = 40;
                area.when = new DateTime(2027, 3, 4);
                area.CategoryId = 2;
                area.TimeTablePriority = 5;
                SubTaskData draft = area.subtaskList[0];
                draft.who = "Bob";
                draft.comment = "first cut";
                draft.ProgressStatus = "2/3";
                draft.order = "1";
                draft.CategoryId = 3;
                draft.ScheduledDate = new DateTime(2027, 3, 1);
                draft.TimeTablePriority = 7;
                // Only the first subtask gets a completion date; the second is left unset so the
                // load can show that an empty date stays null.
                draft.CompliteDate = new DateTime(2027, 3, 2);
                SaveArea(area);

                AreaInfoData loaded = LoadArea(area.areaGuid);

                Assert.Equal("Launch 'v2'", loaded.task);
                Assert.Equal("Ann O'Neil", loaded.accountable);
                Assert.Equal("Grow \"sales\"", loaded.strategic);
                Assert.Equal(new[] { "Signed contract", "Paid invoice" }, loaded.expectations.Select(e => e.expectation));
                Assert.Equal(ImportanceConst.high, loaded.importance);
                Assert.Equal(UrgencyConst.medium, loaded.urgency);
                Assert.Equal(DifficultyConst.low, loaded.difficulty);
                Assert.Equal(RiskConst.high, loaded.riskLate);
                Assert.Equal(PriorityConst.Critical, loaded.priority);
                Assert.Equal(40, loaded.status);
                Assert.Equal(new DateTime(2027, 3, 4), loaded.when);
                Assert.Equal(5, loaded.TimeTablePriority);
                Assert.Equal(new[] { "Draft", "Review" }, loaded.subtaskList.Select(s => s.taskText));
                SubTaskData loadedDraft = loaded.subtaskList[0];
                // The guid the subtask held in memory comes back, so the stored row matches this
                // subtask.
                Assert.Equal(draft.subtaskGuid, loadedDraft.subtaskGuid);
                Assert.Equal("Bob", loadedDraft.who);
                Assert.Equal("first cut", loadedDraft.comment);
                Assert.Equal(60, loadedDraft.ProgressStatusInt);
                // The order saved as the string "1" is read back as the number 1 through intOrder.
                Assert.Equal(1, loadedDraft.intOrder);
                Assert.Equal(3, loadedDraft.CategoryId);
                Assert.Equal(new DateTime(2027, 3, 1), loadedDraft.ScheduledDate);
                Assert.Equal(7, loadedDraft.TimeTablePriority);
                Assert.Equal(new DateTime(2027, 3, 2), loadedDraft.CompliteDate);
                // A date that was never set loads as null, not as a default date.
                Assert.Null(loaded.subtaskList[1].CompliteDate);

                // Edited and saved again: the rows are updated, not added.
                area.task = "Launch v3";
                // Removing an expectation before the second save checks that rows gone from memory
                // are also gone from storage, not only that new ones are added.
                area.expectations.RemoveAt(0);
                draft.taskText = "Final draft";
                draft.CompliteDate = new DateTime(2027, 3, 5);
                // The same objects and guids are saved again. The asserts below expect the edited
                // rows in their old order and no extra rows.
                SaveArea(area);

                loaded = LoadArea(area.areaGuid);
                Assert.Equal("Launch v3", loaded.task);
                Assert.Equal(new[] { "Paid invoice" }, loaded.expectations.Select(e => e.expectation));
                Assert.Equal(new[] { "Final draft", "Review" }, loaded.subtaskList.Select(s => s.taskText));
                Assert.Equal(new DateTime(2027, 3, 5), loaded.subtaskList[0].CompliteDate);
            }
        }

        [Fact]
        public void Subtasks_SavedUnderOneRegionalFormat_LoadUnderAnother()
        {
            using (new TestDatabase())
            {
                // The default culture is kept here and put back in finally, so later tests run
                // under the culture they had before.
                CultureInfo previous = CultureInfo.DefaultThreadCurrentCulture;
                try
                {
                    CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
                    AreaInfoData area = NewArea("Trip", "Book hotel");
                    // 20 January has a day above 12. If the date were stored as culture text such
                    // as 1/20/2027, day-first parsing under de-DE would read 20 as a month and
                    // fail, so the assert below shows the stored form does not depend on culture.
                    area.subtaskList[0].ScheduledDate = new DateTime(2027, 1, 20);
                    area.subtaskList[0].CategoryId = 2;
                    SaveArea(area);

                    CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
                    SubTaskData loaded = LoadArea(area.areaGuid).subtaskList.Single();

                    Assert.Equal(new DateTime(2027, 1, 20), loaded.ScheduledDate);
                    Assert.Equal("Book hotel", loaded.taskText);
                    Assert.Equal(2, loaded.CategoryId);
                }
                finally
                {
                    CultureInfo.DefaultThreadCurrentCulture = previous;
                }
            }
        }

        [Fact]
        public void SubtaskNames_AreMadeUniqueWithinTheTask()
        {
            // The names "Plan" and "Plan 2" are already taken, so a second "Plan" gets the next
            // free number, 3.
            AreaInfoData area = NewArea("t", "Plan", "Plan 2", "Other");
            SubTaskData added = new SubTaskData();
            added.taskText = "Plan";
            area.subtaskList.Add(added);

            SubTaskData.SetUniqueSubtaskName(added, area.subtaskList);
            Assert.Equal("Plan 3", added.taskText);

            // An emptied name falls back to the default, numbered when that is taken too.
            SubTaskData emptied = new SubTaskData();
            emptied.taskText = "";
            area.subtaskList.Add(emptied);
            // An empty name becomes "New Subtask", which is free at this point.
            SubTaskData.SetUniqueSubtaskName(emptied, area.subtaskList);
            Assert.Equal("New Subtask", emptied.taskText);
            SubTaskData another = new SubTaskData();
            another.taskText = "";
            // The subtask named here was never added to the list, but "New Subtask" is now taken
            // by the emptied one, so it gets the suffix 2.
            SubTaskData.SetUniqueSubtaskName(another, area.subtaskList);
            Assert.Equal("New Subtask 2", another.taskText);

            // Its own entry in the list does not count as a clash.
            SubTaskData.SetUniqueSubtaskName(area.subtaskList[1], area.subtaskList);
            Assert.Equal("Plan 2", area.subtaskList[1].taskText);
        }
    }
}
