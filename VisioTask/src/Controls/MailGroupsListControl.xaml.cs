using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataProviders.Enums;
using DataProvaiders.Helpers;
using DataProviders.Interfaces;
using DataProviders.Models;
using DataViewModels;
using DataViewModels.EventArguments;
using DataViewModels.VirtualizList;
using Helpers;
using VtWpfLibrary.DragListView;
using System.Threading;
using NLog;

namespace VisioTask.Controls
{
    /// <summary>
    /// Interaction logic for MailGroupsListControl.xaml
    /// </summary>
    public partial class MailGroupsListControl : INotifyPropertyChanged, IDisposable
    {
     
        #region Fields

        /// <summary>
        /// Number of 1 ms sleeps the selection worker makes before it reports a mail. The wait is
        /// at least about 200 ms, and it can be longer because each Thread.Sleep(1) depends on the
        /// system timer resolution.
        /// </summary>
        private const int TimeBeforeShowMailBody = 200;

        #endregion
        #region Properties
        private readonly Logger _logger = LogManager.GetLogger(
            "VisioTask.Controls.MailGroupsListControl");


        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
       

        private AreaCtrl _areaCtrl;

        public AreaCtrl AreaCtrl
        {
            get { return _areaCtrl; }
        }

        private MailsViewModel _mailsViewModel;

        public MailsViewModel MailsViewModel
        {
            get { return _mailsViewModel; }
            set
            {
                _mailsViewModel = value;

                OnPropertyChanged(nameof(MailsViewModel));
            }
        }

        private MailGroupsViewModel _mailGroupsViewModel;

        public MailGroupsViewModel MailGroupsViewModel
        {
            get { return _mailGroupsViewModel; }
            set
            {
                _mailGroupsViewModel = value;

                OnPropertyChanged(nameof(MailGroupsViewModel));
            }
        }

        private readonly BackgroundWorker _selectMailBackGrWorker;
        private SynchronizationContext _synchronizationContext;
        private MailViewModel _selectedMail;
        /// <summary>
        /// Detaches and disposes only the selection worker.
        /// </summary>
        public void Dispose()
        {
            if (_selectMailBackGrWorker != null)
            {
                _selectMailBackGrWorker.DoWork -= SelectMailBackGrWorker_DoWork;
                _selectMailBackGrWorker.RunWorkerCompleted -= SelectMailBackGrWorker_RunWorkerCompleted;
                _selectMailBackGrWorker.Dispose();
            }
        }
        public event EventHandler<MailSelectedEventArgs> MailSelectedEvent;

        protected virtual void OnMailSelectedEvent(MailSelectedEventArgs e)
        {
            EventHandler<MailSelectedEventArgs> handler = MailSelectedEvent;
            if (handler != null) handler(this, e);
        }

        public event EventHandler MailsReadStatusChangedEvent;

        protected virtual void OnMailsReadStatusChangedEvent()
        {
            EventHandler handler = MailsReadStatusChangedEvent;
            if (handler != null) handler(this, EventArgs.Empty);
        }
        public event EventHandler MailGroupsRefreshedEvent;

        protected virtual void OnMailGroupsRefreshedEvent()
        {
            EventHandler handler = MailGroupsRefreshedEvent;
            if (handler != null) handler(this, EventArgs.Empty);
        }
        /// <summary>
        /// Runs on a pool thread and only waits. It touches no controls. A cancel request ends the
        /// wait early so that RunWorkerCompleted can restart the wait for the newest selection.
        /// </summary>
        private void SelectMailBackGrWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            MailViewModel arg = e.Argument as MailViewModel;
            if (worker == null || arg == null)
            {
                return;
            }

