using System;
using System.Collections.Generic;
using DataViewModels.EventArguments;

namespace DataViewModels.Interfaces
{
    /// <summary>
    /// Holder of all tasks: their counts by priority, their subtasks and saving.
    /// </summary>
    public interface IAreasManager
    {
        event EventHandler<AreasChangedEventArg> AreasChangedEvent;

        int CriticalPriorityAreasCount { get; }
        int HighPriorityAreasCount { get; }
        int MediumPriorityAreasCount { get; }
        int LowPriorityAreasCount { get; }
        int ComplitedSubtasksCount { get; }

        IEnumerable<IAreaViewModel> Areas { get; }

        IList<ISubtaskViewModel> GetSubtasks();

        void SaveArea(IAreaViewModel area, bool refreshGui);
    }
}
