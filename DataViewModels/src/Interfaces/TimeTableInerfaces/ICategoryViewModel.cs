#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using DataViewModels.TimeTableViewModels;

#endregion

namespace DataViewModels.Interfaces.TimeTableInerfaces
{
    /// <summary>
    /// Must be disposed; holds its category items.
    /// </summary>
    public interface ICategoryViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Uses SubtaskIsDroppedArg, which is a different type from the item-level
        /// SubtaskIsDroppedEventArg.
        /// </summary>
        event EventHandler<SubtaskIsDroppedArg> SubtaskIsDroppedEvent;

        IList<ICategoryItemViewModel> CategoryItems { get; }

        string Name { get; }

        int Id { get; }

        bool IsExpand { get; set; }

        bool TooltipIsEnable { get; set; }

        void Update();
    }
}
