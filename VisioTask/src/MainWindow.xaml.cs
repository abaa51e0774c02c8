using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DataProviders.Enums;
using DataProviders.Interfaces;
using DataProviders.Models;
using DataProviders.SettingsDataProviders;
using DataViewModels.Dictionarys;
using VisioTask.VisioTaskWindow;

namespace VisioTask
{
    /// <summary>
    /// The desk: one panel of task cards per priority, the speech box and the recycle bin. It
    /// starts and stops the managers, and keeps the list of the forms opened from it.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly NLog.Logger _logger = NLog.LogManager.GetLogger("VisioTask.MainWindow");

        /// <summary>
        /// Null before the window is built and again once it has closed; callers check it.
        /// </summary>
        public static MainWindow mainWnd;
        /// <summary>
        /// The UI thread, so that callers can tell whether they must go through the dispatcher.
        /// </summary>
        public Thread currentThread;
        public AreasManager areasManager;
        public List<Window> openedForms = new List<Window>();
        public Window LastFocusedWindow { get; set; }

        /// <summary>
        /// Areas that have cards on the desk, so that the cards of an area that has left the list
        /// are taken off.
        /// </summary>
        private List<AreaCtrl> shownAreas = new List<AreaCtrl>();
        private SplashWindow splashWindow;
        private StartupLoadingForm startupLoadingForm;
        private MainWindowSettingsData windowSettings;
        private bool dataLoaded = false;

        public MainWindow()
        {
            try
            {
                // Shown before mainWnd is set: a window that has not been shown yet can't be an
                // owner.
                splashWindow = new SplashWindow();
                splashWindow.Show();
                // Set before the loading, which keeps the UI thread busy until the splash closes.
                splashWindow.SetRegisteredInfo();
                startupLoadingForm = new StartupLoadingForm();
                startupLoadingForm.Show();

                InitializeComponent();
                // The splash, built first, would otherwise stay the application's main window.
                Application.Current.MainWindow = this;
                mainWnd = this;
                currentThread = Thread.CurrentThread;
                LoadWindowSettings();

                // RecycleManager subscribes to the publisher in its constructor, so the publisher
                // comes first.
                new Publisher();
                Publisher.publisher.RaiseRedrawAreasEvent += OnRedrawAreas;
                Publisher.publisher.RaiseDeleteAreaEvent += OnDeleteArea;
                Publisher.publisher.RaiseStartClassifyMailEvent += OnStartClassifyMail;
                Publisher.publisher.RaiseEndClassifyMailEvent += OnEndClassifyMail;

                RecycleVisual.recycleManager = RecycleManager.instance;
                RecycleManager.instance.recycleAnimation = (Storyboard)Resources["StoryboardRecycle"];
                borderRecycle.DragEnter += RecycleVisual.OnDragEnter;
                borderRecycle.DragOver += RecycleVisual.OnDragEnter;
                borderRecycle.Drop += RecycleVisual.OnDropDataItem;

                // Indexed by PriorityConst: Low, Medium, High, Critical, NotSorted.
                areasManager = AreasManager.instance;
                areasManager.priorityControls.Add(panelLow);
                areasManager.priorityControls.Add(panelMedium);
                areasManager.priorityControls.Add(panelHigh);
                areasManager.priorityControls.Add(panelCritical);
                areasManager.priorityControls.Add(panelNotSorted);

                SetFormToolTipsEnabledStatus();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MainWindow", true);
            }
        }

        #region start and exit

