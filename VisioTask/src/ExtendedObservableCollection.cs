using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.ObjectModel;

namespace VisioTask {
    /// <summary>
    /// Two flags silence change notifications: _suppressNotification around the range methods and
    /// _manualEventGeneration between BeginUpdate and EndUpdate. Property notifications such as
    /// Count still go out, since only OnCollectionChanged is filtered.
    /// </summary>
    public class ExtendedObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T> {
        bool _suppressNotification;
        bool _manualEventGeneration;

        /// <summary>
        /// There is no nesting count, so the first EndUpdate re-enables events. EndUpdate raises
        /// nothing itself, so the caller must raise a reset afterwards.
        /// </summary>
        public void BeginUpdate() {
            try {
                _manualEventGeneration = true;
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex, "BeginUpdate");
            }
            
        }

        public void EndUpdate() {
            try {
                _manualEventGeneration = false;
            }
            catch (Exception ex) { 
                ExceptionHandler.HandleException(ex, "EndUpdate");
            }
            
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
            try {
                if (!_suppressNotification && !_manualEventGeneration) {
                    base.OnCollectionChanged(e);
                }
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex, "OnCollectionChanged");
            }
        }

        /// <summary>
        /// The source is enumerated twice, once to add and once for the event, so it must yield the
        /// same items both times. Listeners get a single Replace with the added items as new and an
        /// empty old list.
        /// </summary>
        public void AddRange(IEnumerable<T> list) {
            try {
                if (list == null) { throw new ArgumentNullException("list"); }

                _suppressNotification = true;

                foreach (T item in list) {
                    base.Add(item);
                }
                _suppressNotification = false;

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new List<T>(list), new List<T>()));
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex, "AddRange");
            }
            
        }

        // Be carefull: This method should be rarely used. It always raise NotifyCollectionChangedAction.Replace 
        // operation, therefore it is slower then single item adding. It is ok for multiple items addig
        public void AddExclusiveRange(IEnumerable<T> list) {
            try {
                if (list == null) { throw new ArgumentNullException("list"); }

                _suppressNotification = true;
                List<T> addedList = new List<T>();
                foreach (T item in list) {
                    // Uses Equals, and items added earlier in this call count as present, so
                    // duplicates inside the input are added once; the event lists only items
                    // actually added.
                    if (this.IndexOf(item) < 0) {
                        base.Add(item);
                        addedList.Add(item);
                    }
                }
                _suppressNotification = false;

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new List<T>(addedList), new List<T>()));
            }
            catch(Exception ex) {
                ExceptionHandler.HandleException(ex, "AddRange");
            }            
        }

        /// <summary>
        /// Leaves the contents unchanged; the same items are sent as both new and old so bound
        /// views refresh them.
        /// </summary>
        public void UpdateRange(IEnumerable<T> list ) {
            try {
                if (list == null) { throw new ArgumentNullException("list"); }

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new List<T>(list), new List<T>(list)));
            }
            catch (Exception ex) { 
                ExceptionHandler.HandleException(ex, "UpdateRange");
            }
            
        }

        public void RaiseReset() {
            try {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex, "RaiseReset");
            }
        }

        /// <summary>
        /// Items not in the collection are skipped and only the first occurrence is removed, yet
        /// the event lists every requested item as old. The source is enumerated twice.
        /// </summary>
        public void RemoveRange(IEnumerable<T> list) {
            try {
                if (list == null) { throw new ArgumentNullException("list"); }

                _suppressNotification = true;
                foreach (T item in list) {
                    base.Remove(item);
                }
                _suppressNotification = false;

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new List<T>(), new List<T>(list)));
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex, "RemoveRange");
            }           
        }

        public void AddMultipleItems(IList<T> itemsToAdd) {           
            try {
                if (itemsToAdd == null) { throw new ArgumentNullException("itemsToAdd"); }

                this._suppressNotification = true;
                foreach (T item in itemsToAdd) {
                    this.Add(item);
                }
                this._suppressNotification = false;

                // A Reset is raised instead of Add so that a CollectionViewSource keeps its sorting.
                var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                this.OnCollectionChanged(args);
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex, "AddMultipleItems");
            }            
        }

        public void RemoveMultipleItems(IList<T> itemsToRemove) {
            try {
                throw new NotImplementedException("RemoveMultipleItems not implemented yet");
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex, "RemoveMultipleItems");

            }            
        }
        /// <summary>
        /// Unlike Sort(Comparison), each Move made by InternalSort raises its own notification.
        /// </summary>
        public void Sort<TKey>(Func<T, TKey> keySelector) {
            InternalSort(Items.OrderBy(keySelector));
        }

        /// <summary>
        /// List.Sort is unstable, so equal items may swap. The moves are silenced and a single
        /// Reset is sent. EndUpdate clears the flag even if an update was already open.
        /// </summary>
        public void Sort(Comparison<T> comparison) {
            try {
                BeginUpdate();
                var sorted = Items.ToList();
                sorted.Sort(comparison);

                InternalSort(sorted);
                EndUpdate();
                RaiseReset();
            }
            catch (Exception ex) {
                ExceptionHandler.HandleException(ex, "Sort");
            }
        }

        public void SortDescending<TKey>(Func<T, TKey> keySelector) {
            InternalSort(Items.OrderByDescending(keySelector));
        }

        public void Sort<TKey>(Func<T, TKey> keySelector, IComparer<TKey> comparer) {
            InternalSort(Items.OrderBy(keySelector, comparer));
        }

        /// <summary>
        /// Places each item at its final index in sorted order. Example: C,A,B sorted to A,B,C. A
        /// moves from 1 to 0, giving A,C,B, then B moves from 2 to 1, giving A,B,C, and C already
        /// sits at 2. IndexOf makes this quadratic in the item count.
        /// </summary>
        private void InternalSort(IEnumerable<T> sortedItems) {
            var sortedItemsList = sortedItems.ToList();

            foreach (var item in sortedItemsList) {
                Move(IndexOf(item), sortedItemsList.IndexOf(item));
            }
        }

        /// <summary>
        /// Uses the same flag as the range methods, so any range call made meanwhile turns
        /// notifications back on.
        /// </summary>
        public void DeactivateNotify() {
            _suppressNotification = true;
        }
        public void ActivateNotify() {
            _suppressNotification = false;
        }
    }

    /// <summary>
    /// Matches areas by areaInfo.areaGuid rather than by reference.
    /// </summary>
    public class AreaCtrlList : ExtendedObservableCollection<AreaCtrl> {
        /// <summary>
        /// Returns the first index with the same GUID, or -1.
        /// </summary>
        public int IndexById(AreaCtrl areaCtrl) {
            try {
                for (int i = 0; i < Count; i++) {
                    if (this[i].areaInfo.areaGuid == areaCtrl.areaInfo.areaGuid) {
                        return i;
                    }
                }
            }
            catch (Exception ex) { 
                ExceptionHandler.HandleException(ex, "IndexById");
            }
            return -1;
        }

        /// <summary>
        /// Returns null when no area has this GUID.
        /// </summary>
        public AreaCtrl GetById(string areaGuid) {
            try {
                for (int i = 0; i < Count; i++) {
                    if (this[i].areaInfo.areaGuid == areaGuid) {
                        return this[i];
                    }
                }
            }
            catch(Exception ex) {
                ExceptionHandler.HandleException(ex, "GetById");
            }
            return null;
        }
    }

}
