using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DataProvaiders.Helpers;
using DataProviders.Enums;
using DataViewModels.EventArguments;

namespace VisioTask.Controls
{
    /// <summary>
    /// Sort selector of the mail list: date or subject sort the email groups, sender sorts the flat
    /// list of emails. Clicking the chosen field again turns the sort direction round.
    /// </summary>
    public partial class SortingFieldSelectorControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event EventHandler<SortingFieldChangeEventArgs> SortingFieldChangeEvent;

        protected virtual void OnSortingFieldChangeEvent()
        {
            EventHandler<SortingFieldChangeEventArgs> handler = SortingFieldChangeEvent;
            if (handler == null) return;
            // SetSortingField never keeps both fields, so at most one of the two arguments is
            // non-null. Both take the same sort order.
            MailGroupOrderByField mailGroupOrderByField = _mailGroupOrderByField.HasValue
                ? new MailGroupOrderByField(_mailGroupOrderByField.Value, _sortingOrder) : null;
            MailOrderByField mailOrderByField = _mailOrderByField.HasValue
                ? new MailOrderByField(_mailOrderByField.Value, _sortingOrder) : null;
            handler(this, new SortingFieldChangeEventArgs(mailGroupOrderByField, mailOrderByField));
        }

        // The group list starts with the newest groups first.
        private MailGroupOrderByFields? _mailGroupOrderByField = MailGroupOrderByFields.modifyDate;
        private MailsOrderByFields? _mailOrderByField;
        private SortingOrder _sortingOrder = SortingOrder.Descending;

        private bool _isToolTipsEnabled = true;

        public bool IsToolTipsEnabled
        {
            get { return _isToolTipsEnabled; }
            set
            {
                if (_isToolTipsEnabled == value) return;
                _isToolTipsEnabled = value;
                OnPropertyChanged(nameof(IsToolTipsEnabled));
            }
        }

        public SortingFieldSelectorControl()
        {
            InitializeComponent();
            // Shows the default sort without raising SortingFieldChangeEvent.
            ShowSortingField();
        }

        /// <summary>
        /// When both fields are given, the group field is used.
        /// </summary>
        public void SetSortingField(MailGroupOrderByFields? mailGroupOrderByField, MailsOrderByFields? mailOrderByField, SortingOrder sortingOrder)
        {
            _mailGroupOrderByField = mailGroupOrderByField;
            // The group field wins, so sender sorting is kept only when no group field is given.
            _mailOrderByField = mailGroupOrderByField.HasValue ? null : mailOrderByField;
            _sortingOrder = sortingOrder;
            ShowSortingField();
            OnSortingFieldChangeEvent();
        }

        public void GetSortingField(out MailGroupOrderByFields? mailGroupOrderByField, out MailsOrderByFields? mailOrderByField, out SortingOrder sortingOrder)
        {
            mailGroupOrderByField = _mailGroupOrderByField;
            mailOrderByField = _mailOrderByField;
            sortingOrder = _sortingOrder;
        }

        private void ShowSortingField()
        {
            DateRb.IsChecked = _mailGroupOrderByField == MailGroupOrderByFields.modifyDate;
            SubjectRb.IsChecked = _mailGroupOrderByField == MailGroupOrderByFields.subject;
            // Sender is checked whenever a mail field is set, since sender is the only mail field
            // this control offers.
            SenderRb.IsChecked = _mailOrderByField.HasValue;
            // Shows an up arrow for ascending and a down arrow for descending.
            SortingOrderTextBl.Text = _sortingOrder == SortingOrder.Ascending ? "\u25B2" : "\u25BC";
        }

        private void SortingFieldRb_OnClick(object sender, RoutedEventArgs e)
        {
            MailGroupOrderByFields? mailGroupOrderByField = null;
            MailsOrderByFields? mailOrderByField = null;
            if (sender == DateRb)
            {
                mailGroupOrderByField = MailGroupOrderByFields.modifyDate;
            }
            else if (sender == SubjectRb)
            {
                mailGroupOrderByField = MailGroupOrderByFields.subject;
            }
            else
            {
                mailOrderByField = MailsOrderByFields.sender;
            }

            SortingOrder sortingOrder = _sortingOrder;
            // Clicking the field already chosen turns the direction round; choosing a new field
            // keeps the current direction.
            if (mailGroupOrderByField == _mailGroupOrderByField && mailOrderByField == _mailOrderByField)
            {
                sortingOrder = _sortingOrder == SortingOrder.Ascending ? SortingOrder.Descending : SortingOrder.Ascending;
            }
            SetSortingField(mailGroupOrderByField, mailOrderByField, sortingOrder);
        }
    }
}
