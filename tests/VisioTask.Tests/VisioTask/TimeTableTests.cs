using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using DataProviders.Enums;
using DataProviders.Models;
using DataProviders.Models.Task;
using DataViewModels.EventArguments;
using DataViewModels.Interfaces;
using DataViewModels.Interfaces.TimeTableInerfaces;
using DataViewModels.TimeTableViewModels;
using Xunit;

namespace VisioTask.Tests.VisioTask
{
    /// <summary>
    /// Stored tasks shown in DataViewModels' time table. AreaCtrl and AreasManager hold WPF panels
    /// and can't be loaded here, so the two classes below take their places with what the time
    /// table asks of them: AreaCtrl's subtask list (the task itself when it has none) and
    /// AreasManager.SaveArea's transaction.
    /// </summary>
    public class TimeTableTests
    {
        /// <summary>
        /// Serves as both task and subtask, so a task without subtasks can fill a subtask slot as
        /// itself.
        /// </summary>
        sealed class StoredTask : IAreaViewModel, ISubtaskViewModel
        {
            public readonly AreaInfoData areaInfo;

            public StoredTask(AreaInfoData areaInfo, IAreasManager manager)
            {
                this.areaInfo = areaInfo;
                AreaManager = manager;
            }

            public IList<ISubtaskViewModel> Subtasks
            {
                get
                {
                    // Each get builds new subtask view models over the stored subtasks.
                    var t = areaInfo.subtaskList.Select(s => (ISubtaskViewModel)new SubtaskViewModel(s, this)).ToList();
                    return t.Count == 0 ? new List<ISubtaskViewModel> { this } : t;
                }
            }
            public IAreaViewModel ParentTask => this;
            public int ProgressStatus { get => areaInfo.status; set => areaInfo.status = value; }
            public IAreasManager AreaManager { get; }
            public string Name => areaInfo.task;
            public int CategoryId { get => areaInfo.CategoryId; set => areaInfo.CategoryId = value; }
            public DateTime ScheduledDate { get => areaInfo.ScheduledDate; set => areaInfo.ScheduledDate = value; }
            public int TimeTablePriority { get => areaInfo.TimeTablePriority; set => areaInfo.TimeTablePriority = value; }
            public string Guid => areaInfo.areaGuid;
            public DateTime CreateDate => areaInfo.CreateDate;
            public DateTime DueDate => areaInfo.when;
            public PriorityConst Priority => areaInfo.priority;
            /// <summary>
            /// Complete only at a status of exactly 100.
            /// </summary>
            public bool IsComplite => areaInfo.status == 100;
            /// <summary>
            /// The commands are null and the hooks below do nothing; the test only reads the built
            /// table.
            /// </summary>
            public ICommand BeginTaskCommand => null;
            public ICommand CompleteTaskCommand => null;
            public ICommand DeleteCommand => null;
            public bool IsNew { get; set; }
            /// <summary>
            /// Handlers are dropped, so no property change is ever raised.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            public void CalculateProgress(bool syncDataAndControl = false) { }
            public void OpenEditWindow() { }
            public void OpenEditWindow(string subtaskGuid) { }
            public void DeleteSubtask(string subtaskGuid) { }
            public void ClearTimeTableVisualList() { }
        }

        /// <summary>
        /// The priority counts are always zero and AreasChangedEvent is never raised.
        /// </summary>
        sealed class StoredTasks : IAreasManager
        {
            public readonly List<StoredTask> tasks = new List<StoredTask>();
            public event EventHandler<AreasChangedEventArg> AreasChangedEvent { add { } remove { } }
            public int CriticalPriorityAreasCount => 0;
            public int HighPriorityAreasCount => 0;
            public int MediumPriorityAreasCount => 0;
            public int LowPriorityAreasCount => 0;
            public int ComplitedSubtasksCount => 0;
            public IEnumerable<IAreaViewModel> Areas => tasks;
            /// <summary>
            /// A task without subtasks adds itself through Subtasks.
            /// </summary>
            public IList<ISubtaskViewModel> GetSubtasks() => tasks.SelectMany(t => t.Subtasks).ToList();
            /// <summary>
            /// Writes to the test database; refreshGui is ignored, and the area must be a
            /// StoredTask or the cast throws.
            /// </summary>
            public void SaveArea(IAreaViewModel area, bool refreshGui) => AreaStorageTests.SaveArea(((StoredTask)area).areaInfo);
        }

        [Fact]
        public void StoredTaskWithoutSubtasks_IsShownInTheDefaultCategory()
        {
            using (new TestDatabase())
            {
                DateTime wednesday = new DateTime(2026, 12, 16, 10, 0, 0);
                AreaInfoData area = AreaStorageTests.NewArea("Release");
                // Scheduled on the same day given as the table's current date below, with the time
                // dropped, so it falls in the "Today" column.
                area.ScheduledDate = wednesday.Date;
                AreaStorageTests.SaveArea(area);

                StoredTasks manager = new StoredTasks();
                // Reloaded from the database, so the table shows what was stored.
                manager.tasks.Add(new StoredTask(AreaStorageTests.LoadArea(area.areaGuid), manager));
                TimeTableViewModel timeTable = new TimeTableViewModel(manager, new TimeTableControlSettingsData(), wednesday);
                // Waits up to DbQueue.Bound for the table to report it is built.
                Assert.True(SpinWait.SpinUntil(() => timeTable.TimeTableIsEnable, DbQueue.Bound), "the time table was not built");

                // CategoryId is never set, so the task must land in "Unsorted".
                ICategoryViewModel unsorted = timeTable.Categoryes.Single(c => c.Name == "Unsorted");
                ICategoryItemViewModel item = unsorted.CategoryItems.Single(i => i.Task != null);
                int today = timeTable.Columns.IndexOf(timeTable.Columns.Single(c => c.Header == "Today"));
                // Exactly one row holds a subtask in today's column: the task standing as its own
                // subtask.
                Assert.Equal("Release", item.Rows.Select(r => r.Cells[today].Subtask?.Name).Single(n => n != null));
            }
        }
    }
}
