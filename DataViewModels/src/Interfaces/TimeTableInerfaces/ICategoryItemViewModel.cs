#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using DataViewModels.TimeTableViewModels;

#endregion

namespace DataViewModels.Interfaces.TimeTableInerfaces
{
    /// <summary>
    /// Must be disposed; exposes its rows and columns as lists and raises events when a subtask is
    /// dropped and when the item is empty.
    /// </summary>
    public interface ICategoryItemViewModel : INotifyPropertyChanged, IDisposable
    {
        event EventHandler<SubtaskIsDroppedEventArg> SubtaskIsDroppedEvent;

        event EventHandler CategoryItemIsEmpty;

        IAreaViewModel Task { get; }

        IList<CategoryItemRow> Rows { get; }

        IList<TimeTableColum> Columns { get; }
        bool TooltipIsEnable { get; set; }

        void AddSubtask(TimeTableCellViewModel newSubtaskCell, ISubtaskViewModel subtask);

        /// <summary>
        /// This overload takes a column number instead of a cell view model.
        /// </summary>
        void AddSubtask(int columNumber, ISubtaskViewModel subtask);

        void Update();
    }
}
