using System;
using System.Collections.Generic;
using System.Linq;
using DataProviders.Models;
using DataProviders.Models.Task;
using DataViewModels.Interfaces;
using DataViewModels.TimeTableViewModels;
using DataViewModels.TimeTableViewModels.TimeTableFilters;
using Xunit;

namespace VisioTask.Tests.DataViewModels
{
    public class TimeTableTests
    {
        /// <summary>
        /// Single fails if the date falls in no column or in two, so each check below also proves
        /// there is no gap or overlap.
        /// </summary>
        private static string ColumnOf(IList<TimeTableColum> columns, DateTime date)
        {
            return columns.Single(column => column.InColumnDateInterval(date)).Header;
        }

        [Fact]
        public void Columns_RunWithoutGapFromOverdueToLater_AndWeekendsHaveNoThisWeek()
        {
            using (new TestDatabase())
            {
                // 16 December 2026 is a Wednesday. The columns are computed from this time, not
                // from the clock.
                var wednesday = new TimeTableViewModel(new TestAreasManager(), new TimeTableControlSettingsData(), new DateTime(2026, 12, 16, 15, 30, 0));
                IList<TimeTableColum> columns = wednesday.Columns;

                Assert.Equal(new[] { "Overdue", "Today", "Tomorrow", "This week", "Next week", "Later" }, columns.Select(c => c.Header));
                // Overdue runs to the end of yesterday, 15 December 23:59.
                Assert.Equal("Overdue", ColumnOf(columns, new DateTime(2026, 12, 15, 23, 59, 0)));
                // Today starts at midnight, although "now" is 15:30.
                Assert.Equal("Today", ColumnOf(columns, new DateTime(2026, 12, 16)));
                Assert.Equal("Tomorrow", ColumnOf(columns, new DateTime(2026, 12, 17, 23, 59, 0)));
                // On a Wednesday, This week covers Friday 18 through Sunday 20, so the week ends
                // on Sunday.
                Assert.Equal("This week", ColumnOf(columns, new DateTime(2026, 12, 18)));
                Assert.Equal("This week", ColumnOf(columns, new DateTime(2026, 12, 20, 23, 59, 0)));
                // Next week runs from Monday 21 to Sunday 27. Later starts on Monday 28.
                Assert.Equal("Next week", ColumnOf(columns, new DateTime(2026, 12, 21)));
                Assert.Equal("Next week", ColumnOf(columns, new DateTime(2026, 12, 27, 23, 59, 0)));
                Assert.Equal("Later", ColumnOf(columns, new DateTime(2026, 12, 28)));

                // On Saturday 19 and Sunday 20 there is no This week. The day after tomorrow
                // already falls in Next week, which still ends on the 27th.
                foreach (var day in new[] { new DateTime(2026, 12, 19, 9, 0, 0), new DateTime(2026, 12, 20, 9, 0, 0) })
                {
                    IList<TimeTableColum> weekend = new TimeTableViewModel(new TestAreasManager(), new TimeTableControlSettingsData(), day).Columns;
                    Assert.DoesNotContain("This week", weekend.Select(c => c.Header));
                    Assert.Equal("Tomorrow", ColumnOf(weekend, day.Date.AddDays(1)));
                    Assert.Equal("Next week", ColumnOf(weekend, day.Date.AddDays(2)));
                    Assert.Equal("Next week", ColumnOf(weekend, new DateTime(2026, 12, 27, 23, 59, 0)));
                    Assert.Equal("Later", ColumnOf(weekend, new DateTime(2026, 12, 28)));
                }
            }
        }

        [Fact]
        public void DisposedTimeTable_StopsListeningToTheAreasManager()
        {
            using (new TestDatabase())
            {
                var manager = new TestAreasManager();
                var timeTable = new TimeTableViewModel(manager, new TimeTableControlSettingsData());
                // The constructor subscribes to AreasChangedEvent.
                Assert.True(manager.HasAreasChangedSubscribers);

                timeTable.Dispose();

                // Dispose must remove that subscription. Otherwise the manager keeps the time
                // table alive.
                Assert.False(manager.HasAreasChangedSubscribers);
            }
        }

