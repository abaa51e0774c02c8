#region

using System;

#endregion

namespace DataViewModels.Interfaces.DragAndDrop
{
    public interface IDragable
    {
        Type DataType { get; }

        bool CanDrag { get; }

        /// <summary>
        /// Takes the dragged object as an untyped object, so implementations must check its type.
        /// </summary>
        void Remove(object i);
    }

}
