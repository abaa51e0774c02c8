using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using DataProviders;
using System.Collections.Specialized;


namespace VisioTask
{
    /// <summary>
    /// TreeView whose overrides route exceptions to ExceptionHandler instead of letting them
    /// propagate. It generates ExtendedTreeViewItem containers.
    /// </summary>
    public class ExtendedTreeView : TreeView
    {
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            try
            {
                base.OnItemsChanged(e);
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, "OnItemsChanged", true); }
        }
        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                base.OnSelectedItemChanged(e);
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, "OnSelectedItemChanged", true); }
        }
        protected override void PrepareContainerForItemOverride(DependencyObject element, Object item)
        {
            try
            {
                base.PrepareContainerForItemOverride(element, item);
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, "PrepareContainerForItemOverride", true); }
        }
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            try
            {
                base.OnIsKeyboardFocusWithinChanged(e);
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, "OnIsKeyboardFocusWithinChanged", true); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            try
            {
                return new ExtendedTreeViewItem();
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, "GetContainerForItemOverride", true); }
            // Returns null if creating the container failed.
            return null;
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already ExtendedTreeViewItem are used directly. Any other item gets a
            // generated container.
            return (item is ExtendedTreeViewItem);
        }
        
	}
}
