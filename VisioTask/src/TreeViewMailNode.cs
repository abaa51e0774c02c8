using System;
using System.ComponentModel;
using System.Windows;

namespace VisioTask
{
    /// <summary>
    /// One node of the tree mail list (MailListForm): a task (data is its AreaCtrl), a mail group
    /// (MailGroupData) or a mail (MailData). The mails of a group are its items.
    /// </summary>
    public class TreeViewMailNode : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so the null check and the call use the same delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _from = "";
        private string _subject = "";
        private string _decoratedHeader = "";
        private bool _unread;
        private int _mailStatus;
        private int _mailTrackingStatus;
        private bool _isExpanded;
        private bool _isRealSelected;
        private bool _isSelected;
        private Thickness _levelMargin;
        private Thickness _imagesMargin;

        public TreeViewMailNode()
        {
            // items is never null: it is set here and its setter is private.
            items = new SortableObservableCollection<TreeViewMailNode>();
            body = "";
            sortAddress = "";
            areaGuid = "";
        }

        /// <summary>
        /// The runtime type depends on the node kind: AreaCtrl, MailGroupData or MailData.
        /// </summary>
        public object data { get; set; }
        public TreeViewMailNode parentNode { get; set; }
        public SortableObservableCollection<TreeViewMailNode> items { get; private set; }
        public string body { get; set; }
        public string sortAddress { get; set; }
        public string areaGuid { get; set; }
        public bool isGroup { get; set; }
        public bool isGroupedData { get; set; }
        public bool isArea { get; set; }
        public DateTime receivedTime { get; set; }
        public int groupOrder { get; set; }

        public string from
        {
            get { return _from; }
            set { _from = value; OnPropertyChanged("from"); }
        }

        public string subject
        {
            get { return _subject; }
            set { _subject = value; OnPropertyChanged("subject"); }
        }

        public string decoratedHeader
        {
            get { return _decoratedHeader; }
            set { _decoratedHeader = value; OnPropertyChanged("decoratedHeader"); }
        }

        public bool unread
        {
            get { return _unread; }
            set { _unread = value; OnPropertyChanged("unread"); }
        }

        public int mailStatus
        {
            get { return _mailStatus; }
            set { _mailStatus = value; OnPropertyChanged("mailStatus"); }
        }

        public int mailTrackingStatus
        {
            get { return _mailTrackingStatus; }
            set { _mailTrackingStatus = value; OnPropertyChanged("mailTrackingStatus"); }
        }

        public bool isExpanded
        {
            get { return _isExpanded; }
            set
            {
                // Unlike the other setters, setting the value it already has raises no
                // PropertyChanged.
                if (_isExpanded == value) return;
                _isExpanded = value;
                OnPropertyChanged("isExpanded");
            }
        }

        /// <summary>
        /// The node the list shows as chosen, also while its tree item is not generated yet.
        /// </summary>
        public bool IsRealSelected
        {
            get { return _isRealSelected; }
            set { _isRealSelected = value; OnPropertyChanged("IsRealSelected"); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public Thickness levelMargin
        {
            get { return _levelMargin; }
            set { _levelMargin = value; OnPropertyChanged("levelMargin"); }
        }

        public Thickness imagesMargin
        {
            get { return _imagesMargin; }
            set { _imagesMargin = value; OnPropertyChanged("imagesMargin"); }
        }

        /// <summary>
        /// True when one of the node's items is unread.
        /// </summary>
        public bool IfOneUnreadExist()
        {
            // Only direct items are checked, not deeper levels. A node with no items gives false.
            foreach (TreeViewMailNode node in items)
            {
                if (node.unread)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A group is unread while one of its mails is; the group's MailGroupData follows.
        /// </summary>
        public void CalculateUnreadStatus()
        {
            bool anyUnread = IfOneUnreadExist();
            unread = anyUnread;
            // For task and mail nodes data is not MailGroupData, so only the node's own flag
            // changes.
            MailGroupData mailGroupData = data as MailGroupData;
            if (mailGroupData != null)
            {
                mailGroupData.unread = anyUnread;
            }
        }
    }
}
