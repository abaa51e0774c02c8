using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using DataProviders.Enums;
using DataViewModels.EventArguments;
using DataViewModels.Interfaces;

namespace VisioTask.Tests.DataViewModels
{
    /// <summary>
    /// Task and subtask for the time table tests, in one class as VisioTask's AreaCtrl is both.
    /// </summary>
    internal sealed class TestTask : IAreaViewModel, ISubtaskViewModel
    {
        private readonly List<ISubtaskViewModel> _subtasks = new List<ISubtaskViewModel>();

        public TestTask(string guid, TestTask parent = null, int categoryId = 1, DateTime scheduledDate = default, bool isComplite = false)
        {
            Guid = guid;
            // A top-level task is its own ParentTask.
            ParentTask = parent ?? this;
            CategoryId = categoryId;
            ScheduledDate = scheduledDate;
            IsComplite = isComplite;
            // A subtask adds itself to its parent, so building the tree takes only constructor
            // calls.
            parent?._subtasks.Add(this);
        }

        /// <summary>
        /// A task with no subtasks presents itself as its only subtask. Otherwise a copy is
        /// returned, so callers cannot change _subtasks.
        /// </summary>
        public IList<ISubtaskViewModel> Subtasks => _subtasks.Count == 0 ? new List<ISubtaskViewModel> { this } : _subtasks.ToList();
        public IAreasManager AreaManager => null;
        public IAreaViewModel ParentTask { get; }
        public int ProgressStatus { get; set; }
        public string Name => Guid;
        public int CategoryId { get; set; }
        public DateTime ScheduledDate { get; set; }
        public int TimeTablePriority { get; set; }
        public string Guid { get; }
        public DateTime CreateDate => DateTime.MinValue;
        public DateTime DueDate => DateTime.MinValue;
        public PriorityConst Priority => PriorityConst.Medium;
        public bool IsComplite { get; }
        public ICommand BeginTaskCommand => null;
        public ICommand CompleteTaskCommand => null;
        public ICommand DeleteCommand => null;
        public bool IsNew { get; set; }
        /// <summary>
        /// Counts the calls to ClearTimeTableVisualList.
        /// </summary>
        public int TimeTableVisualListClears { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }

        public void CalculateProgress(bool syncDataAndControl = false) { }
        public void OpenEditWindow() { }
        public void OpenEditWindow(string subtaskGuid) { }
        public void DeleteSubtask(string subtaskGuid) { }
        public void ClearTimeTableVisualList() => TimeTableVisualListClears++;
    }

    internal sealed class TestAreasManager : IAreasManager
    {
        public readonly List<IAreaViewModel> AreaList = new List<IAreaViewModel>();
        public readonly List<IAreaViewModel> Saved = new List<IAreaViewModel>();

        public event EventHandler<AreasChangedEventArg> AreasChangedEvent;

        /// <summary>
        /// Lets the dispose test see whether the time table is still subscribed.
        /// </summary>
        public bool HasAreasChangedSubscribers => AreasChangedEvent != null;
        public int CriticalPriorityAreasCount => 0;
        public int HighPriorityAreasCount => 0;
        /// <summary>
        /// Every area counts as medium, matching Priority on TestTask.
        /// </summary>
        public int MediumPriorityAreasCount => AreaList.Count;
        public int LowPriorityAreasCount => 0;
        /// <summary>
        /// This goes through GetSubtasks, so a task with no subtasks is counted as one.
        /// </summary>
        public int ComplitedSubtasksCount => GetSubtasks().Count(t => t.IsComplite);
        public IEnumerable<IAreaViewModel> Areas => AreaList;

        public IList<ISubtaskViewModel> GetSubtasks() => AreaList.SelectMany(t => t.Subtasks).ToList();

        /// <summary>
        /// Records each saved area. refreshGui is ignored.
        /// </summary>
        public void SaveArea(IAreaViewModel area, bool refreshGui) => Saved.Add(area);
    }
}
