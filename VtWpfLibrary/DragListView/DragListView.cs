using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VtWpfLibrary.DragListView
{
    /// <summary>
    /// ListView whose selected items can be dragged together. A plain ListView reduces the
    /// selection to the pressed item on mouse down, so a drag would only take that one item. Here
    /// pressing an item of a multiple selection keeps the selection, and the single selection is
    /// made on mouse up when no drag took place.
    /// </summary>
    public class DragListView : ListView
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DragListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DragListViewItem;
        }
    }

    /// <summary>
    /// Item container of DragListView; see there.
    /// </summary>
    public class DragListViewItem : ListViewItem
    {
        private bool _selectOnMouseUp;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _selectOnMouseUp = false;
            ListBox owner = ItemsControl.ItemsControlFromItemContainer(this) as ListBox;
            if (IsSelected && Keyboard.Modifiers == ModifierKeys.None && owner != null && owner.SelectedItems.Count > 1)
            {
                _selectOnMouseUp = true;
                Focus();
                e.Handled = true;
                return;
            }
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (_selectOnMouseUp)
            {
                // No drag started, so the click selects this item alone, as a plain ListView does.
                _selectOnMouseUp = false;
                base.OnMouseLeftButtonDown(e);
            }
            base.OnMouseLeftButtonUp(e);
        }
    }
}
