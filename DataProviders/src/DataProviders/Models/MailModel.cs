using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using DataProviders.Enums;
using System.Runtime.CompilerServices;
using DataProviders.Interfaces;
using DataProvaiders.Interfaces;

namespace DataProviders.Models
{
    public class MailModel : INotifyPropertyChanged, DataProviders.Interfaces.IMailModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public int Key { get; set; }
        public string Guid { get; set; }

        private string _senderName;
        public string SenderName { get { return this._senderName; } set { this._senderName = value; OnPropertyChanged("SenderName"); } }

        private DateTime _receivedTime;
        public DateTime ReceivedTime { get { return this._receivedTime; } set { this._receivedTime = value; OnPropertyChanged("ReceivedTime"); } }

        private ReadStatus _readStatus;
        /// <summary>
        /// Equal values are ignored so that re-setting the same status raises no event.
        /// </summary>
        public ReadStatus ReadStatus { get { return this._readStatus; } set { if (this._readStatus == value) return; this._readStatus = value; OnPropertyChanged("ReadStatus"); } }

        private MailStatus _mailStatus;
        public MailStatus MailStatus { get { return this._mailStatus; } set { if (this._mailStatus == value) return; this._mailStatus = value; OnPropertyChanged("MailStatus"); } }

        public MailTrackingStatus TrackingStatus
        {
            get
            {
                // This uses the same priority as the mail group: overdue, then waiting, then
                // ended, otherwise NoTracking.
                return (EndedTasksCount + NotEndedAndNotOverdueTasksCount + NotEndedAndOverdueTasksCount == 0) ? MailTrackingStatus.NoTracking :
                     (NotEndedAndOverdueTasksCount > 0) ? MailTrackingStatus.ReplyExpired :
                     (NotEndedAndNotOverdueTasksCount > 0) ? MailTrackingStatus.WaitReply :
                     MailTrackingStatus.ReplyReceived;
            }
        }

        private string _subject;
        public string Subject { get { return this._subject; } set { this._subject = value; OnPropertyChanged("Subject"); } }

        private string _entryId;
        public string EntryId { get { return this._entryId; } set { this._entryId = value; OnPropertyChanged("EntryId"); } }

        public int EndedTasksCount { get; set; }
        public int NotEndedAndOverdueTasksCount { get; set; }
        public int NotEndedAndNotOverdueTasksCount { get; set; }

        /// <summary>
        /// The mail type is fixed at construction and cannot change afterwards.
        /// </summary>
        private readonly MailSendReceiveType _mailType = MailSendReceiveType.Non;
        public MailSendReceiveType MailType { get { return this._mailType; } }

        public MailModel(MailSendReceiveType mailType)
        {
            this._mailType = mailType;
        }

        private List<string> _recipientAddresses;
        public List<string> RecipientAddresses
        {
            get
            {
                // The addresses are loaded on first read by Key, so Key must be set before that
                // read. Later reads return the cached list. Setting the property to null makes the
                // next read query the database again.
                if (_recipientAddresses == null)
                {
                    // A new provider is created for each load, so every first read costs a
                    // separate database access.
                    DataProvaiders.Interfaces.IMailsDataProvider _mailsDataProvaider = new MailsDataProvider();
                    _recipientAddresses = _mailsDataProvaider.LoadMailRecipientsAddress(Key).ToList();
                }
                
                return _recipientAddresses;
            }
            set
            {
                _recipientAddresses = value;
            }
        }

        /// <summary>
        /// Only received and sent mails can be tracked. Other types are excluded.
        /// </summary>
        public bool IsAvailableForTracking { get { return (MailType == MailSendReceiveType.Received || MailType == MailSendReceiveType.Sended) ? true : false; } }

        /// <summary>
        /// IsMarkedForTracking - флаг, указывающий, что это письмо является письмом по которому надо вести отслеживания  (не путать с признаком IsParentForTracking, что в письме есть задача ведения отслеживания, но само письмо отслеживаться не будет)
        /// </summary>
        public bool IsMarkedForTracking { get; set; }

        public string SenderAddress { get; set; }

        /// <summary>
        /// This is true only while unfinished tasks exist. A mail whose tasks have all ended
        /// reports false here even though TrackingStatus is ReplyReceived.
        /// </summary>
        public bool IsTracking { get { return (NotEndedAndNotOverdueTasksCount + NotEndedAndOverdueTasksCount > 0) ? true : false; } }

        public string DisplayingSubject { get; set; }

        public string GroupGuid { get; set; }

        public string AreaGuid { get; set; }

        public bool IsUnread { get { return this.ReadStatus == ReadStatus.Unread; } }

        public int InRecycle { get; set; }
    }
}
