using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using DataProviders;
using DataProviders.Enums;
using DataProviders.Interfaces;
using DataProviders.Models;
using DataViewModels.Dictionarys;
using DataViewModels.Interfaces;

namespace DataViewModels
{
    /// <summary>
    /// One mail in a mail list. Wraps the MailModel and passes its change notifications on.
    /// </summary>
    public class MailViewModel : IMailItem, INotifyPropertyChanged
    {
        /// <summary>
        /// A click on the tracking icon tracks the mail for one day, as the end date window
        /// proposes by default.
        /// </summary>
        private static readonly TimeSpan DefaultTrackingPeriod = new TimeSpan(1, 0, 0, 0);

        private readonly MailModel _mailModel;
        private readonly Thickness _margin;
        private readonly Color _background;
        private bool _isFocused;

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raised after tracking of this mail was switched on or off.
        /// </summary>
        public event EventHandler TrackingPropertyChanged;

        protected virtual void OnTrackingPropertyChanged()
        {
            EventHandler handler = TrackingPropertyChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        #endregion

        public MailViewModel(MailModel mailModel, Thickness margin, Color background)
        {
            _mailModel = mailModel;
            _margin = margin;
            _background = background;
            _mailModel.PropertyChanged += (sender, e) => OnPropertyChanged(e.PropertyName);
        }

        public MailModel MailModel
        {
            get { return _mailModel; }
        }

        public string Guid
        {
            get { return _mailModel.Guid; }
        }

        public ReadStatus ReadStatus
        {
            get { return _mailModel.ReadStatus; }
        }

        /// <summary>
        /// The database keeps the received time in UTC; the list shows it in local time.
        /// </summary>
        public DateTime ReceivedTimeLocal
        {
            get { return _mailModel.ReceivedTime.ToLocalTime(); }
        }

        public MailTrackingStatus TrackingStatus
        {
            get { return _mailModel.TrackingStatus; }
        }

        public string TrackingImagePath
        {
            get { return MailTrackingImageDictionagy.GetTrakingImage(_mailModel.MailType, _mailModel.TrackingStatus); }
        }

        public Thickness Margin
        {
            get { return _margin; }
        }

        public Color Background
        {
            get { return _background; }
        }

        public bool IsFocused
        {
            get { return _isFocused; }
            set
            {
                _isFocused = value;
                OnPropertyChanged("IsFocused");
            }
        }

        /// <summary>
        /// Starts reply tracking of an untracked mail, or ends the tracking of a tracked one, on a
        /// pool thread. The task counts are then reloaded and the change is announced on the
        /// calling thread.
        /// </summary>
        public Task ChangeTrackingStatusAsync()
        {
            TaskScheduler callerScheduler = SynchronizationContext.Current != null
                ? TaskScheduler.FromCurrentSynchronizationContext()
                : TaskScheduler.Default;

            return Task.Run(() =>
            {
                ITrackingTaskDataProvider trackingProvider = new TrackingTasksDataProvider();
                if (_mailModel.TrackingStatus == MailTrackingStatus.NoTracking)
                {
                    DateTime now = DateTime.Now;
                    trackingProvider.BeginMailTracking(_mailModel, now, now + DefaultTrackingPeriod);
                }
                else
                {
                    trackingProvider.CompliteMailTracking(_mailModel.Key);
                }

                int endedTasksCount;
                int notEndedAndNotOverdueTasksCount;
                int notEndedAndOverdueTasksCount;
                trackingProvider.LoadMailTasksCount(_mailModel.Key, out endedTasksCount, out notEndedAndNotOverdueTasksCount, out notEndedAndOverdueTasksCount);
                _mailModel.EndedTasksCount = endedTasksCount;
                _mailModel.NotEndedAndNotOverdueTasksCount = notEndedAndNotOverdueTasksCount;
                _mailModel.NotEndedAndOverdueTasksCount = notEndedAndOverdueTasksCount;
            }).ContinueWith(task =>
            {
                if (task.Exception != null)
                {
                    Helpers.Log.WriteError(task.Exception.ToString(), true);
                    return;
                }
                OnPropertyChanged("TrackingStatus");
                OnPropertyChanged("TrackingImagePath");
                OnTrackingPropertyChanged();
            }, callerScheduler);
        }
    }
}
