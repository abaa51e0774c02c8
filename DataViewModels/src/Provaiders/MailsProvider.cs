using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using DataProvaiders.Helpers;
using DataProviders;
using DataProviders.Enums;
using DataViewModels.Dictionarys;
using DataViewModels.VirtualizList;
using NLog;

namespace DataViewModels.Provaiders
{
    /// <summary>
    /// Supplies one page of mail view models at a time to the virtualizing list. The total is
    /// cached in _count and refreshed only by the constructor and UpdateItems.
    /// </summary>
    public sealed class MailsProvider : IItemsProvider<MailViewModel>, INotifyPropertyChanged
    {
        private readonly Logger _logger = LogManager.GetLogger("DataViewModels.Provaiders.MailsProvider");

        private readonly MailsDataProvider _mailsDataProvider;
        private readonly string _areaGuid;
        private int _count;
        private MailOrderByField _orderByField;
        private ReadStatus _readMailStatus;
        /// <summary>
        /// The colour string is parsed once per provider; ColorConverter throws if the string is
        /// not a valid colour.
        /// </summary>
        private readonly Color _notEvenColor = (Color)ColorConverter.ConvertFromString(MailItemsViewStyleDictionary.MailItemAccentBackGroundColorString);

        /// <summary>
        /// Each sort or filter field has its own lock, so paging threads read a whole value while
        /// the UI changes it.
        /// </summary>
        private object _orderByFieldLocker = new object();
        private object _readMailStatusLocker = new object();

        /// <summary>
        /// Sluzy do probudzenia subskrybenta, gdy Count na rzecz ktorego uzywane jest
        /// zmieni sie
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void FirePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler changedEvent = PropertyChanged;
            if (changedEvent != null)
            {
                changedEvent(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event EventHandler DataChangedEvent;
        private void OnDataChangedEvent()
        {
            EventHandler handler = DataChangedEvent;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public MailOrderByField OrderByField
        {
            get
            {
                MailOrderByField result;
                lock (_orderByFieldLocker)
                {
                    result = _orderByField;
                }
                return result;
            }
            set
            {
                lock (_orderByFieldLocker)
                {
                    _orderByField = value;
                }
            }
        }
        public ReadStatus ReadMailStatus
        {
            get
            {
                ReadStatus result;
                lock (_readMailStatusLocker)
                {
                    result = _readMailStatus;
                }
                return result;
            }
            set
            {
                lock (_readMailStatusLocker)
                {
                    _readMailStatus = value;
                }
            }
        }

        /// <summary>
        /// Okresla w jakim stanie sa mail na rzecz ktorych wchodza Tracking
        /// </summary>
        public TrackingCondition TrackingStatus { get; set; }

        public int Count
        {
            get
            {
                // Count returns the cached total and never queries the store.
                System.Diagnostics.Trace.WriteLine("Count");
                return _count;
            }
        }

        /// <summary>
        /// _count is fetched last because FetchCount reads the area, read status and tracking
        /// status set just before it.
        /// </summary>
        public MailsProvider(string areaGuid, MailOrderByField orderByField, ReadStatus readMailStatus, TrackingCondition trackingStatus)
        {
            _areaGuid = areaGuid;
            OrderByField = orderByField;
            _mailsDataProvider = new MailsDataProvider();
            _readMailStatus = readMailStatus;
            TrackingStatus = trackingStatus;
            _count = FetchCount();
        }

        private int FetchCount()
        {
            return _mailsDataProvider.GetMailsCount(_areaGuid, ReadMailStatus, TrackingStatus);
        }

        public IList<MailViewModel> FetchRange(int startIndex, int pageCount, out int overallCount)
        {
            // The cached total is reported as is, so it can differ from the store until
            // UpdateItems runs.
            overallCount = _count;

            var mailModels = _mailsDataProvider.GetMails(_areaGuid, startIndex, pageCount, OrderByField, ReadMailStatus, TrackingStatus);
            // Alternation restarts on every page, so the first row of each page gets the accent
            // colour. For example, a page of 3 rows gets accent, white, accent.
            bool notEven = false;

            var mails = new List<MailViewModel>();
            foreach (var mail in mailModels)
            {
                var dd = notEven ? Colors.White : _notEvenColor;
                notEven = !notEven;

                mails.Add(new MailViewModel(mail, new Thickness(0), dd));
            }

            return mails;
        }

        public void UpdateItems()
        {
            // The count is refreshed before the event fires, so handlers that reread Count see the
            // new total.
            _count = FetchCount();
            OnDataChangedEvent();
        }
    }
}