            // Таймер, который ожидает заданное время, а потом дает сигнал 
            // что можно делать вызов, если его не прервет мучительная 
            // активность пользователя.
            for (int i = 0; i < TimeBeforeShowMailBody; i++)
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }
                // The cancel flag is checked before every sleep, so a new selection is answered
                // within about one sleep step instead of after the full wait.
                Thread.Sleep(1);
            }
           

            e.Result = arg;
        }
        /// <summary>
        /// Runs on the UI thread because the worker is started from it. e.Result is read only when
        /// the run was not cancelled, since RunWorkerCompletedEventArgs.Result throws when
        /// Cancelled is true.
        /// </summary>
        private void SelectMailBackGrWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            
            if (e.Error != null)
            {
                Log.WriteError(e.Error.ToString(), true);
                return;
            }

            if (!e.Cancelled)
            {
                MailViewModel arg = e.Result as MailViewModel;
                if (arg == null)
                {
                    return;
                }
                OnMailSelectedEvent(new MailSelectedEventArgs(arg));
            }
            else if (e.Cancelled && _selectedMail != null)
            {
                // A cancelled wait restarts with whatever _selectedMail holds now. After many
                // quick selection changes, only the last mail is raised, and only once.
                _selectMailBackGrWorker.RunWorkerAsync(_selectedMail);
            }

        }
        /// <summary>
        /// Debounces the mail preview. Reselecting the mail with the same Guid does nothing, so
        /// MailSelectedEvent is not raised twice for one mail.
        /// </summary>
        private void SelectNewMailHandler(MailViewModel mailViewModel)
        {
            if (mailViewModel == null || _selectMailBackGrWorker == null)
            {
                return;
            }
            if (_selectedMail != null && _selectedMail.Guid == mailViewModel.Guid)
            {
                return;
            }
                _selectedMail = mailViewModel;
            // RunWorkerAsync throws while the worker is busy. In that case the run is cancelled,
            // and the completed handler restarts it with the new _selectedMail.
            if (_selectMailBackGrWorker.IsBusy)
            {
                _selectMailBackGrWorker.CancelAsync();
            }
            else
            {
                _selectMailBackGrWorker.RunWorkerAsync(_selectedMail);
            }
        }
        private bool _isToolTipsEnabled=true;

        public bool IsToolTipsEnabled
        {
            get { return _isToolTipsEnabled; }
            set
            {
                // Setting the same value raises no PropertyChanged.
                if (_isToolTipsEnabled == value)
                {
                    return;
                }
                _isToolTipsEnabled = value;
                OnPropertyChanged(nameof(IsToolTipsEnabled)); 
            }
        }

        #endregion

        #region Constructors

        
        public MailGroupsListControl()
        {
            InitializeComponent();
            _selectMailBackGrWorker  = new BackgroundWorker();
            _selectMailBackGrWorker.WorkerSupportsCancellation = true;
            _selectMailBackGrWorker.DoWork += SelectMailBackGrWorker_DoWork;
            _selectMailBackGrWorker.RunWorkerCompleted += SelectMailBackGrWorker_RunWorkerCompleted;

            AllTrackingRb.ToolTip = "Slide me to blue position to see all emails.";
            OnlyTrackingTrackingRb.ToolTip = "Slide me to yellow position to see all emails with follow up.";
            OverdueTrackingRb.ToolTip = "Slide me to red position to see emails with expired follow up time.";
        }

        /// <summary>
        /// The sorting selector keeps its own tooltip flag, so it is set separately. The radio
        /// buttons follow IsToolTipsEnabled through their binding.
        /// </summary>
        public void SetTooltipsEnable(bool isToolTipsEnable)
        {
            IsToolTipsEnabled = isToolTipsEnable;
            SelectSortingFieldCntr.IsToolTipsEnabled = isToolTipsEnable;
        }



        #endregion

        #region PublicMethods

        /// <summary>
        /// Switches the panel to another area. The old area's data event is detached first so that
        /// only the current area triggers RefreshItems.
        /// </summary>
        public void SetAreaControl(AreaCtrl areaCntr, bool showOunlyUnread = false, TrackingCondition trackingStatus = TrackingCondition.All)
        {
            try
            {
                if (_areaCtrl != null)
                {
                    _areaCtrl.MailsDataChangedEvent -= AreaCntrOnMailsDataChangedEvent;
                }
                // The radio buttons are set before the new view models exist. Their Checked
                // handlers then act on the previous view models, or on none on the first call, and
                // they check for null. A handler runs only if the button's state actually changes.
                if (showOunlyUnread)
                {
                    ShowUnreadMailsRb.IsChecked = true;
                }
                else
                {
                    ShowAnyMailsRb.IsChecked = true;
                }
                // Tracking values other than these three leave the tracking radio buttons as they
                // were.
                switch (trackingStatus)
                {
                    case TrackingCondition.All:
                        AllTrackingRb.IsChecked = true;
                        break;
                    case TrackingCondition.OnlyTracking:
                        OnlyTrackingTrackingRb.IsChecked = true;
                        break;
                    case TrackingCondition.OnlyThoseRequiringOntrol:
                        OverdueTrackingRb.IsChecked = true;
                        break;
                }
                
                
                _areaCtrl = areaCntr;
                _areaCtrl.MailsDataChangedEvent += AreaCntrOnMailsDataChangedEvent;
                // Captured on the calling (UI) thread. OnEndDragDataItem later uses it to run
                // RefreshItems on that thread.
                _synchronizationContext = SynchronizationContext.Current;
                // The read filter is taken from the radio button set just above, so both view
                // models start with the same filter the buttons show.
                MailGroupsViewModel = new MailGroupsViewModel(
                    ShowUnreadMailsRb.IsChecked == true, _areaCtrl.areaInfo.areaGuid, trackingStatus);


                MailGroupsViewModel.TrackingPropertyChanged += MailGroupControl_OnTrackingPropertyChanged;

                MailGroupsList.PreviewKeyDown += MailGroupsViewModel.PreviewListKeyPressedHandler;
                MailGroupsList.SelectionChanged += MailGroupsViewModel.SelectionChangedHandler;


                    MailsViewModel = new MailsViewModel(
                    ShowUnreadMailsRb.IsChecked == true,
                    _areaCtrl.areaInfo.areaGuid,
                    trackingStatus);
                MailsViewModel.TrackingPropertyChanged += MailGroupControl_OnTrackingPropertyChanged;

            }
            catch (Exception ex)
            { 
                Log.WriteError(ex.ToString(), true);
            }
        }


        /// <summary>
        /// Меняет перечень групп писем так, чтобы он соответствовал тому что в памяти.
        /// </summary>
        public void RefreshItems(bool saveState = false)
        {
            try
            {
                if (MailGroupsViewModel != null)
                    MailGroupsViewModel.RefreshItems(saveState);

                if (MailsViewModel != null)
                    MailsViewModel.RefreshItems();

                OnMailGroupsRefreshedEvent();
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }

        #endregion

        #region EventHandlers


        private void AreaCntrOnMailsDataChangedEvent(object sender, EventArgs eventArguments)
        {
            try
            {
                RefreshItems();
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }





        private void MailGroupsListView_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try 
            {
                _mouseStartPoint = e.GetPosition(null);
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }

        
        private Point _mouseStartPoint;

        /// <summary>
        /// Wired to MouseLeave in the item templates, so a drag starts when the pointer leaves an
        /// item while the left button is held. Both points come from GetPosition(null), so they
        /// share the same root coordinates.
        /// </summary>
        private void ListView_OnMouseMove(object sender, MouseEventArgs e)
        {
            try 
            {
                Point mousePoint = e.GetPosition(null);
                Vector dragVector = _mouseStartPoint - mousePoint;
                // Если нажат ЛЕВЫЙ баттон мыши
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // Если дрэгым компоненту достаточно далеко от точки старта то начинаем дрэгать
                    if (Math.Abs(dragVector.X) > SystemParameters.MinimumHorizontalDragDistance
                        || Math.Abs(dragVector.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        List<object> dragDataList;
                        // The visible list is the active one. Both lists occupy the same grid row,
                        // and only the sort setters switch between them.
                        if (MailGroupsList.Visibility == Visibility.Visible)
                        {
                            dragDataList = GetSelectedObjFromMailGrList();
                        }
                        else
                        {
                            dragDataList = GetSelectedObjFromMailsList();

                        }

                        if (dragDataList == null || dragDataList.Count < 1)
                        {
                            return;
                        }
                    // В этом месте получилось объекты включить в другие необходимые сущности
                    // которые описаны в классе DragDropObject.
                    if (dragDataList.Count == 0)
                    {
                        return;
                    }
                    DragDropObject dragDropObject = new DragDropObject();

                    dragDropObject.source = this;
                    foreach (object dragDropItem in dragDataList)
                    {
                        dragDropObject.dragdropList.Add(dragDropItem);
                    }

                    // Drop targets must ask for the same "mailFormat" string to get the
                    // DragDropObject back.
                    DataObject dataObject = new DataObject("mailFormat", dragDropObject);

                    // DoDragDrop blocks until the drop ends. Open forms are iconized before it,
                    // and MailGroupsListControl_OnQueryContinueDrag restores them once the left
                    // button is released.
                    MainWindow.mainWnd?.DelayedOpenedFormsToIconState();
                    DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Move);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }


        /// <summary>
        /// Возвращает объекты, которые выбраны в списке писем.
        /// </summary>
        List<object> GetSelectedObjFromMailsList()
        {
            System.Collections.IList dragItems = MailsList.SelectedItems;
            List<object> selectedObj = new List<object>();

            var selectedMailGroups = new List<MailGroupData>();
            foreach (object itemDrag in dragItems)
            {
                if (itemDrag is DataWrapper<MailViewModel> mail && mail.Data != null)
                {
                    var mailData =
                        _areaCtrl.areaInfo.mailDataList.FirstOrDefault(t => t.mailGuid == mail.Data.Guid);
                    if (mailData == null) continue;
                    var mailGroupData =
                        _areaCtrl.areaInfo.mailGroups.FirstOrDefault(t => t.mailGroupGuid == mailData.groupGuid);
                    if (mailGroupData == null) continue;
                    if (!selectedMailGroups.Exists(t => t.mailGroupGuid == mailGroupData.mailGroupGuid))
                    {
                        selectedMailGroups.Add(mailGroupData);
                    }
                }
            }

            foreach (var selectedMailGroup in selectedMailGroups)
            {
                selectedObj.Add(selectedMailGroup);
                List<MailData> mails = _areaCtrl.areaInfo.mailDataList
                    .Where(md => md.groupGuid == selectedMailGroup.mailGroupGuid)
                    .Select(md => md).ToList();

                selectedObj.AddRange(mails);
                foreach (var groupMail in mails)
                {
                    List<FileLinkData> fileLinks = _areaCtrl.areaInfo.fileLinkDataList.Where(t => t.fileInfo.entryId == groupMail.EntryId).ToList();
                    // A link already in the list is not added twice. Every link that is added gets
                    // doNotMoveFile cleared, so its file moves with the mail.
                    var withoutLinks = (from fl in fileLinks where selectedObj.IndexOf(fl) < 0 select fl).ToList();
                    selectedObj.AddRange(withoutLinks);

                    foreach(var link in withoutLinks)
                        link.doNotMoveFile = false;
                }

            }

            return selectedObj;
        }

        /// <summary>
        /// Возвращает объекты, которые выбраны в списке имэйл-групп.
        /// </summary>
        List<object> GetSelectedObjFromMailGrList()
     
            {
                System.Collections.IList dragItems = MailGroupsList.SelectedItems;

                List<object> selectedObj = new List<object>();

                foreach (object itemDrag in dragItems)
                {
                DataWrapper<MailGroupViewModel> mailGroupWrap = itemDrag as DataWrapper<MailGroupViewModel>;
                if (mailGroupWrap != null && mailGroupWrap.Data is MailGroupViewModel)
                {
                    var mailGroupView = mailGroupWrap.Data;
                    var mailGroup =
                        _areaCtrl.areaInfo.mailGroups.FirstOrDefault(t => t.mailGroupGuid == mailGroupView.Guid);

                    if (mailGroup != null)
                    {
                        selectedObj.Add(mailGroup);

                        List<MailData> mails = _areaCtrl.areaInfo.mailDataList.Where(mail => mail.groupGuid == mailGroup.mailGroupGuid).Select(mail => mail).ToList();
                        selectedObj.AddRange(mails);

                        foreach (var groupMail in mails)
                        {
                            List<FileLinkData> fileLinks = _areaCtrl.areaInfo.fileLinkDataList.Where(t => t.fileInfo.entryId == groupMail.EntryId).ToList();
                            var withoutLinks = (from fl in fileLinks where selectedObj.IndexOf(fl) < 0 select fl).ToList();
                            selectedObj.AddRange(withoutLinks);

                            foreach (var link in withoutLinks)
                                link.doNotMoveFile = false;
                        }
                    }
                }
            }

            return selectedObj;
            }

        /// <summary>
        /// Вызывается когда окончилось перетаскивание айтем из списка писем в список писем или групп писем
        /// </summary>
        public void OnEndDragDataItem(List<object> dragDataList)
        {
            try
            {
                // _synchronizationContext is captured in SetAreaControl right after _areaCtrl is
                // set, so this check also guards the Send below.
                if (_areaCtrl == null)
                {
                    return;
                }

                _areaCtrl.ClearNewMessageCount();

                SimpleDelegate del = () => { _areaCtrl.OnEndDragDataItem(dragDataList); };
                MainWindow.mainWnd.Dispatcher.Invoke(del);

                _synchronizationContext.Send(b =>
                {
                    // В этом месте в делегат не передается никакая интересная информация.
                    // Она и не нужна так как функция выполняется в том же потоке что и вызывающая
                    // RefreshItems, в этом потоке можно обращаться к элементам управления
                    // и еще здесь можно было бы получить переменную перейденную в RefreshItems
                    // но здесь не нужна ни информация переданная из функции OnEndDragDataItem
                    // ни из RefreshItems.
                    RefreshItems();
                }, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, nameof(OnEndDragDataItem), true);
            }
        }

        #endregion

        /// <summary>
        /// Установить критерий сортировки для списка писем
        /// Перейти на вкладку списка писем
        /// </summary>
        /// <param name="mailOrderByField"></param>
        private void SetMailOrderByField(MailOrderByField mailOrderByField)
        {
            try
            {
                MailsViewModel.SetOrderByField(mailOrderByField);
                MailsList.Visibility = Visibility.Visible;
                MailGroupsList.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }

        /// <summary>
        /// Установить критерий сортировки для списка групп писем
        /// Перейти на вкладку списка групп писем
        /// </summary>
        /// <param name="orderByField"></param>
        private void SetMailGroupsOrderByField(MailGroupOrderByField orderByField)
        {
            try
            {
                if (MailGroupsViewModel != null)
                {
                    MailGroupsViewModel.SetMailGroupsOrderByField(orderByField);
                }
                MailsList.Visibility = Visibility.Collapsed;
                MailGroupsList.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }

        }
        private void ShowAnyMailsRb_OnChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                ReadStatus readStatus = ReadStatus.All;
                if (MailGroupsViewModel != null)
                {
                    MailGroupsViewModel.SetMailsReadStatus(readStatus);
                }
                if (MailsViewModel != null)
                {
                    MailsViewModel.SetMailsReadStatus(readStatus);
                }
                OnMailGroupsRefreshedEvent();
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }

        private void ShowUnreadMailsRb_OnChecked(object sender, RoutedEventArgs e)
        {
            try
            {
                ReadStatus readStatus = ReadStatus.Unread;
                if (MailGroupsViewModel != null)
                {
                    DateTime setTime = DateTime.Now;
                    // Example: a local time of 14:37:45 is cut to 14:37:00, converted to UTC, and
                    // then one second is subtracted, giving 14:36:59 in local terms. Only the
                    // group view model gets this limit.
                    MailGroupsViewModel.ItemsProvider.MailReceivedTimeLimitation = new DateTime(setTime.Year, setTime.Month, setTime.Day, setTime.Hour, setTime.Minute, 0, 0).ToUniversalTime() - new TimeSpan(0, 0, 0, 1);
                    MailGroupsViewModel.SetMailsReadStatus(readStatus);
                }
                if (MailsViewModel != null)
                {
                    MailsViewModel.SetMailsReadStatus(readStatus);
                }
                OnMailGroupsRefreshedEvent();
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }

        }

        private void AllTrackingRb_OnChecked(object sender, RoutedEventArgs e)
        {
            TrackingCondition trackingCond = TrackingCondition.All;
            SetTrackingStatus(trackingCond);
        }

        private void OnlyTrackingTrackingRb_OnChecked(object sender, RoutedEventArgs e)
        {
            TrackingCondition trackingCond = TrackingCondition.OnlyTracking;
            SetTrackingStatus(trackingCond);
        }

        private void OverdueTrackingRb_OnChecked(object sender, RoutedEventArgs e)
        {
            TrackingCondition trackingCond = TrackingCondition.OnlyThoseRequiringOntrol;
            SetTrackingStatus(trackingCond);
        }


        /// <summary>
        /// Any tracking filter other than All forces the read filter to All and checks the "All"
        /// radio button. Checking it runs ShowAnyMailsRb_OnChecked, which applies ReadStatus.All
        /// again and raises MailGroupsRefreshedEvent. For All tracking, null is passed, and the
        /// read radio buttons stay as they are.
        /// </summary>
        private void SetTrackingStatus(TrackingCondition mailTrackingStatus)
        {
            ReadStatus? readStatus;
            if (mailTrackingStatus == TrackingCondition.All)
            {
                readStatus = null;
            }
            else
            {
                readStatus = ReadStatus.All;
            }

            if (MailGroupsViewModel != null)
            {
                MailGroupsViewModel.SetMailStatus(readStatus, mailTrackingStatus);
            }


            if (MailsViewModel != null)
            {
                MailsViewModel.SetMailStatus(readStatus, mailTrackingStatus);
            }

            if (readStatus == ReadStatus.All)
            {
                ShowAnyMailsRb.IsChecked = true;
            }
        }

        /// <summary>
        /// Requires SetAreaControl to have run. Before that MailGroupsViewModel is null.
        /// </summary>
        public TrackingCondition GetTrackingStatus()
        {
            return MailGroupsViewModel.ItemsProvider.MailTrackingStatus;
        }
        /// <summary>
        /// Clicking a mail inside a group first makes that group the list's selected item. That
        /// raises MailGroupsList_OnSelectionChanged, which queues the group's last mail. The call
        /// below then replaces it, and because the worker reports _selectedMail as it is when the
        /// wait ends, the clicked mail is the one shown.
        /// </summary>
        private void MailGroupControl_OnMailSelectedEvent(object sender, MailSelectedEventArgs e)
        {
            if (e.Source != null && MailGroupsList.SelectedItem != e.Source)
            {
                MailGroupsList.SelectedItem = e.Source;
            }
            SelectNewMailHandler(e.MailViewModel);
        }
        
        /// <summary>
        /// Changes that only remove items are ignored, so clearing the selection keeps the current
        /// preview. With several groups selected, the preview follows SelectedItem, the first one
        /// selected.
        /// </summary>
        private void MailGroupsList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count == 0)
                    return;

       
                DataWrapper<MailGroupViewModel> mailGroupWrap = MailGroupsList.SelectedItem as DataWrapper<MailGroupViewModel>;
                if (mailGroupWrap == null || mailGroupWrap.Data == null)
                {
                    // этого не может быть
                    return;
                }
                MailViewModel lastMail = mailGroupWrap.Data.LastMail;
                if (lastMail == null) return;

                SelectNewMailHandler(lastMail);

                // The selection is copied, so the view model keeps its own list that later list
                // changes do not alter.
                MailGroupsViewModel.SelectedItems = new List<DataWrapper<MailGroupViewModel>>(MailGroupsList.SelectedItems.Cast<DataWrapper<MailGroupViewModel>>());
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }


        private void MailsList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DataWrapper<MailViewModel> mailWrap = MailsList.SelectedItem as DataWrapper<MailViewModel>;

                if (mailWrap == null || mailWrap.Data == null)
                {
                    // этого не может быть
                    return;
                }

                SelectNewMailHandler(mailWrap.Data);
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }

        /// <summary>
        /// When both fields are set, the group sort field wins.
        /// </summary>
        private void SortingFieldSelectorControl_OnSortingFieldChangeEvent(object sender, SortingFieldChangeEventArgs e)
        {
            if (e.MailGroupOrderByField != null)
            {
                SetMailGroupsOrderByField(e.MailGroupOrderByField);
            }
            else if (e.MailOrderByField != null)
            {
                SetMailOrderByField(e.MailOrderByField);
            }
        }

        /// <summary>
        /// Возвращает модель представления выбранного в настоящий момент письма
        /// </summary>
        public MailViewModel GetSelectedMailViewModel()
        {
            try
            {
                if (_areaCtrl == null)
                {
                    return null;
                }

                MailViewModel mail = null;

                if (MailGroupsList.Visibility == Visibility.Visible && MailGroupsViewModel != null &&
                    MailGroupsViewModel.SelectedItem != null && MailGroupsViewModel.SelectedItem.Data != null)
                {
                    if (MailGroupsViewModel.SelectedItem.Data.SelectedMail == null)
                    {
                        mail = MailGroupsViewModel.SelectedItem.Data.LastMail;
                    }
                    else
                    {
                        mail = MailGroupsViewModel.SelectedItem.Data.SelectedMail;
                    }
                   
                }
                else if (MailsList.Visibility == Visibility.Visible && MailsList.SelectedItem != null)
                {
                    DataWrapper<MailViewModel> mailWrap = MailsList.SelectedItem as DataWrapper<MailViewModel>;

                    if (mailWrap == null || mailWrap.Data == null)
                    {
                        // этого не может быть
                        return null;
                    }
                    mail = mailWrap.Data;
                }
      
                return mail;
            }
          catch (Exception ex)
            {
                _logger.Error(ex);
                return null;
            }
        }
        public string GetSelectedMailGuid()
        {
            try
            {
                MailViewModel selectedMail = GetSelectedMailViewModel();
                return selectedMail?.Guid;
            }
           catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
                return null;
            }
        }

        /// <summary>
        /// Возвращает данные выбранного письма
        /// </summary>
        public MailData GetSelectedMailData()
        {
            try
            {
                string mailGuid = GetSelectedMailGuid();

                if (string.IsNullOrEmpty(mailGuid))
                    return null;

                return _areaCtrl.areaInfo.mailDataList
                    .Where(mail => mail.mailGuid == mailGuid)
                    .Select(mail => mail)
                    .ToList()
                    .FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
                return null;
            }
        }

        /// <summary>
        /// Works on the same object set a drag would carry: groups, all their mails and their file
        /// links. The area-side step used at the end of a drag runs before the items go to the
        /// recycle bin, and the list is refreshed last.
        /// </summary>
        public void DeleteSelectedMails()
        {
            try
            { 
                List<object> dataItems=null;
                if (MailGroupsList.Visibility == Visibility.Visible)
                {
                    dataItems = GetSelectedObjFromMailGrList();
                }
                else
                {
                    dataItems = GetSelectedObjFromMailsList();
                }

                _areaCtrl.OnEndDragDataItem(dataItems);
                Publisher.publisher.RecycleDataItems(dataItems,true);
                Publisher.publisher.ResortRecycle();
                RefreshItems();
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }

        /// <summary>
        /// The view model updates the statuses and may hand back a different sequence through ref.
        /// The result is then copied onto the matching MailData entries of the area, the change is
        /// announced, and then it is sent to Outlook.
        /// </summary>
        public void ChangeMailsReadStatus(List<MailModel> mails, ReadStatus newReadStatus)
        {
            try
            {
                IEnumerable<MailModel> mailModels = mails;
                MailGroupsViewModel.ChangeMailsReadStatus(ref mailModels, newReadStatus);

                List<IMailModel> mailModelList = new List<IMailModel>();
                foreach (MailData mailModel in _areaCtrl.areaInfo.mailDataList)
                {
                    MailModel resultModel = mailModels.FirstOrDefault(t => t.Guid == mailModel.mailGuid);
                    if (resultModel != null)
                    {
                        mailModel.IsUnread = resultModel.ReadStatus == ReadStatus.Unread;
                        mailModel.mailStatus = resultModel.MailStatus;
                        mailModelList.Add(mailModel);
                    }
                }
                OnMailsReadStatusChangedEvent();
                
                OutlookHelper.ChangeMailsReadStatus(mailModelList);
                
                // While only unread mails are shown, the list is not rebuilt at once, so mails
                // just marked read do not disappear under the pointer. The rebuild waits for the
                // next downward scroll.
                if (ShowUnreadMailsRb.IsChecked == true)
                {
                    _mailsAndMailGrListNeedToUpdate = true;
                }
            }
            catch (Exception e)
            {
                Log.WriteError(e.ToString(), true);
            }
        }

        /// <summary>
        /// The toggle is decided by one status: Read becomes Unread, and anything else becomes
        /// Read. That one new status is applied to every selected mail, even when their states
        /// differ.
        /// </summary>
        public void ChangeSelectedItemsReadStatus()
        {
            try
            {
                List<MailModel> mails;
                ReadStatus currentReadStatus;
                GetSelectedMails(out mails, out currentReadStatus);

                if (mails == null || mails.Count < 1)
                {
                    return;
                }

                ReadStatus newReadStatus;
                newReadStatus = currentReadStatus == ReadStatus.Read ? ReadStatus.Unread : ReadStatus.Read;
                ChangeMailsReadStatus(mails, newReadStatus);
            }
            catch (Exception e)
            {
                Log.WriteError(e.ToString(), true);
            }
        }

        public void GetSelectedMails(out List<MailModel> mails, out ReadStatus currentReadStatus)
        {
            if (MailGroupsList.Visibility == Visibility.Visible)
            {
                GetSelectedMailsFromMailGrList(out mails, out currentReadStatus);
            }
            else
            {
                GetSelectedMailsFromMailsList(out mails, out currentReadStatus);
            }
        }

        /// <summary>
        /// Per group, its selected mails are used, or all of its mails when none are selected. The
        /// status comes from the focused group: its first selected mail, or otherwise the group's
        /// IsUnread flag. With nothing selected, the status stays at Unread and the list is empty.
        /// </summary>
        private void GetSelectedMailsFromMailGrList(out List<MailModel> mails, out ReadStatus currentReadStatus)
        {
            mails = new List<MailModel>();
            currentReadStatus = ReadStatus.Unread;

            if (MailGroupsList == null || MailGroupsList.SelectedItems == null || MailGroupsList.SelectedItems.Count == 0)
            {
                return;
            }

            foreach (object itemDrag in MailGroupsList.SelectedItems)
            {
                DataWrapper<MailGroupViewModel> mailGroupWrap = itemDrag as DataWrapper<MailGroupViewModel>;
                if (mailGroupWrap == null || mailGroupWrap.Data == null)
                {
                    continue;
                }
                if (mailGroupWrap.Data.SelectedMails != null && mailGroupWrap.Data.SelectedMails.Count>0)
                {
                    mails.AddRange(mailGroupWrap.Data.SelectedMails.Select(mail => mail.MailModel).ToList());
                }
                else
                {
                    mails.AddRange(mailGroupWrap.Data.LoadMails().Select(mail => mail.MailModel).ToList()); 
                }

            }


            if (mails.Count < 1)
            {
                return;
            }


            DataWrapper<MailGroupViewModel> mailGroupWrapFocused = MailGroupsList.SelectedItem as DataWrapper<MailGroupViewModel>;
            if (mailGroupWrapFocused != null && mailGroupWrapFocused.Data != null)
            {
                if (mailGroupWrapFocused.Data.SelectedMails.Count > 0)
                {
                    currentReadStatus = mailGroupWrapFocused.Data.SelectedMails.First().ReadStatus ==
                                        ReadStatus.Read
                        ? ReadStatus.Read
                        : ReadStatus.Unread;
                }
                else
                {
                    currentReadStatus = mailGroupWrapFocused.Data.IsUnread? ReadStatus.Unread : ReadStatus.Read;



                }
            }
            else
            {
                currentReadStatus = mails.First().ReadStatus == ReadStatus.Read
                    ? ReadStatus.Read : ReadStatus.Unread;
            }
        }

        public void ChangeMilGrExpandedPr()
        {
            try
            {
                if (MailGroupsViewModel == null)
                {
                    return;
                }

                MailGroupsViewModel.ChangeMailGroupsExpandedProperty();
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }
        /// <summary>
        /// The status comes from the focused mail, or from the first selected one. With no
        /// selection it stays at Unread.
        /// </summary>
        private void GetSelectedMailsFromMailsList(out List<MailModel> mails, out ReadStatus currentReadStatus)
        {
            mails = new List<MailModel>();
            currentReadStatus = ReadStatus.Unread;
            if (MailsList == null || MailsList.SelectedItems == null || MailsList.SelectedItems.Count == 0)
            {
                return;
            }

            foreach (object itemDrag in MailsList.SelectedItems)
            {
                DataWrapper<MailViewModel> mailWrap = itemDrag as DataWrapper<MailViewModel>;
                if (mailWrap == null || mailWrap.Data == null)
                {
                    return;
                }
                mails.Add(mailWrap.Data.MailModel);
            }

            if (mails.Count < 1)
            {
                return;
            }

            DataWrapper<MailViewModel> mailWrapFocused = MailsList.SelectedItem as DataWrapper<MailViewModel>;
            if (mailWrapFocused != null && mailWrapFocused.Data is MailViewModel)
            {
                currentReadStatus = mailWrapFocused.Data.ReadStatus == ReadStatus.Read ? ReadStatus.Read : ReadStatus.Unread;
            }
            else
            {
                currentReadStatus = mails.First().ReadStatus == ReadStatus.Read
                    ? ReadStatus.Read : ReadStatus.Unread;
            }
        }

        private void MailGroupsList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataWrapper<MailGroupViewModel> mailGroupWrap = MailGroupsList.SelectedItem as DataWrapper<MailGroupViewModel>;
                if (mailGroupWrap == null || mailGroupWrap.Data == null)
                {
                    return;
                }
                // A group with two or more mails opens only when one of its mails is selected. A
                // single-mail group opens its last mail.
                MailViewModel mailToOpen = null;
                if (mailGroupWrap.Data.SelectedMail != null)
                {
                    mailToOpen = mailGroupWrap.Data.SelectedMail;
                }
                else if (mailGroupWrap.Data.AllMailsCount < 2)
                {
                    mailToOpen = mailGroupWrap.Data.LastMail;
                }
                if (mailToOpen == null)
                {
                    return;
                }
                OpenMailInoutlook(mailToOpen);
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }

        private void MailsList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataWrapper<MailViewModel> mailWrap = MailsList.SelectedItem as DataWrapper<MailViewModel>;
                if (mailWrap == null || mailWrap.Data == null)
                {
                    return;
                }
                OpenMailInoutlook(mailWrap.Data);
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }

        /// <summary>
        /// Opens the mail in an Outlook window. An unread mail that opens is then marked read, as
        /// Outlook marks it.
        /// </summary>
        public void OpenMailInoutlook(MailViewModel mailViewModel)
        {
            try
            {
                if (mailViewModel == null)
                {
                    return;
                }
                MailViewer.OpenMail(mailViewModel.Guid, result =>
                {
                    if (result && mailViewModel.ReadStatus == ReadStatus.Unread)
                    {
                        ChangeMailsReadStatus(new List<MailModel> { mailViewModel.MailModel }, ReadStatus.Read);
                    }
                }, true);
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }

        /// <summary>
        /// Handles both lists. A deferred refresh runs only on a downward scroll, and the flag is
        /// cleared after the refresh.
        /// </summary>
        private void MailItemsListList_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (_mailsAndMailGrListNeedToUpdate && e.VerticalChange > 0)
            {
                RefreshItems();
                _mailsAndMailGrListNeedToUpdate = false;
            }
        }

        private void MailGroupsListControl_OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            try
            {
                // Есть баг если закончить drag на окне VisioTask, эта раннее вызванная функция
                // почему-то не выполняется.
                if ((e.KeyStates & DragDropKeyStates.LeftMouseButton) == 0
                    && MainWindow.mainWnd != null)
                {
                    MainWindow.mainWnd.DelayedOpenedFormsToNormalState();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, nameof(OnQueryContinueDrag), true);
            }
        }

        /// <summary>
        /// While a tracking filter is active, a tracking change can take mails out of the filter,
        /// so a refresh is deferred to the next downward scroll. Both view models use the group
        /// view model's tracking status here.
        /// </summary>
        private void MailGroupControl_OnTrackingPropertyChanged(object sender, EventArgs e)
        {
            if (MailGroupsViewModel.ItemsProvider.MailTrackingStatus != TrackingCondition.All)
            {
                _mailsAndMailGrListNeedToUpdate = true;
            }
        }

        private bool _mailsAndMailGrListNeedToUpdate;

       
    }
}
