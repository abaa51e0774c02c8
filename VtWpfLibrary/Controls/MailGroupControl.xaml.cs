using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DataViewModels;
using DataViewModels.EventArguments;

namespace VtWpfLibrary.Controls
{
    /// <summary>
    /// One mail group of the group list (DataContext: its MailGroupViewModel): the group's last
    /// sender, date and subject, and, while the group is expanded, its mails. The mail template
    /// comes from the resources of the list that holds the group.
    /// </summary>
    public partial class MailGroupControl : UserControl
    {
        /// <summary>
        /// Raised when the pointer leaves one of the group's mails, so that the list can start a drag.
        /// </summary>
        public event MouseEventHandler MouseLeaveMailItemEvent;

        /// <summary>
        /// Raised when a mail of the group is selected. Source is the list item that holds the group.
        /// </summary>
        public event EventHandler<MailSelectedEventArgs> MailSelectedEvent;

        public MailGroupControl()
        {
            InitializeComponent();
        }

        private void ExpandBead_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MailGroupViewModel mailGroup = DataContext as MailGroupViewModel;
            if (mailGroup == null || e.ClickCount != 2)
            {
                return;
            }
            if (mailGroup.MailsListIsExpanded)
            {
                mailGroup.RemoveFocusFromMailList();
            }
            mailGroup.MailsListIsExpanded = !mailGroup.MailsListIsExpanded;
            e.Handled = true;
        }

        private void MailItem_OnMouseLeave(object sender, MouseEventArgs e)
        {
            MouseEventHandler handler = MouseLeaveMailItemEvent;
            if (handler != null) handler(sender, e);
        }

        private void MailsListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MailGroupViewModel mailGroup = DataContext as MailGroupViewModel;
            if (mailGroup == null)
            {
                return;
            }
            foreach (MailViewModel mail in e.RemovedItems)
            {
                mailGroup.SelectedMails.Remove(mail);
            }
            foreach (MailViewModel mail in e.AddedItems)
            {
                mailGroup.SelectedMails.Add(mail);
            }

            MailViewModel selectedMail = MailsListBox.SelectedItem as MailViewModel;
            EventHandler<MailSelectedEventArgs> handler = MailSelectedEvent;
            if (selectedMail == null || e.AddedItems.Count == 0 || handler == null)
            {
                return;
            }
            handler(this, new MailSelectedEventArgs(selectedMail) { Source = GetListItemData() });
        }

        /// <summary>
        /// The group's mail list shows all its mails, so the wheel scrolls the list of groups.
        /// </summary>
        private void MailsListBox_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            MouseWheelEventArgs wheelArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            wheelArgs.RoutedEvent = UIElement.MouseWheelEvent;
            wheelArgs.Source = this;
            RaiseEvent(wheelArgs);
        }

        /// <summary>
        /// The data of the list item that holds this control, or null.
        /// </summary>
        private object GetListItemData()
        {
            DependencyObject parent = VisualTreeHelper.GetParent(this);
            while (parent != null && !(parent is ListBoxItem))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent == null ? null : ((ListBoxItem)parent).DataContext;
        }
    }
}
