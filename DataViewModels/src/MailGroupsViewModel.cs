using DataViewModels.Dictionarys;
using DataViewModels.Provaiders;
using DataProvaiders.Helpers;
using DataProviders;
using DataProviders.Enums;
using DataProviders.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using DataProvaiders.Interfaces;
using DataViewModels.VirtualizList;

namespace DataViewModels
{
    /// <summary>
    /// Mail group list with filter, sort, keyboard navigation between groups and their mails, and
    /// expansion and selection kept across refreshes.
    /// </summary>
    public class MailGroupsViewModel : BaseMailItemsViewModel<MailGroupViewModel, MailGroupsProvaider>, INotifyPropertyChanged
    {
        static readonly int PageSize = 100;
        static readonly int PageLiveTime = 1000;

        # region Events
        public event EventHandler TrackingPropertyChanged;

        protected virtual void OnTrackingPropertyChanged()
        {
            if (TrackingPropertyChanged != null)
                TrackingPropertyChanged(this, EventArgs.Empty);
        }
        # endregion

        # region Fields
        private readonly Dictionary<string, bool> _mailGrStateInfoDictionary;
        private string _selectedMailGrGuid;
        private string _selectedMailGuid;
        #endregion

        public bool MailGroupsIsExpanded
        {
            get
            {    
                if(ItemsProvider == null)
                {
                    return false;
                }                
                return ItemsProvider.ExpandMailGroups;
            }
        }

        public MailGroupsViewModel(bool onlyUnreadMails, string areaGuid, TrackingCondition trackingStatus)
        {
            _mailGrStateInfoDictionary = new Dictionary<string, bool>();                        

            ReadStatus readMailStatus = onlyUnreadMails ? ReadStatus.Unread : ReadStatus.All;
            MailGroupOrderByField orderByField = new MailGroupOrderByField(MailGroupOrderByFields.LatestReceivedTime, SortingOrder.Desc);

            MailGroupsProvaider p = new MailGroupsProvaider(areaGuid, orderByField, readMailStatus, trackingStatus);
            InitBaseMailItemsViewModel(p, PageSize, PageLiveTime);
            // Saved expansion and selection are reapplied to each page as it loads.
            AsyncVirtualizingCollection.ItemsLoadedEvent += AsyncMailGroupsVirtualizingCollection_ItemsLoadedEvent;
        }

        public void RefreshItems(bool saveState)
        {
            try
            {
                // The saved state is discarded first. With saveState false, loaded pages keep the
                // provider's expand flag and no selection is restored. SaveMailGrListState clears
                // these fields again before filling them.
                _mailGrStateInfoDictionary.Clear();
                _selectedMailGrGuid = null;
                _selectedMailGuid = null;
                if (saveState)
                {
                    SaveMailGrListState();
                }  
                RefreshItems();
            }
            catch (Exception e)
            {
                Helpers.Log.WriteError(e.ToString(), true);
            }
        }

        public void SetMailGroupsOrderByField(MailGroupOrderByField orderByField)
        {
            if (ItemsProvider != null)
            {
                ItemsProvider.OrderByField = orderByField;
                RefreshItems();
            }
        }        

        public void SetMailsReadStatus(ReadStatus readStatus)
        {
            SetMailStatus(readStatus, null);
        }

        public void SetTrackingStatus(TrackingCondition trackingStatus)
        {
            SetMailStatus(null, trackingStatus);
        } 

        public void SetMailStatus(ReadStatus? readStatus , TrackingCondition? trackingStatus)
        {
            if (ItemsProvider == null)
            {
                return;
            }            

            bool needToRefresh = false;

            // A null argument leaves that filter unchanged. The list is reloaded only when at
            // least one filter value actually changes.
            if (readStatus.HasValue && ItemsProvider.ReadStatus != readStatus.Value )
            {
                ItemsProvider.ReadStatus = readStatus.Value;
                needToRefresh = true;
            }

            if (trackingStatus.HasValue && ItemsProvider.MailTrackingStatus != trackingStatus.Value)
            {
                ItemsProvider.MailTrackingStatus = trackingStatus.Value;
                needToRefresh = true;
            }

            if (needToRefresh)
            {
                RefreshItems();
            }
      
        }

