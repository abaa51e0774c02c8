using System;
using DataViewModels.Interfaces;
using DataViewModels.Interfaces.TimeTableInerfaces;

namespace DataViewModels.TimeTableViewModels
{
    /// <summary>
    /// A subtask dropped into a category: the task row that took it and the column it went to.
    /// </summary>
    public class SubtaskIsDroppedArg : EventArgs
    {
        public SubtaskIsDroppedArg(ICategoryItemViewModel categoryItem, ISubtaskViewModel subtask, int columNumber)
        {
            CategoryItem = categoryItem;
            Subtask = subtask;
            ColumNumber = columNumber;
        }

        public ICategoryItemViewModel CategoryItem { get; private set; }

        public ISubtaskViewModel Subtask { get; private set; }

        public int ColumNumber { get; private set; }
    }
}
