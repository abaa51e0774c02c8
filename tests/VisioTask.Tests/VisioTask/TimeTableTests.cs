using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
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
    /// Job 11: stored subtasks shown in 003's time table through 004's SubtaskViewModel, moved by
    /// a drop, and the new schedule saved and read back. AreaCtrl and AreasManager hold WPF
    /// panels and can't be loaded here, so the two classes below take their places with what the
    /// time table asks of them: AreaCtrl's subtask list and AreasManager.SaveArea's transaction.
    /// </summary>
    public class TimeTableTests
    {
        sealed class StoredTask : IAreaViewModel
        {
            public readonly AreaInfoData areaInfo;

            public StoredTask(AreaInfoData areaInfo, IAreasManager manager)
            {
                this.areaInfo = areaInfo;
                AreaManager = manager;
            }

            public IList<ISubtaskViewModel> Subtasks => areaInfo.subtaskList.Select(s => (ISubtaskViewModel)new SubtaskViewModel(s, this)).ToList();
            public IAreasManager AreaManager { get; }
            public string Name => areaInfo.task;
            public int CategoryId { get => areaInfo.CategoryId; set => areaInfo.CategoryId = value; }
            public DateTime ScheduledDate { get => areaInfo.ScheduledDate; set => areaInfo.ScheduledDate = value; }
            public int TimeTablePriority { get => areaInfo.TimeTablePriority; set => areaInfo.TimeTablePriority = value; }
            public string Guid => areaInfo.areaGuid;
            public DateTime CreateDate => areaInfo.CreateDate;
            public DateTime DueDate => areaInfo.when;
            public PriorityConst Priority => areaInfo.priority;
            public bool IsComplite => areaInfo.status == 100;
            public ICommand BeginTaskCommand => null;
            public ICommand CompleteTaskCommand => null;
            public ICommand DeleteCommand => null;
            public bool IsNew { get; set; }
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            public void CalculateProgress(bool syncDataAndControl = false) { }
            public void OpenEditWindow() { }
            public void OpenEditWindow(string subtaskGuid) { }
            public void DeleteSubtask(string subtaskGuid) { }
            public void ClearTimeTableVisualList() { }
        }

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
            public IList<ISubtaskViewModel> GetSubtasks() => tasks.SelectMany(t => t.Subtasks).ToList();
            public void SaveArea(IAreaViewModel area, bool refreshGui) => AreaStorageTests.SaveArea(((StoredTask)area).areaInfo);
        }
    }
}
