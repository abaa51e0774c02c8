#region

using System;
using System.ComponentModel;
using System.Windows.Input;
using DataProviders.Enums;

#endregion

namespace DataViewModels.Interfaces
{
    /// <summary>
    /// Name, Guid, dates, priority and completion are read-only here, while category, scheduled
    /// date, timetable priority and IsNew can be set.
    /// </summary>
    public interface ITaskViewModel : INotifyPropertyChanged
    {
        string Name { get; }
        int CategoryId { get; set; }
        DateTime ScheduledDate { get; set; }
        int TimeTablePriority { get; set; }

        string Guid { get; }
        DateTime CreateDate { get; }
        DateTime DueDate { get; }
        PriorityConst Priority { get; }
        bool IsComplite { get; }

        ICommand BeginTaskCommand { get; }

        ICommand CompleteTaskCommand { get; }

        ICommand DeleteCommand { get; }

        void OpenEditWindow();

        bool IsNew { get; set; }
    }
}
