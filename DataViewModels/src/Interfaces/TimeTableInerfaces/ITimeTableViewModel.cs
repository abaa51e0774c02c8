#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using DataViewModels.TimeTableViewModels;

#endregion

namespace DataViewModels.Interfaces.TimeTableInerfaces
{
    /// <summary>
    /// Must be disposed; holds the categories, the columns and the filters.
    /// </summary>
    public interface ITimeTableViewModel : INotifyPropertyChanged, IDisposable
    {
        IList<ICategoryViewModel> Categoryes { get; }

        IList<TimeTableColum> Columns { get; }

        FiltersViewModel Filters { get; }

        /// <summary>
        /// Read-only, unlike TooltipIsEnable, which callers can set.
        /// </summary>
        bool TimeTableIsEnable { get; }

        bool TooltipIsEnable { get; set; }
    }
}
