namespace VisioTask
{
	using System;
	using System.Windows.Controls;
	using System.Windows;
	using System.Collections.Specialized;

	/// <summary>
	/// Tree item whose overrides forward to the base and pass any exception to ExceptionHandler
	/// instead of letting it propagate.
	/// </summary>
	public class ExtendedTreeViewItem : System.Windows.Controls.TreeViewItem
	{
        #region Eventoverrides

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            try
            {
                base.OnItemsChanged(e);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "OnItemsChanged", true);
            }
        }

        /// <summary>
        /// Child containers are also ExtendedTreeViewItem, so nested levels get the same handling.
        /// Null is returned only after a handled failure.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            try
            {
                return new ExtendedTreeViewItem();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GetContainerForItemOverride", true);
            }
            return null;
        }

        /// <summary>
        /// Items that are already ExtendedTreeViewItem are shown as their own container.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(Object item)
        {
            try
            {
                return (item is ExtendedTreeViewItem);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "IsItemItsOwnContainerOverride", true);
            }
            return false;
        }

		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
            try
            {
                base.PrepareContainerForItemOverride(element, item);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "PrepareContainerForItemOverride", true);
            }
        }

		protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
		{
            try
            {
                base.OnIsKeyboardFocusWithinChanged(e);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "OnIsKeyboardFocusWithinChanged", true);
            }
        }
        #endregion
	}
}
