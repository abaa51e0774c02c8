using System.Collections;
using System.Collections.Generic;

using System.Windows.Controls;



namespace VisioTask
{
    public static class TreeViewExtensions
    {

        /// <summary>
        /// Returns true when some item was selected. The search walks the whole tree.
        /// </summary>
        public static bool SetSelectedItem(this TreeView treeView, object item)
        {
            return SetSelected(treeView, item);
        }

        private static bool SetSelected(ItemsControl parent, object child)
        {
            if (parent == null || child == null)
                return false;
            TreeViewItem childItemContainer = null;
            IEnumerable<TreeViewItem> visibleItems = TreeViewSelectionExtensions.GetExpandedTreeViewItems(parent);


            // A TreeViewItem is matched by header among the expanded items. With duplicate
            // headers, the first match wins.
            if (child is TreeViewItem)
            {
                // Поиск видимых элементов по элементу
                var childHeader = TreeViewSelectionExtensions.GetTVIHeader(child as TreeViewItem);
                foreach (var titem in visibleItems)
                    if (titem != null && TreeViewSelectionExtensions.GetTVIHeader(titem) == childHeader)
                    { childItemContainer = titem; break; }
            }
            else
            {
                // поиск элементов по данным
                childItemContainer = parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
            }

            if (childItemContainer != null)
            {
                childItemContainer.Focus();
                // The assignment evaluates to true, so a found container always returns true.
                return childItemContainer.IsSelected = true;
            }
            // спросить у детей
            foreach (var citem in parent.Items)
            {
                // Depth first. Children without a generated container give null, and the null
                // check above turns them into false.
                ItemsControl childItemsControl = parent.ItemContainerGenerator.ContainerFromItem(citem) as ItemsControl;

                if (SetSelected(childItemsControl, child))
                    return true;
            }
            return false;
        }



    }
}