        public void PreviewListKeyPressedHandler(object sender, KeyEventArgs e)
        {
            try
            {
                if(SelectedItem == null || SelectedItem.Data == null)
                {
                    return;
                }

                // Right and Left are not marked handled, so the list still processes them after
                // the group is expanded or collapsed.
                switch (e.Key)
                {
                    case Key.Right:
                        SelectedItem.Data.MailsListIsExpanded = true;
                        break;
                    case Key.Left:
                        // Focus is taken out of the mail list before collapsing, so it is not left
                        // on a hidden mail.
                        SelectedItem.Data.RemoveFocusFromMailList();
                        SelectedItem.Data.MailsListIsExpanded = false;
                        break;
                    case Key.Up:
                        MoveUp(e);
                        break;
                    case Key.Down:
                        MoveDown(e);
                        break;
                }
            }
            catch (Exception ex)
            {
                Helpers.Log.WriteError(ex.ToString(), true);
            }
        }

        private void MoveUp(KeyEventArgs e)
        {
            // Up and Down are left to the group list unless the selected group is expanded.
            if (SelectedItem == null || SelectedItem.Data == null || !SelectedItem.Data.MailsListIsExpanded)
            {
                return;
            }

            if (SelectedItem.Data.IsSelectedItemIsFirst)
            {
                SelectedItem.Data.RemoveFocusFromMailList();               
                SelectedItem.Data.IsFocused = false;
                // Setting false and then true guarantees a change, so focus moves back to the
                // group row even if the flag was already true.
                SelectedItem.Data.IsFocused = true; 
              
                // Marked handled so the group list does not also move to the previous group.
                e.Handled = true;
                return;
            }

            // Otherwise the key is not handled. The selected mail is refocused so the mail list
            // takes the arrow key.
            if (SelectedItem.Data.SelectedMail != null && !SelectedItem.Data.SelectedMail.IsFocused)
            {
                SelectedItem.Data.SelectedMail.IsFocused = false;
                SelectedItem.Data.SelectedMail.IsFocused = true;
            }
        }

        private void MoveDown(KeyEventArgs e)
        {
            if (SelectedItem == null || SelectedItem.Data == null || !SelectedItem.Data.MailsListIsExpanded)
            {
                return;
            }

            // Entering an expanded group: the first mail is selected and the key is consumed, so
            // the selection stays on this group.
            if (SelectedItem.Data.SelectedMail == null)
            {
                SelectedItem.Data.IsFocused = false;
                SelectedItem.Data.IsFocused = true;
                SelectedItem.Data.SetFirstMailAsSelected();               
                e.Handled = true;
                return;
            }
            // On the last mail, focus returns to the group row. The key is left unhandled so the
            // group list can move on to the next group.
            if (SelectedItem.Data.IsSelectedMailIsLast)
            {
                SelectedItem.Data.RemoveFocusFromMailList();
                SelectedItem.Data.IsFocused = false;
                SelectedItem.Data.IsFocused = true;              
                return;
            }
            if (SelectedItem.Data.SelectedMail != null && !SelectedItem.Data.SelectedMail.IsFocused)
            {
                SelectedItem.Data.SelectedMail.IsFocused = false;
                SelectedItem.Data.SelectedMail.IsFocused = true;
            }
        }

        /// <summary>
        /// This event is raised when selected group item is changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SelectionChangedHandler(object sender, SelectionChangedEventArgs e)
        {
            if (e == null || e.RemovedItems == null)
            {
                return;
            }

            // For each deselected group, its selected mail is cleared and all of its mails lose
            // focus.
            foreach (object item in e.RemovedItems)
            {
                DataWrapper<MailGroupViewModel> mailItem = item as DataWrapper<MailGroupViewModel>;
                if (mailItem == null || mailItem.Data == null)
                {
                    continue;
                }

                // remove focus from other mail items
                mailItem.Data.SelectedMail = null;
                if (mailItem.Data.Mails == null)
                {
                    continue;
                }
                foreach (MailViewModel mail in mailItem.Data.Mails)
                {
                    mail.IsFocused = false;
                }
            }
        }

        public IEnumerable<MailModel> ChangeMailsReadStatus(ref IEnumerable<MailModel> mails, ReadStatus newReadStatus)
        {
            // An empty input returns null, not an empty sequence. Count() enumerates the input
            // once before the update.
            if (mails.Count() == 0)
            {
                return null;
            }

            IMailsDataProvider mailProvaider = new MailsDataProvider();
            // The data provider receives the sequence by reference and may replace it. The
            // returned value is whatever it holds after the call.
            mailProvaider.UpdateMailUnreadStatus(ref mails, newReadStatus);
            
            return mails;
        }