        /// <summary>
        /// Loads the data once the desk, the splash and the loading message have been drawn.
        /// Mail is loaded in the background; AfterMailManagerLoaded goes on from there.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (dataLoaded)
            {
                return;
            }
            dataLoaded = true;
            try
            {
                areasManager.LoadAllData();
                RecycleManager.instance.LoadAllData();
                FileManager.instance.LoadAllData();
                Publisher.publisher.RedrawAreasEvent("MainWindow.Window_ContentRendered", false);

                App.Initialize();
                MailManager.mailManager.LoadAllData(true);
                SpBox.SetStatus(VtMessages.msgGenInitLoading3);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Window_ContentRendered", true);
            }
            finally
            {
                startupLoadingForm.Close();
                splashWindow.Close();
            }
        }

        /// <summary>
        /// Called on the DB worker thread once the mail has been loaded in the background.
        /// </summary>
        public void AfterMailManagerLoaded()
        {
            try
            {
                SimpleDelegate afterLoaded = delegate()
                {
                    try
                    {
                        // An expired trial receives no mail (VtMessages.msgAboutExpired).
                        if (!SystemManagement.CheckIsExpired())
                            MailManager.mailManager.StartReceiver();
                        Publisher.publisher.RedrawAreasEvent("AfterMailManagerLoaded", false);
                        RefreshOpenedMailLists();
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(ex, "AfterMailManagerLoaded", true);
                    }
                };
                Dispatcher.BeginInvoke(afterLoaded);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AfterMailManagerLoaded", true);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            WaitMessageForm waitMsg = null;
            try
            {
                // The opened forms save their settings through the DB queue, so they close before
                // the queue ends.
                foreach (Window form in openedForms.ToArray())
                {
                    form.Close();
                }
                SaveWindowSettings();
                waitMsg = new WaitMessageForm(VtMessages.msgShutdown);
                waitMsg.Show();

                MailManager.mailManager.StopReceiver();
                // Read-state changes still queued reach Outlook before it is stopped.
                MailStatusSynchronizationQueue.FinalizeQueue();
                App.Uninitialize();
                MailTooltipManager.instance.Dispose();
                DBQueryQueue.FinalizeQueue();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Window_Closing", true);
            }
            finally
            {
                if (waitMsg != null)
                {
                    waitMsg.Close();
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            mainWnd = null;
        }

        /// <summary>
        /// The size and the full-screen state are kept through DataProviders' MainWindowSettingsDataProvider.
        /// </summary>
        private void LoadWindowSettings()
        {
            try
            {
                ISettingsDataProvider<MainWindowSettingsData> settingsProvider = new MainWindowSettingsDataProvider();
                windowSettings = settingsProvider.LoadSettings();
                if (windowSettings.Height > 0 && windowSettings.Width > 0)
                {
                    Height = windowSettings.Height;
                    Width = windowSettings.Width;
                }
                if (windowSettings.IsFullScreen)
                {
                    WindowState = WindowState.Maximized;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "LoadWindowSettings", false);
            }
        }

        private void SaveWindowSettings()
        {
            try
            {
                if (windowSettings == null)
                {
                    windowSettings = new MainWindowSettingsData();
                }
                // The size of a maximized window is its restore size, so that it comes back as it
                // was before.
                windowSettings.Height = (int)RestoreBounds.Height;
                windowSettings.Width = (int)RestoreBounds.Width;
                windowSettings.IsFullScreen = WindowState == WindowState.Maximized;
                ISettingsDataProvider<MainWindowSettingsData> settingsProvider = new MainWindowSettingsDataProvider();
                settingsProvider.Save(windowSettings);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SaveWindowSettings", false);
            }
        }

        #endregion

        #region desk

        /// <summary>
        /// Places every listed area that is not in the bin in the panel of its priority, ordered
        /// by AreaCtrl.CompareTo (weight), and animates the cards that come, move or are focused.
        /// </summary>
        private void OnRedrawAreas(object sender, RedrawAreasEventArgs e)
        {
            try
            {
                if (Thread.CurrentThread != currentThread)
                {
                    Dispatcher.BeginInvoke(new EventHandler<RedrawAreasEventArgs>(OnRedrawAreas), sender, e);
                    return;
                }
                _logger.Debug("RedrawAreas " + e.Message);

                List<AreaCtrl> areas = new List<AreaCtrl>();
                if (areasManager.notSortedMailAreaCtrl != null)
                {
                    areas.Add(areasManager.notSortedMailAreaCtrl);
                }
                foreach (AreaCtrl areaCtrl in areasManager.areasCtrlList)
                {
                    if (!areaCtrl.areaInfo.inRecycle)
                    {
                        areas.Add(areaCtrl);
                    }
                }
                areas.Sort();

                foreach (AreaCtrl areaCtrl in shownAreas)
                {
                    if (!areas.Contains(areaCtrl))
                    {
                        HideArea(areaCtrl, -1);
                    }
                }

                int[] slotCount = new int[areasManager.priorityControls.Count];
                foreach (AreaCtrl areaCtrl in areas)
                {
                    int priority = (int)areaCtrl.areaInfo.priority;
                    // A card left in another panel belongs to a priority the area no longer has.
                    HideArea(areaCtrl, priority);
                    if (priority < 0 || priority >= slotCount.Length)
                    {
                        continue;
                    }
                    Position pos = new Position();
                    pos.priority = priority;
                    pos.oldPos = GetShownPosition(areaCtrl, priority);
                    pos.newPos = slotCount[priority];
                    slotCount[priority]++;
                    PlaceArea(areaCtrl, pos, e.isScroll);
                }
                for (int i = 0; i < slotCount.Length; i++)
                {
                    areasManager.priorityControls[i].Height = slotCount[i] * 70;
                }
                shownAreas = areas;

                Publisher.publisher.AfterRedrawAreasEvent();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "OnRedrawAreas", true);
            }
        }

        /// <summary>
        /// Takes off every card of the area except the one in the panel keptPriority (-1 keeps none).
        /// </summary>
        private void HideArea(AreaCtrl areaCtrl, int keptPriority)
        {
            for (int i = 0; i < areaCtrl.areaVisualList.Count; i++)
            {
                if (i != keptPriority && areaCtrl.areaVisualList[i] != null)
                {
                    Position pos = new Position();
                    pos.priority = i;
                    areaCtrl.ShowArea(false, pos);
                }
            }
        }

        /// <summary>
        /// The slot of the card in its panel, or -1 if the area has no card there.
        /// </summary>
        private int GetShownPosition(AreaCtrl areaCtrl, int priority)
        {
            AreaVisual areaVisual = areaCtrl.areaVisualList[priority];
            if (areaVisual == null)
            {
                return -1;
            }
            return (int)Math.Round(areaVisual.areaContainer.Margin.Top / 70);
        }

        private void PlaceArea(AreaCtrl areaCtrl, Position pos, bool isScroll)
        {
            if (pos.oldPos == -1)
            {
                // A new card is put straight into its slot; the animation only shows it coming.
                areaCtrl.ShowArea(true, pos);
                if (!isScroll)
                {
                    BeginAnimation(areaCtrl, pos, false);
                }
            }
            else if (pos.oldPos != pos.newPos)
            {
                if (isScroll)
                {
                    areaCtrl.SynchronizeRenderAndControl(pos);
                }
                else
                {
                    BeginAnimation(areaCtrl, pos, true);
                }
            }

            AreaVisual areaVisual = areaCtrl.areaVisualList[pos.priority];
            if (areaVisual == null)
            {
                return;
            }
            areaVisual.SynchronizeDataAndControl();
            if (areaCtrl.focused)
            {
                areaCtrl.focused = false;
                areaVisual.areaContainer.BeginWinkAnimation();
            }
        }

        /// <summary>
        /// A moving card is animated from its old slot and then set into the new one.
        /// </summary>
        private void BeginAnimation(AreaCtrl areaCtrl, Position pos, bool moveAfterAnimation)
        {
            AreaVisual areaVisual = areaCtrl.areaVisualList[pos.priority];
            Storyboard animation = areaCtrl.GetAnimationForPositionChange(pos);
            if (areaVisual == null || animation == null)
            {
                if (moveAfterAnimation)
                {
                    areaCtrl.SynchronizeRenderAndControl(pos);
                }
                return;
            }
            if (moveAfterAnimation)
            {
                animation.Completed += delegate(object sender, EventArgs e)
                {
                    areaCtrl.SynchronizeRenderAndControl(pos);
                };
            }
            animation.Begin(areaVisual.areaContainer);
        }

        /// <summary>
        /// "Delete Task" on a card: the area leaves the desk and goes to the recycle bin.
        /// </summary>
        private void OnDeleteArea(object sender, DeleteAreaEventArgs e)
        {
            try
            {
                areasManager.areasCtrlList.Remove(e.areaCtrl);
                // RecycleManager.OnRecycle saves the area as recycled and redraws the desk.
                Publisher.publisher.RecycleDataItems(e.areaCtrl, true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "OnDeleteArea", true);
            }
        }

        private void OnStartClassifyMail(object sender, StartClassifyMailEventArgs e)
        {
            SimpleDelegate setBusy = delegate() { Cursor = Cursors.AppStarting; };
            Dispatcher.BeginInvoke(setBusy);
        }

        private void OnEndClassifyMail(object sender, EndClassifyMailEventArgs e)
        {
            SimpleDelegate afterClassify = delegate()
            {
                Cursor = null;
                Publisher.publisher.RedrawAreasEvent("OnEndClassifyMail", false);
                RefreshOpenedMailLists();
            };
            Dispatcher.BeginInvoke(afterClassify);
        }

        /// <summary>
        /// The desk takes whole tasks dragged out of the recycle bin; items without their task go
        /// onto a card instead.
        /// </summary>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            try
            {
                e.Effects = GetRestoreData(e) != null ? DragDropEffects.Move : DragDropEffects.None;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                e.Effects = DragDropEffects.None;
                ExceptionHandler.HandleException(ex, "MainWindow.OnDragEnter", true);
            }
        }

        private RecycleDragDropData GetRestoreData(DragEventArgs e)
        {
            DragDropObject dragDropData = (DragDropObject)e.Data.GetData("recycleFormat");
            if (dragDropData == null || dragDropData.dragdropList.Count == 0 || !(dragDropData.dragdropList[0] is RecycleDragDropData))
            {
                return null;
            }
            RecycleDragDropData rddd = (RecycleDragDropData)dragDropData.dragdropList[0];
            return rddd.areaRecycleDataList.Count > 0 ? rddd : null;
        }

        /// <summary>
        /// Restores the dropped tasks with the items deleted together with them, in one
        /// transaction, then takes their records out of the bin.
        /// </summary>
        private void OnDropDataItem(object sender, DragEventArgs e)
        {
            try
            {
                RecycleDragDropData rddd = GetRestoreData(e);
                if (rddd == null)
                {
                    return;
                }
                ShowWaitMessageForm();
                TransactionSaveItem tsi = new TransactionSaveItem();
                foreach (RecycleData recycleData in rddd.areaRecycleDataList)
                {
                    AreaCtrl areaCtrl = recycleData.objectPointer as AreaCtrl;
                    if (areaCtrl == null)
                    {
                        areaCtrl = new AreaCtrl(areasManager.priorityControls, areasManager);
                        areaCtrl.Load(recycleData.objectId);
                        // A task recycled in an earlier session got none of the loaded mail; it
                        // takes its own here, and its files once it is listed.
                        string areaGuid = areaCtrl.areaInfo.areaGuid;
                        areaCtrl.AddGroupedData(MailManager.mailManager.allGroupList.Where(t => t.areaGuid == areaGuid).ToList(),
                            MailManager.mailManager.allMailList.Where(t => t.areaGuid == areaGuid).ToList());
                    }
                    areaCtrl.areaInfo.inRecycle = false;
                    if (!areasManager.areasCtrlList.Contains(areaCtrl))
                    {
                        areasManager.areasCtrlList.Add(areaCtrl);
                        FileManager.instance.fileLinkList.ForEach(areasManager.AddFileLinkDataToArea);
                    }
                    areasManager.SaveArea(areaCtrl);
                    areaCtrl.RestoreFromRecycle(rddd, tsi);
                    areaCtrl.focused = true;
                    rddd.acceptedList.Add(recycleData);
                }
                if (rddd.saveRestoredCallback != null)
                {
                    rddd.saveRestoredCallback(rddd, tsi);
                }
                tsi.endSaveEvent = new ManualResetEvent(false);
                DBQueryQueue.instance.EnqueueSaveTask(tsi);
                tsi.endSaveEvent.WaitOne();
                if (rddd.restoreCompleteCallback != null)
                {
                    rddd.restoreCompleteCallback(rddd);
                }
                areasManager.CalculateAllWeights();
                Publisher.publisher.RedrawAreasEvent("MainWindow.OnDropDataItem", false);
                e.Handled = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MainWindow.OnDropDataItem", true);
            }
        }

        private void RecycleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                RecycleManager.instance.ShowRecycleForm();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "RecycleClick", true);
            }
        }

        #endregion

        #region context menu and keys

        private void AddAreaClick(object sender, RoutedEventArgs e)
        {
            try
            {
                areasManager.CreateArea();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AddAreaClick", true);
            }
        }

        private void CheckMailClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!SystemManagement.CheckIsExpired())
                    MailManager.mailManager.ForceMailReceiving();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "CheckMailClick", true);
            }
        }

        private void TimeTableClick(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < openedForms.Count; i++)
                {
                    if (openedForms[i] is TimeTableWindow)
                    {
                        openedForms[i].Activate();
                        return;
                    }
                }
                TimeTableWindow timeTableWindow = new TimeTableWindow(areasManager);
                timeTableWindow.Owner = this;
                AddOpenedForm(timeTableWindow);
                timeTableWindow.Show();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "TimeTableClick", true);
            }
        }

        private void SearchClick(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < openedForms.Count; i++)
                {
                    if (openedForms[i] is SearchForm)
                    {
                        openedForms[i].Activate();
                        return;
                    }
                }
                SearchForm searchForm = new SearchForm();
                searchForm.Owner = this;
                AddOpenedForm(searchForm);
                searchForm.Show();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SearchClick", true);
            }
        }

        private void TipsClick(object sender, RoutedEventArgs e)
        {
            try
            {
                UserSettings.userSettings.applicationTooltipsEnabled = menuItemTips.IsChecked;
                UserSettings.userSettings.Save();
                SetFormToolTipsEnabledStatus();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "TipsClick", true);
            }
        }

        private void MyStatusClick(object sender, RoutedEventArgs e)
        {
            try
            {
                About about = new About();
                about.ShowDialog();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MyStatusClick", true);
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F9)
            {
                CheckMailClick(sender, e);
            }
        }

        /// <summary>
        /// Applies the tips setting to the desk and to every opened form.
        /// </summary>
        public void SetFormToolTipsEnabledStatus()
        {
            try
            {
                bool enabled = UserSettings.userSettings.applicationTooltipsEnabled;
                menuItemTips.IsChecked = enabled;
                gridDesk.ToolTip = enabled ? VtMessages.msgTTMainWind : null;
                borderRecycle.ToolTip = enabled ? VtMessages.msgTTGridRecycle : null;
                foreach (Window form in openedForms.ToArray())
                {
                    if (form is MailListForm)
                    {
                        ((MailListForm)form).SetApplicationToolTipsEnabled();
                    }
                    else if (form is RecycleForm)
                    {
                        ((RecycleForm)form).SetApplicationToolTipsEnabled();
                    }
                    else if (form is MailGroupsWindow)
                    {
                        ((MailGroupsWindow)form).IsToolTipsEnabled = enabled;
                        ((MailGroupsWindow)form).MailGroupsManagerCntr.IsToolTipsEnabled = enabled;
                    }
                    else if (form is AreaForm)
                    {
                        ((AreaForm)form).SetApplicationToolTipsEnabled();
                    }
                    else if (form is FileListForm)
                    {
                        ((FileListForm)form).SetApplicationToolTipsEnabled();
                    }
                    else if (form is SearchForm)
                    {
                        ((SearchForm)form).SetApplicationToolTipsEnabled();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SetFormToolTipsEnabledStatus", true);
            }
        }

        #endregion

        #region opened forms

        /// <summary>
        /// A form leaves the list by itself when it closes.
        /// </summary>
        public void AddOpenedForm(object form)
        {
            Window window = form as Window;
            if (window == null || openedForms.Contains(window))
            {
                return;
            }
            openedForms.Add(window);
            window.Closed += OnOpenedFormClosed;
        }

        public void RemoveOpenedForm(object form)
        {
            Window window = form as Window;
            if (window == null)
            {
                return;
            }
            openedForms.Remove(window);
            window.Closed -= OnOpenedFormClosed;
            if (ReferenceEquals(LastFocusedWindow, window))
            {
                LastFocusedWindow = null;
            }
        }

        private void OnOpenedFormClosed(object sender, EventArgs e)
        {
            RemoveOpenedForm(sender);
        }

        /// <summary>
        /// Shrinks the opened forms once the drag that calls this has started, so that the desk
        /// under them can be reached.
        /// </summary>
        public void DelayedOpenedFormsToIconState()
        {
            SimpleDelegate toIconState = delegate() { SetOpenedFormsState(true); };
            Dispatcher.BeginInvoke(DispatcherPriority.Background, toIconState);
        }

        public void DelayedOpenedFormsToNormalState()
        {
            SimpleDelegate toNormalState = delegate() { SetOpenedFormsState(false); };
            Dispatcher.BeginInvoke(DispatcherPriority.Background, toNormalState);
        }

        private void SetOpenedFormsState(bool iconState)
        {
            try
            {
                foreach (Window form in openedForms.ToArray())
                {
                    if (form is MailListForm)
                    {
                        if (iconState) ((MailListForm)form).FormToIconState(); else ((MailListForm)form).FormToNormalState();
                    }
                    else if (form is RecycleForm)
                    {
                        if (iconState) ((RecycleForm)form).FormToIconState(); else ((RecycleForm)form).FormToNormalState();
                    }
                    else if (form is MailGroupsWindow)
                    {
                        if (iconState) ((MailGroupsWindow)form).FormToIconState(); else ((MailGroupsWindow)form).FormToNormalState();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SetOpenedFormsState", true);
            }
        }

        /// <summary>
        /// Shows the lists of the opened mail forms again after new mail has been added.
        /// </summary>
        public void RefreshOpenedMailLists()
        {
            try
            {
                foreach (Window form in openedForms.ToArray())
                {
                    if (form is MailListForm)
                    {
                        ((MailListForm)form).RefreshMailList();
                    }
                    else if (form is MailGroupsWindow)
                    {
                        ((MailGroupsWindow)form).MailGroupsManagerCntr.MailGroupsListCnt.RefreshItems(true);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "RefreshOpenedMailLists", true);
            }
        }

        /// <summary>
        /// After a mail was marked read or unread: the card of its task shows the new counts.
        /// </summary>
        public void ProcessMailDataChangedVisualChanges(MailData md)
        {
            try
            {
                AreaCtrl areaCtrl = areasManager.GetAreaCtrlByContentId(md.areaGuid, ObjectType.area);
                if (areaCtrl != null)
                {
                    areaCtrl.areaInfo.CalculateUnreadCount();
                    areaCtrl.SynchronizeDataAndControl();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ProcessMailDataChangedVisualChanges", true);
            }
        }

        /// <summary>
        /// A mail opened in Outlook was closed there: what the user did with it (read it,
        /// answered it) comes in with a receive at once.
        /// </summary>
        public void CloseMailInspectorCallback(object param)
        {
            try
            {
                MailManager.mailManager.ForceMailReceiving();
                MailData md = param as MailData;
                if (md != null)
                {
                    SimpleDelegate refresh = delegate() { ProcessMailDataChangedVisualChanges(md); };
                    Dispatcher.BeginInvoke(refresh);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "CloseMailInspectorCallback", true);
            }
        }

        /// <summary>
        /// Shows the restoring message while the UI thread is busy; it closes itself once the
        /// UI thread is idle again.
        /// </summary>
        public void ShowWaitMessageForm()
        {
            try
            {
                WaitMessageForm waitMsg = new WaitMessageForm(VtMessages.msgRestoring);
                waitMsg.Show();
                SimpleDelegate closeWaitMessage = delegate() { waitMsg.Close(); };
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, closeWaitMessage);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ShowWaitMessageForm", true);
            }
        }

        #endregion
    }
}
