#region

using System;

#endregion

namespace DataViewModels.Interfaces.DragAndDrop
{
    public interface IDropable
    {
        Type DataType { get; }

        /// <summary>
        /// When the caller passes no position, index defaults to -1.
        /// </summary>
        void Drop(object data, int index = -1);

        bool CanDrop(object obj);
    }

}
