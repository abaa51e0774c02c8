using DataProvaiders.Helpers;
using DataProviders;
using DataProviders.Enums;
using DataProviders.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Media;
using DataViewModels.Dictionarys;
using DataViewModels.VirtualizList;

namespace DataViewModels.Provaiders
{
    /// <summary>
    /// Pages mail groups for the virtualizing list. The total count is cached in _count and changes
    /// only in the constructor and in UpdateItems, so FetchRange always reports the count from the
    /// last of those calls.
    /// </summary>
    public sealed class MailGroupsProvaider : IItemsProvider<MailGroupViewModel>, INotifyPropertyChanged
    {
        # region Events
        public event PropertyChangedEventHandler PropertyChanged;

        private void FirePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event EventHandler DataChangedEvent;

        bool _expandMailGroups;

        public bool ExpandMailGroups
        {
            get
            {
                return _expandMailGroups;
            }
            set
            {
                _expandMailGroups = value;
            }
        }
        
        private void OnDataChangedEvent()
        {
            if (DataChangedEvent != null)
            {
                DataChangedEvent(this, EventArgs.Empty);
            }
        }
        
        MailGroupOrderByField _orderByField;
        
        public MailGroupOrderByField OrderByField
        {
            get
            {
                lock (_orderByFieldLocker)
                {
                    return _orderByField;
                }
            }
            set
            {
                lock (_orderByFieldLocker)
                {
                    _orderByField = value;
                }
            }
        }

        ReadStatus _readStatus;
        
        public ReadStatus ReadStatus
        {
            get
            {
                lock (_readMailStatusLocker)
                {
                    return _readStatus;
                }
            }
            set
            {
                lock (_readMailStatusLocker)
                {
                    _readStatus = value;
                }
            }
        }

        TrackingCondition _mailTrackingStatus;
        
        public TrackingCondition MailTrackingStatus
        {
            get { return _mailTrackingStatus; }
            set { _mailTrackingStatus = value; }
        }

        private DateTime? _mailReceivedTimeLimitation = null;

        public DateTime? MailReceivedTimeLimitation
        {
            get
            {
                if (!_mailReceivedTimeLimitation.HasValue)
                {
                    DateTime now = DateTime.Now;
                    // The cutoff is computed on first read and then kept, so the count and every
                    // page use the same limit until the setter assigns a new one. Assigning null
                    // makes the next read recompute it. The local time is cut to the minute,
                    // treated as local, converted to UTC and reduced by one second. For example,
                    // 14:37:52 local becomes 14:37:00 local, then the UTC equivalent minus one
                    // second, which is 14:36:59 local expressed in UTC.
                    _mailReceivedTimeLimitation = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).ToUniversalTime() - new TimeSpan(0, 0, 0, 1);
                }
                return _mailReceivedTimeLimitation;
            }
            set { _mailReceivedTimeLimitation = value; }
        }

        public int Count
        {
            get
            {
                Trace.WriteLine("Count");
                return _count;
            }
        }

        # endregion

        #region fields

        private readonly Color _notEvenColor = (Color)ColorConverter.ConvertFromString(MailItemsViewStyleDictionary.MailItemAccentBackGroundColorString);
        private object _orderByFieldLocker = new object();
        private object _readMailStatusLocker = new object();

        private MailGroupDataProvider _mailGroupProvider;              
        private readonly string _areaGuid = "";
        private int _count;       

        #endregion
        
        
        public MailGroupsProvaider(string areaGuid, MailGroupOrderByField orderByField, ReadStatus readMailStatus, TrackingCondition trackingStatus)
		{
            _areaGuid = areaGuid;
            _orderByField = orderByField;     
            _mailGroupProvider = new MailGroupDataProvider();
            _readStatus = readMailStatus;
            MailTrackingStatus = trackingStatus;
            // The count is fetched during construction, so creating a provider already queries the
            // data provider.
            _count = FetchCount();
        }

        private int FetchCount()
        {
            return _mailGroupProvider.GetMaiGroupsCount(_areaGuid, ReadStatus, MailReceivedTimeLimitation, MailTrackingStatus);
        }

        public IList<MailGroupViewModel> FetchRange(int startIndex, int pageCount, out int overallCount)
        {
            // The overall count is the cached value, not a new query, so it can differ from the
            // rows returned if data changed after the last UpdateItems.
            overallCount = _count;
            IEnumerable<MailGroupModel> result =
                _mailGroupProvider.GetMailGroups(_areaGuid, startIndex, pageCount, OrderByField, ReadStatus, MailReceivedTimeLimitation, MailTrackingStatus);

            IList<MailGroupViewModel> listOfMailGroupViewModels = new List<MailGroupViewModel>();
            // Striping restarts for every fetched page, so the first group of each page always
            // gets the accent colour.
            bool evenBg = false;
            foreach (MailGroupModel item in result)
            {
                // Bold depends on the active filter, not on the group's own state, so every group
                // is bold while only unread mail is shown.
                bool grIsBold = ReadStatus == ReadStatus.Unread;
                Color color = evenBg ? Colors.White : _notEvenColor;
                evenBg = !evenBg;
                MailGroupViewModel mailGroup = new MailGroupViewModel(item, color, grIsBold, MailReceivedTimeLimitation, MailTrackingStatus);
                // New group view models take the provider-wide expand flag. Saved per-group state
                // is applied later, when the items-loaded event fires in the view model.
                mailGroup.MailsListIsExpanded = ExpandMailGroups;
                listOfMailGroupViewModels.Add(mailGroup);
            }
            return listOfMailGroupViewModels;
        }

        public void UpdateItems()
        {
            // Recount before raising the event so that handlers reading Count see the new value.
            _count = FetchCount();
            OnDataChangedEvent();
        }
    }
}
