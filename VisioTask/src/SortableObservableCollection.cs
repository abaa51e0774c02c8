using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace VisioTask
{
     /// <summary>
     /// Sorting reorders the backing list in place and then raises a single Reset, not one Move per
     /// item.
     /// </summary>
     public class SortableObservableCollection<T> : ExtendedObservableCollection<T>
    {
        public void Sort()
        {
            try
            {
                this.Sort(0, Count, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Sort", true);
            }
        }

        public void Sort(IComparer<T> comparer)
        {
            try
            {
                this.Sort(0, Count, comparer);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Sort", true);
            }
        }

        /// <summary>
        /// Items must be a List&lt;T&gt;. Otherwise the cast gives null, the exception is handled
        /// and no Reset is raised. A null comparer sorts with the default comparer for T.
        /// </summary>
        public void Sort(int index, int count, IComparer<T> comparer)
        {
            try
            {
                (Items as List<T>).Sort(index, count, comparer);
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Sort", true);
            }
        }

        /// <summary>
        /// If Items is not a List&lt;T&gt;, nothing is sorted, but Reset is still raised.
        /// </summary>
        public void Sort(Comparison<T> comparison)
        {
            try
            {
                List<T> items = Items as List<T>;
                if (items != null)
                {
                    items.Sort(comparison);
                }
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Sort", true);
            }
        }

        /// <summary>
        /// Raises Reset without changing the order, so bound views re-read the whole collection.
        /// </summary>
        public void NotifyReset()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
