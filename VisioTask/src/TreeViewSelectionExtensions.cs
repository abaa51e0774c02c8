using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VisioTask
{
    /// <summary>
    /// Multiple selection for a TreeView, which selects one item only: the tree's selected items
    /// (clicked with Ctrl to add or remove one), and its active item, the one last chosen.
    /// </summary>
    public static class TreeViewSelectionExtensions
    {
        /// <summary>
        /// One list per TreeView, created on first use by GetSelectedContainers and then changed in
        /// place, never replaced. Its order is the order in which items were selected.
        /// </summary>
        private static readonly DependencyProperty SelectedContainersProperty =
            DependencyProperty.RegisterAttached("SelectedContainers", typeof(List<TreeViewItem>), typeof(TreeViewSelectionExtensions));

        private static readonly DependencyProperty ActiveItemProperty =
            DependencyProperty.RegisterAttached("ActiveItem", typeof(TreeViewItem), typeof(TreeViewSelectionExtensions));

        private static readonly DependencyProperty ActiveItemChangedProperty =
            DependencyProperty.RegisterAttached("ActiveItemChanged", typeof(ActiveItemChangedCallback), typeof(TreeViewSelectionExtensions));

        /// <summary>
        /// Defaults to true, so a tree that is never given SetCommitSelection follows every
        /// selection change.
        /// </summary>
        private static readonly DependencyProperty CommitSelectionProperty =
            DependencyProperty.RegisterAttached("CommitSelection", typeof(bool), typeof(TreeViewSelectionExtensions), new PropertyMetadata(true));

        /// <summary>
        /// SetIsSelected and ClearSelection keep this flag in step with the container list. Setting
        /// it directly leaves the list unchanged.
        /// </summary>
        public static readonly DependencyProperty IsItemSelectedProperty =
            DependencyProperty.RegisterAttached("IsItemSelected", typeof(bool), typeof(TreeViewSelectionExtensions), new PropertyMetadata(false));

        /// <summary>
        /// The tree item containers of the items that are shown, i.e. whose parents are all expanded.
        /// </summary>
        public static IEnumerable<TreeViewItem> GetExpandedTreeViewItems(ItemsControl parent)
        {
            List<TreeViewItem> result = new List<TreeViewItem>();
            if (parent == null) return result;
            foreach (object item in parent.Items)
            {
                // ContainerFromItem gives null for an item whose container has not been generated,
                // so that item and everything under it are skipped.
                TreeViewItem tvi = parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (tvi == null) continue;
                result.Add(tvi);
                if (tvi.IsExpanded)
                {
                    // Children of collapsed items are left out, so no container is found here for
                    // an item inside a collapsed parent.
                    result.AddRange(GetExpandedTreeViewItems(tvi));
                }
            }
            return result;
        }

        public static object GetTVIHeader(TreeViewItem tvi)
        {
            return tvi == null ? null : tvi.Header;
        }

        public static TreeViewItem GetActiveItem(TreeView treeView)
        {
            return (TreeViewItem)treeView.GetValue(ActiveItemProperty);
        }

        /// <summary>
        /// The callback runs whenever the user chooses another item, by mouse or keyboard.
        /// </summary>
        public static void SetOnActiveItemChanged(TreeView treeView, ActiveItemChangedCallback callback)
        {
            treeView.SetValue(ActiveItemChangedProperty, callback);
            // Removing first keeps a single subscription however often this is called. Removing a
            // handler that is not attached does nothing.
            treeView.SelectedItemChanged -= TreeView_SelectedItemChanged;
            treeView.SelectedItemChanged += TreeView_SelectedItemChanged;
        }

        /// <summary>
        /// While false, the tree's own selection changes leave the multiple selection as it is.
        /// </summary>
        public static void SetCommitSelection(this TreeView treeView, bool commit)
        {
            treeView.SetValue(CommitSelectionProperty, commit);
        }

        public static void SetIsSelected(this TreeViewItem tvi, bool isSelected)
        {
            tvi.SetValue(IsItemSelectedProperty, isSelected);
            TreeView treeView = GetTreeView(tvi);
            // Outside a TreeView only the flag changes, and the item never enters a list.
            if (treeView == null) return;
            List<TreeViewItem> containers = GetSelectedContainers(treeView);
            if (isSelected)
            {
                // The Contains check keeps each container in the list at most once.
                if (!containers.Contains(tvi)) containers.Add(tvi);
            }
            else
            {
                containers.Remove(tvi);
            }
        }

        public static void MakeSingleSelection(this TreeView treeView, TreeViewItem tvi)
        {
            // The active item is not cleared. With a null item the selection ends empty and the
            // previous active item stays.
            treeView.ClearSelection();
            if (tvi == null) return;
            tvi.SetIsSelected(true);
            SetActiveItem(treeView, tvi);
        }

        /// <summary>
        /// The data items (headers) of the selected tree items.
        /// </summary>
        public static IList GetSelectedItems(this TreeView treeView)
        {
            ArrayList items = new ArrayList();
            foreach (TreeViewItem tvi in GetSelectedContainers(treeView))
            {
                items.Add(GetTVIHeader(tvi));
            }
            return items;
        }

        public static void ClearSelection(this TreeView treeView)
        {
            List<TreeViewItem> containers = GetSelectedContainers(treeView);
            foreach (TreeViewItem tvi in containers)
            {
                // The flag is set directly because SetIsSelected(false) would remove items from
                // the list being enumerated here, and that throws.
                tvi.SetValue(IsItemSelectedProperty, false);
            }
            containers.Clear();
        }

        private static List<TreeViewItem> GetSelectedContainers(TreeView treeView)
        {
            List<TreeViewItem> containers = (List<TreeViewItem>)treeView.GetValue(SelectedContainersProperty);
            if (containers == null)
            {
                containers = new List<TreeViewItem>();
                treeView.SetValue(SelectedContainersProperty, containers);
            }
            return containers;
        }

        private static void SetActiveItem(TreeView treeView, TreeViewItem tvi)
        {
            // Choosing the active item again raises no callback.
            if (ReferenceEquals(GetActiveItem(treeView), tvi)) return;
            treeView.SetValue(ActiveItemProperty, tvi);
            ActiveItemChangedCallback callback = (ActiveItemChangedCallback)treeView.GetValue(ActiveItemChangedProperty);
            if (callback != null) callback(tvi);
        }

        private static TreeView GetTreeView(TreeViewItem tvi)
        {
            ItemsControl parent = ItemsControl.ItemsControlFromItemContainer(tvi);
            while (parent != null && !(parent is TreeView))
            {
                parent = ItemsControl.ItemsControlFromItemContainer(parent);
            }
            return parent as TreeView;
        }

        private static void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView treeView = (TreeView)sender;
            if (!(bool)treeView.GetValue(CommitSelectionProperty)) return;
            TreeViewItem tvi = null;
            foreach (TreeViewItem container in GetExpandedTreeViewItems(treeView))
            {
                // Header and NewValue are typed as object, so this compares references. An equal
                // but distinct data item does not match.
                if (container.Header == e.NewValue)
                {
                    tvi = container;
                    break;
                }
            }
            if (tvi == null) return;
            // With Ctrl the item is toggled and made active while the rest stay selected. Without
            // Ctrl it becomes the only selected item.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                tvi.SetIsSelected(!(bool)tvi.GetValue(IsItemSelectedProperty));
                SetActiveItem(treeView, tvi);
            }
            else
            {
                treeView.MakeSingleSelection(tvi);
            }
        }
    }
}
