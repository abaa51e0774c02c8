using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DataProvaiders.Helpers;
using DataProvaiders.Interfaces;
using DataProviders;
using DataProviders.Enums;
using DataProviders.Models;
using DataViewModels.Interfaces;

namespace DataViewModels
{
    /// <summary>
    /// One mail group (conversation) in the group list. Its mails and its last mail are read with
    /// the filters the group was listed with: only unread mails (plus those received after the
    /// time limit) while the list is bold, and the list's tracking filter.
    /// </summary>
    public class MailGroupViewModel : IMailItem, INotifyPropertyChanged
    {
        private readonly MailGroupModel _model;
        private readonly Color _background;
        /// <summary>
        /// The filter fields are fixed at construction, so a list with other filters needs new
        /// group view models.
        /// </summary>
        private readonly bool _isBold;
        private readonly DateTime? _mailReceivedTimeLimit;
        private readonly TrackingCondition _trackingStatus;

        private bool _mailsListIsExpanded;
        private bool _isFocused;
        private MailViewModel _selectedMail;
        private IList<MailViewModel> _mails;
        private MailViewModel _lastMail;
        /// <summary>
        /// One readonly instance for the life of the group, so bindings keep it while its contents
        /// change.
        /// </summary>
        private readonly IList<MailViewModel> _selectedMails = new ObservableCollection<MailViewModel>();

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raised after tracking of one of the group's mails was switched on or off.
        /// </summary>
        public event EventHandler TrackingPropertyChanged;

