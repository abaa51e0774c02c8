#region

using System;
using System.Collections.Generic;
using System.ComponentModel;

#endregion

namespace DataViewModels.VirtualizList
{
    public interface IItemsProvider<T> : INotifyPropertyChanged
    {
        int Count { get; }

        event EventHandler DataChangedEvent;

        /// <summary>
        /// Returns one page starting at startIndex and reports the overall item count through
        /// overallCount.
        /// </summary>
        IList<T> FetchRange(int startIndex, int pageCount, out int overallCount);

        void UpdateItems();
    }
}
