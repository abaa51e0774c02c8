using System;
using System.ComponentModel;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using Helpers;
using DataProviders.Enums;

namespace DataProviders.Models
{
    public class MailGroupModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public int Key { get; set; }

        private string _guid;
        public string Guid { get { return this._guid; } set { this._guid = value; OnPropertyChanged("Guid"); } }

        private string _subject;
        public string Subject { get { return this._subject; } set { this._subject = value; OnPropertyChanged("Subject"); } }

        private int _mailsCount;
        public int MailsCount { get { return this._mailsCount; } set { this._mailsCount = value; OnPropertyChanged("MailsCount"); } }

        private int _unreadMailsCount;
        /// <summary>
        /// Equal values raise nothing. A change also notifies FontWeight, because listeners derive
        /// display weight from this count.
        /// </summary>
        public int UnreadMailsCount { get { return this._unreadMailsCount; } set { if (this._unreadMailsCount == value) return; this._unreadMailsCount = value; OnPropertyChanged("UnreadMailsCount"); OnPropertyChanged("FontWeight"); } }

        private string _lastMailSender;
        public string LastMailSender { get { return this._lastMailSender; } set { this._lastMailSender = value; OnPropertyChanged("LastMailSender"); } }

        private MailStatus _lastMailStatus;
        public MailStatus LastMailStatus { get { return this._lastMailStatus; } set { this._lastMailStatus = value; OnPropertyChanged("LastMailStatus"); } }

        public string AreaGuid { get; set; }

        private DateTime _lastMailReceivedTate;
        public DateTime LastMailReceivedTime { get { return this._lastMailReceivedTate; } set { this._lastMailReceivedTate = value; OnPropertyChanged("LastMailReceivedTime"); } }

        public bool IsUnread { get { return UnreadMailsCount > 0; } }

        public MailTrackingStatus TrackingStatus
        {
            get
            {
                // Overdue outranks waiting, and waiting outranks ended. With 2 ended, 0 overdue
                // and 1 waiting, the status is WaitReply. With only ended tasks it is
                // ReplyReceived, and with all zero it is NoTracking.
                return (EndedTasksCount + NotEndedAndNotOverdueTasksCount + NotEndedAndOverdueTasksCount == 0) ? MailTrackingStatus.NoTracking :
                     (NotEndedAndOverdueTasksCount > 0) ? MailTrackingStatus.ReplyExpired :
                     (NotEndedAndNotOverdueTasksCount > 0) ? MailTrackingStatus.WaitReply :
                     MailTrackingStatus.ReplyReceived;
            }
        }

        public int InRecycle { get; set; }

        public string DisplayingSubject { get; set; }

        /// <summary>
        /// These counts raise no notification, so TrackingStatus bindings are not refreshed when
        /// they change.
        /// </summary>
        public int EndedTasksCount { get; set; }
        public int NotEndedAndOverdueTasksCount { get; set; }
        public int NotEndedAndNotOverdueTasksCount { get; set; }
    }
}
