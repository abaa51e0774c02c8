using System;
using System.ComponentModel;

namespace DataProviders.Models.Task
{
    /// <summary>
    /// What a task and a subtask share: the key, creation date and the time-table placement
    /// (category, scheduled date, priority within the category, completion date).
    /// </summary>
    public abstract class BaseTask : INotifyPropertyChanged
    {
        public int Id { get; set; }

        public DateTime CreateDate { get; set; }

        public int CategoryId { get; set; }

        public DateTime ScheduledDate { get; set; }

        public int TimeTablePriority { get; set; }

        public DateTime? CompliteDate { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