        public void ChangeMailGroupsExpandedProperty()
        {
            if (ItemsProvider == null)
            {
                return;
            }
            ItemsProvider.ExpandMailGroups = !ItemsProvider.ExpandMailGroups;

            RefreshItems();
        }

        /// <summary>
        /// Only pages currently held by the virtualizing collection are searched, so groups in
        /// pages not held are not captured. Returns null when there is no collection or page set.
        /// </summary>
        IEnumerable<MailGroupViewModel> GetExpandedMailGroups()
        {
            if (AsyncVirtualizingCollection == null || AsyncVirtualizingCollection.Pages == null)
            {
                return null;
            }
            List<MailGroupViewModel> result = new List<MailGroupViewModel>();
            foreach (var page in AsyncVirtualizingCollection.Pages.Where(page => page.Value != null && null != page.Value.Items))
            {
                result.AddRange(
                    page.Value.Items.Where(mailGr => mailGr != null && mailGr.Data != null && mailGr.Data.MailsListIsExpanded).Select(mailGr => mailGr.Data));
            }
            return result;
        }

        private void SaveMailGrListState()
        {
            _mailGrStateInfoDictionary.Clear();
            _selectedMailGrGuid = null;
            _selectedMailGuid = null;

            var allMailGr = GetExpandedMailGroups();
            if (allMailGr != null)
            {
                foreach (var mailGr in allMailGr)
                {
                    // Only expanded groups are recorded, each with the value true. Guids must be
                    // unique across the held pages, because Add throws on a repeat.
                    _mailGrStateInfoDictionary.Add(mailGr.Guid, mailGr.MailsListIsExpanded);
                }
            }
            // save selected Mailgroup
            if (SelectedItem != null && SelectedItem.Data != null)
            {
                _selectedMailGrGuid = SelectedItem.Data.Guid;
                if (SelectedItem.Data.SelectedMail != null)
                {
                    _selectedMailGuid = SelectedItem.Data.SelectedMail.Guid;
                }
            }
        }

        /// <summary>
        /// Restore mail groups and mail list states, when Item list is loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AsyncMailGroupsVirtualizingCollection_ItemsLoadedEvent(object sender, ItemsLoadedEventArgs<MailGroupViewModel> e)
        {
            if (e == null || e.Items == null)
            {
                return;
            }

            try
            {
                // Each loaded group gets its saved expansion and a tracking subscription. Groups
                // not in the dictionary keep the state they were created with.
                foreach (var mailGr in e.Items.Where(t => !(null == t.Data)))
                {
                    // Restore expanded state of Mail Group
                    if (_mailGrStateInfoDictionary.ContainsKey(mailGr.Data.Guid))
                    {
                        mailGr.Data.MailsListIsExpanded = _mailGrStateInfoDictionary[mailGr.Data.Guid];
                    }

                    // Subscribe to TrackingPropertyChanged event for each Mail Group view model
                    mailGr.Data.TrackingPropertyChanged += Group_TrackingPropertyChangedHandler;
                }

                // select last selected mail group
                var mailGroup =
                    e.Items.Where(t => !(null == t.Data)).FirstOrDefault(t => t.Data.Guid == _selectedMailGrGuid);

                if (mailGroup != null)
                {
                    SelectedItem = mailGroup;
                    SelectedItem.Data.IsFocused = true;
                    //if mail was not expanded, focus is left in maingroups listview                    
                    if (mailGroup.Data.MailsListIsExpanded)
                    {
                        // Mails is read without a null check, so an expanded group is expected to
                        // have a mail list.
                        var mail = mailGroup.Data.Mails.FirstOrDefault(t => t.Guid == _selectedMailGuid);
                        if (mail != null)
                        {
                            //focus is in maillist. leave it there.
                            mailGroup.Data.SelectedMail = mail;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helpers.Log.WriteError(ex.ToString(), true);
            }
        }      

        /// <summary>
        /// Fires TrackingPropertyChanged, in order to notify mainwindow, that tracking status is changed 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Group_TrackingPropertyChangedHandler(object sender, EventArgs e)
        {
            OnTrackingPropertyChanged();
        }
    }
}