        [Fact]
        public void NotEndedFilter_HidesCompletedSubtasks_AndIsKeptInTheSettings()
        {
            // This test needs no database, so the columns are built by hand.
            DateTime today = DateTime.Today;
            var columns = new List<TimeTableColum>
            {
                new TimeTableColum("Today", today, today.AddDays(1).AddTicks(-1)),
                new TimeTableColum("Later", today.AddDays(1), DateTime.MaxValue)
            };
            var manager = new TestAreasManager();
            var task = new TestTask("task");
            // "done" is complete and due today. "open" is due in three days, so it lands in the
            // Later column.
            new TestTask("done", task, 1, today.AddHours(10), isComplite: true);
            new TestTask("open", task, 1, today.AddDays(3));
            var endedTask = new TestTask("ended");
            // A task whose only subtask is complete.
            new TestTask("ended-sub", endedTask, 1, today, isComplite: true);
            manager.AreaList.AddRange(new[] { task, endedTask });
            var settings = new TimeTableControlSettingsData();
            // The filter starts active because its id is in the settings.
            settings.ActiveFiltersId.Add(TaskOnlyNotEndedFilter.FilterId);

            var filters = new FiltersViewModel(settings);
            var category = new CategoryViewModel(new TaskCategoryModel(1, "Work"), settings, columns, manager, filters, false);

            Assert.Equal(new[] { "task", null }, category.CategoryItems.Select(item => item.Task?.Guid));
            // With the filter on, the Today cell is empty and the open subtask sits in Later.
            Assert.Equal(new[] { null, "open" }, category.CategoryItems[0].Rows.Single().Cells.Select(c => c.Subtask?.Guid));

            bool changed = false;
            filters.ActiveFiltersChangeEvent += (sender, args) => changed = true;
            filters.Filters.Single(f => f.Filter is TaskOnlyNotEndedFilter).IsActive = false;
            category.Update();

            Assert.True(changed);
            // Turning the filter off also removes its id from the settings.
            Assert.Empty(settings.ActiveFiltersId);
            // The ended task shows again once the filter is off.
            Assert.Equal(new[] { "task", "ended", null }, category.CategoryItems.Select(item => item.Task?.Guid));
            Assert.Equal(new[] { "done", "open" }, category.CategoryItems[0].Rows.Single().Cells.Select(c => c.Subtask?.Guid));
        }

        [Fact]
        public void SubtaskDroppedOnTheOverdueColumn_IsScheduledForYesterday_InTheNewCategory()
        {
            using (new TestDatabase())
            {
                var wednesday = new DateTime(2026, 12, 16, 15, 30, 0);
                IList<TimeTableColum> columns = new TimeTableViewModel(new TestAreasManager(), new TimeTableControlSettingsData(), wednesday).Columns;
                var manager = new TestAreasManager();
                var task = new TestTask("task");
                // The subtask is in category 2 and due today. The view shows category 1.
                var subtask = new TestTask("sub", task, 2, wednesday);
                manager.AreaList.Add(task);
                var settings = new TimeTableControlSettingsData();
                var category = new CategoryViewModel(new TaskCategoryModel(1, "Work"), settings, columns, manager, new FiltersViewModel(settings), false);
                SubtaskIsDroppedArg dropped = null;
                category.SubtaskIsDroppedEvent += (sender, args) => dropped = args;

                // Cells[0] is the Overdue column.
                category.CategoryItems.Single().Rows.Single().Cells[0].Drop(subtask);

                Assert.Equal(1, subtask.CategoryId);
                // A drop on Overdue schedules the subtask for yesterday, 15 December.
                Assert.Equal(wednesday.Date.AddDays(-1), subtask.ScheduledDate.Date);
                // The parent task is saved, not the subtask.
                Assert.Same(task, manager.Saved.Single());
                Assert.Same(subtask, dropped.Subtask);
                // After the drop the task appears in category 1.
                Assert.Equal(new[] { "task", null }, category.CategoryItems.Select(item => item.Task?.Guid));
                Assert.Same(subtask, category.CategoryItems[0].Rows.Single().Cells[0].Subtask);
            }
        }
    }
}
