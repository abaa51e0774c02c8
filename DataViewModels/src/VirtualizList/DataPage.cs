using System;
using System.Collections.Generic;
using System.Linq;

namespace DataViewModels.VirtualizList
{
    /// <summary>
    /// One page of slots of the virtualizing list and the time it was last touched.
    /// </summary>
    public class DataPage<T> where T : class
    {
        public DataPage(int firstIndex, int pageLength)
        {
            Items = new List<DataWrapper<T>>(pageLength);
            for (int i = 0; i < pageLength; i++)
            {
                Items.Add(new DataWrapper<T>(firstIndex + i));
            }
            TouchTime = DateTime.Now;
        }

        public IList<DataWrapper<T>> Items { get; private set; }

        public DateTime TouchTime { get; set; }

        public bool IsInUse
        {
            get { return Items.Any(wrapper => wrapper.IsInUse); }
        }

        /// <summary>
        /// Fills the slots with the fetched items; slots beyond the fetched items stay empty.
        /// </summary>
        public void Populate(IList<T> newItems)
        {
            for (int index = 0; index < newItems.Count && index < Items.Count; index++)
            {
                Items[index].Data = newItems[index];
            }
        }
    }
}
