using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace DataViewModels.VirtualizList
{
    /// <summary>
    /// Read-only list of DataWrapper slots for a virtualizing list control. A slot is handed out at
    /// once; its page is fetched from the IItemsProvider on a pool thread and filled in on the thread
    /// that created the collection. Pages not touched for pageTimeout ms and not bound are dropped.
    /// A DataChangedEvent of the provider drops every page and resets the list.
    /// </summary>
    public class AsyncVirtualizingCollection<T> : IList<DataWrapper<T>>, IList, INotifyCollectionChanged, INotifyPropertyChanged where T : class
    {
        private readonly IItemsProvider<T> _itemsProvider;
        private readonly int _pageSize;
        private readonly int _pageTimeout;
        private readonly SynchronizationContext _synchronizationContext;
        private readonly Dictionary<int, DataPage<T>> _pages = new Dictionary<int, DataPage<T>>();
        private int _count;
        /// <summary>
        /// Raised on every reset, so that a page fetched before it is not filled in after it.
        /// </summary>
        private int _version;

        #region Events

        public event EventHandler<ItemsLoadedEventArgs<T>> ItemsLoadedEvent;

        protected virtual void OnItemsLoadedEvent(ItemsLoadedEventArgs<T> e)
        {
            EventHandler<ItemsLoadedEventArgs<T>> handler = ItemsLoadedEvent;
            if (handler != null) handler(this, e);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private void FireCollectionReset()
        {
            NotifyCollectionChangedEventHandler handler = CollectionChanged;
            if (handler != null) handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        #endregion

        public AsyncVirtualizingCollection(IItemsProvider<T> itemsProvider, int pageSize, int pageTimeout)
        {
            _itemsProvider = itemsProvider;
            _pageSize = pageSize;
            _pageTimeout = pageTimeout;
            _synchronizationContext = SynchronizationContext.Current;
            _count = _itemsProvider.Count;
            _itemsProvider.DataChangedEvent += ItemsProvider_DataChangedEvent;
        }

        public IItemsProvider<T> ItemsProvider
        {
            get { return _itemsProvider; }
        }

        /// <summary>
        /// Pages held now, by page number.
        /// </summary>
        public IDictionary<int, DataPage<T>> Pages
        {
            get { return _pages; }
        }

        public int Count
        {
            get { return _count; }
        }

        public DataWrapper<T> this[int index]
        {
            get
            {
                if (index < 0 || index >= _count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                int pageIndex = index / _pageSize;
                int pageOffset = index % _pageSize;

                RequestPage(pageIndex);

                // The neighbouring page the reader moves towards is fetched ahead.
                if (pageOffset > _pageSize / 2 && (pageIndex + 1) * _pageSize < _count)
                {
                    RequestPage(pageIndex + 1);
                }
                else if (pageOffset < _pageSize / 2 && pageIndex > 0)
                {
                    RequestPage(pageIndex - 1);
                }

                CleanUpPages();

                return _pages[pageIndex].Items[pageOffset];
            }
            set { throw new NotSupportedException(); }
        }

        #region Paging

        private void RequestPage(int pageIndex)
        {
            DataPage<T> page;
            if (_pages.TryGetValue(pageIndex, out page))
            {
                page.TouchTime = DateTime.Now;
                return;
            }

            int firstIndex = pageIndex * _pageSize;
            page = new DataPage<T>(firstIndex, Math.Min(_pageSize, _count - firstIndex));
            _pages.Add(pageIndex, page);
            LoadPage(firstIndex, page, _version);
        }

        private void LoadPage(int firstIndex, DataPage<T> page, int version)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    int overallCount;
                    IList<T> items = _itemsProvider.FetchRange(firstIndex, _pageSize, out overallCount);
                    RunOnOwnerThread(() => LoadPageCompleted(page, version, items, overallCount));
                }
                catch (Exception ex)
                {
                    Helpers.Log.WriteError(ex.ToString());
                }
            });
        }

        private void LoadPageCompleted(DataPage<T> page, int version, IList<T> items, int overallCount)
        {
            if (version != _version)
            {
                return;
            }

            page.Populate(items);
            OnItemsLoadedEvent(new ItemsLoadedEventArgs<T>(page.Items));

            if (overallCount != _count)
            {
                _count = overallCount;
                Reset();
            }
        }

        private void CleanUpPages()
        {
            foreach (int key in _pages.Keys.ToList())
            {
                DataPage<T> page = _pages[key];
                if ((DateTime.Now - page.TouchTime).TotalMilliseconds > _pageTimeout && !page.IsInUse)
                {
                    _pages.Remove(key);
                }
            }
        }

        private void ItemsProvider_DataChangedEvent(object sender, EventArgs e)
        {
            RunOnOwnerThread(() =>
            {
                _count = _itemsProvider.Count;
                Reset();
            });
        }

        private void Reset()
        {
            _version++;
            _pages.Clear();
            OnPropertyChanged("Count");
            OnPropertyChanged("Item[]");
            FireCollectionReset();
        }

        private void RunOnOwnerThread(Action action)
        {
            if (_synchronizationContext == null || _synchronizationContext == SynchronizationContext.Current)
            {
                action();
            }
            else
            {
                _synchronizationContext.Post(state => action(), null);
            }
        }

        #endregion

        #region IList

        public int IndexOf(DataWrapper<T> item)
        {
            if (item == null)
            {
                return -1;
            }
            foreach (DataPage<T> page in _pages.Values)
            {
                if (page.Items.Contains(item))
                {
                    return item.Index;
                }
            }
            return -1;
        }

        public bool Contains(DataWrapper<T> item)
        {
            return IndexOf(item) >= 0;
        }

        public IEnumerator<DataWrapper<T>> GetEnumerator()
        {
            for (int i = 0; i < _count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        object IList.this[int index]
        {
            get { return this[index]; }
            set { throw new NotSupportedException(); }
        }

        int IList.IndexOf(object value)
        {
            return IndexOf(value as DataWrapper<T>);
        }

        bool IList.Contains(object value)
        {
            return Contains(value as DataWrapper<T>);
        }

        public void Add(DataWrapper<T> item)
        {
            throw new NotSupportedException();
        }

        int IList.Add(object value)
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, DataWrapper<T> item)
        {
            throw new NotSupportedException();
        }

        void IList.Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        public bool Remove(DataWrapper<T> item)
        {
            throw new NotSupportedException();
        }

        void IList.Remove(object value)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public void CopyTo(DataWrapper<T>[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        void ICollection.CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
