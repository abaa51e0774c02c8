using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataProviders.Enums;
using DataViewModels;
using DataViewModels.EventArguments;
using Helpers;

namespace VisioTask.Controls
{
    /// <summary>
    /// The mail list of one task beside the preview of the chosen mail. It shows the chosen mail in
    /// the preview and holds the commands on the selected mails: read/unread (Ctrl+Q), delete to the
    /// recycle bin (Del), open in Outlook, expand or collapse all groups, show or hide the preview.
    /// </summary>
    public partial class MailGroupsManagerControl : UserControl, INotifyPropertyChanged, IDisposable
    {
        public static RoutedUICommand ChangeReadStatusCommand = new RoutedUICommand();
        public static RoutedUICommand DeleteMailsCommand = new RoutedUICommand();
        public static RoutedUICommand ExpandCollapseGroupsCommand = new RoutedUICommand();
        public static RoutedUICommand OpenMailCommand = new RoutedUICommand();
        public static RoutedUICommand ShowHidePreviewCommand = new RoutedUICommand();

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raised after the preview was shown or hidden by the user; WidthChange is the width it
        /// took or gave back.
        /// </summary>
        public event EventHandler<SizeChangedArgs> ControlSizeChangedEvent;

        /// <summary>
        /// Raised before the preview is shown or hidden by the user.
        /// </summary>
        public event EventHandler<SizeChangedArgs> PreviewControlSizeChangedEvent;

        /// <summary>
        /// Raised with a window this control opens, so that the host can own it.
        /// </summary>
        public event EventHandler<ShowDialogWindowEventArg> ShowWindowEvent;

        private AreaCtrl _areaCtrl;
        private double _mailListWidth;
        private double _previewWidth;
        private bool _isToolTipsEnabled = true;

        public AreaCtrl AreaCtrl
        {
            get { return _areaCtrl; }
        }

        public bool IsToolTipsEnabled
        {
            get { return _isToolTipsEnabled; }
            set
            {
                _isToolTipsEnabled = value;
                MailGroupsListCnt.SetTooltipsEnable(value);
                MailViewContr.IsToolTipsEnabled = value;
                OnPropertyChanged(nameof(IsToolTipsEnabled));
            }
        }

        /// <summary>
        /// Shows or hides the preview. While it is hidden the mail list takes the whole width.
        /// </summary>
        public bool MailViewCntrVisible
        {
            get { return MailViewContr.Visibility == Visibility.Visible; }
            set
            {
                if (value == MailViewCntrVisible) return;
                if (value)
                {
                    MailViewContr.Visibility = Visibility.Visible;
                    MailViewSplitter.Visibility = Visibility.Visible;
                    MailGrListCntrColum.Width = new GridLength(_mailListWidth > 0 ? _mailListWidth : 400);
                    MailViewCntrColum.Width = new GridLength(1, GridUnitType.Star);
                    MailViewContr.ShowWebBr();
                    PreviewButton.Content = ">";
                }
                else
                {
                    _mailListWidth = MailGrListCntrColum.ActualWidth;
                    _previewWidth = MailViewContr.ActualWidth + MailViewSplitter.ActualWidth;
                    MailViewContr.HideWebBr();
                    MailViewContr.Visibility = Visibility.Collapsed;
                    MailViewSplitter.Visibility = Visibility.Collapsed;
                    MailGrListCntrColum.Width = new GridLength(1, GridUnitType.Star);
                    MailViewCntrColum.Width = new GridLength(0);
                    PreviewButton.Content = "<";
                }
            }
        }

        public MailGroupsManagerControl()
        {
            InitializeComponent();
        }

        public void SetAreaControl(AreaCtrl areaCtrl, bool showOnlyUnread, TrackingCondition trackingStatus)
        {
            _areaCtrl = areaCtrl;
            MailViewContr.Clear();
            MailGroupsListCnt.SetAreaControl(areaCtrl, showOnlyUnread, trackingStatus);
        }

        public void Dispose()
        {
            MailGroupsListCnt.MailSelectedEvent -= MailGroupsListCnt_OnMailSelectedEvent;
            MailGroupsListCnt.Dispose();
            MailViewContr.Dispose();
        }

        public void ShowWindow(Window window)
        {
            EventHandler<ShowDialogWindowEventArg> handler = ShowWindowEvent;
            if (handler != null) handler(this, new ShowDialogWindowEventArg(window));
        }

        private void MailGroupsListCnt_OnMailSelectedEvent(object sender, MailSelectedEventArgs e)
        {
            try
            {
                if (_areaCtrl == null || e.MailViewModel == null) return;
                MailData mailData = _areaCtrl.areaInfo.mailDataList.FirstOrDefault(mail => mail.mailGuid == e.MailViewModel.Guid);
                if (mailData == null)
                {
                    MailViewContr.Clear();
                    return;
                }
                MailViewContr.ShowMail(mailData, _areaCtrl);
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }

        private void ChangeReadStatusCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MailGroupsListCnt.ChangeSelectedItemsReadStatus();
        }

        private void DeleteMailsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MailGroupsListCnt.DeleteSelectedMails();
            MailViewContr.Clear();
        }

        private void ExpandCollapseGroupsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MailGroupsListCnt.ChangeMilGrExpandedPr();
        }

        private void OpenMailCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MailViewModel mail = MailGroupsListCnt.GetSelectedMailViewModel();
            if (mail != null)
            {
                MailGroupsListCnt.OpenMailInoutlook(mail);
            }
        }

        private void ShowHidePreviewCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ChangePreviewVisibility();
        }

        private void PreviewButton_OnClick(object sender, RoutedEventArgs e)
        {
            ChangePreviewVisibility();
        }

        /// <summary>
        /// The host window grows by the width the preview takes and shrinks by the width it gives
        /// back, so the mail list keeps its width.
        /// </summary>
        private void ChangePreviewVisibility()
        {
            try
            {
                bool show = !MailViewCntrVisible;
                SizeChangedState state = show ? SizeChangedState.Expanded : SizeChangedState.Collapsed;
                double previewWidth = show
                    ? (_previewWidth > 0 ? _previewWidth : MailGrListCntrColum.ActualWidth)
                    : MailViewContr.ActualWidth + MailViewSplitter.ActualWidth;

                EventHandler<SizeChangedArgs> previewHandler = PreviewControlSizeChangedEvent;
                if (previewHandler != null) previewHandler(this, new SizeChangedArgs(show ? previewWidth : -previewWidth, state));

                MailViewCntrVisible = show;

                EventHandler<SizeChangedArgs> handler = ControlSizeChangedEvent;
                if (handler != null) handler(this, new SizeChangedArgs(show ? previewWidth : -previewWidth, state));
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }
    }
}
