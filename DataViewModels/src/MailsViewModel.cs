using System;
using System.Linq;
using DataViewModels.VirtualizList;
using DataViewModels.Provaiders;
using DataProviders.Enums;
using DataProviders.Interfaces;
using DataProvaiders.Helpers;
using System.ComponentModel;
using DataViewModels.Dictionarys;

namespace DataViewModels
{
    public class MailsViewModel : BaseMailItemsViewModel<MailViewModel, MailsProvider>, INotifyPropertyChanged
    {
        #region public prams and events

        /// <summary>
        /// Passed to AsyncVirtualizingCollection as pageSize and pageLiveTime.
        /// </summary>
        const int PageSize = 100;
        const int PageLiveTime = 1000;

        public event EventHandler TrackingPropertyChanged;
        protected virtual void OnTrackingPropertyChanged()
        {
            EventHandler handler = TrackingPropertyChanged;
            if (null != handler)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion public prams and events

        #region public methats

        /// <summary>
        /// Uses the parameterless base constructor so the provider can be built from these
        /// arguments before InitBaseMailItemsViewModel runs. Mails are sorted by received date,
        /// oldest first.
        /// </summary>
        public MailsViewModel(bool onlyUnreadMails, string areaGuid, DataProviders.Enums.TrackingCondition trackingStatus)
        {
            ReadStatus readStatus = (true == onlyUnreadMails) ? ReadStatus.unreadMail : ReadStatus.allMails;
           
            MailOrderByField orderByField = new MailOrderByField(MailsOrderByFields.OrderByReceivedDateField, SortingOrder.asc);
            MailsProvider mailsProvider = new MailsProvider(areaGuid, orderByField, readStatus, trackingStatus);
            InitBaseMailItemsViewModel(mailsProvider, PageSize, PageLiveTime);
            // Added after the base handler, so first-item selection has already run when the
            // tracking events are hooked up.
            AsyncVirtualizingCollection.ItemsLoadedEvent += AsyncMailsVirtualizingCollection_ItemsLoadedEvent;
        }

        private void AsyncMailsVirtualizingCollection_ItemsLoadedEvent(object sender, ItemsLoadedEventArgs<MailViewModel> e)
        {
            // Wrappers whose Data is still null are skipped. Each loaded mail's tracking change is
            // re-raised as this view model's TrackingPropertyChanged, with this as sender.
            foreach (var dataWrapper in e.Items.Where(t=>null != t.Data))
            {
                dataWrapper.Data.TrackingPropertyChanged += Mail_TrackingPropertyChangedHandler;
            }
        }

        void Mail_TrackingPropertyChangedHandler(object sender, EventArgs e)
        {
            OnTrackingPropertyChanged();
        }


        /// <summary>
        /// Refreshes even when the order is unchanged, unlike the filter setters below.
        /// </summary>
        public void SetOrderByField(MailOrderByField mailOrderByField)
        {
            ItemsProvider.OrderByField = mailOrderByField;
            RefreshItems();
        }

        public void SetMailsReadStatus(ReadStatus readStatus)
        {
            // Returning on an unchanged filter avoids reloading the list.
            if (ItemsProvider.ReadMailStatus == readStatus)
            {
                return;
            }

            ItemsProvider.ReadMailStatus = readStatus;
            
            RefreshItems();
        }

        public void SetTrackingStatus(DataProviders.Enums.TrackingCondition trackingStatus)
        {
            if (ItemsProvider.TrackingStatus == trackingStatus)
            {
                return;
            }

            ItemsProvider.TrackingStatus = trackingStatus;

            RefreshItems();
        }


        #endregion public methats

        /// <summary>
        /// Either argument may be null to leave that filter as it is. When both filters change, the
        /// list is refreshed once, not twice.
        /// </summary>
        public void SetMailStatus(ReadStatus? readStatus, DataProviders.Enums.TrackingCondition? trackingStatus)
        {
            if (null==ItemsProvider)
            {
                return;
            }

            bool updateRequired = false;

            if (readStatus.HasValue && ItemsProvider.ReadMailStatus != readStatus.Value)
            {
                ItemsProvider.ReadMailStatus = readStatus.Value;
                updateRequired = true;
            }

            if (trackingStatus.HasValue && ItemsProvider.TrackingStatus != trackingStatus.Value)
            {
                ItemsProvider.TrackingStatus = trackingStatus.Value;
                updateRequired = true;
            }
            
            if (updateRequired)
            {
                RefreshItems();
            }
        }
    }
}