        protected virtual void OnTrackingPropertyChanged()
        {
            EventHandler handler = TrackingPropertyChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// No data is read here. The mails, the last mail and the task counts are read later, on
        /// demand.
        /// </summary>
        public MailGroupViewModel(MailGroupModel model, Color background, bool isBold, DateTime? mailReceivedTimeLimit, TrackingCondition trackingStatus)
        {
            _model = model;
            _background = background;
            _isBold = isBold;
            _mailReceivedTimeLimit = mailReceivedTimeLimit;
            _trackingStatus = trackingStatus;
        }

        #region Properties

        public MailGroupModel Model
        {
            get { return _model; }
        }

        public string Guid
        {
            get { return _model.Guid; }
        }

        public Color Background
        {
            get { return _background; }
        }

        public bool IsBold
        {
            get { return _isBold; }
        }

        public bool IsUnread
        {
            get { return _model.IsUnread; }
        }

        public int AllMailsCount
        {
            get { return _model.MailsCount; }
        }

        /// <summary>
        /// The database keeps the received time in UTC; the list shows it in local time.
        /// </summary>
        public DateTime LastMailReceivedTimeLocal
        {
            // ToLocalTime treats a DateTime of Unspecified kind as UTC and leaves a Local one
            // unchanged.
            get { return _model.LastMailReceivedTime.ToLocalTime(); }
        }

        public MailTrackingStatus TrackingStatus
        {
            get { return _model.TrackingStatus; }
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
        /// The mails are read when the group is first expanded.
        /// </summary>
        public bool MailsListIsExpanded
        {
            get { return _mailsListIsExpanded; }
            set
            {
                _mailsListIsExpanded = value;
                // Mails are read only once. Collapsing and expanding again reuses the first list,
                // so later changes in the database are not shown.
                if (value && _mails == null)
                {
                    Mails = LoadMails().ToList();
                }
                OnPropertyChanged("MailsListIsExpanded");
            }
        }

        /// <summary>
        /// Null until the group has been expanded.
        /// </summary>
        public IList<MailViewModel> Mails
        {
            get { return _mails; }
            private set
            {
                _mails = value;
                OnPropertyChanged("Mails");
            }
        }

        public MailViewModel SelectedMail
        {
            get { return _selectedMail; }
            set
            {
                _selectedMail = value;
                OnPropertyChanged("SelectedMail");
            }
        }

        /// <summary>
        /// The mails selected in the group's mail list; empty when none is.
        /// </summary>
        public IList<MailViewModel> SelectedMails
        {
            get { return _selectedMails; }
        }

        /// <summary>
        /// The newest mail of the group that passes the group's filters, or null.
        /// </summary>
        public MailViewModel LastMail
        {
            get
            {
                // Only a found mail is cached. When no mail passes the filters, every read queries
                // the database again.
                if (_lastMail == null)
                {
                    IMailsDataProvider mailsDataProvider = new MailsDataProvider();
                    MailModel lastMailModel = mailsDataProvider.GetMailGroupLastMail(Guid, ReadStatusFilter, _mailReceivedTimeLimit, _trackingStatus);
                    if (lastMailModel != null)
                    {
                        // This is a separate instance from any entry in Mails, but it gets the
                        // same tracking handler.
                        _lastMail = CreateMailViewModel(lastMailModel);
                    }
                }
                return _lastMail;
            }
        }

        public bool IsSelectedItemIsFirst
        {
            // False when nothing is selected or the mails are not loaded. With a single mail, both
            // this and IsSelectedMailIsLast are true.
            get { return _selectedMail != null && _mails != null && _mails.FirstOrDefault() == _selectedMail; }
        }

        public bool IsSelectedMailIsLast
        {
            get { return _selectedMail != null && _mails != null && _mails.LastOrDefault() == _selectedMail; }
        }

        private ReadStatus ReadStatusFilter
        {
            get { return _isBold ? ReadStatus.Unread : ReadStatus.None; }
        }

        #endregion

        /// <summary>
        /// Reads the group's mails, newest first.
        /// </summary>
        public IEnumerable<MailViewModel> LoadMails()
        {
            IMailsDataProvider mailsDataProvider = new MailsDataProvider();
            // The column name is passed to the provider as is; descending order puts the newest
            // mail first.
            IEnumerable<MailModel> mailModels = mailsDataProvider.GetMails(Guid, new OrderByField("receivedTime", SortingOrder.Desc), ReadStatusFilter, _mailReceivedTimeLimit, _trackingStatus);
            // Built once as a list, so enumerating the result again creates no new view models and
            // subscribes no handler twice.
            return mailModels.Select(CreateMailViewModel).ToList();
        }

        public void SetFirstMailAsSelected()
        {
            if (_mails == null)
            {
                // Loads the mails without setting MailsListIsExpanded, so a later expand finds the
                // list and does not read it again.
                Mails = LoadMails().ToList();
            }
            // An empty group leaves SelectedMail null and focuses nothing.
            SelectedMail = _mails.FirstOrDefault();
            if (SelectedMail != null)
            {
                SelectedMail.IsFocused = true;
            }
        }

        /// <summary>
        /// Leaves the mail list: no mail stays selected or focused.
        /// </summary>
        public void RemoveFocusFromMailList()
        {
            // Cleared even if the mails were never loaded. SelectedMails and the focus of LastMail
            // are left as they are.
            SelectedMail = null;
            if (_mails == null)
            {
                return;
            }
            foreach (MailViewModel mail in _mails)
            {
                mail.IsFocused = false;
            }
        }

        private MailViewModel CreateMailViewModel(MailModel mailModel)
        {
            // Every mail takes the group's background and a zero thickness.
            MailViewModel mail = new MailViewModel(mailModel, new Thickness(0), _background);
            mail.TrackingPropertyChanged += Mail_TrackingPropertyChangedHandler;
            return mail;
        }

        private void Mail_TrackingPropertyChangedHandler(object sender, EventArgs e)
        {
            // Only the count reload and the TrackingStatus notification are guarded. A failure
            // there is logged, and the listeners below still hear of the change.
            try
            {
                LoadTasksCount();
                OnPropertyChanged("TrackingStatus");
            }
            catch (Exception ex)
            {
                Helpers.Log.WriteError(ex.ToString(), true);
            }
            OnTrackingPropertyChanged();
        }

        /// <summary>
        /// Rereads the group's ended, pending and overdue task counts for the group's tracking
        /// filter.
        /// </summary>
        private void LoadTasksCount()
        {
            // Any other tracking condition counts tasks with NoTracking.
            MailTrackingStatus trackingStatus = MailTrackingStatus.NoTracking;
            if (_trackingStatus == TrackingCondition.Tracking)
            {
                trackingStatus = MailTrackingStatus.WaitReply;
            }
            else if (_trackingStatus == TrackingCondition.ReplyExpired)
            {
                trackingStatus = MailTrackingStatus.ReplyExpired;
            }
            else if (_trackingStatus == TrackingCondition.Ended)
            {
                trackingStatus = MailTrackingStatus.ReplyReceived;
            }

            int endedTasksCount;
            int notEndedAndNotOverdueTasksCount;
            int notEndedAndOverdueTasksCount;
            IMailGroupsDataProvaider mailGroupsDataProvider = new MailGroupDataProvider();
            mailGroupsDataProvider.LoadTasksCount(Guid, out endedTasksCount, out notEndedAndNotOverdueTasksCount, out notEndedAndOverdueTasksCount, trackingStatus);
            // The counts go straight into the model; this class raises no change notification for
            // them.
            _model.EndedTasksCount = endedTasksCount;
            _model.NotEndedAndNotOverdueTasksCount = notEndedAndNotOverdueTasksCount;
            _model.NotEndedAndOverdueTasksCount = notEndedAndOverdueTasksCount;
        }
    }
}
