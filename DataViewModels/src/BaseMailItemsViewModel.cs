using System;
using System.Collections.Generic;
using DataViewModels.Interfaces;
using DataViewModels.VirtualizList;
using System.ComponentModel;

namespace DataViewModels
{
    /// <summary>
    /// Base class for MailGroups and Mails view models
    /// </summary>
    public abstract class BaseMailItemsViewModel<TItem, TItemsProvider>
        where TItem: class, IMailItem
        where TItemsProvider: class, IItemsProvider<TItem>, INotifyPropertyChanged
    {
        /// <summary>
        /// Declared here, but WPF only listens to it through INotifyPropertyChanged, which derived
        /// classes such as MailsViewModel declare.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying to a local means the null check and the call use the same delegate, even if
            // the last handler unsubscribes in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region private members

        AsyncVirtualizingCollection<TItem> _asyncVirtualizingCollection;
        DataWrapper<TItem> _selectedItem;
        bool _modelIsInitialized;
        TItemsProvider _itemsProvider;
        #endregion// private members

        #region public params

        public TItemsProvider ItemsProvider
        {
            get { return _itemsProvider; }
        }

        /// <summary>
        /// Store all the ViewModels for the Mail List
        /// </summary>
        public AsyncVirtualizingCollection<TItem> AsyncVirtualizingCollection
        {
            get
            {
                return _asyncVirtualizingCollection;
            }
            set
            {
                _asyncVirtualizingCollection = value;
                OnPropertyChanged("AsyncVirtualizingCollection");
            }
        }

        public DataWrapper<TItem> SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        public List<DataWrapper<TItem>> SelectedItems
        {
            get;
            set;
        }

        #endregion public params

        #region constructors

        //Added second constructor due to race condition with ManageSearchFormGridWhenNoSearchFocus thread
        protected BaseMailItemsViewModel(TItemsProvider itemsProvider, int pageSize, int pageLiveTime)
        {
            InitBaseMailItemsViewModel(itemsProvider, pageSize, pageLiveTime);
        }

        /// <summary>
        /// Lets a derived class build its provider from its own arguments and then call
        /// InitBaseMailItemsViewModel. Until that call, ItemsProvider and
        /// AsyncVirtualizingCollection are null.
        /// </summary>
        protected BaseMailItemsViewModel()
        {

        }

        #endregion constructors

        /// <summary>
        /// BaseMailItemsViewModel initialization.
        /// </summary>
        protected void InitBaseMailItemsViewModel(TItemsProvider itemsProvider, int pageSize, int pageLiveTime)
        {
            _itemsProvider = itemsProvider;
            AsyncVirtualizingCollection = new AsyncVirtualizingCollection<TItem>(_itemsProvider, pageSize, pageLiveTime);
            // This handler is subscribed before any derived class adds its own, so on each load it
            // runs first.
            AsyncVirtualizingCollection.ItemsLoadedEvent += AsyncMailGroupsVirtualizingCollection_ItemsLoadedEvent;
        }

        #region private methods

        /// <summary>
        /// Set first item in the list as focused.
        /// </summary>
        void AsyncMailGroupsVirtualizingCollection_ItemsLoadedEvent(object sender, ItemsLoadedEventArgs<TItem> e)
        {
            // Only the first load that finds a non-empty list with nothing selected picks item 0.
            // After that _modelIsInitialized stays true, so later loads never move the selection,
            // even if it is cleared.
            if (null == SelectedItem && AsyncVirtualizingCollection.Count > 0 && false == _modelIsInitialized)
            {
                SelectedItem = AsyncVirtualizingCollection[0];

                // A wrapper can exist before its page is fetched, so Data may still be null. In
                // that case the item is selected without focus.
                if (null != SelectedItem.Data)
                {
                    SelectedItem.Data.IsFocused = true;
                }

                _modelIsInitialized = true;
            }
        }
        #endregion private method

        public virtual void RefreshItems()
        {
            try
            {
                // ItemsProvider is null when the parameterless constructor was used and
                // initialization has not run yet. A refresh then does nothing.
                if (null != ItemsProvider)
                {
                    ItemsProvider.UpdateItems();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers such as the filter setters in
                // MailsViewModel never get an exception from a refresh.
                Helpers.Log.WriteError(ex.ToString(), true);
            }
        }

    }
}
