using System;
using System.Collections.Generic;

namespace DataViewModels.VirtualizList
{
    /// <summary>
    /// Raised by AsyncVirtualizingCollection after a page has been fetched and its slots filled.
    /// </summary>
    public class ItemsLoadedEventArgs<T> : EventArgs where T : class
    {
        public ItemsLoadedEventArgs(IEnumerable<DataWrapper<T>> items)
        {
            Items = items;
        }

        public IEnumerable<DataWrapper<T>> Items { get; private set; }
    }
}
