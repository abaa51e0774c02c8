namespace VisioTask
{
    using DataProviders.Enums;
    using Mimetia.VisioTask.OutlookInterop;
    using Helpers;
    using Redemption;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Threading;
    using VisioTask.Converters;

    public partial class MailListForm : Window
    {
        /// <summary>
        /// Reassigned as a whole in SetNewTreeNodes. Code that keeps a reference across a
        /// regeneration holds the old, cleared collection.
        /// </summary>
        private SortableObservableCollection<TreeViewMailNode> TreeNodes = new SortableObservableCollection<TreeViewMailNode>();
        private readonly ObservableCollection<TreeViewMailNode> _SelectedTreeViewMailNodes = new ObservableCollection<TreeViewMailNode>();
        /// <summary>
        /// Maps each item from CollectSelectedItems to its source area. OnEndDragDataItem needs
        /// every dragged item to be a key here.
        /// </summary>
        private Dictionary<object, AreaCtrl> collectedDataToArea = new Dictionary<object, AreaCtrl>();
        /// <summary>
        /// Guards tree swaps, drag starts and the preview fetch. Some paths wait 30 s with TryEnter
        /// and throw on timeout.
        /// </summary>
        private object visualInterfaceLock = new object();
        private bool handleMouseEnter = true;
        /// <summary>
        /// One-shot: only the first all-mail generation forces the area nodes' expansion.
        /// </summary>
        private bool setForceCollapsedFlag = true;
        private bool allMailListCollapsed = true;
        private string previewMailBody = "";
        private bool isCollapsedAll = true;
        private bool commitGenerator = true;
        private SetupCollectionChangedMode currentHandlersMode;
        /// <summary>
        /// Static, so an open context menu in any mail list form blocks tooltips in all of them.
        /// </summary>
        private static bool doNotShowWebBrowser;
        private Point startPoint;
        private DragDropEffects lastEffect;
        private List<object> dragDataList;
        /// <summary>
        /// Set by any press on the window, a resize or a scroll. Cleared only by a press on the
        /// tree, so only such a press can start a drag.
        /// </summary>
        private bool dragDropBreaked;
        private bool isEscCloseInitiated;
        private bool isOpenBlocked;
        private bool isClosing;
        public AreaCtrl areaCtrl;
        private bool selectionChangedSuppressed;
        private WindowState normalState;
        private double normalHeight;
        private double normalWidth;
        private bool treeChangesWait;
        private bool previewChangesWait;
        private MailData previewMailData;
        private bool previewIsLastGroupMessage;
        private bool setPreviewWhenActivated;
        /// <summary>
        /// Counts on and off calls. The cursor follows treeChangesWait and previewChangesWait, not
        /// this counter.
        /// </summary>
        private int sandGlassCounter;
        private MenuItem miReadUnreadItem;
        private MenuItem miCollapseExpandAll;
        private MenuItem miCollapseExpandTasks;
        private MenuItem menuItemEnablePreviews;
        private SortableObservableCollection<FileListVisualItem> attachmentItems;
        private Attachments selectedRedemptionAttachments;
        private MailData previewSelected;
        /// <summary>
        /// Non-null while a full tree generation is pending. The latest request wins.
        /// </summary>
        private GenerateTreeItem validGenerateTreeItem;
        /// <summary>
        /// Protects validGenerateTreeItem between SetItemsSource and MailTreeGenerated.
        /// </summary>
        private object validGenerateTreeItemLock = new object();
        private bool webBrowserCreated;
        private WebBrowserOverlayWF webBrowserOverlayWF;
        private GenerateTreeQueue generateTreeQueue;
        /// <summary>
        /// Held while tree edits are scheduled and while read states change.
        /// </summary>
        private object treeLock = new object();
        private MailListFormSettings formSettings;
        private Timer timerSelectionChanged;
        public WindowResizeEventsBehavior resizeBehavior;
        public WindowResizeEventsBehavior webBrowserResizeBehavior;
        public WindowResizeEventsBehavior testBehavior;
        private ContextMenu treeViewMailContextMenu;
        private double openTimeAreaWeight;
        private ScrollViewer mailScrollViewer;
        /// <summary>
        /// Container active at the last single click. The double-click handler compares against it.
        /// </summary>
        private TreeViewItem singleClickSelected;
        private DateTime singleClickTime = DateTime.MinValue;

        /// <summary>
        /// Bound from XAML. The instance never changes, only its contents.
        /// </summary>
        public ObservableCollection<TreeViewMailNode> SelectedTreeViewMailNodes
        {
            get
            {
                return _SelectedTreeViewMailNodes;
            }
        }

        public string formCaption { get; set; }
        
        // Assumption: areaCtrl is completly initialized.
        public MailListForm(AreaCtrl _areaCtrl)
        {
            try
            {
                this.InitializeComponent();
                this.areaCtrl = _areaCtrl;
                // The area's weight at the time the form opened.
                this.openTimeAreaWeight = areaCtrl.areaInfo.weight;

                // Clears the force-show flag for this area's mails when the form opens. The filter
                // and sort handlers clear it again.
                this.ClearForceShowFlag();

                // Отключить контексное меню для неотсортированных писем.
                if (areaCtrl.areaInfo.priority == DataProviders.Enums.PriorityConst.NotSorted)
                {
                    listAttachments.ContextMenu = null;
                }

                // Defaults apply until LoadMailListFormSettings reads the cache. The preview
                // starts open.
                this.formSettings = new MailListFormSettings();
                this.formSettings.previewExpanded = true;
                this.generateTreeQueue = new GenerateTreeQueue();
                this.textFrom.Text = "";
                this.textSubject.Text = "";
                this.textDate.Text = "";
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "MailListForm", true);
            }
        }

        /// <summary>
        /// Resets forceShowInMailList on every mail of this form's area only.
        /// </summary>
        private void ClearForceShowFlag()
        {
            try
            {
                for (int i = 0; i < this.areaCtrl.areaInfo.mailDataList.Count; i++)
                {
                    this.areaCtrl.areaInfo.mailDataList[i].forceShowInMailList = false;
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "ClearForceShowFlag", true);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {   
                this.Close();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "CloseButton_Click", true);
            }
        }

        /// <summary>
        /// Wheel over the browser: a positive delta moves the bar up. ScrollBar.Value stays clamped
        /// to its Minimum and Maximum.
        /// </summary>
        private void WebBrowserMouseWheel(int delta)
        {
            try
            {
                // ValueChanged also scrolls the browser, so the explicit call below repeats the
                // same position.
                scrollBarWebBrowserVertical.Value = scrollBarWebBrowserVertical.Value - delta;
                if (webBrowserCreated)
                {
                    webBrowserOverlayWF.VerticalScrollTo((int)scrollBarWebBrowserVertical.Value);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "WebBrowserMouseWheel", true);
            }
        }
        
        /// <summary>
        /// Syncs the WPF scroll bars with the browser's scroll ranges. A range of 0 hides the bar
        /// and collapses its row or column.
        /// </summary>
        private void WebBrowserRenderChanged(int horMax, int vertMax)
        {
            try
            {
                // horMax is the scrollable overflow, not the content width.
                if (horMax > 0)
                {
                    // ViewportSize here is the bar's width plus the overflow.
                    this.scrollBarWebBrowserHorizontal.ViewportSize = scrollBarWebBrowserHorizontal.ActualWidth + horMax;
                    this.scrollBarWebBrowserHorizontal.Maximum = horMax;
                    // SmallChange is raised to at least 20 once the range exceeds 20. Example:
                    // SmallChange 1 and horMax 300 give 20, while horMax 15 keeps 1.
                    int largeChange = (int)this.scrollBarWebBrowserHorizontal.SmallChange;
                    if (largeChange < 20 && horMax > 20)
                    {
                        largeChange = 20;
                    }
                    this.scrollBarWebBrowserHorizontal.SmallChange = largeChange;
                    // This branch compares vertMax, not horMax, against the bar's width.
                    if (vertMax < scrollBarWebBrowserHorizontal.ActualWidth)
                    {
                        this.scrollBarWebBrowserHorizontal.LargeChange = horMax;
                    }
                    else
                    {
                        this.scrollBarWebBrowserHorizontal.LargeChange = scrollBarWebBrowserHorizontal.ActualWidth;
                    }
                    this.scrollBarWebBrowserHorizontal.Visibility = Visibility.Visible;
                    // An Auto row shows the bar at its own height. A 0 row removes the space.
                    this.rowWebBrowserScroll.Height = new GridLength(1, GridUnitType.Auto);
                }
                else
                {
                    this.scrollBarWebBrowserHorizontal.Visibility = Visibility.Hidden;
                    this.rowWebBrowserScroll.Height = new GridLength(0);
                }

                // Vertical: same rules as the horizontal bar.
                if (vertMax > 0)
                {
                    this.scrollBarWebBrowserVertical.Maximum = vertMax;
                    this.scrollBarWebBrowserVertical.ViewportSize = scrollBarWebBrowserVertical.ActualHeight + vertMax;
                    int largeChange = (int)this.scrollBarWebBrowserVertical.SmallChange;
                    if (largeChange < 20 && vertMax > 20)
                    {
                        largeChange = 20;
                    }
                    this.scrollBarWebBrowserVertical.SmallChange = largeChange;
                    // LargeChange is the smaller of the range and the bar height. Example: height
                    // 400 and vertMax 250 give 250, and vertMax 900 gives 400.
                    if (vertMax < scrollBarWebBrowserVertical.ActualHeight)
                    {
                        this.scrollBarWebBrowserVertical.LargeChange = vertMax;
                    }
                    else
                    {
                        this.scrollBarWebBrowserVertical.LargeChange = scrollBarWebBrowserVertical.ActualHeight;
                    }
                    this.scrollBarWebBrowserVertical.Visibility = Visibility.Visible;
                    this.columnWebBrowserScroll.Width = new GridLength(1, GridUnitType.Auto);
                }
                else
                {
                    this.scrollBarWebBrowserVertical.Visibility = Visibility.Hidden;
                    this.columnWebBrowserScroll.Width = new GridLength(0);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "WebBrowserScrollChanged", true);
            }
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (System.Exception exc)
            {
                ExceptionHandler.HandleException(exc, "Window_MouseLeftButtonDown", true);
            }
        }

        /// <summary>
        /// Builds the tree's context menu. The collapse-tasks item exists only in the unsorted
        /// area, and is null otherwise.
        /// </summary>
        private void SetContextMenu()
        {
            try
            {
                // Create and attach ContextMenu      
                this.treeViewMailContextMenu = new ContextMenu();
                this.treeViewMail.ContextMenuOpening += new ContextMenuEventHandler(treeViewMailContextMenu_ContextMenuOpening);
                this.treeViewMail.ContextMenuClosing += new ContextMenuEventHandler(treeViewMailContextMenu_ContextMenuClosing);

                MenuItem mi;
                // Enable Tooltips
                mi = new MenuItem() { Header = "Enable emails Previews for me." };
                this.menuItemEnablePreviews = mi;
                mi.Click += new RoutedEventHandler(TreeViewToolTipEnabled_Click);
                mi.IsCheckable = true;
                mi.IsChecked = UserSettings.userSettings.mailListTooltipsEnabled;
                this.treeViewMailContextMenu.Items.Add(mi);
                // Check new emails
                mi = new MenuItem() { Header = "Check New emails [F9]." };
                mi.Click += new RoutedEventHandler(this.checkNewEmails_Click);
                this.treeViewMailContextMenu.Items.Add(mi);                

                if (areaCtrl.areaInfo.priority == DataProviders.Enums.PriorityConst.NotSorted)
                {
                    this.miCollapseExpandTasks = new MenuItem() { Header = "Collapse Tasks." };
                    this.miCollapseExpandTasks.Click += new RoutedEventHandler(miCollapseExpandTasks_Click);
                    this.treeViewMailContextMenu.Items.Add(miCollapseExpandTasks);
                    // Hidden until ContextMenuOpening shows it in all-mail mode.
                    miCollapseExpandTasks.Visibility = Visibility.Hidden;
                }
                this.miCollapseExpandAll = new MenuItem() { Header = "Collapse All." };
                this.miCollapseExpandAll.Click += new RoutedEventHandler(miCollapseExpandAll_Click);
                this.treeViewMailContextMenu.Items.Add(miCollapseExpandAll);
                
                this.treeViewMailContextMenu.Items.Add(new Separator());
                this.miReadUnreadItem = new MenuItem() { Header = "Mark as Read, I am done [CTRL+Q]." };
                this.miReadUnreadItem.Click += new RoutedEventHandler(this.miReadUnread_Click);
                this.treeViewMailContextMenu.Items.Add(miReadUnreadItem);

                mi = new MenuItem() { Header = "Create new note." };
                mi.Click += new RoutedEventHandler(this.buttonNewMail_Click);
                this.treeViewMailContextMenu.Items.Add(mi);

                mi = new MenuItem() { Header = "Reply to this email, please." };
                mi.Click += new RoutedEventHandler(this.buttonReply_Click);
                this.treeViewMailContextMenu.Items.Add(mi);

                mi = new MenuItem() { Header = "Reply to all." };
                mi.Click += new RoutedEventHandler(this.buttonReplyAll_Click);
                this.treeViewMailContextMenu.Items.Add(mi);

                mi = new MenuItem() { Header = "Forward." };
                mi.Click += new RoutedEventHandler(this.buttonForward_Click);
                this.treeViewMailContextMenu.Items.Add(mi);

                mi = new MenuItem() { Header = "Forward to all, por favor." };
                mi.Click += new RoutedEventHandler(this.buttonForwardAll_Click);
                this.treeViewMailContextMenu.Items.Add(mi);

                this.treeViewMailContextMenu.Items.Add(new Separator());
                mi = new MenuItem() { Header = "Please Delete selected e-mails." };
                mi.Click += new RoutedEventHandler(this.DeleteSelectedItems_Click);
                this.treeViewMailContextMenu.Items.Add(mi);

                this.treeViewMail.ContextMenu = this.treeViewMailContextMenu;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetContextMenu", true);
            }
        }

        /// <summary>
        /// Allows tooltips again in every mail list form, because the flag is static.
        /// </summary>
        void treeViewMailContextMenu_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // Dirty hack - prevent situation "WebBrowser on top"
                doNotShowWebBrowser = false;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "", true);
            }
        }

        /// <summary>
        /// Tooltips stay off while another application is active.
        /// </summary>
        private void Current_Deactivated(object sender, EventArgs e)
        {
            try
            {
                // Reset mouse status.
                this.handleMouseEnter = false;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "Current_Deactivated", true);
            }
        }
        
        private void Current_Activated(object sender, EventArgs e)
        {
            try
            {
                // Activate mouse fonctions on Activate.
                this.handleMouseEnter = true;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "Current_Activated", true);
            }
        }

        /// <summary>
        /// Subscribes to one area's mail and group lists. Pair every call with
        /// DetachCollectionChangedToAreaCtrl, or the handler fires twice.
        /// </summary>
        private void AttachCollectionChangedToAreaCtrl(AreaCtrl _areaCtrl)
        {
            try
            {
                _areaCtrl.areaInfo.mailDataList.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.mailDataList_CollectionChanged);
                _areaCtrl.areaInfo.mailGroups.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(mailGroups_CollectionChanged);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "AttachCollectionChangedToAreaCtrl", true);
            }
        }

        private void DetachCollectionChangedToAreaCtrl(AreaCtrl _areaCtrl)
        {
            try
            {
                // Removal by a new delegate works because delegates compare equal on target and
                // method.
                _areaCtrl.areaInfo.mailDataList.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.mailDataList_CollectionChanged);
                _areaCtrl.areaInfo.mailGroups.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(mailGroups_CollectionChanged);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "DetachCollectionChangedToAreaCtrl", true);
            }
        }

        /// <summary>
        /// Raised after areas are redrawn. It is subscribed only in all-mail mode.
        /// </summary>
        public void AfterRedrawAreas(object sender, EventArgs e)
        {
            try
            {
                this.ResortTreeView();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "AfterRedrawAreas", true);
            }
        }

        /// <summary>
        /// Switches collection-change subscriptions between modes. Handlers of the previous mode
        /// are removed before the new ones are added, and asking for the current mode again does
        /// nothing, so handlers are never attached twice.
        /// </summary>
        private void SetupCollectionChangedHandlers(SetupCollectionChangedMode mode)
        {
            try
            {
                // All-mail mode is subscribed to the unsorted area, every area in areasCtrlList,
                // the redraw event and the area list itself. All of them are removed here.
                if (this.currentHandlersMode == SetupCollectionChangedMode.allMail)
                {
                    if (mode == SetupCollectionChangedMode.allMail)
                    {
                        return;
                    }
                    this.DetachCollectionChangedToAreaCtrl(AreasManager.instance.notSortedMailAreaCtrl);
                    foreach (AreaCtrl _areaCtrl in AreasManager.instance.areasCtrlList)
                    {
                        this.DetachCollectionChangedToAreaCtrl(_areaCtrl);
                    }
                    Publisher.publisher.RaiseAfterRedrawAreasEvent -= new EventHandler<EventArgs>(this.AfterRedrawAreas);
                    AreasManager.instance.areasCtrlList.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.AreasCollectionChanged);
                }
                else if (this.currentHandlersMode == SetupCollectionChangedMode.oneTask)
                {
                    if (mode == SetupCollectionChangedMode.oneTask)
                    {
                        return;
                    }
                    this.DetachCollectionChangedToAreaCtrl(areaCtrl);
                }
                // Mode is recorded only after the new handlers are attached. If an exception
                // occurs, currentHandlersMode keeps the old mode.
                if (mode == SetupCollectionChangedMode.allMail)
                {
                    // mailDataList.CollectionChanged
                    this.AttachCollectionChangedToAreaCtrl(AreasManager.instance.notSortedMailAreaCtrl);

                    foreach (AreaCtrl _areaCtrl in AreasManager.instance.areasCtrlList)
                    {
                        this.AttachCollectionChangedToAreaCtrl(_areaCtrl);
                    }

                    Publisher.publisher.RaiseAfterRedrawAreasEvent += new EventHandler<EventArgs>(this.AfterRedrawAreas);
                    AreasManager.instance.areasCtrlList.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(AreasCollectionChanged);
                    currentHandlersMode = mode;
                }
                else if (mode == SetupCollectionChangedMode.oneTask)
                {
                    AttachCollectionChangedToAreaCtrl(areaCtrl);
                    currentHandlersMode = mode;
                }
                else
                {
                    // formClosing attaches nothing, so after closing the form receives no more
                    // collection changes.
                    currentHandlersMode = mode;
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetupCollectionChangedHandlers", true);
            }
        }

        /// <summary>
        /// Setup order matters. Settings are loaded before SetFormSettings, the handler mode is
        /// chosen before the first regeneration, and the form is registered with the main window
        /// before the tree is bound.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Application.Current.Activated += new EventHandler(Current_Activated);
                Application.Current.Deactivated += new EventHandler(Current_Deactivated);

                this.treeChangesWait = true;
                // Wait cursor until the first tree is sorted, which is when ResortTreeView clears
                // treeChangesWait.
                this.TurnSandGlassOn(true);

                this.formCaption = areaCtrl.areaInfo.task + " Mail List";
                this.textTitle.Text = this.formCaption;
                // The "Loading..." suffix is removed when SetNewTreeNodes sets the title again.
                this.textTitle.Text += ". Loading...";

                // A due time of 0 fires once right away on a pool thread and then stops. Later
                // runs happen only when TreeViewMailActiveItemChanged re-arms the timer.
                this.timerSelectionChanged = new Timer(new TimerCallback(this.SelectionChangedTimerProc), null, 0, Timeout.Infinite);

                this.resizeBehavior = new WindowResizeEventsBehavior();
                this.resizeBehavior.Attach(this);
                this.resizeBehavior.Resizing += new EventHandler(resizeBehavior_Resizing);
                this.resizeBehavior.Resized += new EventHandler(resizeBehavior_Resized);

                treeViewMail.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.OnPreviewMouseLeftButtonDown);
                treeViewMail.MouseMove += new System.Windows.Input.MouseEventHandler(this.OnMouseMove);
                treeViewMail.QueryContinueDrag += new QueryContinueDragEventHandler(this.OnQueryContinueDrag);
                treeViewMail.GiveFeedback += new GiveFeedbackEventHandler(this.OnGiveFeedback);

                // Template part of the tree. Code that restores scroll offsets uses this viewer.
                this.mailScrollViewer = (ScrollViewer)this.treeViewMail.Template.FindName("_tv_scrollviewer_", this.treeViewMail);

                LoadMailListFormSettings();
                allMailListCollapsed = MailListFormSettingsCache.Cache.AllMailListCollapsed;

                if (formSettings.loaded)
                {
                    SetFormSettings(formSettings);
                }
                else
                {
                    this.sliderSwitchAllUnread.ToolTip = "Slide me to the right, green position, and I will show only Unread emails for the Task.";
                }

                if (MainWindow.mainWnd != null)
                {
                    MainWindow.mainWnd.StateChanged += new EventHandler(mainWnd_StateChanged);
                }

                // Only the unsorted area offers the all-mail switch. Every other area always runs
                // in one-task mode.
                if (this.areaCtrl.areaInfo.priority == DataProviders.Enums.PriorityConst.NotSorted)
                {
                    // The saved value is set before ValueChanged is subscribed below, so restoring
                    // it does not trigger a regeneration or a second handler switch.
                    this.sliderSwitchAllMails.Value = MailListFormSettingsCache.Cache.UnsortedAllMailsMode;
                    if (sliderSwitchAllMails.Value == 0)
                    {
                        this.SetupCollectionChangedHandlers(SetupCollectionChangedMode.oneTask);
                        this.sliderSwitchAllMails.ToolTip = "Slide me to the right, red position, and I will show emails for all tasks.";
                    }
                    else if (sliderSwitchAllMails.Value == 1)
                    {
                        this.SetupCollectionChangedHandlers(SetupCollectionChangedMode.allMail);
                        this.sliderSwitchAllMails.ToolTip = "Now, slide me to the left, yellow position, and I will show only Unsorted emails.";
                    }
                    this.sliderSwitchAllMails.Visibility = Visibility.Visible;
                    this.sliderSwitchAllMails.ValueChanged +=new RoutedPropertyChangedEventHandler<double>(this.sliderSwitchAllMails_ValueChanged);
                }
                else
                {
                    this.SetupCollectionChangedHandlers(SetupCollectionChangedMode.oneTask);
                }

                this.SetContextMenu();

                MainWindow.mainWnd.AddOpenedForm((object)this);

                treeViewMail.DataContext = this;

                // Active-item changes drive the preview through the debounce timer.
                TreeViewSelectionExtensions.SetOnActiveItemChanged(treeViewMail, new ActiveItemChangedCallback(TreeViewMailActiveItemChanged));

                // Used to select the current item once containers exist after a regeneration.
                treeViewMail.ItemContainerGenerator.StatusChanged += new EventHandler(this.ItemContainerGenerator_StatusChanged);

                this.SetApplicationToolTipsEnabled();

                this.Activate();
                // The global wheel hook is removed first thing in mailListWindow_Closing.
                InterceptMouse.InterceptMouseWheel +=new EventHandler<InterceptMouseEventArgs>(GlobalMouseWheel);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "MailListForm loading." , true);
            }
        }

        /// <summary>
        /// The hook reports wheel turns anywhere on screen. They are applied only while the browser
        /// exists, the pointer is over its grid, and this window is active.
        /// </summary>
        void GlobalMouseWheel(object sender, InterceptMouseEventArgs e)
        {
            try
            {
                if (this.webBrowserCreated)
                {
                    // The grid's corners are converted to screen points to compare with the hook's
                    // screen coordinates.
                    Point topLeft = gridWebBrowserControls.PointToScreen(new Point(0, 0));
                    Point bottomRight = gridWebBrowserControls.PointToScreen(new Point(gridWebBrowserControls.ActualWidth, gridWebBrowserControls.ActualHeight));
                    if (e.point.X >= topLeft.X && e.point.X <= bottomRight.X &&
                        e.point.Y >= topLeft.Y && e.point.Y <= bottomRight.Y && this.IsActive)
                    {
                        // The bar is moved first so its clamped value is what the browser scrolls
                        // to.
                        scrollBarWebBrowserVertical.Value = scrollBarWebBrowserVertical.Value - e.delta;
                        webBrowserOverlayWF.VerticalScrollTo((int)scrollBarWebBrowserVertical.Value);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "GlobalMouseWheel", true);
            }
        }

        /// <summary>
        /// One-shot: selects the current item once containers are generated after a swap that could
        /// not select it.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            try
            {
                // Only the ContainersGenerated status is used. Other generator states are ignored.
                if (((System.Windows.Controls.ItemContainerGenerator)sender).Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    return;
                }
                // commitGenerator starts true and is set again by SetNewTreeNodes when the current
                // item had no container.
                if(!commitGenerator)                {
                    return;
                }
                ICollectionView collectionView = CollectionViewSource.GetDefaultView(treeViewMail.Items);
                TreeViewMailNode node = (TreeViewMailNode)collectionView.CurrentItem;
                TreeViewItem tvi = this.FindTVI(treeViewMail, node);
                if (tvi != null)
                {
                    this.treeViewMail.MakeSingleSelection(tvi);
                }
                // Cleared after the first handled generation, so later scrolls do not reselect.
                commitGenerator = false;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "ItemContainerGenerator_StatusChanged", true);
            }
        }

        /// <summary>
        /// Minimizing the main window also hides this form's overlay.
        /// </summary>
        void mainWnd_StateChanged(object sender, EventArgs e)
        {
            try
            {
                if (MainWindow.mainWnd.WindowState == System.Windows.WindowState.Minimized)
                {
                    this.HideOverlay();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "mainWnd_StateChanged", true);
            }
        }

        /// <summary>
        /// Updates item headers and availability from the current state each time the menu opens.
        /// </summary>
        private void treeViewMailContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // Dirty hack - prevent situation "WebBrowser on top"
                doNotShowWebBrowser = true;

                TreeViewMailNode selected = (TreeViewMailNode)treeViewMail.SelectedItem;
                menuItemEnablePreviews.IsChecked = UserSettings.userSettings.mailListTooltipsEnabled;
                // Headers describe the action, so they show the opposite of the current state.
                if (this.isCollapsedAll)
                {
                    this.miCollapseExpandAll.Header = "Expand groups.";
                }
                else
                {
                    this.miCollapseExpandAll.Header = "Collapse groups.";
                }

                if (this.miCollapseExpandTasks != null)
                {
                    if(this.allMailListCollapsed)
                    {
                        this.miCollapseExpandTasks.Header = "Expand Tasks.";
                    }
                    else
                    {
                        this.miCollapseExpandTasks.Header = "Collapse Tasks.";
                    }
                    // The tasks item is shown only in all-mail mode, where area nodes exist.
                    if (this.currentHandlersMode == SetupCollectionChangedMode.allMail)
                    {
                        this.miCollapseExpandTasks.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.miCollapseExpandTasks.Visibility = Visibility.Collapsed;
                    }
                }

                // Without a selected item the read/unread entry is disabled.
                if (selected == null)
                {
                    this.miReadUnreadItem.Header = "Mark as Read, I am done [CTRL+Q].";
                    this.miReadUnreadItem.IsEnabled = false;
                    return;
                }
                this.miReadUnreadItem.IsEnabled = true;
                if (selected.unread)
                {
                    this.miReadUnreadItem.Header = "Mark as Read, I am done [CTRL+Q].";
                }
                else
                {
                    this.miReadUnreadItem.Header = "Mark as Unread [CTRL+Q].";
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "treeViewMailContextMenu_ContextMenuOpening", true);
            }
        }

        /// <summary>
        /// Menu entry for deleting the selected mails.
        /// </summary>
        private void DeleteSelectedItems_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DeleteSelectedItems();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "DeleteSelectedItems_Click", true);
            }
        }

        /// <summary>
        /// Moves the selection, with its groups and file links, out of the area and into the
        /// recycle list.
        /// </summary>
        private void DeleteSelectedItems()
        {
            try
            {
                List<object> itemsForDrop = new List<object>();               
                this.CollectSelectedItems(itemsForDrop);
                if (itemsForDrop.Count > 0)
                {
                    // The area drops the items before they are recycled.
                    this.areaCtrl.OnEndDragDataItem(itemsForDrop);
                    Publisher.publisher.RecycleDataItems(itemsForDrop, true);
                    Publisher.publisher.ResortRecycle();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "DeleteSelectedItems", true);
            }
        }

        /// <summary>
        /// The window's PreviewMouseLeftButtonDown tunnels first and sets dragDropBreaked. This
        /// handler runs after it for presses on the tree and clears the flag, so only a press on
        /// the tree can start a drag.
        /// </summary>
        public void OnPreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Uses window coordinates, the same space OnMouseMove measures in.
                this.startPoint = e.GetPosition(null);
                this.dragDropBreaked = false;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "OnPreviewMouseLeftButtonDown", true);
            }
        }

        private void SetSortDescendingOrder(object source, string fieldName)
        {
            try
            {
                ICollectionView collectionView = CollectionViewSource.GetDefaultView(source);
                collectionView.SortDescriptions.Clear();
                collectionView.SortDescriptions.Add(new SortDescription(fieldName, ListSortDirection.Descending));
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetSortDescendingOrder", true);
            }
        }

        /// <summary>
        /// Ascending by receivedTime. Equal times, and any exception such as a null node, give 0.
        /// </summary>
        private static int CompareTreeNodesByReceiveTime(TreeViewMailNode x, TreeViewMailNode y)
        {
            try
            {
                if (x.receivedTime > y.receivedTime)
                {
                    return 1;
                }
                if (x.receivedTime < y.receivedTime)
                {
                    return -1;
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "CompareTreeNodesByReceiveTime", true);
            }
            // Reached for equal times and after an exception.
            return 0;
        }
        
        /// <summary>
        /// Numbers a group's children by receive time, oldest first, and indents older mails
        /// further. Example with 3 children: the oldest gets levelMargin 27 and imagesMargin 10,
        /// the next 22 and 5, the newest 17 and 0.
        /// </summary>
        public void SetLevelMargins(TreeViewMailNode groupNode)
        {
            try
            {
                // A copy is sorted, so the order of groupNode.items itself is unchanged.
                List<TreeViewMailNode> nodes = new List<TreeViewMailNode>(groupNode.items);
                nodes.Sort(CompareTreeNodesByReceiveTime);
                for (int i = 0; i < nodes.Count; i++)
                {
                    nodes[i].groupOrder = i;
                    // The indent step is 5 per newer sibling, on top of a fixed 17.
                    nodes[i].levelMargin = new Thickness(5 * (nodes.Count - i - 1) + 17, 0, 0, 0);
                    nodes[i].imagesMargin = new Thickness(5 * (nodes.Count - i - 1), 0, 0, 0);
                }
                nodes.Clear();
                nodes = null;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetLevelMargins", true);
            }
        }
        
        /// <summary>
        /// Fills collectedItems with every object a selection stands for: the mails, their file
        /// links, and for grouped mails the whole group with all its members. It also records each
        /// item's source area in collectedDataToArea.
        /// </summary>
        public void CollectSelectedItems(List<object> collectedItems)
        {
            try
            {
                System.Collections.IList selectedItems1 = this.treeViewMail.GetSelectedItems();
                // The map is rebuilt on every call, and OnEndDragDataItem reads it later.
                this.collectedDataToArea.Clear();
                if (selectedItems1 == null)
                {
                    return;
                }
                foreach (object dataItem in selectedItems1)
                {
                    TreeViewMailNode groupNode = null;
                    AreaCtrl sourceAreaCtrl = null;
                    if (dataItem is MailData)
                    {
                        MailData mailData = dataItem as MailData;
                        sourceAreaCtrl = AreasManager.instance.GetAreaCtrlByContentId(mailData.areaGuid, ObjectType.area);
                        // The IndexOf check also keeps Dictionary.Add from throwing on a repeated
                        // key, provided the caller's list starts empty, as in both callers.
                        if (collectedItems.IndexOf(dataItem) < 0)
                        {
                            collectedItems.Add(dataItem);
                            this.collectedDataToArea.Add(dataItem, sourceAreaCtrl);
                        }
                        // Every file link whose entryId equals the mail's EntryId is collected
                        // too, and its doNotMoveFile is cleared.
                        for (int linkIndex = 0; linkIndex < sourceAreaCtrl.areaInfo.fileLinkDataList.Count; linkIndex++)
                        {
                            if (sourceAreaCtrl.areaInfo.fileLinkDataList[linkIndex].fileInfo.entryId == mailData.EntryId)
                            {
                                if (collectedItems.IndexOf(sourceAreaCtrl.areaInfo.fileLinkDataList[linkIndex]) < 0)
                                {
                                    collectedItems.Add(sourceAreaCtrl.areaInfo.fileLinkDataList[linkIndex]);
                                    this.collectedDataToArea.Add(sourceAreaCtrl.areaInfo.fileLinkDataList[linkIndex], sourceAreaCtrl);
                                }
                                sourceAreaCtrl.areaInfo.fileLinkDataList[linkIndex].doNotMoveFile = false;
                            }
                        }
                    }
                    else if (dataItem is TreeViewMailNode)
                    {
                        object nodeData = ((TreeViewMailNode)dataItem).data;
                        // Area nodes are skipped entirely. Only mail and group nodes are
                        // collected.
                        if (!(nodeData is AreaCtrl))
                        {
                            if (nodeData is MailData)
                            {
                                MailData mailData = (MailData)nodeData;
                                sourceAreaCtrl = AreasManager.instance.GetAreaCtrlByContentId(mailData.areaGuid, ObjectType.area);
                                // A grouped mail widens to its whole group. The group node is
                                // marked as selected and nodeData becomes the group, so the group
                                // block below collects every member.
                                if (mailData.groupGuid != null)
                                {
                                    groupNode = this.FindNodeByDataIdInCollection(this.TreeNodes, mailData.groupGuid);
                                    if (groupNode != null)
                                    {
                                        groupNode.IsRealSelected = true;
                                        nodeData = groupNode.data;
                                    }
                                    else if (sourceAreaCtrl != null)
                                    {
                                        // If the group has no node in this tree, the group data is
                                        // taken from the source area instead.
                                        MailGroupData mailGroup = sourceAreaCtrl.areaInfo.mailGroups.GetItemById(mailData.groupGuid);
                                        if (mailGroup != null)
                                        {
                                            nodeData = mailGroup;
                                        }
                                    }
                                }
                                for (int linkIndex = 0; linkIndex < sourceAreaCtrl.areaInfo.fileLinkDataList.Count; linkIndex++)
                                {
                                    if (sourceAreaCtrl.areaInfo.fileLinkDataList[linkIndex].fileInfo.entryId == mailData.EntryId)
                                    {
                                        if (collectedItems.IndexOf(sourceAreaCtrl.areaInfo.fileLinkDataList[linkIndex]) < 0)
                                        {
                                            collectedItems.Add(sourceAreaCtrl.areaInfo.fileLinkDataList[linkIndex]);
                                            this.collectedDataToArea.Add(sourceAreaCtrl.areaInfo.fileLinkDataList[linkIndex], sourceAreaCtrl);
                                        }
                                        sourceAreaCtrl.areaInfo.fileLinkDataList[linkIndex].doNotMoveFile = false;
                                    }
                                }
                            }
                            if (nodeData is MailGroupData)
                            {
                                MailGroupData mailGroup = (MailGroupData)nodeData;
                                sourceAreaCtrl = AreasManager.instance.GetAreaCtrlByContentId(mailGroup.areaGuid, ObjectType.area);
                                // groupNode is already set when the selection came from a grouped
                                // mail. Otherwise it is looked up by the group's id.
                                if (groupNode == null)
                                {
                                    groupNode = this.FindNodeByDataIdInCollection(this.TreeNodes, mailGroup.mailGroupGuid);
                                }

                                // The group's current expanded state is saved before the group is
                                // handed on.
                                if (groupNode != null)
                                {
                                    mailGroup.isExpanded = groupNode.isExpanded;
                                    mailGroup.Save();
                                }

                                // Members are found by groupGuid in the source area's full mail
                                // list, not among the tree children, so mails without a node here
                                // are included as well.
                                for (int mailDataIndex = 0; mailDataIndex < sourceAreaCtrl.areaInfo.mailDataList.Count; mailDataIndex++)
                                {
                                    if (sourceAreaCtrl.areaInfo.mailDataList[mailDataIndex].groupGuid == mailGroup.mailGroupGuid)
                                    {
                                        if (collectedItems.IndexOf(sourceAreaCtrl.areaInfo.mailDataList[mailDataIndex]) < 0)
                                        {
                                            collectedItems.Add(sourceAreaCtrl.areaInfo.mailDataList[mailDataIndex]);
                                            this.collectedDataToArea.Add(sourceAreaCtrl.areaInfo.mailDataList[mailDataIndex], sourceAreaCtrl);
                                        }

                                        for (int linkIndex = 0; linkIndex < sourceAreaCtrl.areaInfo.fileLinkDataList.Count; linkIndex++)
                                        {
                                            if (sourceAreaCtrl.areaInfo.fileLinkDataList[linkIndex].fileInfo.entryId == sourceAreaCtrl.areaInfo.mailDataList[mailDataIndex].EntryId)
                                            {
                                                if (collectedItems.IndexOf(sourceAreaCtrl.areaInfo.fileLinkDataList[linkIndex]) < 0)
                                                {
                                                    collectedItems.Add(sourceAreaCtrl.areaInfo.fileLinkDataList[linkIndex]);
                                                    this.collectedDataToArea.Add(sourceAreaCtrl.areaInfo.fileLinkDataList[linkIndex], sourceAreaCtrl);
                                                }
                                                sourceAreaCtrl.areaInfo.fileLinkDataList[linkIndex].doNotMoveFile = false;
                                            }
                                        }
                                    }
                                }
                            }

                            // Last, the selected object itself (a mail or a group) is added.
                            if (nodeData != null)
                            {
                                if (collectedItems.IndexOf(nodeData) < 0)
                                {
                                    collectedItems.Add(nodeData);
                                    this.collectedDataToArea.Add(nodeData, sourceAreaCtrl);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {               
                ExceptionHandler.HandleException(exc, "CollectSelectedItems" , true);
            }
        }

        /// <summary>
        /// Starts a drag of the selected mails once the pointer has moved far enough with the left
        /// button held down.
        /// </summary>
        public void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // Нет перетаскивания при отсоединении списка.
                if (this.dragDropBreaked)
                {
                    return;
                }
                // No drag while a generation is pending, because the selected nodes belong to a
                // tree that is about to be replaced.
                if (this.validGenerateTreeItem != null)
                {
                    return;
                }
                
                Point mousePos = e.GetPosition(null);
                Vector diff = this.startPoint - mousePos;

                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    // Both axes are measured from the point recorded in
                    // OnPreviewMouseLeftButtonDown. Crossing the system minimum on either axis is
                    // enough to start.
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        // A 30 s wait that fails throws. The catch below logs it and no drag
                        // starts.
                        if (!Monitor.TryEnter(visualInterfaceLock, 30000))
                        {
                            Log.WriteTime("MailListForm.OnMouseMove lock timeout.");
                            throw new Exception("Deadlock in MailListForm.OnMouseMove.");
                        }
                        try
                        {
                            // The list is reused between drags and must be empty before
                            // CollectSelectedItems fills it; collectedDataToArea relies on that.
                            if (dragDataList != null)
                            {
                                dragDataList.Clear();
                            }
                            else
                            {
                                dragDataList = new List<object>();
                            }
                            this.CollectSelectedItems(dragDataList);

                            if (dragDataList.Count > 0)
                            {
                                DragDropObject dragdropObject = new DragDropObject();
                                dragdropObject.source = this;
                                for (int i = 0; i < dragDataList.Count; i++)
                                {
                                    dragdropObject.dragdropList.Add(dragDataList[i]);
                                }

                                DataObject dragData = new DataObject("mailFormat", dragdropObject);

                                // Other forms are shrunk while the drag is running. OnEndDrag
                                // restores them.
                                if (MainWindow.mainWnd != null)
                                {
                                    MainWindow.mainWnd.DelayedOpenedFormsToIconState();
                                }
                                MailTooltipManager.instance.CloseTooltipForms(this);

                                // DoDragDrop does not return until the drag ends, so
                                // visualInterfaceLock is held for the whole drag. Other threads
                                // waiting on it give up after 30 seconds and throw.
                                DragDrop.DoDragDrop(treeViewMail, dragData, DragDropEffects.Move);
                            }
                        }
                        finally
                        {
                            Monitor.Exit(visualInterfaceLock);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "OnMouseMove", true);
            }
        }
        
        public void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                lastEffect = e.Effects;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "OnGiveFeedback", true);
            }
        }

        /// <summary>
        /// Ends the drag when the left button is released, using the effect reported last by
        /// GiveFeedback.
        /// </summary>
        public void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            try
            {
                if ((e.KeyStates & DragDropKeyStates.LeftMouseButton) == 0)
                {
                    // OnMouseMove already holds this lock on the same thread while DoDragDrop
                    // runs. Monitor is reentrant, so this does not block.
                    lock (visualInterfaceLock)
                    {
                        OnEndDrag(lastEffect);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "OnQueryContinueDrag", true);
            }
        }

        /// <summary>
        /// Finishes a move or delete of items collected by CollectSelectedItems. The area updates
        /// always run on the main window's thread.
        /// </summary>
        public void OnEndDragDataItem(List<object> _dragDataList)
        {
            try
            {
                // All-mail mode: every item must be a key in collectedDataToArea, and the lookup
                // below throws otherwise. The list must therefore come from CollectSelectedItems
                // on this form, with no clear in between.
                if ((this.collectedDataToArea.Count > 0) && (this.currentHandlersMode == SetupCollectionChangedMode.allMail))
                {
                    // Map each dragged objects by source area control.
                    Dictionary<AreaCtrl, List<object>> deleteLists = new Dictionary<AreaCtrl, List<object>>();                    
                    foreach (object data in _dragDataList)
                    {
                        // Items are grouped per source area so that each area handles only its own
                        // items.
                        AreaCtrl sourceAreaControl = this.collectedDataToArea[data];
                        List<object> currentDeleteList = null;
                        if (deleteLists.ContainsKey(sourceAreaControl))
                        {
                            currentDeleteList = deleteLists[sourceAreaControl];
                        }
                        else
                        {
                            currentDeleteList = new List<object>();
                            deleteLists.Add(sourceAreaControl, currentDeleteList);
                        }
                        currentDeleteList.Add(data);
                    }

                    // Call their OnEndDragDataItem on their proper windows thread.
                    foreach (AreaCtrl sourceAreaCtrl in deleteLists.Keys)
                    {
                        // The area's new-message count is cleared before the removal runs.
                        sourceAreaCtrl.ClearNewMessageCount();
                        SimpleDelegate delegateOnEndDragDataItem = delegate()
                        {
                            sourceAreaCtrl.OnEndDragDataItem(deleteLists[sourceAreaCtrl]);
                        };
                        // Invoke is synchronous, so all areas are updated before the map is
                        // cleared.
                        MainWindow.mainWnd.Dispatcher.Invoke(delegateOnEndDragDataItem, new object[0]);
                    }
                    // With the map empty, later calls take the single-area branch until items are
                    // collected again.
                    this.collectedDataToArea.Clear();
                    deleteLists.Clear();
                }
                else            
                if (this.areaCtrl != null)
                {
                    this.areaCtrl.ClearNewMessageCount();
                    SimpleDelegate delegateOnEndDragDataItem = delegate()
                    {
                        // The tree is detached from TreeNodes while the area applies the change
                        // and reattached afterwards. The offsets saved here are restored after the
                        // reattach.
                        double savedVerticalOffset  = this.mailScrollViewer.VerticalOffset;
                        double savedHorisontalOffset = this.mailScrollViewer.HorizontalOffset;
                        this.treeViewMail.ItemsSource = null;                        
                        this.areaCtrl.OnEndDragDataItem(_dragDataList);
                        this.treeViewMail.ItemsSource = TreeNodes;
                        this.mailScrollViewer.ScrollToVerticalOffset(savedVerticalOffset);
                        this.mailScrollViewer.ScrollToHorizontalOffset(savedHorisontalOffset);
                    };
                    MainWindow.mainWnd.Dispatcher.Invoke(delegateOnEndDragDataItem, new object[0]);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "OnEndDragDataItem", true);
            }
        }

        /// <summary>
        /// Restores the other forms. With no effect, the dragged list is dropped, and the next drag
        /// creates a new one.
        /// </summary>
        public void OnEndDrag(DragDropEffects _lastEffect)
        {
            try
            {
                if (MainWindow.mainWnd != null)
                {
                    MainWindow.mainWnd.DelayedOpenedFormsToNormalState();
                }
                if ((_lastEffect == DragDropEffects.None) && (MailManager.mailManager != null))
                {
                    this.dragDataList = null;
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "OnEndDrag", true);
            }
        }

        /// <summary>
        /// Reselects and scrolls to the row saved at close. Only top-level rows have a container
        /// found by ContainerFromItem.
        /// </summary>
        public void ScrollTreeViewToSelected()
        {
            try
            {
                // The id may be stale, and then node is null and nothing is selected.
                TreeViewMailNode node = this.FindNodeByDataIdInCollection(this.TreeNodes, formSettings.selectedItemGuid);

                if(node != null)
                {
                    node.IsRealSelected = true;
                }

                DispatcherHelper.WaitForPriority();

                ScrollViewer sv = (ScrollViewer)treeViewMail.Template.FindName("_tv_scrollviewer_", treeViewMail);

                if (sv != null)
                {
                    ExtendedTreeViewItem nodeItem = this.treeViewMail.ItemContainerGenerator.ContainerFromItem(node) as ExtendedTreeViewItem;
                    if (nodeItem != null)
                    {
                        nodeItem.IsSelected = true;

                        Point nodeItemPosition = nodeItem.TransformToAncestor(this.treeViewMail).Transform(new Point(0, 0));
                        sv.ScrollToVerticalOffset(nodeItemPosition.Y);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "ScrollTreeViewToSelected", true);
            }
        }

        /// <summary>
        /// Fills the tree with 1500 random groups and mails without using any area data, then binds
        /// it.
        /// </summary>
        public void GenerateItems()
        {
            try
            {
                TreeNodes.Clear();
                Random rnd = new Random();
                const int recordsCount  = 1500;

                for (int i = 0; i < recordsCount; i++)
                {
                    // count 0 makes a plain mail node. 1 to 14 makes a group with that many
                    // children.
                    int count = rnd.Next(15);

                    TreeViewMailNode hn = new TreeViewMailNode();
                    hn.from = "tester@mail.example" + i.ToString();
                    hn.subject = "mail subject number " + i.ToString();
                    hn.from += hn.from;
                    hn.subject += hn.subject;
                    hn.isGroup = (count > 0);
                    hn.decoratedHeader = hn.subject + "(" + hn.from + ")";
                    // rnd.Next(3, 7) gives 3 to 6. 6 becomes Sent, 5 becomes Outbox, and 3 and 4
                    // are kept as they are.
                    int status = rnd.Next(3, 7);
                    if (status > 5)
                    {
                        status = (int)MailStatus.Sent;
                    }
                    else if (status > 4)
                    {
                        status = (int)MailStatus.Outbox;
                    }

                    // Header unread is set after the remap. For children it is set before the
                    // remap, at 1144.
                    hn.unread = (status == (int)MailStatus.PreInbox);
                    hn.mailStatus = status;

                    for (int j = 0; j < count; j++)
                    {
                        TreeViewMailNode sn = new TreeViewMailNode();
                        sn.subject = "sub subject " + j.ToString();
                        sn.subject += sn.subject;
                        sn.from = "sub from " + j.ToString();
                        sn.from += sn.from;
                        sn.decoratedHeader = sn.subject + "(" + sn.from + ")";
                        sn.isGroupedData = true;
                        sn.parentNode = hn;

                        status = rnd.Next(3, 7);                                
                        sn.unread = (status == (int)MailStatus.PreInbox);
                        // Child indent grows by 3 per index: child 0 at 0, child 4 at 12.
                        sn.levelMargin = new Thickness(j * 3, 0, 0, 0);
                        if (status > 5)
                        {
                            status = (int)MailStatus.Sent;
                        }
                        else if (status > 4)
                        {
                            status = (int)MailStatus.Outbox;
                        }
                        sn.mailStatus = status;

                        hn.items.Add(sn);
                    }
                    TreeNodes.Add(hn);
                }

                this.treeViewMail.ItemsSource = this.TreeNodes;
            }
            catch (Exception exc)
            {                
                ExceptionHandler.HandleException(exc, "GenerateItems" , true);
            }
        }

        /// <summary>
        /// Starts a full regeneration through GenerateTreeQueue. The tree is swapped later in
        /// MailTreeGenerated, and the sand glass stays on until ResortTreeView clears
        /// treeChangesWait.
        /// </summary>
        public void SetItemsSource(IEnumerable<MailData> mailItemsSource)
        {
            try
            {
                this.treeChangesWait = true;
                this.TurnSandGlassOnSafe(true);

                // mailItemsSource is used only when there is no areaCtrl. Otherwise the tree is
                // rebuilt from area data and the argument is ignored, which is why callers pass
                // null.
                if (this.areaCtrl != null)
                {
                    bool sortAddress = this.formSettings.sortField == MailListSortField.addressField;                                        
                    GenerateTreeItem newItem = null; 
                    lock (this.validGenerateTreeItemLock)
                    {
                        newItem = null;
                        if (this.currentHandlersMode == SetupCollectionChangedMode.allMail)
                        {
                            // Area order is fixed: the unsorted-mail area first, then
                            // areasCtrlList in list order.
                            List<AreaCtrl> areas = new List<AreaCtrl>();
                            areas.Add(AreasManager.instance.notSortedMailAreaCtrl);
                            for (int areaIndex = 0; areaIndex < AreasManager.instance.areasCtrlList.Count; areaIndex++)
                            {
                                areas.Add(AreasManager.instance.areasCtrlList[areaIndex]);
                            }
                            newItem = new GenerateTreeItem(areas, this.areaCtrl, MailManager.mailManager.allGroupList, MailManager.mailManager.allMailList, new MailTreeGeneratedCallback(this.MailTreeGenerated), !this.formSettings.showOnlyUnread, sortAddress, true);
                            newItem.forceAreaExpandedFlag = !(allMailListCollapsed);
                            // One-shot flag: only the first all-mail generation after opening
                            // forces the area nodes' expanded state from allMailListCollapsed.
                            // Later generations do not set forceSetAreaExpanded.
                            if (setForceCollapsedFlag)
                            {
                                newItem.forceSetAreaExpanded = true;
                                setForceCollapsedFlag = false;
                            }
                        }
                        else
                        {
                            newItem = new GenerateTreeItem(null, this.areaCtrl, this.areaCtrl.areaInfo.mailGroups, this.areaCtrl.areaInfo.mailDataList, new MailTreeGeneratedCallback(this.MailTreeGenerated), !this.formSettings.showOnlyUnread, sortAddress, false);
                        }
                        // The request is recorded before it is enqueued, under the same lock, so
                        // MailTreeGenerated recognises it as current even if the queue finishes
                        // immediately.
                        this.validGenerateTreeItem = newItem;
                        this.generateTreeQueue.EnqueueGenerateTree(newItem);
                    }
                }
                else
                {
                    // Without an area, the given sequence is bound directly and sorted newest
                    // first.
                    this.treeViewMail.ItemsSource = mailItemsSource;
                    this.treeViewMail.Items.SortDescriptions.Clear();
                    this.treeViewMail.Items.SortDescriptions.Add(new SortDescription("receivedTime", ListSortDirection.Descending));
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetItemsSource", true);
            }
        }

        /// <summary>
        /// Clears a node that has been taken out of the tree. groupOrder -1 and the marker strings
        /// make it recognisable if something still holds it. A null node is ignored.
        /// </summary>
        private void EraseNodeData(TreeViewMailNode tvmn)
        {
            try
            {
                if (tvmn == null)
                {
                    return;
                }
                // Почитсить ссылки на объекты для уборки мусора. GC
                tvmn.data = null;
                // Same marker for every text field.
                string erasedString = "--ERASED--";
                tvmn.body = erasedString;                
                tvmn.decoratedHeader = erasedString;
                tvmn.subject = erasedString;
                tvmn.sortAddress = erasedString;
                tvmn.from = erasedString;
                tvmn.groupOrder = -1;
                tvmn.parentNode = null;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "EraseNodeData", true);
            }
        }

        /// <summary>
        /// Only Remove changes the tree here. Add, Replace and Reset are ignored.
        /// </summary>
        void mailGroups_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {   
                string collectionAreaGuid = "";
                if (sender is MailGroupList)
                {
                    collectionAreaGuid = ((MailGroupList)sender).areaGuid;
                }

                AreaCtrl collectionArea = AreasManager.instance.GetAreaCtrlByContentId(collectionAreaGuid, ObjectType.area);

                SortableObservableCollection<TreeViewMailNode> collectionForAdding = null;
                // In one-task mode the top level is searched. In all-mail mode the search covers
                // the area's subtree, falling back to the top level when the area node is missing.
                if (this.currentHandlersMode == SetupCollectionChangedMode.oneTask)
                {
                    collectionForAdding = this.TreeNodes;
                }
                else if (this.currentHandlersMode == SetupCollectionChangedMode.allMail)
                {
                    TreeViewMailNode areaTreeNode = null;
                    if (collectionArea != null)
                    {
                        areaTreeNode = this.FindNodeByDataInCollection(this.TreeNodes, collectionArea, collectionArea.areaInfo.areaGuid);
                    }
                    if (areaTreeNode != null)
                    {
                        collectionForAdding = areaTreeNode.items;
                    }
                    else
                    {
                        collectionForAdding = this.TreeNodes;
                    }
                }

                // e is captured by the delegate below and read later on the dispatcher.
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        SimpleDelegate delegateRemove = delegate()
                        {
                            for (int i = 0; i < e.OldItems.Count; i++)
                            {
                                MailGroupData mg = (MailGroupData)e.OldItems[i];
                                TreeViewMailNode node = this.FindNodeByDataInCollection(collectionForAdding, mg, collectionAreaGuid);
                                if (node != null)
                                {
                                    // A node with a parent is only unlinked. A top-level node is
                                    // also erased.
                                    if (node.parentNode != null)
                                    {
                                        node.parentNode.items.Remove(node);
                                    }
                                    else
                                    {
                                        collectionForAdding.Remove(node);
                                        EraseNodeData(node);
                                    }
                                    node = null;
                                }
                            }

                            // The preview is cleared unless the active item still exists in the
                            // searched collection.
                            TreeViewItem activeItem = TreeViewSelectionExtensions.GetActiveItem(this.treeViewMail);
                            bool clearFlag = false;

                            if (activeItem == null)
                            {
                                clearFlag = true;
                            }
                            else
                            {
                                TreeViewMailNode selected = (TreeViewMailNode)TreeViewSelectionExtensions.GetTVIHeader(activeItem);
                                if (selected == null)
                                {
                                    clearFlag = true;
                                }
                                else if (FindNodeByDataInCollection(collectionForAdding, selected, collectionAreaGuid) == null)
                                {
                                    clearFlag = true;
                                }
                            }

                            if (clearFlag)
                            {
                                ClearPreview();
                            }
                        };
                        // Queued at Send priority and not awaited, so the handler returns before
                        // the nodes are removed.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Send, delegateRemove);
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "mailGroups_CollectionChanged", true);
            }
        }

        /// <summary>
        /// Applies incremental adds and removes on the dispatcher thread. Removals run first, so a
        /// group can be rebuilt by the add pass in the same call.
        /// </summary>
        private void GenerateTreeChange(IList<MailData> addMail, IList<MailData> removeMail, string areaGuid)
        {
            try
            {
                // Сначала удаляем.
                for (int mailIndex = 0; mailIndex < removeMail.Count; mailIndex++)
                {
                    // Nodes are searched in the whole tree, not only under the area node.
                    TreeViewMailNode tvmn = FindNodeByDataInCollection(this.TreeNodes, removeMail[mailIndex], areaGuid);
                    if (tvmn != null)
                    {
                        if (tvmn.parentNode != null)
                        {
                            if (tvmn.parentNode.isArea)
                            {
                                tvmn.parentNode.items.Remove(tvmn);
                                EraseNodeData(tvmn);
                            }
                            else if (tvmn.parentNode.isGroup)
                            {
                                // Removing one mail of a group removes the whole group node. The
                                // add pass below rebuilds a group only for mails listed in
                                // addMail.
                                TreeViewMailNode parentGroup = tvmn.parentNode;
                                if (parentGroup.parentNode == null)
                                {
                                    this.TreeNodes.Remove(parentGroup);
                                    EraseNodeData(parentGroup);
                                }
                                else
                                {
                                    parentGroup.parentNode.items.Remove(parentGroup);
                                    EraseNodeData(parentGroup);
                                }
                            }
                        }
                        else
                        {
                            this.TreeNodes.Remove(tvmn);
                            EraseNodeData(tvmn);
                        }
                    }
                }

                // In all-mail mode, new nodes go under this area's node when one exists. Otherwise
                // they go to the top level, with parentNode left null.
                AreaCtrl currentArea = AreasManager.instance.GetAreaCtrlByContentId(areaGuid, ObjectType.area);

                SortableObservableCollection<TreeViewMailNode> collectionForAdding = null;
                TreeViewMailNode areaTreeNode = null;

                if (this.currentHandlersMode == SetupCollectionChangedMode.oneTask)
                {
                    collectionForAdding = this.TreeNodes;
                }
                else if (this.currentHandlersMode == SetupCollectionChangedMode.allMail)
                {
                    TreeViewMailNode AreaTreeNode = null;
                    if (currentArea != null)
                    {
                        AreaTreeNode = this.FindNodeByDataInCollection(this.TreeNodes, currentArea, currentArea.areaInfo.areaGuid);
                    }
                    if (AreaTreeNode != null)
                    {
                        collectionForAdding = AreaTreeNode.items;
                        areaTreeNode = AreaTreeNode;
                    }
                    else
                    {
                        collectionForAdding = this.TreeNodes;
                    }
                }

                for (int mailIndex = 0; mailIndex < addMail.Count; mailIndex++)
                {
                    // Mails already shown anywhere in the tree are skipped, so a repeated Add does
                    // not create a duplicate node.
                    if (FindNodeByDataInCollection(this.TreeNodes, addMail[mailIndex], areaGuid) == null)
                    {
                        // A mail without a group id gets a standalone node. Note that it is built
                        // with this form's areaCtrl, not with currentArea.
                        if (addMail[mailIndex].groupGuid == "")
                        {
                            TreeViewMailNode newNode = GenerateTreeQueue.GenerateNodeForMailData(addMail[mailIndex], true, areaCtrl);
                            if (newNode != null)
                            {
                                collectionForAdding.Add(newNode);
                                newNode.parentNode = areaTreeNode;
                            }
                        }
                        else
                        {
                            // First mail of a group not yet shown: loose nodes of that group in
                            // the target collection are removed, then one group node is built from
                            // currentArea's mail list.
                            TreeViewMailNode groupNode = this.FindNodeByDataIdInCollection(collectionForAdding, addMail[mailIndex].groupGuid);
                            if (groupNode == null)
                            {
                                // Удалить письма переностимые в группу.
                                for (int n = collectionForAdding.Count - 1; n >= 0; n--)
                                {
                                    // The loop runs backwards so that RemoveAt does not shift
                                    // indices that are still to be visited.
                                    if (collectionForAdding[n].data is MailData)
                                    {
                                        MailData md = (MailData)collectionForAdding[n].data;
                                        if (md.groupGuid == addMail[mailIndex].groupGuid)
                                        {
                                            TreeViewMailNode newNode = collectionForAdding[n];
                                            collectionForAdding.RemoveAt(n);
                                            this.EraseNodeData(newNode);
                                        }
                                    }
                                }

                                // Добавить следующую группу.
                                MailGroupData mailGroupData = null;
                                for (int groupIndex = 0; groupIndex < currentArea.areaInfo.mailGroups.Count; groupIndex++)
                                {
                                    if (currentArea.areaInfo.mailGroups[groupIndex].mailGroupGuid == addMail[mailIndex].groupGuid)
                                    {
                                        mailGroupData = currentArea.areaInfo.mailGroups[groupIndex];
                                        break;
                                    }
                                }
                                // If the group is not in currentArea.areaInfo.mailGroups, nothing
                                // is added for this mail, and the loose nodes removed above stay
                                // removed.
                                if (mailGroupData != null)
                                {
                                    TreeViewMailNode newNode = GenerateTreeQueue.GenerateNodeForMailGroup(collectionForAdding, mailGroupData, currentArea.areaInfo.mailDataList, true, currentArea);
                                    if (newNode != null)
                                    {
                                        collectionForAdding.Add(newNode);
                                        newNode.parentNode = areaTreeNode;
                                    }
                                }
                            }
                            else
                            {
                                TreeViewMailNode subNode = GenerateTreeQueue.GenerateNodeForMailData(addMail[mailIndex], true, areaCtrl);
                                if (subNode != null)
                                {
                                    // New members get groupOrder -Count. Example: the fourth mail
                                    // added to a group of three gets -3, below the 0..n-1 range
                                    // that SetLevelMargins assigns.
                                    subNode.groupOrder = -groupNode.items.Count;
                                    subNode.imagesMargin = new Thickness(0);
                                    subNode.levelMargin = new Thickness(17, 0, 0, 0);
                                    groupNode.items.Add(subNode);
                                    subNode.parentNode = groupNode;

                                    MailGroupData mailGroupData = (MailGroupData)groupNode.data;
                                    // The group's unread state and status icon are recomputed
                                    // after each added member.
                                    groupNode.CalculateUnreadStatus();
                                    SetItemStyleByData(groupNode, mailGroupData.unread, groupNode.mailStatus, groupNode.mailTrackingStatus, true);
                                }
                            }
                        }
                    }
                }

                // Sorted ascending by receivedTime. The order shown on screen comes from the
                // SortDescriptions that ResortTreeView applies.
                collectionForAdding.Sort(CompareTreeNodesByReceiveTime);

                object selectedObject = null;
                TreeViewItem activeItem = TreeViewSelectionExtensions.GetActiveItem(this.treeViewMail);

                if(activeItem != null)
                {
                    selectedObject = TreeViewSelectionExtensions.GetTVIHeader(activeItem);
                }
                
                // Covers both file and mail selections, so a selected attachment link also keeps
                // the preview.
                System.Collections.IList selectedItems = this.treeViewMail.GetSelectedItems(); // File+Mail Selections. 

                // When there is no active item and nothing is selected, the preview is cleared.
                // When there is an active item, the selection is reduced to it.
                if (selectedObject == null)
                {
                    if (selectedItems == null)
                    {
                        this.ClearPreview();
                    }
                    else if (selectedItems.Count == 0)
                    {
                        this.ClearPreview();
                    }
                }
                else
                {
                    this.treeViewMail.MakeSingleSelection(activeItem);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "GenerateTreeChange", true);
            }
        }

        private void UpdateNodesForMailItems(List<MailData> items, string areaGuid)
        {
            try
            {
                List<TreeViewMailNode> changedNodes = new List<TreeViewMailNode>();
                for (int itemIndex = 0; itemIndex < items.Count; itemIndex++)
                {
                    MailData md = items[itemIndex];
                    TreeViewMailNode tvmn = FindNodeByDataInCollection(this.TreeNodes, md, areaGuid);
                    if (tvmn != null)
                    {
                        changedNodes.Add(tvmn);
                        tvmn.unread = md.IsUnread;
                        tvmn.mailStatus = (int)md.mailStatus;
                        tvmn.mailTrackingStatus = (int)md.mailTrackingStatus;

                        if (tvmn.parentNode != null)
                        {
                            tvmn.parentNode.CalculateUnreadStatus();
                            changedNodes.Add(tvmn.parentNode);
                        }
                    }
                }

                SimpleDelegate delegateUpdateItems = delegate()
                {
                    for (int i = 0; i < changedNodes.Count; i++)
                    {
                        this.SetItemStyleByData(changedNodes[i], changedNodes[i].unread, changedNodes[i].mailStatus, changedNodes[i].mailTrackingStatus, true);
                    }
                };
                this.Dispatcher.Invoke(DispatcherPriority.Send, delegateUpdateItems);
            }
            catch (System.Exception exc)
            {
                ExceptionHandler.HandleException(exc, "delegateUpdateItems", true);
            }
        }

        /// <summary>
        /// Collection changes can be raised on any thread. Invoke runs the visual handler on the
        /// window's thread and blocks the raising thread until it returns, so changes are handled
        /// one at a time and in order.
        /// </summary>
        void mailDataList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            {
                SimpleDelegate gotoLoadingState = null;

                DebugTrace("mailDataList_CollectionChanged() checkpoint #1" );

                try
                {
                    // Already on the window's thread: the handler runs directly, because a nested
                    // Invoke is not needed there.
                    if (Thread.CurrentThread == this.Dispatcher.Thread)
                    {
                        DebugTrace("mailDataList_CollectionChanged() checkpoint #2-1");
                        mailDataList_CollectionChangedVisual(sender, e);
                    }
                    else
                    {
                        if (gotoLoadingState == null)
                        {
                            gotoLoadingState =
                                delegate()
                                {
                                    mailDataList_CollectionChangedVisual(sender, e);
                                }
                                ;
                        }
                        SimpleDelegate d = gotoLoadingState;
                        DebugTrace("mailDataList_CollectionChanged() checkpoint #2-2");
                        this.Dispatcher.Invoke(d, new object[0]);
                    }
                    return;
                }
                catch (System.Exception exc)
                {
                    ExceptionHandler.HandleException(exc, "mailDataList_CollectionChanged", true);
                    return;
                }
            }
        }

        /// <summary>
        /// Keeps area nodes in sync with AreasManager's list. This handler is attached only in
        /// all-mail mode.
        /// </summary>
        private void AreasCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Reset regenerates the whole tree instead of editing it.
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                {
                    this.SetItemsSource(null);
                }
                else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {                    
                    foreach (AreaCtrl areaCtrl in e.NewItems)
                    {
                        // The node is built directly, without the queue, so no completion callback
                        // is passed.
                        GenerateTreeItem newItem = new GenerateTreeItem(null, areaCtrl, areaCtrl.areaInfo.mailGroups, areaCtrl.areaInfo.mailDataList, null, !this.formSettings.showOnlyUnread, false, true);
                        TreeViewMailNode areaNode = GenerateTreeQueue.GenerateNodeForArea(areaCtrl, newItem);
                        if (areaNode != null)
                        {
                            Action addingArea = delegate()
                            {
                                this.TreeNodes.Add(areaNode);
                            };
                            // The node is built on the calling thread. Only the insertion into
                            // TreeNodes is moved to the dispatcher, and it is queued, not awaited.
                            if (Thread.CurrentThread != this.Dispatcher.Thread)
                            {
                                // It can serialize addings of areas.
                                this.Dispatcher.BeginInvoke(addingArea);
                            }
                            else
                            {
                                addingArea();
                            }
                            // The area's mail and group handlers are attached right away. Changes
                            // arriving before the queued insertion runs fall back to the top level
                            // in GenerateTreeChange.
                            this.AttachCollectionChangedToAreaCtrl(areaCtrl);
                        }
                    }
                }
                else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                {
                    foreach (AreaCtrl areaCtrl in e.OldItems)
                    {
                        // Handlers are detached before the node is looked up and removed.
                        this.DetachCollectionChangedToAreaCtrl(areaCtrl);
                        TreeViewMailNode areaNode = this.FindNodeByDataInCollection(this.TreeNodes, areaCtrl, areaCtrl.areaInfo.areaGuid);
                        if (areaNode != null)
                        {
                            Action removingArea = delegate()
                            {
                                this.TreeNodes.Remove(areaNode);
                            };
                            if (Thread.CurrentThread != this.Dispatcher.Thread)
                            {
                                this.Dispatcher.BeginInvoke(removingArea);
                            }
                            else
                            {
                                removingArea();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "AreasCollectionChanged", true);
            }
        }

        /// <summary>
        /// Applies one mailDataList change to the tree. Reset always regenerates. Replace, Add and
        /// Remove edit the tree in place unless a full generation is already pending.
        /// </summary>
        void mailDataList_CollectionChangedVisual(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

            DebugTrace("mailDataList_CollectionChangedVisual() checkpoint #1");
            
            try
            {
                string collectionAreaGuid = "";
                if (sender is MailDataList)
                {
                    collectionAreaGuid = ((MailDataList)sender).areaGuid;
                }

                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                {
                    this.SetItemsSource(null);
                }
                else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
                {
                    // While a full generation is pending, in-place edits would go to a tree that
                    // is about to be replaced. A new generation is requested instead, and it
                    // supersedes the pending one.
                    if (this.validGenerateTreeItem != null)
                    {
                        this.SetItemsSource(null);
                    }
                    else
                    {
                        // Equal counts are treated as a status change. Nodes are looked up by the
                        // old item references, because those are what node.data holds, and only
                        // the unread and status fields are refreshed.
                        if (e.NewItems.Count == e.OldItems.Count)
                        {
                            List<MailData> items = new List<MailData>();
                            for (int i = 0; i < e.OldItems.Count; i++)
                            {
                                items.Add((MailData)e.OldItems[i]);
                            }
                            this.UpdateNodesForMailItems(items, collectionAreaGuid);
                            return; 
                        }
                        List<MailData> addMail1 = new List<MailData>();
                        List<MailData> removeMail1 = new List<MailData>();
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            addMail1.Add((MailData)e.NewItems[i]);
                        }
                        for (int i = 0; i < e.OldItems.Count; i++)
                        {
                            removeMail1.Add((MailData)e.OldItems[i]);
                        }

                        // The loop body sets operatingSuccess to false or throws, so it runs once.
                        bool operatingSuccess = true;
                        while (operatingSuccess)
                        {
                            DebugTrace("mailDataList_CollectionChangedVisual() checkpoint #2");
                            // Обработка изменений информации формы запрессована.
                            if (!Monitor.TryEnter(this.visualInterfaceLock, 30000))
                            {
                                Log.WriteTime("MailListForm.mailDataList_CollectionChangedVisual lock timeout.");
                                throw new Exception("Deadlock in MailListForm.mailDataList_CollectionChangedVisual.");
                            }
                            // A 30 s wait on visualInterfaceLock that fails throws, and the outer
                            // catch logs it. The tree is then left without this change.
                            try
                            {
                                DebugTrace("mailDataList_CollectionChangedVisual() checkpoint #3");
                                // Ограничение генерации: одна генерация каждый раз.
                                Monitor.Enter(treeLock);

                                try
                                {
                                    DebugTrace("mailDataList_CollectionChangedVisual() checkpoint #4");
                                    SimpleDelegate delegateTestRemove = delegate()
                                    {
                                        this.GenerateTreeChange(addMail1, removeMail1, collectionAreaGuid);
                                        // Selection is cleared whenever the change removed mails.
                                        if (removeMail1.Count > 0)
                                        {
                                            this.treeViewMail.ClearSelection();
                                        }
                                    }
                                    ;
                                    // Only the scheduling happens under the locks. The tree edit
                                    // itself runs later on the dispatcher at Send priority, after
                                    // both locks are released.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Send, delegateTestRemove);
                                }
                                finally
                                {
                                    Monitor.Exit(treeLock);
                                }
                                operatingSuccess = false;
                            }
                            finally
                            {
                                DebugTrace("mailDataList_CollectionChangedVisual() checkpoint #5");
                                // Обработка изменений информации формы запрессована.
                                Monitor.Exit(visualInterfaceLock);
                            }
                        }
                    }
                    this.ResortTreeView();
                }
                else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    if (this.validGenerateTreeItem != null)
                    {
                        this.SetItemsSource(null);
                    }
                    else
                    {
                        // Add path: treeLock is held for the whole block, including the nested
                        // visualInterfaceLock wait below.
                        DebugTrace("mailDataList_CollectionChangedVisual() checkpoint #6");
                        // Ограничение генерации: одна генерация каждый раз.
                        lock (treeLock)
                        {
                            DebugTrace("mailDataList_CollectionChangedVisual() checkpoint #7");
                            List<MailData> addMail = new List<MailData>();
                            List<MailData> removeMail = new List<MailData>();
                            for (int i = 0; i < e.NewItems.Count; i++)
                            {
                                addMail.Add((MailData)e.NewItems[i]);
                            }
                            bool operatingSuccess = true;
                            while (operatingSuccess)
                            {
                                DebugTrace("mailDataList_CollectionChangedVisual() checkpoint #8");
                                // Обработка изменений информации формы запрессована.
                                if (!Monitor.TryEnter(this.visualInterfaceLock, 30000))
                                {
                                    DebugTrace("MailListForm.mailDataList_CollectionChangedVisual (2) lock timeout.");
                                    throw new Exception("Deadlock in MailListForm.mailDataList_CollectionChangedVisual (2).");
                                }
                                try
                                {
                                    DebugTrace("mailDataList_CollectionChangedVisual() checkpoint #9");
                                    // Ограничение генерации: одна генерация каждый раз.
                                    Monitor.Enter(treeLock);

                                    // The treeLock entered just above is already held by the
                                    // enclosing lock statement. Monitor is reentrant, so the Enter
                                    // only raises the hold count and the Exit in finally lowers it
                                    // again.
                                    try
                                    {
                                        DebugTrace("mailDataList_CollectionChangedVisual() checkpoint #10");
                                        SimpleDelegate delegateTestAdd = delegate()
                                        {
                                            this.GenerateTreeChange(addMail, removeMail, collectionAreaGuid);
                                        }
                                        ;
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Send, delegateTestAdd);
                                    }
                                    finally
                                    {
                                        Monitor.Exit(treeLock);
                                    }
                                    operatingSuccess = false;
                                }
                                finally
                                {
                                    DebugTrace("mailDataList_CollectionChangedVisual() checkpoint #11");
                                    // Обработка изменений информации формы запрессована.
                                    Monitor.Exit(visualInterfaceLock);
                                }
                            }
                        }
                        this.ResortTreeView();
                    }
                }
                else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                {
                    // Remove path: nodes are unlinked directly without EraseNodeData. Unlike
                    // GenerateTreeChange, a mail inside a group is removed only from its group
                    // node, not together with the group.
                    if (this.validGenerateTreeItem != null)
                    {
                        this.SetItemsSource(null);
                    }
                    else
                    {
                        DebugTrace("mailDataList_CollectionChangedVisual() checkpoint #12");
                        lock (treeLock)
                        {
                            DebugTrace("mailDataList_CollectionChangedVisual() checkpoint #13");
                            for (int i = 0; i < e.OldItems.Count; i++)
                            {
                                // Lookup matches both the object reference and the sender's
                                // areaGuid. A mail with the same reference shown for another area
                                // is not touched.
                                TreeViewMailNode tvmn = FindNodeByDataInCollection(this.TreeNodes, e.OldItems[i], collectionAreaGuid);
                                if (tvmn != null)
                                {
                                    if (tvmn.parentNode != null)
                                    {
                                        tvmn.parentNode.items.Remove(tvmn);
                                    }
                                    else
                                    {
                                        this.TreeNodes.Remove(tvmn);
                                    }
                                    tvmn = null;
                                }
                            }
                        }
                        this.ResortTreeView();
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "mailDataList_CollectionChanged", true);
            }
            DebugTrace("mailDataList_CollectionChangedVisual() checkpoint #14");
        }
        
        /// <summary>
        /// Replaces, not appends: earlier sort descriptions are cleared first.
        /// </summary>
        private void SetTreeViewSortOrder(object source, List<KeyValuePair<string, ListSortDirection>> sortFieldsList)
        {
            try
            {
                ICollectionView collectionView = CollectionViewSource.GetDefaultView(source);
                collectionView.SortDescriptions.Clear();
                for (int i = 0; i < sortFieldsList.Count; i++)
                {
                    collectionView.SortDescriptions.Add(new SortDescription(sortFieldsList[i].Key, sortFieldsList[i].Value));
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetTreeViewSortOrder" , true);
            }
            
        }

        /// <summary>
        /// Builds the SortDescriptions for one level. Area levels ignore the user's field and
        /// direction.
        /// </summary>
        private void SetSortFieldListForCollection(ItemCollection itemCollection, bool isAreaCollection)
        {
            try
            {
                List<KeyValuePair<string, ListSortDirection>> sortFieldsList = new List<KeyValuePair<string, ListSortDirection>>();
                ListSortDirection currentSortDirection;
                if (formSettings.sortAscending)
                {
                    currentSortDirection = ListSortDirection.Ascending;
                }
                else
                {
                    currentSortDirection = ListSortDirection.Descending;
                }
                // Areas: priority descending, then weight descending, then creation date
                // ascending.
                if (isAreaCollection)
                {
                    sortFieldsList.Add(new KeyValuePair<string, ListSortDirection>("data.areaInfo.priority", ListSortDirection.Descending));
                    sortFieldsList.Add(new KeyValuePair<string, ListSortDirection>("data.areaInfo.weight", ListSortDirection.Descending));
                    sortFieldsList.Add(new KeyValuePair<string, ListSortDirection>("data.areaInfo.sortCreateDate", ListSortDirection.Ascending));
                }
                else
                {
                    if (formSettings.sortField == MailListSortField.receivedDateField)
                    {
                        sortFieldsList.Add(new KeyValuePair<string, ListSortDirection>("receivedTime", currentSortDirection));
                    }
                    else if (formSettings.sortField == MailListSortField.subjectField)
                    {
                        sortFieldsList.Add(new KeyValuePair<string, ListSortDirection>("subject", currentSortDirection));
                    }
                    else if (formSettings.sortField == MailListSortField.addressField)
                    {
                        sortFieldsList.Add(new KeyValuePair<string, ListSortDirection>("sortAddress", currentSortDirection));
                        // Address sort breaks ties by receivedTime, always newest first, whatever
                        // the chosen direction.
                        sortFieldsList.Add(new KeyValuePair<string, ListSortDirection>("receivedTime", ListSortDirection.Descending));
                    }
                }
                this.SetTreeViewSortOrder(itemCollection, sortFieldsList);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetSortFieldListForCollection" , true);
            }
        }

        /// <summary>
        /// Re-applies sorting to the tree views, selects the first item, scrolls to the top and
        /// clears treeChangesWait. It can be called from any thread.
        /// </summary>
        private void ResortTreeView()
        {            
            try
            {
                // Checks against the main window's thread. On any other thread the same work is
                // done through Invoke.
                if (Thread.CurrentThread == MainWindow.mainWnd.currentThread)
                {
                    // One-task mode collapses every group before each resort, so a resort resets
                    // any expanded groups.
                    if (this.currentHandlersMode != SetupCollectionChangedMode.allMail)
                    {
                        this.CollapseExpandAll(true);
                        this.SetSortFieldListForCollection(treeViewMail.Items, false);
                    }
                    else
                    {
                        // All-mail mode sorts each area's children in its own view, then sorts the
                        // areas themselves.
                        foreach (TreeViewMailNode node in TreeNodes)
                        {
                            TreeViewItem tvi = FindTVI(treeViewMail, node);
                            if (tvi != null)
                            {
                                this.SetSortFieldListForCollection(tvi.Items, false);
                            }
                        }
                        // FindTVI finds only realized containers. Areas without one keep the sort
                        // their view had before.
                        this.SetSortFieldListForCollection(treeViewMail.Items, true);
                    }                    
                    ICollectionView collectionView = CollectionViewSource.GetDefaultView(treeViewMail.Items);
                    // After every resort the first item is selected and the view scrolls to the
                    // top.
                    collectionView.MoveCurrentToFirst();
                    TreeViewMailNode node1 = (TreeViewMailNode)collectionView.CurrentItem;
                    if (node1 != null)
                    {
                        node1.IsRealSelected = true;
                    }
                    
                    // This reset happens after SetNewTreeNodes has restored its offset, so the
                    // restored position does not survive the resort.
                    mailScrollViewer.ScrollToVerticalOffset(0);
                    this.SetSortVisualChanges();
                    
                    treeChangesWait = false;
                    TurnSandGlassOnSafe(false);
                }
                else
                {
                    // Same as the branch above, but it also commits the selection on the
                    // container.
                    SimpleDelegate delegateResort = delegate()
                    {
                        if (this.currentHandlersMode != SetupCollectionChangedMode.allMail)
                        {
                            this.CollapseExpandAll(true);
                            this.SetSortFieldListForCollection(treeViewMail.Items, false);
                        }
                        else
                        {
                            foreach (TreeViewMailNode node in TreeNodes)
                            {
                                TreeViewItem tvi = FindTVI(treeViewMail, node);
                                if (tvi != null)
                                {
                                    this.SetSortFieldListForCollection(tvi.Items, false);
                                }
                            }
                            this.SetSortFieldListForCollection(treeViewMail.Items, true);
                        }
                        ICollectionView collectionView = CollectionViewSource.GetDefaultView(this.treeViewMail.Items);
                        collectionView.MoveCurrentToFirst();
                        TreeViewMailNode node1 = (TreeViewMailNode)collectionView.CurrentItem;                        
                        treeViewMail.SetCommitSelection(true);

                        if (node1 != null)
                        {
                            node1.IsRealSelected = true;
                            node1.IsSelected = true;
                        }

                        TreeViewItem tvi1 = this.FindTVI(this.treeViewMail, node1);
                        if (tvi1 != null)
                        {
                            tvi1.SetIsSelected(true);
                        }

                        mailScrollViewer.ScrollToVerticalOffset(0);
                        this.SetSortVisualChanges();
                    }
                    ;
                    // Invoke waits, so treeChangesWait is cleared only after the sort has been
                    // applied.
                    this.Dispatcher.Invoke(delegateResort, new object[0]);
                    treeChangesWait = false;
                    TurnSandGlassOnSafe(false);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "ResortTreeView", true);
            }
        }

        private Image GetSortImage(TabItem ti)
        {            
            try
            {
                return (Image)ti.Template.FindName("image", ti);                
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "GetSortImage" , true);
            }
            return null;          
        }
        
        /// <summary>
        /// Marks the active sort tab and shows the direction image on it only.
        /// </summary>
        private void SetSortVisualChanges()
        {
            try
            {
                Image imageDate = GetSortImage(tabItemSortDate);
                Image imageSubject = GetSortImage(tabItemSortSubject);
                Image imageAddress = GetSortImage(tabItemSortAddress);

                Style directionStyle = null;
                if (formSettings.sortAscending)
                {
                    directionStyle = (Style)Application.Current.Resources["SortDirectionAscending"];
                }
                else
                {
                    directionStyle = (Style)Application.Current.Resources["SortDirectionDescending"];
                }

                if (formSettings.sortField == MailListSortField.receivedDateField)
                {
                    tabControlSort.SelectedItem = tabItemSortDate;
                    imageDate.Visibility = Visibility.Visible;
                    imageDate.Style = directionStyle;
                    imageSubject.Visibility = Visibility.Hidden;
                    imageAddress.Visibility = Visibility.Hidden;
                }
                else if (formSettings.sortField == MailListSortField.subjectField)
                {
                    tabControlSort.SelectedItem = tabItemSortSubject;
                    imageSubject.Visibility = Visibility.Visible;
                    imageSubject.Style = directionStyle;
                    imageDate.Visibility = Visibility.Hidden;
                    imageAddress.Visibility = Visibility.Hidden;
                }
                else if (formSettings.sortField == MailListSortField.addressField)
                {
                    tabControlSort.SelectedItem = tabItemSortAddress;
                    imageAddress.Visibility = Visibility.Visible;
                    imageAddress.Style = directionStyle;
                    imageSubject.Visibility = Visibility.Hidden;
                    imageDate.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetSortVisualChanges" , true);
            }
        }

        /// <summary>
        /// Depth-first search, returning the first node whose data is this exact object and whose
        /// areaGuid matches. Null if none.
        /// </summary>
        private TreeViewMailNode FindNodeByDataInCollection(ICollection<TreeViewMailNode> treeNodes, object data, string areaGuid)
        {
            try
            {
                foreach (TreeViewMailNode tvmn in treeNodes)
                {
                    // Both must match. The same object under another areaGuid is not a hit.
                    if ((tvmn.data == data) && (tvmn.areaGuid == areaGuid))
                    {
                        return tvmn;
                    }
                    // Children are searched before the next sibling.
                    TreeViewMailNode retNode = this.FindNodeByDataInCollection(tvmn.items, data, areaGuid);
                    if (retNode != null)
                    {
                        return retNode;
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "FindNodeByDataInCollection", true);
            }
            return null;
        }

        /// <summary>
        /// Depth-first search by mailGuid or mailGroupGuid. Area nodes never match but their
        /// children are searched.
        /// </summary>
        private TreeViewMailNode FindNodeByDataIdInCollection(ICollection<TreeViewMailNode> treeNodes, string dataGuid)
        {
            try
            {
                foreach (TreeViewMailNode tvmn in treeNodes)
                {
                    if (tvmn.data is MailData)
                    {
                        if ((tvmn.data as MailData).mailGuid == dataGuid)
                        {
                            return tvmn;
                        }
                    }
                    else if (tvmn.data is MailGroupData)
                    {
                        if ((tvmn.data as MailGroupData).mailGroupGuid == dataGuid)
                        {
                            return tvmn;
                        }
                    }
                    // The recursion continues below nodes of any data type.
                    TreeViewMailNode retNode = this.FindNodeByDataIdInCollection(tvmn.items, dataGuid);
                    if (retNode != null)
                    {
                        return retNode;
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "FindNodeByDataIdInCollection", true);
            }
            return null;
        }

        /// <summary>
        /// Any size change cancels a drag that has not yet started.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                this.dragDropBreaked = true;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "Window_SizeChanged", true);
            }
        }

        /// <summary>
        /// Turns the tree's help tooltip on or off. Off means a 100000 ms initial delay and no
        /// content, on means 1000 ms and the text.
        /// </summary>
        public void SetTreeViewTooltipEnabled(bool ttEnabled)
        {
            try
            {
                    ScrollViewer sv = (ScrollViewer)treeViewMail.Template.FindName("_tv_scrollviewer_", treeViewMail);

                ToolTip tt = (ToolTip)this.treeViewMail.Template.FindName("_tooltip", treeViewMail);
                if (tt != null)
                {
                    if (!ttEnabled)
                    {
                        sv.ToolTip = null;
                        tt.Content = null;
                        this.treeViewMail.SetValue(System.Windows.Controls.ToolTipService.InitialShowDelayProperty, 100000);
                        sv.SetValue(System.Windows.Controls.ToolTipService.InitialShowDelayProperty, 100000);
                    }
                    else
                    {
                        this.treeViewMail.SetValue(System.Windows.Controls.ToolTipService.InitialShowDelayProperty, 1000);
                        sv.SetValue(System.Windows.Controls.ToolTipService.InitialShowDelayProperty, 1000);
                        tt.Content = "Here, you can keep your emails for the Task. To make email read/unread, select an email or email group and press [CTRL]+Q. Double click the crystal bead to expand/collapse the email group or select a group and press [arrow right]/[arrow left]. You may find this useful to work with keys as a fast way to change the email’s status. To move any email(s) to another Task, simply take it and drag it to any other Task box. Please note that all emails in a group are taken to another Task to ensure consistency. You can close this emails list quickly by pressing the [ESC] key. Please see what the buttons here can do for you. Right click to see the context menu options.";
                        sv.ToolTip = tt;
                    }

                    tt.IsEnabled = ttEnabled;
                    if (!ttEnabled)
                    {
                        tt.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        tt.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetTreeViewTooltip", false);
            }
        }
        
        /// <summary>
        /// Applies the app-wide tooltip setting to this form's panels.
        /// </summary>
        public void SetApplicationToolTipsEnabled()
        {
            try
            {
                bool AppTooltipsEnabled = UserSettings.userSettings.applicationTooltipsEnabled;
                if (this.menuItemEnablePreviews != null)
                {
                    this.menuItemEnablePreviews.IsChecked = UserSettings.userSettings.mailListTooltipsEnabled;
                }
                // The tooltip checkbox reflects the user setting only while the preview is open.
                if (formSettings.previewExpanded)
                {
                    this.cbTreeViewToolTipEnabled.IsChecked = UserSettings.userSettings.mailListTooltipsEnabled;
                }
                else
                {
                    this.cbTreeViewToolTipEnabled.IsChecked = false;
                }
                if (AppTooltipsEnabled)
                {
                    this.gridTitle.ToolTip = "Here, you can keep your emails for the Task. To make email read/unread, select an email or email group and press [CTRL]+Q. Double click the crystal bead to expand/collapse the email group or select a group and press [arrow right]/[arrow left]. You may find this useful to work with keys as a fast way to change the email’s status. To move any email(s) to another Task, simply take it and drag it to any other Task box. Please note that all emails in a group are taken to another Task to ensure consistency. You can close this emails list quickly by pressing the [ESC] key. Please see what the buttons here can do for you. Right click to see the context menu options.";
                }
                else
                {
                    this.gridTitle.ToolTip = null;
                }

                this.webBrowserTarget.SetValue(ToolTipBehavior.ToolTipEnabledProperty, AppTooltipsEnabled);
                this.gridMailPreviewHeader.SetValue(ToolTipBehavior.ToolTipEnabledProperty, AppTooltipsEnabled);
                this.listAttachments.SetValue(ToolTipBehavior.ToolTipEnabledProperty, AppTooltipsEnabled);
                this.stackSortAndFilter.SetValue(ToolTipBehavior.ToolTipEnabledProperty, AppTooltipsEnabled);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetApplicationToolTipsEnabled" , true);
            }
        }
        
        /// <summary>
        /// Copies the current window geometry into formSettings and saves the attachment-list
        /// height straight into UserSettings.
        /// </summary>
        private void fillFormSettings()
        {
            try
            {
                formSettings.left = (int)this.Left;
                formSettings.top = (int)this.Top;
                formSettings.width = (int)this.ActualWidth;
                formSettings.height = (int)this.ActualHeight;
                formSettings.areaGuid = areaCtrl.areaInfo.areaGuid;
                formSettings.formMaximized = this.WindowState == WindowState.Maximized;
                formSettings.mailListWidth = (int)columnMailList.ActualWidth;
                // The attachment height is a single user-wide value and is saved at once, so all
                // mail list forms share it.
                UserSettings.userSettings.attachmentListHeight = (int)rowAttachments.ActualHeight;
                UserSettings.userSettings.Save();
                // Preview width excludes the collapse button and its left margin. Example: column
                // 530, button 24 wide with margin 5, stores 501.
                if (formSettings.previewExpanded)
                {
                    double expandingButtonWidth = (buttonExpandCollapse.ActualWidth + buttonExpandCollapse.Margin.Left);
                    formSettings.previewWidth = (int)(columnPreview.ActualWidth - expandingButtonWidth);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "fillFormSettings" , true);
            }
        }

        /// <summary>
        /// Tears down in a fixed order: stop input and handlers, free the browser and timer, detach
        /// collection handlers before disposing the generator, then save window, group and mode
        /// settings.
        /// </summary>
        private void mailListWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // The global wheel hook is removed outside the lock.
                InterceptMouse.InterceptMouseWheel -= new EventHandler<InterceptMouseEventArgs>(GlobalMouseWheel);
                // Set before the lock is taken, so MailTreeGenerated, SetPreviewVisual and
                // ShowOverlay stop acting even while this method waits for the lock.
                this.isClosing = true;
                // Waits for a running drag, tree swap or preview fetch to release the lock.
                lock (visualInterfaceLock)
                {
                    Application.Current.Activated -= new EventHandler(Current_Activated);
                    Application.Current.Deactivated -= new EventHandler(Current_Deactivated);

                    // Освободить веб браузер.
                    if (this.webBrowserCreated)
                    {
                        webBrowserOverlayWF.DetachEventHandlers();
                        webBrowserOverlayWF.Close();
                        webBrowserOverlayWF = null;
                    }

                    // Освободить таймер обработки выделения.
                    this.timerSelectionChanged.Dispose();

                    // Закрыть подсказки.
                    MailTooltipManager.instance.CloseTooltipForms(this);

                    // The form is removed from the main window's list before its handlers are
                    // detached.
                    MainWindow.mainWnd.RemoveOpenedForm((object)this);

                    // Закрыть обработку изменений коллекций.
                    this.SetupCollectionChangedHandlers(SetupCollectionChangedMode.formClosing);
                    this.areaCtrl.areaInfo.mailGroups.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.mailGroups_CollectionChanged);

                    // Освободить генератор дерева [после обработки событий по изменению коллекций]
                    this.generateTreeQueue.Dispose();

                    // In normal state the current geometry is saved. When maximized the saved
                    // normal geometry is kept and only previewWidth is adjusted.
                    if (this.WindowState == WindowState.Normal)
                    {
                        this.fillFormSettings();
                    }
                    else if (this.WindowState == WindowState.Maximized)
                    {
                        // Example: mailListWidth 400, the maximized list now 700 wide,
                        // previewWidth 500. The growth is 300, which is below 450, so previewWidth
                        // becomes 200. Had it not been below, previewWidth would be width - 320,
                        // e.g. 580 for width 900.
                        if ((int)(columnMailList.ActualWidth - formSettings.mailListWidth) < formSettings.previewWidth - 50)
                        {
                            formSettings.previewWidth = formSettings.previewWidth - (int)(columnMailList.ActualWidth - formSettings.mailListWidth);
                        }
                        else
                        {
                            formSettings.previewWidth = formSettings.width - 20 - 300;
                        }
                    }
                    // Recorded for every state, including minimized.
                    formSettings.formMaximized = this.WindowState == WindowState.Maximized;
                    object selectedObject = null;

                    // The row to reopen at is the top visible one, searched from newest
                    // receivedTime to oldest.
                    List<TreeViewMailNode> tmpList1 = new List<TreeViewMailNode>(this.TreeNodes);
                    tmpList1.Sort(CompareTreeNodesByReceiveTime);
                    for (int i = tmpList1.Count - 1; i >= 0; i--)
                    {
                        ExtendedTreeViewItem tvi = (ExtendedTreeViewItem)this.treeViewMail.ItemContainerGenerator.ContainerFromItem(tmpList1[i]);
                        if ((tvi != null) && (tvi.IsVisible))
                        {
                            Point tmpPoint = tvi.TransformToAncestor(this.treeViewMail).Transform(new Point(0, 0));
                            // Rows whose top is above the tree's top are skipped.
                            if (tmpPoint.Y >= 0)
                            {
                                selectedObject = tmpList1[i];
                                break;
                            }
                        }
                    }
                    tmpList1.Clear();
                    tmpList1 = null;

                    // Сохранить списка состояние развёртывания групп.
                    for (int i = 0; i < TreeNodes.Count; i++)
                    {
                        // Expanded state is saved for top-level groups and for groups directly
                        // under area nodes, and only where it changed.
                        if (TreeNodes[i].data is MailGroupData)
                        {
                            MailGroupData mailGroup = (MailGroupData)TreeNodes[i].data;
                            if (TreeNodes[i].isExpanded != mailGroup.isExpanded)
                            {
                                mailGroup.isExpanded = TreeNodes[i].isExpanded;
                                mailGroup.Save();
                            }
                        }
                        else if (TreeNodes[i].data is AreaCtrl)
                        {
                            (TreeNodes[i].data as AreaCtrl).areaInfo.isExpanded = TreeNodes[i].isExpanded;

                            // Area expansion goes into areaInfo without a save call here.
                            for (int childIndex = 0; childIndex < TreeNodes[i].items.Count; childIndex++)
                            {
                                if (TreeNodes[i].items[childIndex].data is MailGroupData)
                                {
                                    MailGroupData mailGroup = (MailGroupData)TreeNodes[i].items[childIndex].data;
                                    if (TreeNodes[i].items[childIndex].isExpanded != mailGroup.isExpanded)
                                    {
                                        mailGroup.isExpanded = TreeNodes[i].items[childIndex].isExpanded;
                                        mailGroup.Save();
                                    }
                                }    
                            }
                        }
                    }

                    // ScrollTreeViewToSelected uses this id to reopen at the same row. Area rows
                    // leave the previous id in place.
                    if (selectedObject != null)
                    {
                        object so = ((TreeViewMailNode)selectedObject).data;
                        if (so is MailData)
                        {
                            formSettings.selectedItemGuid = ((MailData)so).mailGuid;
                        }
                        else if (so is MailGroupData)
                        {
                            formSettings.selectedItemGuid = ((MailGroupData)so).mailGroupGuid;
                        }
                    }

                    // Settings go to the in-memory cache at once and to the database through the
                    // queue.
                    formSettings.areaGuid = areaCtrl.areaInfo.areaGuid;                    
                    MailListFormSettingsCache.Cache.Update(formSettings);
                    DBQueryQueue.instance.EnqueueSaveTask(formSettings);

                    // Stored in the cache and in the system parameter, so the next form reads the
                    // same value.
                    MailListFormSettingsCache.Cache.AllMailListCollapsed = this.allMailListCollapsed;
                    SystemManagement.SaveIntParameter("AllMailListCollapsed", (this.allMailListCollapsed) ? 1 : 0);

                    // Only the unsorted area has the all-mail switch whose position is saved.
                    if (this.areaCtrl.areaInfo.priority == DataProviders.Enums.PriorityConst.NotSorted)
                    {
                        MailListFormSettingsCache.Cache.UnsortedAllMailsMode = (int)this.sliderSwitchAllMails.Value;
                        SystemManagement.SaveIntParameter("UnsortedAllMailsMode", (int)this.sliderSwitchAllMails.Value);
                    }
                    // The area is re-ranked on close, because reading mails may have changed its
                    // priority and weight.
                    this.areaCtrl.CalculatePriority();
                    this.areaCtrl.CalculateWeight();
                    this.areaCtrl.SynchronizeDataAndControl();

                    // Redraw happens only when AreasManager says the area needs animation.
                    if (AreasManager.instance.inAnimationNeededForArea(areaCtrl))
                    {
                        this.areaCtrl.focused = true;
                        Publisher.publisher.RedrawAreasEvent("MailListForm.Closing", false);
                    }

                    // The tree is unbound before the node collections are emptied.
                    treeViewMail.ItemsSource = null;
                    for (int i = 0; i < TreeNodes.Count; i++)
                    {
                        if (TreeNodes[i].items.Count > 0)
                        {
                            TreeNodes[i].items.Clear();
                        }
                    }
                    TreeNodes.Clear();
                }

                // Focus goes back to the main window.
                if (MainWindow.mainWnd != null)
                {
                    MainWindow.mainWnd.Activate();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "mailListWindow_Closing" , true);
            }
        }

        /// <summary>
        /// Finds the first realized top-level container under a probe point. verticalOffset returns
        /// the scroll offset at which that row starts, and stays 0 with a null item if none is
        /// found.
        /// </summary>
        private void GetFirstVisible(IList<TreeViewMailNode> nodes, double oldOffset, out TreeViewMailNode firstVisibleItem, out double verticalOffset)
        {
            firstVisibleItem = null;
            verticalOffset = 0;
            try
            {
                ScrollViewer sv = (ScrollViewer)treeViewMail.Template.FindName("_tv_scrollviewer_", this.treeViewMail);

                TreeViewMailNode visibleMailNode = null;
                ExtendedTreeViewItem visibleTreeViewItem = null;
                for (int i = 0; i < this.treeViewMail.Items.Count; i++)
                {
                    visibleTreeViewItem = (ExtendedTreeViewItem)this.treeViewMail.ItemContainerGenerator.ContainerFromIndex(i);
                    if (visibleTreeViewItem != null)
                    {
                        // The tree's point (5,9) is mapped into each container's coordinates. The
                        // first container that contains it is the row at the top-left of the
                        // viewport.
                        Point itemPosition = this.treeViewMail.TransformToVisual(visibleTreeViewItem).Transform(new Point(5, 9));
                        if((itemPosition.X >= 0) && (itemPosition.X <= visibleTreeViewItem.ActualWidth) && 
                           (itemPosition.Y >= 0) && (itemPosition.Y <= visibleTreeViewItem.ActualHeight))
                        {
                            visibleMailNode = (TreeViewMailNode)this.treeViewMail.ItemContainerGenerator.ItemFromContainer(visibleTreeViewItem);
                            break;
                        }
                    }
                }

                if (visibleMailNode != null && visibleTreeViewItem != null)
                {
                    Point nodeItemPosition = visibleTreeViewItem.TransformToVisual(this.treeViewMail).Transform(new Point(0, 0));
                    // nodeItemPosition.Y is negative when the row is partly scrolled out, so the
                    // sum is the offset of the row's top edge.
                    verticalOffset = sv.VerticalOffset + nodeItemPosition.Y;
                    firstVisibleItem = visibleMailNode;                    
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "GetFirstVisible" , true);
            }
        }       
        
        /// <summary>
        /// Estimates the scroll offset of a node from fixed row heights, without layout. A node
        /// that is not found gives 0. Example: a node at index 3 inside a group gives 38 + (3-1)*19
        /// = 76. If the group is at top-level index 2, and before it come an expanded group with 4
        /// items (38 + 3*19 = 95) and a plain row (38), the result is 76 + 95 + 38 = 209.
        /// </summary>
        private double GetNewOffset(IList<TreeViewMailNode> nodes, string nodeId)
        {
            try
            {
                TreeViewMailNode node = FindNodeByDataIdInCollection(nodes, nodeId);
                if (node == null)
                {
                    return 0;
                }
                TreeViewMailNode gNode;
                double gOffset = 0;
                int iOffset = 0;
                if (node.parentNode == null)
                {
                    gNode = node;
                }
                else
                {
                    gNode = node.parentNode;
                    gOffset = 38;
                    iOffset = node.parentNode.items.IndexOf(node);
                    // The first and second members of a group add nothing beyond the 38, so index
                    // 0 and index 1 both give 38.
                    if (iOffset >= 1)
                    {
                        gOffset += (iOffset - 1) * 19;
                    }
                }
                int gIndex = nodes.IndexOf(gNode);
                for (int i = 0; i < gIndex; i++)
                {
                    gOffset += 38;
                    // Only expanded groups with two or more children add extra height. Collapsed
                    // groups and single-child groups count as one row.
                    if (nodes[i].isGroup && nodes[i].isExpanded && (nodes[i].items.Count >= 2))
                    {
                        gOffset += (nodes[i].items.Count - 1) * 19;
                    }
                }
                return gOffset;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "GetNewOffset" , true);
            }
            return 0;
        }

        /// <summary>
        /// Walks top-level nodes from newest receivedTime to oldest and returns the first realized,
        /// visible one whose top is at or below the tree's top. Null if none.
        /// </summary>
        private TreeViewMailNode GetFirstVisibleTreeNode(out double verticalOffset)
        {
            TreeViewMailNode firstVisibleNode = null;
            verticalOffset = 0;
            try
            {
                List<TreeViewMailNode> tmpList = new List<TreeViewMailNode>(TreeNodes);
                tmpList.Sort(CompareTreeNodesByReceiveTime);
                for (int i = tmpList.Count - 1; i >= 0; i--)
                {
                    ExtendedTreeViewItem tvi = (ExtendedTreeViewItem)this.treeViewMail.ItemContainerGenerator.ContainerFromItem(tmpList[i]);
                    if ((tvi != null) && (tvi.IsVisible))
                    {
                        Point tmpPoint = tvi.TransformToAncestor(this.treeViewMail).Transform(new Point(0, 0));
                        if (tmpPoint.Y >= 0)
                        {
                            firstVisibleNode = tmpList[i];
                            break;
                        }
                    }
                    // Rows passed before the hit add a fixed 39 for groups and 10 for grouped
                    // data. Other rows add nothing.
                    if (tmpList[i].isGroup)
                    {
                        verticalOffset = verticalOffset + 39;
                    }
                    else if (tmpList[i].isGroupedData)
                    {
                        verticalOffset = verticalOffset + 10;
                    }
                }
                return firstVisibleNode;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "GetFirstVisibleTreeNode" , true);
            }
            return null;
        }
        
        /// <summary>
        /// Callback from GenerateTreeQueue. It can run on a worker thread, so the swap is queued to
        /// the dispatcher with BeginInvoke and this call does not wait for it.
        /// </summary>
        public void MailTreeGenerated(GenerateTreeItem generatedItem)
        {
            {
                SimpleDelegate gotoLoadingState = null;
                try
                {
                    // A queued generation can finish after the window has started closing. In that
                    // case nothing is touched.
                    if (this.isClosing)
                    {
                        return;
                    }
                    // Locks are taken in this order: visualInterfaceLock, then
                    // validGenerateTreeItemLock. SetItemsSource takes only the inner lock, so a
                    // new request can be registered while this method is waiting for the outer
                    // one.
                    lock (visualInterfaceLock)
                    {
                        lock (validGenerateTreeItemLock)
                        {
                            // Only the newest request counts. SetItemsSource replaces
                            // validGenerateTreeItem under this same lock, so a tree built for an
                            // older request is dropped here and cannot overwrite the result of a
                            // newer one.
                            if (!ReferenceEquals(generatedItem, this.validGenerateTreeItem))
                            {
                                return;
                            }
                            if (Thread.CurrentThread == this.Dispatcher.Thread)
                            {
                                SetNewTreeNodes(generatedItem);
                            }
                            else
                            {
                                if (gotoLoadingState == null)
                                {
                                    gotoLoadingState =
                                        delegate()
                                        {
                                            // While the marshalled swap runs, selection changes
                                            // caused by replacing the tree do not restart the
                                            // preview timer. The flag is set only on this path,
                                            // not when the call already arrives on the dispatcher
                                            // thread.
                                            this.selectionChangedSuppressed = true;
                                            SetNewTreeNodes(generatedItem);
                                            this.selectionChangedSuppressed = false;
                                        };
                                }
                                SimpleDelegate d = gotoLoadingState;
                                this.Dispatcher.BeginInvoke(d);
                            }
                        }
                    }
                }
                catch (System.Exception exc)
                {
                    ExceptionHandler.HandleException(exc, "TreeViewGenerated" , true);
                }
            }
        }

        /// <summary>
        /// Swaps in a freshly generated tree and tries to keep the same mail at the same scroll
        /// position. It must run on the dispatcher thread.
        /// </summary>
        public void SetNewTreeNodes(GenerateTreeItem generatedItem)
        {            
            try
            {
                try
                {
                    SortableObservableCollection<TreeViewMailNode> newItems = generatedItem.TreeNodes;

                    treeViewMail.ClearSelection();
                    SortableObservableCollection<TreeViewMailNode> oldTreeNodes = this.TreeNodes;

                    // Template is null until the tree has been templated. Without the scroll
                    // viewer the offset cannot be carried over, so nothing is swapped and the old
                    // tree stays bound.
                    if (this.treeViewMail.Template == null)
                    {
                        Log.WriteError(" SetNewTreeNodes (treeViewMail.Template == null)", true);
                        return;
                    }

                    ScrollViewer sv = (ScrollViewer)this.treeViewMail.Template.FindName("_tv_scrollviewer_", this.treeViewMail);
                    if (sv == null)
                    {
                        Log.WriteError(" SetNewTreeNodes (sv == null)", true);
                        return;
                    }
                    
                    double oldVerticalOffset = sv.VerticalOffset;
                    double firstTop = 0;
                    double newVerticalOffset = 0;
                    double firstCompletion = 0;
                    double virtNodeTop;
                    TreeViewMailNode firstVisibleNode;

                    // firstTop is the scroll offset at which the first visible row starts, so
                    // firstCompletion is how far that row is already scrolled past its top.
                    // Example: VerticalOffset 120 and the row's top at -6 relative to the tree
                    // give firstTop 114 and firstCompletion 6. If GetNewOffset places the same
                    // mail at 209 in the new tree, the view scrolls to 215.
                    this.GetFirstVisible(TreeNodes, oldVerticalOffset, out firstVisibleNode, out firstTop);
                    if (firstVisibleNode != null)
                    {
                        firstCompletion = oldVerticalOffset - firstTop;
                        if (firstVisibleNode.data is MailData)
                        {
                            newVerticalOffset = GetNewOffset(newItems, ((MailData)firstVisibleNode.data).mailGuid);                            
                        }
                        else if (firstVisibleNode.data is MailGroupData)
                        {
                            newVerticalOffset = GetNewOffset(newItems, ((MailGroupData)firstVisibleNode.data).mailGroupGuid);
                        }
                    }
                        
                    this.TreeNodes = newItems;
                    this.treeViewMail.ItemsSource = newItems;
                    sv.ScrollToVerticalOffset(newVerticalOffset + firstCompletion);
                    sv.UpdateLayout();
                    this.ResortTreeView();

                    // The old collection is emptied only after the tree has been bound to
                    // newItems, so it is never emptied while still bound.
                    oldTreeNodes.Clear();
                    TreeViewMailNode firstVisibleNode1;
                    this.GetFirstVisible(newItems, newVerticalOffset + firstCompletion, out firstVisibleNode1, out virtNodeTop);
                    if (TreeNodes.Count > 0)
                    {
                        ICollectionView collectionView = CollectionViewSource.GetDefaultView(treeViewMail.Items);
                        TreeViewMailNode selObject = (TreeViewMailNode)collectionView.CurrentItem;
                        TreeViewItem tviSel = this.FindTVI(this.treeViewMail, selObject);

                        // The current item has no realized container yet. Setting commitGenerator
                        // makes ItemContainerGenerator_StatusChanged apply the selection once
                        // containers have been generated.
                        if (tviSel == null)
                        {
                            this.commitGenerator = true;
                            return;
                        }
                        else
                        {
                            this.treeViewMail.MakeSingleSelection(tviSel);
                            tviSel.IsSelected = true;
                            treeViewMail.Focus();
                            tviSel.Focus();
                        }
                    }
                }
                catch (Exception exc)
                {
                    ExceptionHandler.HandleException(exc, "SetNewTreeNodes" , true);
                }
            }
            finally
            {
                // The pending request is cleared in finally, even after an early return. Clearing
                // it lets the collection handlers go back to incremental edits and lets
                // OnMouseMove start drags again. It also replaces the "Loading..." title.
                this.validGenerateTreeItem = null;
                this.formCaption = areaCtrl.areaInfo.task + " Mail List";
                this.textTitle.Text = this.formCaption;
            }
        }

        /// <summary>
        /// Escape closes only when its KeyDown was also seen by this window, so an Escape pressed
        /// elsewhere and released here does not close it.
        /// </summary>
        private void mailListWindow_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Escape)
                {
                    // The flag is never reset, so after the first Escape press any later Escape
                    // release closes the form.
                    if (this.isEscCloseInitiated)
                    {
                        this.CloseButton_Click(sender, e);
                    }
                }
                else if (e.Key == System.Windows.Input.Key.F9)
                {
                    MailManager.mailManager.ForceMailReceiving();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "mailListWindow_KeyUp" , true);
            }
        }
        
        /// <summary>
        /// Arms close-on-Escape for the matching KeyUp.
        /// </summary>
        private void mailListWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Escape)
                {
                    this.isEscCloseInitiated = true;
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "mailListWindow_KeyDown" , true);
            }
        }

        /// <summary>
        /// Scrolling the list cancels a drag that has not yet started.
        /// </summary>
        private void _tv_scrollviewer__ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                this.dragDropBreaked = true;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "_tv_scrollviewer__ScrollChanged" , true);
            }
        }

        /// <summary>
        /// Finds the realized container whose DataContext is item, searching the whole visual tree
        /// depth first. Virtualized or collapsed rows have no container, and then null is returned.
        /// </summary>
        private ExtendedTreeViewItem FindTVI(DependencyObject parent, object item)
        {
            try
            {
                // The search covers the whole visual subtree, including nested containers.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                    if (child is TreeViewItem)
                    {
                        // Containers must be ExtendedTreeViewItem. Any other type throws and ends
                        // up as null from the catch.
                        if (((TreeViewItem)child).DataContext == item)
                        {
                            return (ExtendedTreeViewItem)child;
                        }
                        else
                        {
                            ExtendedTreeViewItem tviTemp = FindTVI(child, item);
                            if (tviTemp != null)
                            {
                                return tviTemp;
                            }
                        }
                    }
                    else
                    {
                        ExtendedTreeViewItem tviTemp = FindTVI(child, item);
                        if (tviTemp != null)
                        {
                            return tviTemp;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "FindTVI", true);
            }
            return null;
        }

        /// <summary>
        /// Writes unread and status into the node and, when the row is realized, sets its bold text
        /// and status images.
        /// </summary>
        private void SetItemStyleByData(object visualNodeData, bool isBold, int mailStatus, int mailTrackingStatus, bool informAllListForms = true)
        {
            try
            {
                // Apply the style to visual.
                TreeViewMailNode node = (TreeViewMailNode)visualNodeData;
                // The node fields are updated even when no container exists, so a row realized
                // later shows the new state.
                node.unread = isBold;
                node.mailStatus = mailStatus;
                node.mailTrackingStatus = mailTrackingStatus;

                ExtendedTreeViewItem tviNode = FindTVI(treeViewMail, visualNodeData);
                // An unrealized row has nothing more to style.
                if (tviNode == null)
                {
                    return;
                }

                TextBlock tbSubj = (TextBlock)tviNode.Template.FindName("textSubject", tviNode);
                TextBlock tbHeader = (TextBlock)tviNode.Template.FindName("textHeader", tviNode);

                FontWeight fontWeight = (isBold) ? FontWeights.Bold : FontWeights.Normal;
                if (tbSubj != null)
                {
                    tbSubj.FontWeight = fontWeight;
                }
                // The header text is bold only for grouped mails. Other rows bold only the
                // subject.
                if (node.isGroupedData)
                {
                    if (tbHeader != null)
                    {
                        tbHeader.FontWeight = fontWeight;
                    }
                }
                Image imageStatus = (Image)tviNode.Template.FindName("imageStatus", tviNode);
                Image imageTrackingStatus = (Image)tviNode.Template.FindName("imageTrackingStatus", tviNode);

                ImageSourceConverter isc = new ImageSourceConverter();
                ImageSource imageSource;
                string mailStatusUri = "";
                // Grouped rows use the small status images.
                if (node.isGroupedData)
                {
                    mailStatusUri = (string)MailStatusToTinyStyleConverter.MailStatusToTinySource(mailStatus);
                }
                else
                {
                    mailStatusUri = (string)MailStatusToStyleConverter.MailStatusToSource(mailStatus);
                }

                // An empty path means no image for this status, so Source becomes null.
                if (mailStatusUri != "")
                {
                    mailStatusUri = @"pack://application:,," + mailStatusUri;
                    imageSource = (ImageSource)isc.ConvertFromString(mailStatusUri);
                }
                else
                {
                    imageSource = null;
                }

                if (imageStatus != null)
                {
                    imageStatus.Source = imageSource;
                }

                // The tracking image follows the same rule as the status image.
                mailStatusUri = (string)MailTrackingStatusToStyleConverter.TrackingStatusToSource(mailTrackingStatus);
                if (mailStatusUri != "")
                {
                    mailStatusUri = @"pack://application:,," + mailStatusUri;
                    imageSource = (ImageSource)isc.ConvertFromString(mailStatusUri);
                }
                else
                {
                    imageSource = null;
                }
                if (imageTrackingStatus != null)
                {
                    imageTrackingStatus.Source = imageSource;
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetItemStyleByData", true);
            }
        }

        /// <summary>
        /// Writes the unread flag to the mail, queues an Outlook sync, saves, and updates the
        /// areas' counters and the parent group. selected.data must be a MailData.
        /// </summary>
        private void SetMailUnreadFlag(TreeViewMailNode selected, bool newUnreadFlag)
        {
            try
            {
                MailData mailData = (MailData)selected.data;
                bool newParentUnread;
                bool oldUnread = mailData.IsUnread;

                mailData.IsUnread = newUnreadFlag;
                // The sync is queued before the status below changes and before Save.
                MailStatusSynchronizationQueue.instance.EnqueueSyncObject(mailData);

                // Unread moves between statuses: marking unread turns PreInbox into Inbox, and
                // marking read turns Inbox into PreInbox. Other statuses are kept.
                if (mailData.mailStatus == MailStatus.PreInbox && newUnreadFlag == true)
                {
                    mailData.mailStatus = MailStatus.Inbox;
                }
                else if(mailData.mailStatus == MailStatus.Inbox && newUnreadFlag == false)
                {
                    mailData.mailStatus = MailStatus.PreInbox;
                }

                mailData.Save();
                SetItemStyleByData(selected, newUnreadFlag, (int)mailData.mailStatus, (int)mailData.mailTrackingStatus, true);

                // Area counters are recomputed only when the flag actually changed. The mail's own
                // area is used first, this form's area as a fallback.
                if (oldUnread != newUnreadFlag)
                {
                    AreaCtrl currentAreaCtrl = AreasManager.instance.GetAreaCtrlByContentId(mailData.areaGuid, ObjectType.area);
                    if (currentAreaCtrl != null)
                    {
                        currentAreaCtrl.areaInfo.CalculateUnreadCount();
                        currentAreaCtrl.SynchronizeDataAndControl();
                    }
                    else
                    {
                        this.areaCtrl.areaInfo.CalculateUnreadCount();
                        this.areaCtrl.SynchronizeDataAndControl();
                    }
                }
                
                if ((selected.parentNode != null) && (!selected.parentNode.isArea))
                {
                    // The group is recomputed unless it is already unread and the mail is becoming
                    // unread, since it stays unread then. Example: marking a mail read in an
                    // unread group always recomputes via IfOneUnreadExist.
                    if (!(selected.parentNode.unread & newUnreadFlag))
                    {
                        int newStatusValue;
                        if (selected.parentNode.IfOneUnreadExist())
                        {
                            newParentUnread = true;
                            newStatusValue = (int)MailStatus.Inbox;
                        }
                        else
                        {
                            newParentUnread = false;
                            newStatusValue = (int)MailStatus.PreInbox;
                        }
                        MailGroupData groupDataNode = (MailGroupData)selected.parentNode.data;
                        groupDataNode.unread = newParentUnread;
                        selected.parentNode.unread = newParentUnread;
                        selected.parentNode.mailStatus = newStatusValue;
                        this.SetItemStyleByData(selected.parentNode, newParentUnread, newStatusValue, selected.parentNode.mailTrackingStatus, true);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetMailUnreadFlag", true);
            }
        }

        /// <summary>
        /// Sets one state on the active item only, not on the whole multi-selection. Does nothing
        /// without an active item.
        /// </summary>
        private void SetSelectedItemReadUnreadStatus(bool newUnreadStatus)
        {
            try
            {
                TreeViewMailNode selected = null;
                // The active item is the one with the keyboard cursor, which can differ from the
                // selected items.
                TreeViewItem activeItem = TreeViewSelectionExtensions.GetActiveItem(this.treeViewMail);
                if (activeItem != null)
                {
                    selected = (TreeViewMailNode)TreeViewSelectionExtensions.GetTVIHeader(activeItem);
                }
                if (selected == null)
                {
                    return;
                }

                areaCtrl.ClearNewMessageCount();
                bool newUnreadFlag;

                lock (treeLock)
                {
                    if (selected.data is MailData)
                    {
                        MailData data = (MailData)selected.data;
                        // No change is made when the mail already has the requested state.
                        if (data.IsUnread == newUnreadStatus)
                        {
                            return;
                        }
                        newUnreadFlag = newUnreadStatus;
                        selected.unread = newUnreadFlag;
                        this.SetMailUnreadFlag(selected, newUnreadFlag);
                        // The parent is recomputed here even if it is an area node.
                        if ((data.groupGuid != "") && (selected.parentNode != null))
                        {
                            selected.parentNode.CalculateUnreadStatus();
                            this.SetItemStyleByData(selected.parentNode, selected.parentNode.unread, selected.parentNode.mailStatus, selected.parentNode.mailTrackingStatus, true);
                        }
                    }
                    else if (selected.data is MailGroupData)
                    {
                        MailGroupData mailGroupData = (MailGroupData)selected.data;
                        newUnreadFlag = newUnreadStatus;
                        mailGroupData.unread = newUnreadFlag;
                        selected.unread = newUnreadFlag;
                        // Per-member changes are synced to Outlook as one batch. saveParams below
                        // stores the flag for the whole group in one save.
                        List<MailData> syncList = new List<MailData>();
                        for (int i = 0; i < selected.items.Count; i++)
                        {
                            MailData subNodeData = (MailData)selected.items[i].data;
                            if (subNodeData.IsUnread != newUnreadFlag)
                            {
                                subNodeData.IsUnread = newUnreadFlag;
                                if (subNodeData.mailStatus == MailStatus.PreInbox && subNodeData.IsUnread)
                                {
                                    subNodeData.mailStatus = MailStatus.Inbox;
                                }
                                else if (subNodeData.mailStatus == MailStatus.Inbox && !subNodeData.IsUnread)
                                {
                                    subNodeData.mailStatus = MailStatus.PreInbox;
                                }
                                selected.items[i].unread = newUnreadFlag;
                                this.SetItemStyleByData(selected.items[i], newUnreadFlag, (int)subNodeData.mailStatus, (int)subNodeData.mailTrackingStatus, true);
                                syncList.Add(subNodeData);
                                // The area's unread count is recomputed after each changed member.
                                areaCtrl.areaInfo.CalculateUnreadCount();
                            }
                        }
                        MailStatusSynchronizationQueue.instance.EnqueueSyncObject(syncList);
                        // Status is stored as raw values rather than enum casts.
                        MailStatusFlagsSaveParams saveParams = new MailStatusFlagsSaveParams();
                        saveParams.groupGuid = mailGroupData.mailGroupGuid;
                        saveParams.unreadFlag = newUnreadFlag;
                        saveParams.setMailStatus = true;
                        if (newUnreadFlag)
                        {
                            saveParams.oldMailStatus = 4; // PreInbox
                            saveParams.newMailStatus = 3; // Inbox
                        }
                        else
                        {
                            saveParams.oldMailStatus = 3; // Inbox
                            saveParams.newMailStatus = 4; // PreInbox
                        }
                        saveParams.Save();
                        if (newUnreadFlag)
                        {
                            selected.mailStatus = (int)MailStatus.Inbox;
                        }
                        else
                        {
                            selected.mailStatus = (int)MailStatus.PreInbox;
                        }
                        this.SetItemStyleByData(selected, newUnreadFlag, selected.mailStatus, selected.mailTrackingStatus, true);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetSelectedItemReadUnreadStatus", true);
            }
        }

        /// <summary>
        /// Chooses the state for a Ctrl+Q toggle. If all items share a state, the result is its
        /// opposite; mixed items give false, meaning read. Example: all unread gives false, all
        /// read gives true, one of each gives false. selectedDatas must not be empty.
        /// </summary>
        private bool GetForceChangeUnreadStatus(List<object> selectedDatas)
        {
            try
            {
                bool firstStatus = false;
                // Index 0 must exist. An empty list throws, and the catch below returns true.
                object dataItem = selectedDatas[0];
                if (dataItem is  MailData)
                {
                    firstStatus = (dataItem as MailData).IsUnread;
                }
                else if (dataItem is MailGroupData)
                {
                    firstStatus = (dataItem as MailGroupData).unread;
                }
                else if (dataItem is TreeViewMailNode)
                {
                    firstStatus = (dataItem as TreeViewMailNode).unread;
                }

                // Stops at the first item whose state differs from the first one.
                for (int i = 1; i < selectedDatas.Count; i++)
                {
                    dataItem = selectedDatas[i];
                    bool status = false;
                    if (dataItem is TreeViewMailNode)
                    {
                        status = (dataItem as TreeViewMailNode).unread;
                    }
                    else if (dataItem is MailData)
                    {
                        status = (dataItem as MailData).IsUnread;
                    }
                    else if (dataItem is MailGroupData)
                    {
                        status = (dataItem as MailGroupData).unread;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("unknown element");
                    }
                    if (status != firstStatus)
                    {
                        return false;
                    }
                }
                return (!firstStatus);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "GetForceChangeUnreadStatus" , true);
            }
            // Reached only after an exception.
            return true;
        }

        /// <summary>
        /// Ctrl+Q and menu toggle for the whole selection. Every item is set to the single state
        /// chosen by GetForceChangeUnreadStatus.
        /// </summary>
        private void ChangeSelectedItemReadUnreadStatus()
        {
            try
            {
                List<object> selectedDatas = new List<object>();
                System.Collections.IList selectedItems = this.treeViewMail.GetSelectedItems();
                if (selectedItems == null)
                {
                    return;
                }
                // The foreach casts each selected item to TreeViewMailNode, so any other item type
                // throws and ends the whole toggle.
                foreach (TreeViewMailNode selectedItem in selectedItems)
                {
                    if (selectedItem != null)
                    {
                        selectedDatas.Add(selectedItem);
                    }
                }
                if (selectedDatas.Count == 0)
                {
                    return;
                }
                // The state is chosen once, before any item changes, so later items cannot affect
                // the decision.
                bool newUnreadStatus = this.GetForceChangeUnreadStatus(selectedDatas);

                this.areaCtrl.ClearNewMessageCount();
                lock (treeLock)
                {
                    for (int i = 0; i < selectedDatas.Count; i++)
                    {
                        TreeViewMailNode treeData = (TreeViewMailNode)selectedDatas[i];
                        if (treeData.data is MailData)
                        {
                            MailData data = (MailData)treeData.data;
                            treeData.unread = newUnreadStatus;
                            this.SetMailUnreadFlag(treeData, newUnreadStatus);
                            // Area parents are skipped. Only real group nodes are recomputed.
                            if ((data.groupGuid != "") && (treeData.parentNode != null) && (!treeData.parentNode.isArea))
                            {
                                treeData.parentNode.CalculateUnreadStatus();
                                this.SetItemStyleByData(treeData.parentNode, treeData.parentNode.unread, treeData.parentNode.mailStatus, treeData.parentNode.mailTrackingStatus, true);
                            }
                            MainWindow.mainWnd.ProcessMailDataChangedVisualChanges(data);
                            areaCtrl.ClearNewMessageCount();
                        }                        
                        else if (treeData.data is MailGroupData)
                        {
                            MailGroupData mailGroupData = (MailGroupData)treeData.data;
                            mailGroupData.unread = newUnreadStatus;
                            treeData.unread = newUnreadStatus;
                            List<MailData> syncList = new List<MailData>();                                    
                            for (int j = 0; j < treeData.items.Count; j++)
                            {
                                MailData subNodeData = (MailData)treeData.items[j].data;
                                if (subNodeData.IsUnread != newUnreadStatus)
                                {
                                    subNodeData.IsUnread = newUnreadStatus;
                                    if (subNodeData.mailStatus == MailStatus.PreInbox && subNodeData.IsUnread)
                                    {
                                        subNodeData.mailStatus = MailStatus.Inbox;
                                    }
                                    else if (subNodeData.mailStatus == MailStatus.Inbox && !subNodeData.IsUnread)
                                    {
                                        subNodeData.mailStatus = MailStatus.PreInbox;
                                    }
                                    treeData.items[j].unread = newUnreadStatus;
                                    this.SetItemStyleByData(treeData.items[j], newUnreadStatus, (int)subNodeData.mailStatus, (int)subNodeData.mailTrackingStatus, true);
                                    syncList.Add(subNodeData);
                                }
                            }
                            // Also updates mails of this group in this form's area that have no
                            // child node in the tree.
                            for (int j = 0; j < areaCtrl.areaInfo.mailDataList.Count; j++)
                            {
                                MailData currMailData = areaCtrl.areaInfo.mailDataList[j];
                                if ((currMailData.groupGuid == mailGroupData.mailGroupGuid) && (currMailData.IsUnread != newUnreadStatus))
                                {
                                    currMailData.IsUnread = newUnreadStatus;
                                    if (currMailData.mailStatus == MailStatus.PreInbox && currMailData.IsUnread)
                                    {
                                        currMailData.mailStatus = MailStatus.Inbox;
                                    }
                                    else if (currMailData.mailStatus == MailStatus.Inbox && !currMailData.IsUnread)
                                    {
                                        currMailData.mailStatus = MailStatus.PreInbox;
                                    }
                                    syncList.Add(currMailData);
                                }
                            }
                            areaCtrl.areaInfo.CalculateUnreadCount();
                            areaCtrl.ClearNewMessageCount();
                            // Each changed mail is passed to the main window before the batch is
                            // queued for Outlook.
                            foreach (MailData mailData in syncList)
                            {
                                MainWindow.mainWnd.ProcessMailDataChangedVisualChanges(mailData);
                            }
                            MailStatusSynchronizationQueue.instance.EnqueueSyncObject(syncList);                                    
                            MailStatusFlagsSaveParams saveParams =  new MailStatusFlagsSaveParams();
                            saveParams.groupGuid = mailGroupData.mailGroupGuid;
                            saveParams.unreadFlag = newUnreadStatus;
                            saveParams.setMailStatus = true;
                            if (newUnreadStatus)
                            {
                                saveParams.oldMailStatus = 4; // PreInbox                                   
                                saveParams.newMailStatus = 3; // Inbox
                            }
                            else
                            {
                                saveParams.oldMailStatus = 3; // Inbox
                                saveParams.newMailStatus = 4; // PreInbox
                            }
                            saveParams.Save();
                            if (newUnreadStatus)
                            {
                                treeData.mailStatus = (int)MailStatus.Inbox;
                            }
                            else
                            {
                                treeData.mailStatus = (int)MailStatus.PreInbox;
                            }                                    
                            this.SetItemStyleByData(treeData, newUnreadStatus, treeData.mailStatus, treeData.mailTrackingStatus, true);
                        }
                    }
                }
            }
            catch (Exception exc)
            {                
                ExceptionHandler.HandleException(exc, "" , true);
            }
        }

        /// <summary>
        /// Ctrl+U and Ctrl+Q toggle read state, Enter opens a mail or toggles a group, and Delete
        /// removes the selection.
        /// </summary>
        private void treeViewMail_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Either Ctrl key counts. The check runs on key release, with Ctrl still held
                // down.
                if (e.Key == System.Windows.Input.Key.U || e.Key == System.Windows.Input.Key.Q)
                {
                    if (e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.LeftCtrl) ||
                        e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                    {
                        this.ChangeSelectedItemReadUnreadStatus();
                    }
                }
                // Enter acts on the active item only.
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    TreeViewMailNode selected = null;
                    TreeViewItem activeItem = TreeViewSelectionExtensions.GetActiveItem(this.treeViewMail);
                    if (activeItem != null)
                    {
                        selected = (TreeViewMailNode)TreeViewSelectionExtensions.GetTVIHeader(activeItem);
                    }
                    if (selected != null)
                    {
                        if (selected.data is MailData)
                        {
                            MailData selectedMailData = (MailData)selected.data;
                            // Mails in SentAndUnreceived or PostInbox status cannot be opened yet.
                            if ((selectedMailData.mailStatus == MailStatus.SentAndUnreceived) ||
                                (selectedMailData.mailStatus == MailStatus.PostInbox))
                            {
                                MessageBox.Show("Could not open as message is being transmitted. Please wait a little while and try again.");
                            }
                            else
                            {
                                this.OpenMail(selected);
                            }
                        }
                        else
                        {
                            // Collapse / Expand
                            ExtendedTreeViewItem tvi = this.FindTVI(treeViewMail, selected);
                            if (tvi != null)
                            {
                                tvi.IsExpanded = !tvi.IsExpanded;
                            }
                        }
                    }
                }
                else if (e.Key == System.Windows.Input.Key.Delete)
                {
                    // Удалить выделенные письма
                    this.DeleteSelectedItems();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "treeViewMail_KeyUp" , true);
            }
        }

        /// <summary>
        /// Called by MailViewer before it brings the viewer to the front. On success the mail is
        /// marked read and its area re-ranked on the dispatcher.
        /// </summary>
        private void MailViewerCallback(bool result)
        {
            {
                SimpleDelegate gotoLoadingState = null;
                try
                {
                    if (result)
                    {
                        if (gotoLoadingState == null)
                        {
                            gotoLoadingState =
                                delegate()
                                {
                                    TreeViewMailNode selected = null;
                                    TreeViewItem activeItem = TreeViewSelectionExtensions.GetActiveItem(this.treeViewMail);
                                    if (activeItem != null)
                                    {
                                        selected = (TreeViewMailNode)TreeViewSelectionExtensions.GetTVIHeader(activeItem);
                                    }
                                    // The active item is looked up when the queued delegate runs,
                                    // not when the mail was opened.
                                    this.SetMailUnreadFlag(selected, false);
                                    if (selected != null)
                                    {
                                        if (selected.data is MailData)
                                        {
                                            AreaCtrl currentAreaCtrl = AreasManager.instance.GetAreaCtrlByContentId(((MailData)selected.data).areaGuid, ObjectType.area);
                                            if (currentAreaCtrl != null)
                                            {
                                                currentAreaCtrl.CalculatePriority();
                                                currentAreaCtrl.CalculateWeight();
                                                currentAreaCtrl.SynchronizeDataAndControl();
                                            }
                                            else
                                            {
                                                this.areaCtrl.CalculatePriority();
                                                this.areaCtrl.CalculateWeight();
                                                this.areaCtrl.SynchronizeDataAndControl();
                                            }
                                        }
                                    }
                                }
                                ;
                        }
                        SimpleDelegate d = gotoLoadingState;
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Send, d);
                    }
                    // Cleared for failure too, so another open can start.
                    this.isOpenBlocked = false;
                }
                catch (Exception exc)
                {
                    ExceptionHandler.HandleException(exc, "MailViewerCallback" , true);
                }
                finally
                {
                    // Runs whether or not result is true.
                    this.TurnSandGlassOnSafe(false);
                }
            }
        }

        /// <summary>
        /// Opens the mail through MailViewer on a pool thread. Only one open can run at a time.
        /// </summary>
        private void OpenMail(TreeViewMailNode node)
        {
            try
            {
                // Further Enter presses or double clicks are ignored until MailViewerCallback
                // clears the flag, or until starting the open fails.
                if (this.isOpenBlocked)
                {
                    return;
                }
                this.isOpenBlocked = true;
                this.TurnSandGlassOnSafe(true);
                // MailViewer.OpenMail runs on a pool thread so the UI stays responsive.
                ThreadPool.QueueUserWorkItem(this.OpenMailTimerProc, node);
            }
            catch (Exception exc)
            {
                this.isOpenBlocked = false;
                ExceptionHandler.HandleException(exc, "OpenMail", true);
            }
        }

        /// <summary>
        /// Pool-thread work item. node.data must be a MailData; both callers check this before
        /// calling.
        /// </summary>
        private void OpenMailTimerProc(object stateObject)
        {
            try
            {
                TreeViewMailNode tvmn = (TreeViewMailNode)stateObject;
                MailData md = (MailData)tvmn.data;

                // True from OpenMail turns the sand glass off here. The callback turns it off
                // again in its finally.
                if (MailViewer.OpenMail(md.mailGuid, new MailViewer.MailViewerBeforeBringToFrontCallback(this.MailViewerCallback), false))
                {
                    this.TurnSandGlassOnSafe(false);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "OpenMailTimerProc", true);
            }
        }

        /// <summary>
        /// Removes children from the end so the remaining indices stay valid.
        /// </summary>
        private void RemoveSubNodes(TreeViewMailNode node)
        {
            try
            {
                for (int i = node.items.Count - 1; i >= 0; i--)
                {
                    node.items.RemoveAt(i);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "RemoveSubNodes", true);
            }
        }

        /// <summary>
        /// Records the container active after a single click. A double click compares against it.
        /// </summary>
        private void treeViewMail_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Only the first click of a sequence is recorded, so the second click of a double
                // click does not overwrite it.
                if (e.ClickCount == 1)
                {
                    this.singleClickTime = DateTime.Now;
                    this.singleClickSelected = TreeViewSelectionExtensions.GetActiveItem(this.treeViewMail);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "treeViewMail_MouseDown", true);
            }
        }
        
        /// <summary>
        /// Walks up the visual tree from the click target to the nearest row container. Null if
        /// none.
        /// </summary>
        private ExtendedTreeViewItem FindTreeViewItemForClick(object clickTarget)
        {
            try
            {
                ExtendedTreeViewItem treeViewItem = null;
                DependencyObject currentNode = (DependencyObject)clickTarget;
                while (currentNode != null)
                {
                    if (currentNode is ExtendedTreeViewItem)
                    {
                        treeViewItem = (ExtendedTreeViewItem)currentNode;
                        break;
                    }
                    currentNode = VisualTreeHelper.GetParent(currentNode);
                }
                return treeViewItem;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "FindTreeViewItemForClick" , true);
            }
            return null;
        }
        
        /// <summary>
        /// A double click on the same container chosen by the preceding single click opens its
        /// mail. Otherwise the container from the single click is expanded or collapsed and kept as
        /// the only selection.
        /// </summary>
        private void treeViewMail_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
                {
                    return;
                }
                // The nearest ExtendedTreeViewItem above the click target, or null when the click
                // was not on a row.
                ExtendedTreeViewItem treeViewItem = this.FindTreeViewItemForClick(e.MouseDevice.Target);
                if (treeViewItem == null)
                {
                    return;
                }
                // A group row here does nothing: only MailData opens.
                if (ReferenceEquals(treeViewItem, this.singleClickSelected))
                {
                    TreeViewMailNode selected = (TreeViewMailNode)treeViewItem.Header;
                    if (selected.data is MailData)
                    {
                        MailData selectedMailData = (MailData)selected.data;
                        if ((selectedMailData.mailStatus == MailStatus.SentAndUnreceived) ||
                            (selectedMailData.mailStatus == MailStatus.PostInbox))
                        {
                            MessageBox.Show("Could not open as message is being transmitted. Please wait a little while and try again.");
                        }
                        else
                        {
                            this.OpenMail(selected);
                        }
                    }
                }
                else
                {
                    // Without a recorded single click there is nothing to toggle.
                    if (this.singleClickSelected == null)
                    {
                        return;
                    }
                    object selected = TreeViewSelectionExtensions.GetTVIHeader(this.singleClickSelected);
                    if (selected == null)
                    {
                        return;
                    }
                    if (!(selected is TreeViewMailNode))
                    {
                        return;
                    }

                    TreeViewMailNode tmn = selected as TreeViewMailNode;
                    {
                        // Collapse / Expand
                        this.SetExpandedToNode(tmn, !tmn.isExpanded);
                    }
                    // The selection is reduced to the toggled row.
                    this.treeViewMail.MakeSingleSelection(this.singleClickSelected);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "treeViewMail_MouseDoubleClick" , true);
            }
        }

        /// <summary>
        /// Applies a mail's state changed elsewhere. It finds the node by mailGuid and styles it on
        /// the dispatcher without waiting.
        /// </summary>
        public void OuterUpdateMailData(MailData md)
        {
            lock (treeLock)
            {
                try
                {
                    TreeViewMailNode tvmn = FindNodeByDataIdInCollection(this.TreeNodes, md.mailGuid);
                    if (tvmn != null)
                    {
                        SimpleDelegate delegateUpdate = delegate()
                        {
                            this.SetMailUnreadFlag(tvmn, md.IsUnread);
                            this.SetItemStyleByData(tvmn, md.IsUnread, (int)md.mailStatus, (int)md.mailTrackingStatus, true);
                        };
                        // The lookup runs under treeLock, but the update is queued and runs after
                        // the lock is released.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Send, delegateUpdate);
                    }
                }
                catch (System.Exception exc)
                {
                    ExceptionHandler.HandleException(exc, "OuterUpdateMailData", true);
                }
            }
        }

        private void mailListWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                MainWindow.mainWnd.Activate();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "mailListWindow_Closed" , true);
            }
        }
        
        /// <summary>
        /// Blanks the preview. It can be called from any thread: it runs on the dispatcher at Send
        /// priority and waits until done.
        /// </summary>
        private void ClearPreview()
        {
            SimpleDelegate delegatePreviewClear = delegate()
            {
                try
                {
                    // The browser is created if needed, so webBrowserOverlayWF is set before it is
                    // used below.
                    if (!this.webBrowserCreated)
                    {
                        CreateWebBrowser();
                    }
                    this.previewSelected = null;
                    textSubject.Text = "";
                    textFrom.Text = "";
                    textDate.Text = "";
                    this.listAttachments.ItemsSource = null;
                    webBrowserOverlayWF.SetDocumentText("");
                    scrollBarWebBrowserVertical.Value = 0;
                    scrollBarWebBrowserHorizontal.Value = 0;
                    webBrowserOverlayWF.OverlayForm.Hide();
                }
                catch (Exception exc)
                {
                    ExceptionHandler.HandleException(exc, "ClearPreview", true);
                }
            };
            this.Dispatcher.Invoke(DispatcherPriority.Send, delegatePreviewClear);
        }

        /// <summary>
        /// webBrowserCreated becomes true only after the handlers are wired. If construction
        /// throws, it stays false and the next caller tries again.
        /// </summary>
        private void CreateWebBrowser()
        {
            try
            {
                this.webBrowserOverlayWF = new WebBrowserOverlayWF(this.webBrowserTarget, false);
                this.webBrowserOverlayWF.OverlayDeactivated += new SimpleCallback(OverlayDeactivated);
                this.webBrowserOverlayWF.OnRenderChanged += new OnRenderChangedCallback(WebBrowserRenderChanged);
                this.webBrowserOverlayWF.OnMouseWheel += new OnMouseWheelCallback(WebBrowserMouseWheel);
                this.webBrowserCreated = true;
                this.webBrowserOverlayWF.Reposition();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "CreateWebBrowser" , true);
            }
        }

        /// <summary>
        /// Draws prepared preview data on the dispatcher. It does nothing while closing or before
        /// any data exists.
        /// </summary>
        private void SetPreviewVisual()
        {
            try
            {
                if (this.isClosing)
                {
                    return;
                }
                if (previewMailData == null)
                {
                    return;
                }                
                textSubject.Text = previewMailData.subject;
                textFrom.Text = (previewMailData.senderName != "") ? previewMailData.senderName : previewMailData.senderAddress;
                textDate.Text = previewMailData.formattedReceivedTime + ((this.previewIsLastGroupMessage) ? " (This is the last email in the discussion)" : "");                                   
                // Setting null first makes the list rebind even when the same collection is
                // assigned.
                this.listAttachments.ItemsSource = null;
                this.listAttachments.ItemsSource = this.attachmentItems;
                if (!webBrowserCreated)
                {
                    this.CreateWebBrowser();
                }
                if (webBrowserCreated)
                {
                    webBrowserOverlayWF.Reposition();
                    webBrowserOverlayWF.SetDocumentText(previewMailBody);
                    scrollBarWebBrowserVertical.Value = 0;
                    scrollBarWebBrowserHorizontal.Value = 0;
                    webBrowserOverlayWF.ShowOverlayForm();
                }

                // The deferred preview has now been drawn.
                this.setPreviewWhenActivated = false;
            }
            catch(Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetPreviewVisual" , true);
            }
        }

        /// <summary>
        /// True only when this form is the main window's last-focused window and is active.
        /// </summary>
        private bool ReturnFocusNeededVisual()
        {
            try
            {
                if ((MainWindow.mainWnd.LastFocusedWindow != null) && ReferenceEquals(MainWindow.mainWnd.LastFocusedWindow, this) && MainWindow.mainWnd.LastFocusedWindow.IsActive)
                {
                    return true;
                }
                return false;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "ReturnFocusNeeded", true);
            }
            return false;
        }
        /// <summary>
        /// Runs on the dispatcher. Activates the form and focuses the selected row, then ends the
        /// preview wait.
        /// </summary>
        private void ReturnFocusVisual()
        {
            try
            {
                if (isClosing)
                {
                    return;
                }
                // With the context menu open, focus goes to the menu and the method returns before
                // previewChangesWait is reset.
                if (treeViewMailContextMenu.IsOpen == true)
                {
                    treeViewMailContextMenu.Focus();
                    return;
                }
                Activate();
                // The tree is focused only when this form is still the main window's last-focused
                // window.
                if (ReferenceEquals(MainWindow.mainWnd.LastFocusedWindow, this))
                {
                    Activate();
                    this.treeViewMail.Focusable = true;
                    this.treeViewMail.Focus();
                    if (this.treeViewMail.SelectedItem != null)
                    {
                        TreeViewItem tvi = this.FindTVI(this.treeViewMail, this.treeViewMail.SelectedItem);
                        if (tvi != null)
                        {
                            tvi.Focusable = true;
                            tvi.Focus();
                        }
                    }
                }
                previewChangesWait = false;
                TurnSandGlassOn(false);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "ReturnFocusVisual" , true);
            }
        }

        /// <summary>
        /// Body result is stored in data because Dispatcher.Invoke here does not pass a return
        /// value back.
        /// </summary>
        private void SelectionChangedTimerProcCriticalSectionVisual(SelectionChangedTimerProcCriticalSectionData data)
        {
            data.bResult = SelectionChangedTimerProcCriticalSectionVisualBody(data);
            DebugTrace("SelectionChangedTimerProc() checkpoint #9");
        }

        /// <summary>
        /// Runs on the dispatcher. Picks the mail to preview and prepares the browser. It returns
        /// false when there is nothing to load.
        /// </summary>
        private bool SelectionChangedTimerProcCriticalSectionVisualBody(SelectionChangedTimerProcCriticalSectionData data)
        {
            DebugTrace("SelectionChangedTimerProc() checkpoint #3");
            bool ret = false;
            MailData selectedMailData = null;
            string mailBody = "";
            bool lastGroupMessage = false;
            TreeViewMailNode selected = null;
            // Re-entered on the dispatcher thread while the pool thread waits in Invoke without
            // holding the lock, so this does not block.
            lock (visualInterfaceLock)
            {
                DebugTrace("SelectionChangedTimerProc() checkpoint #4");
                if (this.isClosing)
                {   
                    return false;
                }

                TreeViewItem activeItem = TreeViewSelectionExtensions.GetActiveItem(this.treeViewMail);
                if (activeItem != null)
                {
                    // The header is read straight from the container's dependency property.
                    selected = (TreeViewMailNode)(activeItem).GetValue(System.Windows.Controls.HeaderedContentControl.HeaderProperty);                        
                }                    
                DebugTrace("SelectionChangedTimerProc() checkpoint #5");
                if (selected == null)
                {
                    ClearPreview();
                    return false;
                }

                // A group previews its first child and shows the last-message note. An empty group
                // returns without clearing the old preview.
                if (selected.data is MailGroupData)
                {
                    if (selected.items.Count == 0)
                    {
                        return false;
                    }
                    TreeViewMailNode newNode = selected.items[0];
                    selectedMailData = (MailData)newNode.data;
                    lastGroupMessage = true;
                }
                else if (selected.data is MailData)
                {
                    selectedMailData = (MailData)selected.data;
                }

                // The same mail as the current preview is not loaded again.
                if (ReferenceEquals(previewSelected, selectedMailData))
                {
                    return false;
                }
                // Set before the null check, so selecting a node without mail data is remembered
                // and the preview is cleared once.
                previewSelected = selectedMailData;
                if (selectedMailData == null)
                {
                    ClearPreview();
                    return false;
                }

                DebugTrace("SelectionChangedTimerProc() checkpoint #6");
                // The preview is shown only when this form is the main window's last-focused
                // window and is active.
                ret = ReturnFocusNeededVisual();
                
                DebugTrace("SelectionChangedTimerProc() checkpoint #7");
                if (ret)
                {
                    setPreviewWhenActivated = false;
                    this.previewChangesWait = true;
                    this.TurnSandGlassOn(true);

                    if (!webBrowserCreated)
                    {
                        CreateWebBrowser();
                    }
                    if (webBrowserCreated)
                    {
                        webBrowserOverlayWF.Reposition();
                        webBrowserOverlayWF.SetDocumentText("Loading data from Outlook...");
                        scrollBarWebBrowserVertical.Value = 0;
                        scrollBarWebBrowserHorizontal.Value = 0;
                        webBrowserOverlayWF.ShowOverlayForm();
                    }
                    Activate();
                    DebugTrace("SelectionChangedTimerProc() checkpoint #8-1");
                }
                else
                {
                    // Otherwise the fields and browser are blanked, and the preview is drawn on
                    // the next activation.
                    setPreviewWhenActivated = true;
                    textSubject.Text = "";
                    textFrom.Text = "";
                    textDate.Text = "";
                    if (webBrowserCreated)
                    {
                        webBrowserOverlayWF.OverlayForm.Hide();
                    }
                    DebugTrace("SelectionChangedTimerProc() checkpoint #8-2");
                }                            
                // Everything the pool thread needs is copied into data, so the second step does
                // not read the UI.
                data.isReturnFocusNeeded = ret;
                data.md = selectedMailData;
                data.mailBody = mailBody;
                data.lastGroupMessage = lastGroupMessage;
                data.selected = selected;

                return true;
            }
        }

        /// <summary>
        /// First step runs on the dispatcher via Invoke and waits for it. The Outlook fetch below
        /// then runs on the calling pool thread, so the UI thread is not blocked while data is
        /// read.
        /// </summary>
        private bool SelectionChangedTimerProcCriticalSection2(ref bool isReturnFocusNeeded)
        {
            DebugTrace("SelectionChangedTimerProc() checkpoint #2");
            SelectionChangedTimerProcCriticalSectionData data = new SelectionChangedTimerProcCriticalSectionData();
            SelectionChangedTimerProcCriticalSectionVisualDelegate delegateVisualSection = s => SelectionChangedTimerProcCriticalSectionVisual(s);
            object[] args = new object[1] { data };
             // Invoke blocks until the visual step has filled data, so data.bResult is already set
             // on the next line.
             this.Dispatcher.Invoke(delegateVisualSection, args);
            if (data.bResult == false)
            {
                DebugTrace("SelectionChangedTimerProc() checkpoint #10-1");
                return false;
            }
            DebugTrace("SelectionChangedTimerProc() checkpoint #10-2");
            isReturnFocusNeeded = data.isReturnFocusNeeded;
            MailData selectedMailData = data.md;
            string mailBody = data.mailBody;
            bool lastGroupMessage = data.lastGroupMessage;
            
            // Holding visualInterfaceLock during the fetch keeps a tree swap or a drag start from
            // running at the same time.
            lock (visualInterfaceLock)
            {
                DebugTrace("SelectionChangedTimerProc() checkpoint #11");
                this.selectedRedemptionAttachments = null;
                // A new collection is used for each preview, so a list bound to the previous one
                // is never modified while it is being filled.
                this.attachmentItems = new SortableObservableCollection<FileListVisualItem>();
                List<FileListVisualItem> newAttachmentsItems = new List<FileListVisualItem>();

                DebugTrace("SelectionChangedTimerProc() checkpoint #12");
                // mailBody is replaced by the Outlook data. The value copied from data is only a
                // default.
                OutlookHelper.GetMailPreviewData(selectedMailData, out mailBody, out this.selectedRedemptionAttachments, newAttachmentsItems);
                DebugTrace("SelectionChangedTimerProc() checkpoint #13");

                for (int attachIndex = 0; attachIndex < newAttachmentsItems.Count; attachIndex++)
                {
                    attachmentItems.Add(newAttachmentsItems[attachIndex]);
                }
                newAttachmentsItems.Clear();
                newAttachmentsItems = null;

                previewMailData = selectedMailData;
                previewMailBody = mailBody;
                previewIsLastGroupMessage = lastGroupMessage;
                DebugTrace("SelectionChangedTimerProc() checkpoint #14");

                // When the form was not the active, last-focused window, the data is kept and
                // mailListWindow_Activated draws it via setPreviewWhenActivated.
                if (isReturnFocusNeeded)
                {                    
                    SimpleDelegate delegateNeededFocus = delegate()
                    {
                        try
                        {
                            SetPreviewVisual();
                        }
                        catch (Exception exc)
                        {
                            ExceptionHandler.HandleException(exc, "delegate setPreview", true);
                        }
                    };
                    this.Dispatcher.BeginInvoke( delegateNeededFocus );
                }
                DebugTrace("SelectionChangedTimerProc() checkpoint #15");
            }
            return true;
        }

        private delegate void SelectionChangedTimerProcCriticalSectionVisualDelegate(SelectionChangedTimerProcCriticalSectionData data);

        /// <summary>
        /// Carries results from the dispatcher step back to the pool thread.
        /// </summary>
        private class SelectionChangedTimerProcCriticalSectionData
        {
            public bool isReturnFocusNeeded;
            public MailData md;
            public string mailBody = "";
            public bool lastGroupMessage;
            public TreeViewMailNode selected;
            public bool bResult;
        }

        /// <summary>
        /// Timer callback on a pool thread. It loads the preview for the active item in three
        /// steps: choose the mail on the dispatcher, fetch from Outlook on this thread, then draw
        /// on the dispatcher.
        /// </summary>
        public void SelectionChangedTimerProc(object stateObject)
        {
            DebugTrace("SelectionChangedTimerProc() checkpoint #1");
            try
            {
                bool isReturnFocusNeeded = false;
                // False means there is nothing new to show: no selection, an empty group, the same
                // mail again, or the form is closing.
                if (SelectionChangedTimerProcCriticalSection2(ref isReturnFocusNeeded) == false)
                {
                    DebugTrace("SelectionChangedTimerProc() checkpoint #16-1");
                    return;
                }
                DebugTrace("SelectionChangedTimerProc() checkpoint #16-2");

                // Focus is given back to the tree after the queued SetPreviewVisual, because both
                // are queued on the same dispatcher.
                if (isReturnFocusNeeded)
                {
                    // Focus returning to MailListForm.
                    SimpleDelegate delegateFocus = delegate()
                    {
                        ReturnFocusVisual();
                    };
                    this.Dispatcher.BeginInvoke(delegateFocus);
                }
                DebugTrace("SelectionChangedTimerProc() checkpoint #17");
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SelectionChangedTimerProc", true);
            }
            finally
            {
                // Runs even on early return, so the cursor can return to an arrow whenever
                // treeChangesWait is also clear.
                previewChangesWait = false;
                TurnSandGlassOnSafe(false);
            }
            DebugTrace("SelectionChangedTimerProc() checkpoint #18");
        }

        private void treeViewMail_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        /// <summary>
        /// Change(1000, Infinite) restarts the one-shot countdown on every active-item change.
        /// During quick keyboard navigation only the item active one second after the last change
        /// is loaded.
        /// </summary>
        private void TreeViewMailActiveItemChanged(TreeViewItem tvi)
        {
            try
            {
                if (!this.selectionChangedSuppressed)
                {
                    // Suppressed while a regenerated tree is being swapped in. See
                    // MailTreeGenerated.
                    this.timerSelectionChanged.Change(1000, Timeout.Infinite);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "TreeViewMailActiveItemChanged", true);
            }                        
        }

        private void ButtonExpandCollaps_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetPreviewVisible(!formSettings.previewExpanded);
                this.SetApplicationToolTipsEnabled();
                if (MainWindow.mainWnd != null)
                {
                    MainWindow.mainWnd.SetFormToolTipsEnabledStatus();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "ButtonExpandCollaps_Click" , true);
            }
        }

        /// <summary>
        /// Opens or closes the preview column. The window grows or shrinks by previewWidth so the
        /// mail list keeps its width.
        /// </summary>
        private void SetPreviewVisible(bool expanded)
        {
            try
            {
                double expandingButtonWidth = buttonExpandCollapse.ActualWidth + buttonExpandCollapse.Margin.Left;

                this.treeViewMail.Focusable = true;
                // Closing the preview first leaves the maximized state.
                if (expanded == false)
                {
                    if (this.formSettings.formMaximized)
                    {
                        this.setMaxMinimized(false);
                    }

                    // The list column is fixed to its current pixel width while the window
                    // shrinks, then set back to star at the end.
                    columnMailList.Width = new GridLength(columnMailList.ActualWidth);

                    // The preview width is saved before the column shrinks, so reopening restores
                    // it.
                    formSettings.previewWidth = (int)(columnPreview.ActualWidth - expandingButtonWidth);
                    // A window narrower than the preview is set to 0, which WPF raises to
                    // MinWidth.
                    if (this.Width < formSettings.previewWidth)
                    {
                        this.Width = 0;
                    }
                    else
                    {
                        this.Width = this.Width - formSettings.previewWidth;
                    }
                    columnPreview.Width = new GridLength(expandingButtonWidth);
                    formSettings.previewExpanded = false;

                    string newString = @"/VisioTask;component/images/PreviewExpand.png";
                    newString = @"pack://application:,," + newString;
                    ImageSourceConverter isc = new ImageSourceConverter();
                    this.buttonExpandCollapse.ImageSource = (ImageSource)isc.ConvertFromString(newString);
                    gridSplitter.Visibility = Visibility.Hidden;
                    if (webBrowserCreated)
                    {
                        webBrowserOverlayWF.OverlayForm.Hide();
                    }
                    
                    columnMailList.Width = new GridLength(1, GridUnitType.Star);
                    buttonExpandCollapse.Margin = new Thickness(7, 0, 0, 0);                    
                }
                else
                {
                    // Example: a 600-wide window with previewWidth 500 becomes 1100, and the
                    // preview column gets 500 plus the button.
                    columnMailList.Width = new GridLength(columnMailList.ActualWidth);

                    this.Width = this.Width + formSettings.previewWidth;
                    columnPreview.Width = new GridLength(formSettings.previewWidth + expandingButtonWidth);
                    formSettings.previewExpanded = true;

                    string newString = @"/VisioTask;component/images/PreviewCollapse.png";
                    newString = @"pack://application:,," + newString;
                    ImageSourceConverter isc = new ImageSourceConverter();
                    this.buttonExpandCollapse.ImageSource = (ImageSource)isc.ConvertFromString(newString);
                    this.gridSplitter.Visibility = Visibility.Visible;
                    // After sizing, the preview takes the star share and the list keeps its pixel
                    // width.
                    columnPreview.Width = new GridLength(1, GridUnitType.Star);
                    buttonExpandCollapse.Margin = new Thickness(5, 0, 0, 0);
                    if (webBrowserCreated)
                    {
                        webBrowserOverlayWF.ShowOverlayForm();
                    }
                }

                // Focus is given back to the tree after the layout change, through the dispatcher
                // queue.
                SimpleDelegate delegateTreeFocus = delegate()
                {
                    this.Activate();
                    this.treeViewMail.Focusable = true;
                    this.treeViewMail.Focus();
                    if (this.treeViewMail.SelectedItem != null)
                    {
                        TreeViewItem tvi = this.FindTVI(this.treeViewMail, this.treeViewMail.SelectedItem);
                        if (tvi != null)
                        {
                            tvi.Focusable = true;
                            tvi.Focus();
                        }
                    }
                };
                this.Dispatcher.BeginInvoke(delegateTreeFocus);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetPreviewVisible" , true);
            }
        }

        /// <summary>
        /// Lays out the preview column at load, without changing the window width.
        /// </summary>
        private void SetInitialPreviewVisible(bool expanded)
        {
            try
            {
                double expandingButtonWidth = buttonExpandCollapse.ActualWidth + buttonExpandCollapse.Margin.Left;
                if (expanded)
                {
                    columnPreview.Width = new GridLength(formSettings.previewWidth + expandingButtonWidth);
                    string newString = @"/VisioTask;component/images/PreviewCollapse.png";
                    newString = @"pack://application:,," + newString;
                    ImageSourceConverter isc = new ImageSourceConverter();
                    this.buttonExpandCollapse.ImageSource = (ImageSource)isc.ConvertFromString(newString);
                    this.gridSplitter.Visibility = Visibility.Visible;
                    columnMailList.Width = new GridLength(1, GridUnitType.Star);                    
                    // UpdateLayout measures the star-sized list column first, so its ActualWidth
                    // is valid when it is fixed to pixels.
                    this.UpdateLayout();
                    columnMailList.Width = new GridLength(this.columnMailList.ActualWidth);

                    // The preview then takes the remaining space as star.
                    columnPreview.Width = new GridLength(1, GridUnitType.Star);
                    this.buttonExpandCollapse.Margin = new Thickness(5, 0, 0, 0);
                    if (webBrowserCreated)
                    {
                        webBrowserOverlayWF.ShowOverlayForm();
                    }
                }
                else
                {                    
                    columnPreview.Width = new GridLength(expandingButtonWidth);

                    string newString = @"/VisioTask;component/images/PreviewExpand.png";
                    newString = @"pack://application:,," + newString;
                    ImageSourceConverter isc = new ImageSourceConverter();
                    this.buttonExpandCollapse.ImageSource = (ImageSource)isc.ConvertFromString(newString);
                    this.gridSplitter.Visibility = Visibility.Hidden;
                    columnMailList.Width = new GridLength(1, GridUnitType.Star);
                    this.buttonExpandCollapse.Margin = new Thickness(7, 0, 0, 0);
                    if (webBrowserCreated)
                    {
                        webBrowserOverlayWF.OverlayForm.Hide();
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetInitialPreviewVisible" , true);
            }
        }

        /// <summary>
        /// Applies saved geometry, preview state, sort tab and unread filter to the window.
        /// </summary>
        private void SetFormSettings(MailListFormSettings settings)
        {
            try
            {
                // A negative saved left keeps the default position, and top is skipped with it.
                if (settings.left >= 0)
                {
                    this.Left = settings.left;
                    this.Top = settings.top;
                }
                this.Width = settings.width;
                this.Height = settings.height;
                // The preview column is set before maximizing, against the saved normal width.
                this.SetInitialPreviewVisible(settings.previewExpanded);
                if (settings.formMaximized)
                {
                    this.WindowState = WindowState.Maximized;
                }
                rowAttachments.Height = new GridLength(UserSettings.userSettings.attachmentListHeight);

                // Unknown sort fields fall back to the date tab.
                if (settings.sortField == MailListSortField.subjectField)
                {
                    tabControlSort.SelectedItem = tabItemSortSubject;
                }
                else if (settings.sortField == MailListSortField.addressField)
                {
                    tabControlSort.SelectedItem = tabItemSortAddress;
                }
                else 
                {
                    tabControlSort.SelectedItem = tabItemSortDate;
                }
                // Setting the slider raises its ValueChanged like a user change would.
                if (settings.showOnlyUnread)
                {
                    this.sliderSwitchAllUnread.Value = 1;
                    this.sliderSwitchAllUnread.ToolTip = "Now, slide me to the left, blue position, and I will show all emails for the Task.";
                }
                else
                {
                    this.sliderSwitchAllUnread.ToolTip = "Slide me to the right, green position, and I will show only Unread emails for the Task.";
                }
                this.sliderSwitchAllMails.ToolTip = "Slide me to the right, red position, and I will show emails for all tasks.";
                this.SetSortVisualChanges();
                
                if (this.webBrowserCreated)
                {
                    this.webBrowserOverlayWF.Reposition();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetFormSettings" , true);
            }
        }

        private void webBrowserTarget_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// The overlay is hidden during a resize and shown again by resizeBehavior_Resized.
        /// </summary>
        private void resizeBehavior_Resizing(object sender, EventArgs e)
        {
            try
            {
                if (this.webBrowserCreated)
                {
                    this.webBrowserOverlayWF.OverlayForm.Hide();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "resizeBehavior_Resizing" , true);
            }
        }

        /// <summary>
        /// Realigns the overlay after a resize. It is shown again only with an open preview showing
        /// a mail in an active window.
        /// </summary>
        private void resizeBehavior_Resized(object sender, EventArgs e)
        {
            try
            {
                if (this.webBrowserCreated)
                {
                    this.webBrowserOverlayWF.Reposition();
                    if (formSettings.previewExpanded)
                    {
                        if (this.previewSelected != null && this.IsActive)
                        {
                            this.webBrowserOverlayWF.ShowOverlayForm();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "resizeBehavior_Resized" , true);
            }
        }

        /// <summary>
        /// Keeps the list at least 363 wide when the splitter is dragged left at a tree width of
        /// 361 or less. Otherwise it hides the overlay during the drag.
        /// </summary>
        private void gridSplitter_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            try
            {
                if ((e.HorizontalChange < 0) && (this.treeViewMail.ActualWidth <= 361))
                {
                    columnMailList.Width = new GridLength(363);
                }
                else
                {
                    if (this.webBrowserCreated)
                    {
                        this.webBrowserOverlayWF.OverlayForm.Hide();
                    }                    
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "gridSplitter_DragDelta" , true);
            }
        }

        /// <summary>
        /// Realigns the overlay after the splitter drag. Unlike resizing, this does not check
        /// whether the window is active.
        /// </summary>
        private void gridSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            try
            {
                if (this.webBrowserCreated)
                {
                    this.webBrowserOverlayWF.Reposition();
                    if (formSettings.previewExpanded)
                    {
                        if (this.previewSelected != null)
                        {
                            this.webBrowserOverlayWF.ShowOverlayForm();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "gridSplitter_DragCompleted" , true);
            }
        }

        /// <summary>
        /// Runs before the tree's own handler for the same press. See OnPreviewMouseLeftButtonDown.
        /// </summary>
        private void mailListWindow_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                this.dragDropBreaked = true;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "mailListWindow_PreviewMouseLeftButtonDown" , true);
            }
        }

        private void minmaxButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.setMaxMinimized(!this.formSettings.formMaximized);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "minmaxButton_Click" , true);
            }
        }

        /// <summary>
        /// true maximizes, false restores the saved normal geometry through SetFormSettings.
        /// </summary>
        private void setMaxMinimized(bool minMax)
        {
            try
            {
                if (minMax)
                {
                    // Maximizing always opens the preview first.
                    if (!this.formSettings.previewExpanded)
                    {
                        this.SetPreviewVisible(true);
                    }
                    // Geometry is captured while still in normal state, so restoring later returns
                    // to it.
                    this.fillFormSettings();
                    this.WindowState = WindowState.Maximized;
                    if (this.webBrowserCreated)
                    {
                        this.webBrowserOverlayWF.Reposition();
                    }
                    formSettings.formMaximized = true;
                }
                else
                {
                    // Same preview width adjustment as in mailListWindow_Closing. Example:
                    // previewWidth 500 with the list 300 wider than saved gives 200.
                    if ((int)(this.columnMailList.ActualWidth - formSettings.mailListWidth) < formSettings.previewWidth - 50)
                    {
                        formSettings.previewWidth = formSettings.previewWidth - (int)(this.columnMailList.ActualWidth - formSettings.mailListWidth);
                    }
                    else
                    {
                        formSettings.previewWidth = formSettings.width - 20 - 300;
                    }
                    if (this.WindowState == WindowState.Maximized)
                    {
                        this.WindowState = WindowState.Normal;
                    }
                    formSettings.formMaximized = false;
                    // Reapplies the saved normal size, position and preview layout.
                    this.SetFormSettings(formSettings);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "setMaxMinimized" , true);
            }
        }

        private void checkNewEmails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MailManager.mailManager.ForceMailReceiving();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "checkNewEmails_Click" , true);
            }
        }

        /// <summary>
        /// Area used for reply, forward and new mail: the given mail's area first, then the active
        /// node's area in all-mail mode, then this form's area.
        /// </summary>
        private AreaCtrl GetAreaForActiveNode(MailData selectedItem = null)
        {
            try
            {
                AreaCtrl selectedAreaControl = null;
                if (selectedItem != null)
                {
                    selectedAreaControl = AreasManager.instance.GetAreaCtrlByContentId(selectedItem.areaGuid, ObjectType.area);
                }
                else
                {
                    if (this.currentHandlersMode == SetupCollectionChangedMode.allMail)
                    {
                        TreeViewItem activeItem = TreeViewSelectionExtensions.GetActiveItem(this.treeViewMail);
                        object selected = null;
                        if (activeItem != null)
                        {
                            selected = TreeViewSelectionExtensions.GetTVIHeader(activeItem);
                        }
                        if (selected != null)
                        {
                            if (selected is TreeViewMailNode)
                            {
                                selectedAreaControl = AreasManager.instance.GetAreaCtrlByContentId((selected as TreeViewMailNode).areaGuid, ObjectType.area);
                            }
                        }
                        if (selectedAreaControl == null)
                        {
                            selectedAreaControl = this.areaCtrl;
                        }
                    }
                }
                // Every path ends with an area. this.areaCtrl is the fallback.
                if (selectedAreaControl == null)
                {
                    selectedAreaControl = this.areaCtrl;
                }
                return selectedAreaControl;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "GetAreaForSelectedNode" , true);
            }
            return areaCtrl;
        }

        private void buttonReply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AreaCtrl selectedAreaControl = GetAreaForActiveNode(this.previewSelected);
                OutlookHelper.ReplyMailClick(this.previewSelected, selectedAreaControl);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "buttonReply_Click" , true);
            }
        }

        private void buttonReplyAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AreaCtrl selectedAreaControl = GetAreaForActiveNode(this.previewSelected);
                OutlookHelper.ReplyAllMailClick(this.previewSelected, selectedAreaControl);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "buttonReplyAll_Click" , true);
            }
        }

        private void buttonForward_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AreaCtrl selectedAreaControl = GetAreaForActiveNode(this.previewSelected);
                OutlookHelper.ForwardMailClick(this.previewSelected, selectedAreaControl);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "buttonForward_Click" , true);
            }
        }

        private void buttonForwardAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AreaCtrl selectedAreaControl = GetAreaForActiveNode(this.previewSelected);
                OutlookHelper.ForwardAllMailClick(this.previewSelected, selectedAreaControl);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "buttonForwardAll_Click" , true);
            }
        }

        private void buttonNewMail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AreaCtrl selectedAreaControl = GetAreaForActiveNode();
                OutlookHelper.NewMailClick(selectedAreaControl);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "buttonNewMail_Click" , true);
            }
        }

        /// <summary>
        /// Stores the tooltip setting and lets the main window update every form.
        /// </summary>
        private void SetForceTooltipEnabledStatus(bool status)
        {
            try
            {
                UserSettings.userSettings.mailListTooltipsEnabled = status;
                if (MainWindow.mainWnd != null)
                {
                    MainWindow.mainWnd.SetFormToolTipsEnabledStatus();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetForceTooltipEnabledStatus" , true);
            }
        }

        private void TreeViewToolTipEnabled_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetForceTooltipEnabledStatus(!UserSettings.userSettings.mailListTooltipsEnabled);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "TreeViewToolTipEnabled_Click" , true);
            }
        }

        /// <summary>
        /// Saves every attachment of the previewed mail into this form's area.
        /// </summary>
        private void SaveAllAttachments_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FileManager.SaveAllAttachments(areaCtrl, this.previewSelected, this.selectedRedemptionAttachments, true);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SaveAllAttachments_Click" , true);
            }
        }

        /// <summary>
        /// First attachment whose FileName matches. Same-named attachments after it are never
        /// returned.
        /// </summary>
        public Attachment FindAttachmentByFileName(string selectedFileName)
        {
            try
            {
                foreach (Attachment att in this.selectedRedemptionAttachments)
                {
                    if (att.FileName == selectedFileName)
                    {
                        return att;
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "FindAttachmentByFileName", true);
            }
            return null;
        }

        /// <summary>
        /// Opens the selected attachment. The choice between a temp copy and a saved copy in the
        /// task folder comes from saved preferences or a question dialog.
        /// </summary>
        private void OpenAttachment()
        {
            try
            {
                // Nothing happens without a previewed mail and a selected attachment.
                if ((this.previewSelected == null) || (this.listAttachments.Items.Count == 0))
                {
                    return;
                }

                if (this.listAttachments.SelectedItem == null)
                {
                    return;
                }

                string selectedFileName = ((FileListVisualItem)this.listAttachments.SelectedItem).fileName;

                Attachment attachment = null;
                if (selectedFileName != "")
                {
                    AttachmentQuestionForm aqf = new AttachmentQuestionForm();

                    // In the "notsorted" task, attachments are opened from the temp folder.
                    if (this.areaCtrl.areaInfo.priority == DataProviders.Enums.PriorityConst.NotSorted)
                    {
                        // The unsorted area opens from the temp folder. If the dialog answer is
                        // not 0 or 1, or the attachment is not found, it falls through to the
                        // general flow below.
                        attachment = FindAttachmentByFileName(selectedFileName);
                        if (UserSettings.userSettings.doNotRemindAttachmentNotSorted)
                        {
                            FileManager.RunFromTempFolder(attachment);
                            return;
                        }
                        else
                        {
                            aqf.SetQuestionNotSorted();
                            aqf.ShowDialog();
                            switch (aqf.answer)
                            {
                                case 0://temp
                                    if (attachment != null)
                                    {
                                        FileManager.RunFromTempFolder(attachment);
                                        return;
                                    }
                                    break;
                                case 1://temp with no remind
                                    if (attachment != null)
                                    {
                                        UserSettings.userSettings.doNotRemindAttachmentNotSorted = true;
                                        UserSettings.userSettings.Save();
                                        FileManager.RunFromTempFolder(attachment);
                                        return;
                                    }
                                    break;
                            }
                        }
                    }
                    
                    // A saved copy is recognised by file name together with the mail's EntryId.
                    FileInfoData mailFileLink = this.areaCtrl.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(selectedFileName, this.previewSelected.EntryId);

                    string taskFolderPath = FileManager.fileRootPath + FileManager.ConvertTaskNameToDirectoryName(this.areaCtrl.areaInfo.task) + "\\";

                    // A link whose file was deleted from disk counts as not saved.
                    bool fileNotExist = false;
                    if (mailFileLink != null)
                    {
                        fileNotExist = !File.Exists(mailFileLink.fileName);
                    }


                    // Not saved: a missing file always asks. A missing link follows
                    // alwaysSaveAttachmentBeforeOpening, where 1 saves all, 2 opens from temp, and
                    // anything else asks.
                    if ((mailFileLink == null) || (fileNotExist))
                    {
                        
                        if (fileNotExist)
                        {
                            aqf.SetQuestion1((this.listAttachments.Items.Count > 1));
                            aqf.ShowDialog();
                            switch (aqf.answer)
                            {
                                case 0://temp
                                    attachment = FindAttachmentByFileName(selectedFileName);
                                    if (attachment != null)
                                    {
                                        FileManager.RunFromTempFolder(attachment);
                                    }
                                    break;
                                case 1://save current
                                    attachment = FindAttachmentByFileName(selectedFileName);
                                    if (attachment != null)
                                    {
                                        FileOperationStatus saveStatus = FileManager.SaveOneAttachment(areaCtrl, taskFolderPath, this.selectedRedemptionAttachments, attachment);
                                        if (saveStatus == FileOperationStatus.ok)
                                        {
                                            mailFileLink = areaCtrl.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(selectedFileName, previewSelected.EntryId);
                                            FileManager.RunFromTaskFolder(mailFileLink);
                                        }
                                    }
                                    break;
                                case 2://save all
                                    FileManager.SaveAllAttachments(areaCtrl, this.previewSelected, this.selectedRedemptionAttachments, false);
                                    mailFileLink = areaCtrl.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(selectedFileName, previewSelected.EntryId);
                                    if (mailFileLink != null)
                                    {
                                        FileManager.RunFromTaskFolder(mailFileLink);
                                    }
                                    break;
                                case 3://always save all
                                    UserSettings.userSettings.alwaysSaveAttachmentBeforeOpening = 1;
                                    UserSettings.userSettings.Save();
                                    FileManager.SaveAllAttachments(areaCtrl, this.previewSelected, this.selectedRedemptionAttachments, false);
                                    mailFileLink = areaCtrl.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(selectedFileName, previewSelected.EntryId);
                                    if (mailFileLink != null)
                                    {
                                        FileManager.RunFromTaskFolder(mailFileLink);
                                    }
                                    break;
                                case 4://always temp
                                    UserSettings.userSettings.alwaysSaveAttachmentBeforeOpening = 2;
                                    UserSettings.userSettings.Save();
                                    attachment = FindAttachmentByFileName(selectedFileName);
                                    if (attachment != null)
                                    {
                                        FileManager.RunFromTempFolder(attachment);
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            if (UserSettings.userSettings.alwaysSaveAttachmentBeforeOpening == 1)//save all
                            {
                                FileOperationStatus saveStatus = FileOperationStatus.failed;
                                // Only attachments without an existing link are saved. The
                                // selected file opens only if its own save returned ok.
                                foreach (Attachment attach in this.selectedRedemptionAttachments)
                                {
                                    FileOperationStatus tmpSaveStatus = FileOperationStatus.failed;
                                    FileInfoData fld = areaCtrl.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(attach.FileName, previewSelected.EntryId);
                                    if (fld == null)
                                    {
                                        tmpSaveStatus = FileManager.SaveOneAttachment(
                                                    areaCtrl,
                                                    taskFolderPath,
                                                    this.selectedRedemptionAttachments,
                                                    attach);
                                    }
                                    if (attach.FileName == selectedFileName)
                                    {
                                        saveStatus = tmpSaveStatus;
                                    }
                                }
                                if (saveStatus == FileOperationStatus.ok)
                                {
                                    mailFileLink = areaCtrl.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(selectedFileName, previewSelected.EntryId);
                                    if (mailFileLink != null)
                                    {
                                        FileManager.RunFromTaskFolder(mailFileLink);
                                    }
                                }
                            }
                            else if (UserSettings.userSettings.alwaysSaveAttachmentBeforeOpening == 2)//temp always
                            {
                                attachment = FindAttachmentByFileName(selectedFileName);
                                if (attachment != null)
                                {
                                    FileManager.RunFromTempFolder(attachment);
                                }
                            }
                            else
                            {
                                aqf.SetQuestion1((this.listAttachments.Items.Count > 1));
                                aqf.ShowDialog();
                                switch (aqf.answer)
                                {
                                    case 0://temp
                                        attachment = FindAttachmentByFileName(selectedFileName);
                                        if (attachment != null)
                                        {
                                            FileManager.RunFromTempFolder(attachment);
                                        }
                                        break;
                                    case 1://save current
                                        attachment = FindAttachmentByFileName(selectedFileName);
                                        if (attachment != null)
                                        {
                                            FileOperationStatus saveStatus = FileManager.SaveOneAttachment(areaCtrl, taskFolderPath, this.selectedRedemptionAttachments, attachment);
                                            if (saveStatus == FileOperationStatus.ok)
                                            {
                                                mailFileLink = areaCtrl.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(selectedFileName, previewSelected.EntryId);
                                                FileManager.RunFromTaskFolder(mailFileLink);
                                            }
                                        }
                                        break;
                                    case 2://save all
                                        FileManager.SaveAllAttachments(areaCtrl, this.previewSelected, this.selectedRedemptionAttachments, false);
                                        mailFileLink = areaCtrl.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(selectedFileName, previewSelected.EntryId);
                                        if (mailFileLink != null)
                                        {
                                            FileManager.RunFromTaskFolder(mailFileLink);
                                        }
                                        break;
                                    case 3://always save all
                                        UserSettings.userSettings.alwaysSaveAttachmentBeforeOpening = 1;
                                        UserSettings.userSettings.Save();
                                        FileManager.SaveAllAttachments(areaCtrl, this.previewSelected, this.selectedRedemptionAttachments, false);
                                        mailFileLink = areaCtrl.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(selectedFileName, previewSelected.EntryId);
                                        if (mailFileLink != null)
                                        {
                                            FileManager.RunFromTaskFolder(mailFileLink);
                                        }
                                        break;
                                    case 4://always temp
                                        UserSettings.userSettings.alwaysSaveAttachmentBeforeOpening = 2;
                                        UserSettings.userSettings.Save();
                                        attachment = FindAttachmentByFileName(selectedFileName);
                                        if (attachment != null)
                                        {
                                            FileManager.RunFromTempFolder(attachment);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {   // run mailFileLink
                        // Saved copy exists: alwaysOpenAttachmentFromTaskFolder opens it without
                        // asking.
                        if (UserSettings.userSettings.alwaysOpenAttachmentFromTaskFolder)
                        {
                            attachment = FindAttachmentByFileName(selectedFileName);
                            if (attachment != null)
                            {
                                FileManager.RunFromTaskFolder(mailFileLink);
                            }
                        }
                        else
                        {
                            aqf.SetQuestion2();
                            aqf.ShowDialog();
                            switch (aqf.answer)
                            {
                                case 0://task folder
                                    FileManager.RunFromTaskFolder(mailFileLink);
                                    break;
                                case 1://temp folder
                                    attachment = FindAttachmentByFileName(selectedFileName);
                                    if (attachment != null)
                                    {
                                        FileManager.RunFromTempFolder(attachment);
                                    }
                                    break;
                                case 2://task folder always
                                    UserSettings.userSettings.alwaysOpenAttachmentFromTaskFolder = true;
                                    UserSettings.userSettings.Save();
                                    FileManager.RunFromTaskFolder(mailFileLink);
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "OpenAttachment" , true);
            }
        }

        private void listAttachments_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                OpenAttachment();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "listAttachments_MouseDoubleClick" , true);
            }
        }

        private void PART_HorizontalScrollBar_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "PART_HorizontalScrollBar_MouseDoubleClick" , true);
            }
        }

        private void PART_VerticalScrollBar_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "PART_VerticalScrollBar_MouseDoubleClick" , true);
            }
        }

        private void listAttachments_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    this.OpenAttachment();
                    e.Handled = true;
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "listAttachments_PreviewKeyDown" , true);
            }
        }

        private void miReadUnread_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ChangeSelectedItemReadUnreadStatus();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "miReadUnread_Click" , true);
            }
        }

        /// <summary>
        /// Reads this area's settings from the cache. If the cache has not loaded, the constructor
        /// defaults stay, with the preview open.
        /// </summary>
        private void LoadMailListFormSettings()
        {
            try
            {
                formSettings.areaGuid = areaCtrl.areaInfo.areaGuid;

                if (MailListFormSettingsCache.Cache.Loaded)
                {
                    MailListFormSettingsCache.Cache.Read(formSettings);
                }
                else
                {
                    DebugTrace("MailListFormSettingsCache not loaded. Using default settings.");
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "Load" , true);
            }
        }

        /// <summary>
        /// Slider value 1 shows only unread mails. Any change regenerates the tree.
        /// </summary>
        private void sliderSwitchAllUnread_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Force-show flags are cleared before the filter changes.
                ClearForceShowFlag();
                formSettings.showOnlyUnread = (this.sliderSwitchAllUnread.Value == 1);
                if (formSettings.showOnlyUnread)
                {
                    this.sliderSwitchAllUnread.ToolTip = "Now, slide me to the left, blue position, and I will show all emails for the Task.";
                }
                else
                {
                    this.sliderSwitchAllUnread.ToolTip = "Slide me to the right, green position, and I will show only Unread emails for the Task.";
                }
                SetItemsSource(null);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "sliderSwitchAllUnread_ValueChanged", true);
            }
        }

        /// <summary>
        /// A click on the active sort tab flips the direction and resorts in place. A click on
        /// another tab switches the field and regenerates the tree, because sortAddress is fixed
        /// when the tree is built.
        /// </summary>
        private void SortFieldsPreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                ClearForceShowFlag(); 
                // Default directions when switching: date newest first, subject and address
                // ascending.
                if (sender == tabItemSortDate)
                {
                    if (formSettings.sortField == MailListSortField.receivedDateField)
                    {
                        formSettings.sortAscending = !formSettings.sortAscending;
                        // A direction flip is not resorted while a generation is pending. The new
                        // tree is sorted by its own ResortTreeView.
                        if (this.validGenerateTreeItem == null)
                        {
                            this.treeChangesWait = true;
                            this.TurnSandGlassOn(true);
                            this.ResortTreeView();
                        }
                    }
                    else
                    {
                        formSettings.sortField = MailListSortField.receivedDateField;
                        formSettings.sortAscending = false;
                        SetItemsSource(null);
                    }
                }
                else if (sender == tabItemSortSubject)
                {
                    if (formSettings.sortField == MailListSortField.subjectField)
                    {
                        formSettings.sortAscending = !formSettings.sortAscending;
                        if (this.validGenerateTreeItem == null)
                        {
                            this.treeChangesWait = true;
                            this.TurnSandGlassOn(true);
                            this.ResortTreeView();
                        }
                    }
                    else
                    {
                        formSettings.sortField = MailListSortField.subjectField;
                        formSettings.sortAscending = true;
                        SetItemsSource(null);
                    }
                }
                else if (sender == tabItemSortAddress)
                {
                    if (formSettings.sortField == MailListSortField.addressField)
                    {
                        formSettings.sortAscending = !formSettings.sortAscending;
                        if (this.validGenerateTreeItem == null)
                        {
                            this.treeChangesWait = true;
                            this.TurnSandGlassOn(true);
                            this.ResortTreeView();
                        }
                    }
                    else
                    {
                        formSettings.sortField = MailListSortField.addressField;
                        formSettings.sortAscending = true;
                        SetItemsSource(null);
                    }
                }
                SetSortVisualChanges();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SortFieldsPreviewMouseLeftButtonDown", true);
            }
        }
        
        /// <summary>
        /// The counter is kept, but the cursor goes back to an arrow only when neither
        /// treeChangesWait nor previewChangesWait is set. Example: a resort finishing during a
        /// preview load turns the glass off, yet the cursor stays Wait until the preview wait ends.
        /// </summary>
        public void TurnSandGlassOn(bool turnOn)
        {
            try
            {
                if (turnOn)
                {
                    this.Cursor = System.Windows.Input.Cursors.Wait;
                    sandGlassCounter++;
                }
                else
                {
                    sandGlassCounter--;
                    // The counter does not gate the cursor. Only the two flags do.
                    if ((!this.treeChangesWait) && (!this.previewChangesWait))
                    {
                        this.Cursor = System.Windows.Input.Cursors.Arrow;
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "TurnSandGlassOn" , true);
            }
        }

        /// <summary>
        /// Callable from any thread. Off the main window's thread it uses Invoke and waits.
        /// </summary>
        public void TurnSandGlassOnSafe(bool turnOn)
        {
            try
            {
                // Compares with the main window's thread, not this window's Dispatcher thread.
                if (Thread.CurrentThread == MainWindow.mainWnd.currentThread)
                {
                    this.TurnSandGlassOn(turnOn);
                }
                else
                {
                    SimpleDelegate delegateTurnSandGlass = delegate()
                    {
                        this.TurnSandGlassOn(turnOn);
                    };
                    this.Dispatcher.Invoke(delegateTurnSandGlass, new object[0]);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "TurnSandGlassOnSafe" , true);
            }
        }

        /// <summary>
        /// Sets the expanded state on the node and, if its row is realized, on the container too.
        /// </summary>
        private void SetExpandedToNode(TreeViewMailNode tvmn, bool isExpanded)
        {
            try
            {
                tvmn.isExpanded = isExpanded;
                ExtendedTreeViewItem tvi = FindTVI(treeViewMail, tvmn);
                if(tvi != null)
                {                   
                    tvi.IsExpanded = isExpanded;
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetExpandedToNode" , true);
            }
        }

        /// <summary>
        /// Expands or collapses top-level area nodes only, and records the state for closing.
        /// </summary>
        private void CollapseExpandTasks(bool isCollapse)
        {
            try
            {
                this.allMailListCollapsed = isCollapse;
                foreach (TreeViewMailNode node in TreeNodes)
                {
                    if (node.isArea)
                    {
                        this.SetExpandedToNode(node, !isCollapse);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "CollapseExpandAll" , true);
            }
        }

        /// <summary>
        /// Expands or collapses groups at the top level and directly under area nodes. Deeper
        /// groups are not reached.
        /// </summary>
        private void CollapseExpandAll(bool isCollapse)
        {
            try
            {
                this.isCollapsedAll = isCollapse;

                foreach (TreeViewMailNode node in TreeNodes)
                {
                    if (node.isGroup)
                    {
                        this.SetExpandedToNode(node, !isCollapse);
                    }
                    else if (node.isArea)
                    {
                        foreach(TreeViewMailNode childNode in node.items)
                        {
                            if(childNode.isGroup)
                            {
                                this.SetExpandedToNode(childNode, !isCollapse);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "CollapseExpandAll" , true);
            }
        }

        private void miCollapseExpandTasks_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CollapseExpandTasks(!allMailListCollapsed);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "miCollapseExpandTasks_Click" , true);
            }
        }

        private void miCollapseExpandAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CollapseExpandAll(!isCollapsedAll);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "miCollapseAll_Click" , true);
            }
        }

        private void SetLastFocused()
        {
            try
            {
                if (MainWindow.mainWnd != null)
                {
                    MainWindow.mainWnd.LastFocusedWindow = this;
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetLastFocused" , true);
            }
        }

        private void mailListWindow_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SetLastFocused();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "mailListWindow_GotFocus" , true);
            }
        }

        /// <summary>
        /// A preview deferred because the form was inactive is drawn now.
        /// </summary>
        private void mailListWindow_Activated(object sender, EventArgs e)
        {
            // Any activation also records this form as last focused, which the preview step
            // checks.
            try
            {
                this.SetLastFocused();
                if (this.setPreviewWhenActivated)
                {
                    this.SetPreviewVisual();
                    this.ReturnFocusVisual();
                }
                ShowOverlay();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "mailListWindow_Activated", true);
            }
        }

        private void mailListWindow_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                this.SetLastFocused();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "mailListWindow_Activated", true);
            }
        }

        private void HideOverlay()
        {
            try
            {
                if (webBrowserOverlayWF != null)
                {
                    webBrowserOverlayWF.OverlayForm.Hide();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "HideOverlay", true);
            }
        }
        /// <summary>
        /// Shows the overlay only when a mail is previewed, then reactivates this window.
        /// </summary>
        private void ShowOverlay()
        {
            try
            {
                if (this.isClosing)
                {
                    return;
                }
                if (webBrowserOverlayWF != null && previewMailData != null)
                {
                    webBrowserOverlayWF.Reposition();
                    webBrowserOverlayWF.ShowOverlayForm();
                    this.Activate();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "ShowOverlay", true);
            }
        }

        /// <summary>
        /// Hides the overlay 200 ms after deactivation, unless by then this window or the overlay
        /// itself is active, so moving focus into the overlay does not hide it.
        /// </summary>
        private void DeactivateWebBrowserTimerProc(object state)
        {
            try
            {
                SimpleDelegate delegateOverlayDeactivate = delegate()
                {
                    if (this.IsActive == true)
                    {
                        return;
                    }
                    if (webBrowserOverlayWF != null && webBrowserOverlayWF.isActive)
                    {
                        return;
                    }                
                    HideOverlay();
                };
                this.Dispatcher.BeginInvoke(delegateOverlayDeactivate);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "DeactivateWebBrowserTimerProc", true);
            }
        }

        /// <summary>
        /// The timer fires once after 200 ms on a pool thread; the decision is made in
        /// DeactivateWebBrowserTimerProc.
        /// </summary>
        private void mailListWindow_Deactivated(object sender, EventArgs e)
        {
            try
            {
                //Идея таймера основывается в производительности.
                var timerOverlayDeactivate = new Timer(DeactivateWebBrowserTimerProc, null, 200, Timeout.Infinite);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "mailListWindow_Deactivated", true);
            }
        }

        /// <summary>
        /// Minimizing hides the overlay. Other states show it only while this window is active.
        /// </summary>
        private void mailListWindow_StateChanged(object sender, EventArgs e)
        {
            try
            {
                if (WindowState == System.Windows.WindowState.Minimized)
                {
                    HideOverlay();
                }
                else if (this.IsActive)
                {
                    ShowOverlay();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "mailListWindow_StateChanged", true);
            }
        }

        private void OverlayDeactivated()
        {
            try
            {
                //Идея таймера основывается в производительности.
                var timerOverlayDeactivate = new Timer(DeactivateWebBrowserTimerProc, null, 200, Timeout.Infinite);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "OverlayDeactivated", true);
            }
        }

        /// <summary>
        /// Decides the drop effect over this list. The unsorted area refuses everything, and
        /// unknown formats are refused.
        /// </summary>
        public void OnDragEnter(object sender, DragEventArgs e)
        {
            DragDropEffects dragEffect = DragDropEffects.None;
            try
            {
                if (this.areaCtrl.areaInfo.priority == DataProviders.Enums.PriorityConst.NotSorted)
                {
                    e.Effects = DragDropEffects.None;
                }
                else if (e.Data.GetDataPresent("fileFormat") || e.Data.GetDataPresent(DataFormats.FileDrop)) //needed for drag desktop files
                {
                    // Dropped files are copied with Ctrl held and moved otherwise.
                    DragDropKeyStates keys = (e.KeyStates & DragDropKeyStates.ControlKey);
                    if (keys == DragDropKeyStates.ControlKey)
                    {
                        dragEffect = DragDropEffects.Copy;
                    }
                    else
                    {
                        dragEffect = DragDropEffects.Move;
                    }
                }
                else if (e.Data.GetDataPresent("mailFormat"))
                {
                    DragDropObject dragdropObject = (DragDropObject)e.Data.GetData("mailFormat");
                    if (dragdropObject == null)
                    {
                        e.Effects = DragDropEffects.None;
                    }
                    // From mail list.
                    else if (dragdropObject.source is MailListForm)
                    {
                        // A drag from this same list gets no effect. From another list, at least
                        // one mail must belong to a different area.
                        if (!ReferenceEquals(((MailListForm)dragdropObject.source).areaCtrl, areaCtrl))
                        {
                            bool canDrop = false;
                            for (int i = 0; i < dragdropObject.dragdropList.Count; i++)
                            {
                                if ((dragdropObject.dragdropList[i] is MailData) && (((MailData)dragdropObject.dragdropList[i]).areaGuid != areaCtrl.areaInfo.areaGuid))
                                {
                                    canDrop = true;
                                }
                            }
                            if (canDrop)
                            {
                                dragEffect = DragDropEffects.Move;
                            }
                            else
                            {
                                dragEffect = DragDropEffects.None;
                            }
                        }
                    }
                    else
                    {
                        // Внешние данные
                        dragEffect = DragDropEffects.Move;
                    }
                }
                else if (e.Data.GetDataPresent("recycleFormat"))
                {
                    // Recycle data is accepted only when the first item's areaRecycleDataList is
                    // empty.
                    DragDropObject dragdropObject = (DragDropObject)e.Data.GetData("recycleFormat");
                    if (dragdropObject.dragdropList.Count > 0)
                    {
                        if (dragdropObject.dragdropList[0] is RecycleDragDropData)
                        {
                            RecycleDragDropData rddd = (RecycleDragDropData)dragdropObject.dragdropList[0];
                            if (rddd.areaRecycleDataList.Count == 0)
                            {
                                dragEffect = DragDropEffects.Move;
                            }
                        }
                    }
                }
                else
                {
                    // Do not drop other's
                    e.Effects = DragDropEffects.None;
                }
                // Always overwrites the earlier assignments. In the refusing branches dragEffect
                // is still None.
                e.Effects = dragEffect;
                e.Handled = true;
            }
            catch (Exception exc)
            {
                e.Effects = DragDropEffects.None;
                ExceptionHandler.HandleException(exc, "MailListForm.OnDragEnter" , true);
            }
        }

        /// <summary>
        /// Drops are handled by the form's area.
        /// </summary>
        public void OnDropDataItem(object sender, DragEventArgs e)
        {
            try
            {
                this.areaCtrl.OnDropDataItem(sender, e);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "OnDropDataItem" , true);
            }
        }
        
        /// <summary>
        /// Returns the mail a row stands for. For a group that is its newest member by
        /// receivedTimeUTC, searched in this form's area only.
        /// </summary>
        private MailData GetMailDataFromListElement(object dataContext)
        {
            MailData selectedMailData = null;
            try
            {
                if (dataContext == null)
                {
                    return null;
                }
                TreeViewMailNode selected = (TreeViewMailNode)dataContext;
                if (selected.data is MailGroupData)
                {
                    MailGroupData mg = (MailGroupData)selected.data;
                    for (int mailDataIndex = 0; mailDataIndex < areaCtrl.areaInfo.mailDataList.Count; mailDataIndex++)
                    {
                        MailData md = areaCtrl.areaInfo.mailDataList[mailDataIndex];
                        if (md.groupGuid == mg.mailGroupGuid)
                        {
                            if (selectedMailData == null)
                            {
                                selectedMailData = md;
                            }
                            else if (md.receivedTimeUTC > selectedMailData.receivedTimeUTC)
                            {
                                selectedMailData = md;
                            }
                        }
                    }
                }
                else if (selected.data is MailData)
                {
                    selectedMailData = (MailData)selected.data;
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "GetMailDataFromListElement", true);
            }
            return selectedMailData;
        }

        /// <summary>
        /// Shows a mail tooltip for the hovered row. Only while the app is active, the preview is
        /// closed, no context menu is open and tooltips are enabled.
        /// </summary>
        private void OnMailElementMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                bool useTooltips = UserSettings.userSettings.mailListTooltipsEnabled;
                if (!this.handleMouseEnter)
                {
                    return;
                }
                if (formSettings.previewExpanded)
                {
                    return;
                }
                if (MailListForm.doNotShowWebBrowser)
                {
                    return;
                }
                if (useTooltips)
                {
                    object datacontext = null;
                    FrameworkElement fe = (FrameworkElement)sender;

                    datacontext = fe.DataContext;
                    TreeViewItem tvi = null;
                    // The status-image grid sits inside nested rows, so its container is found
                    // through the visual tree. Other senders use a top-level lookup.
                    if (((FrameworkElement)sender).Name == "gridStatusImages")
                    {
                        tvi = this.FindTVI(this.treeViewMail, datacontext);
                    }
                    else
                    {
                        tvi = (TreeViewItem)this.treeViewMail.ItemContainerGenerator.ContainerFromItem(datacontext);
                    }
                    if (tvi != null)
                    {
                        FrameworkElement Bd = (FrameworkElement)tvi.Template.FindName("Bd", tvi);
                        if (Bd != null)
                        {
                            fe = Bd;
                        }
                    }
                    MailData selectedMailData = this.GetMailDataFromListElement(datacontext);
                    if (selectedMailData == null)
                    {
                        return;
                    }


                    // The tooltip area starts at the tree's left edge or the row's left edge,
                    // whichever is further right, and ends at the tree's right edge. Example: tree
                    // at X 100 and 300 wide, row at X 80, gives x 100 and width 300.
                    Point treePoint = treeViewMail.PointToScreen(new Point(0, 0));

                    Point itemPoint = fe.PointToScreen(new Point(0, 0));

                    double x = (treePoint.X > itemPoint.X) ? treePoint.X : itemPoint.X;
                    double width = 0;
                    width = (treePoint.X + treeViewMail.ActualWidth) - x;
                    Rect areaRect = new Rect(x, itemPoint.Y, width, fe.ActualHeight);

                    MailTooltipManager.instance.ShowTooltipForm(this, selectedMailData, areaRect, areaCtrl);

                    this.Activate();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "OnMailElementMouseEnter", true);
            }
        }

        private void OnMailElementMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                object datacontext = ((FrameworkElement)sender).DataContext;
                MailData selectedMailData = this.GetMailDataFromListElement(datacontext);
                if (selectedMailData != null)
                {
                    MailTooltipManager.instance.HideTooltipForm(selectedMailData);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "OnMailElementMouseLeave" , true);
            }
        }

        public void RefreshMailDataNode(TreeViewMailNode mailNode)
        {
            try
            {
                if ((mailNode.data != null) && (mailNode.data is MailData))
                {
                    MailData md = mailNode.data as MailData;
                    if (mailNode.unread != md.IsUnread)
                    {
                        mailNode.unread = md.IsUnread;
                        this.SetItemStyleByData(mailNode, md.IsUnread, (int)md.mailStatus, (int)md.mailTrackingStatus, true);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "RefreshMailDataNode", true);
            }
        }

        /// <summary>
        /// Re-reads unread state for top-level mails and for children of top-level groups. Children
        /// of area nodes are not visited.
        /// </summary>
        public void RefreshMailList()
        {
            try
            {
                if (TreeNodes == null)
                {
                    return;
                }
                for (int level1 = 0; level1 < TreeNodes.Count; level1++)
                {
                    if (TreeNodes[level1].data is MailGroupData)
                    {
                        MailGroupData mailGroup = TreeNodes[level1].data as MailGroupData;
                        for (int level2 = 0; level2 < TreeNodes[level1].items.Count; level2++)
                        {
                            this.RefreshMailDataNode(TreeNodes[level1].items[level2]);
                        }
                        TreeNodes[level1].CalculateUnreadStatus();
                        this.SetItemStyleByData(TreeNodes[level1], mailGroup.unread, TreeNodes[level1].mailStatus, TreeNodes[level1].mailTrackingStatus, true);
                    }
                    else
                    {
                        this.RefreshMailDataNode(TreeNodes[level1]);
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "RefreshMailList" , true);
            }
        }       

        /// <summary>
        /// Shrinks the form to a 34-high strip while another form drags. State and size are saved
        /// for FormToNormalState.
        /// </summary>
        public void FormToIconState()
        {
            try
            {
                // MinHeight is lowered before Height so the 34 is not raised back.
                this.MinHeight = 34;
                this.ResizeMode = ResizeMode.NoResize;
                this.HideOverlay();
                // The window leaves maximized or minimized state first, so ActualHeight and
                // ActualWidth read normal sizes.
                this.normalState = WindowState;
                this.WindowState = WindowState.Normal;
                this.normalHeight = this.ActualHeight;
                this.Height = 34;
                this.normalWidth = this.ActualWidth;
                this.Width = this.MinWidth;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "FormToIconState", true);
            }
        }

        /// <summary>
        /// Undoes FormToIconState. Saved sizes of 0, which means it was never iconised, are not
        /// applied.
        /// </summary>
        public void FormToNormalState()
        {
            try
            {
                this.ResizeMode = ResizeMode.CanResizeWithGrip;
                if (this.WindowState != normalState)
                {
                    this.WindowState = normalState;
                }
                ShowOverlay();
                // MinHeight is restored before the height, so a saved height below 250 is raised
                // to it.
                this.MinHeight = 250;
                if (normalHeight != 0)
                {
                    this.Height = normalHeight;
                }
                if (normalWidth != 0)
                {
                    this.Width = normalWidth;
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "FormToNormalState", true);
            }
        }


        private void scrollBarWebBrowserHorizontal_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                this.webBrowserOverlayWF.HorizontalScrollTo((int)e.NewValue);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "scrollBarWebBrowserHorizontal_ValueChanged", true);
            }
        }

        private void scrollBarWebBrowserVertical_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                this.webBrowserOverlayWF.VerticalScrollTo((int)e.NewValue);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "scrollBarWebBrowserVertical_ValueChanged", true);
            }
        }

        private void webBrowserTarget_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            this.WebBrowserMouseWheel(e.Delta);
        }

        private void sliderSwitchAllMails_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Subscriptions are switched before regenerating, because SetItemsSource picks its
                // sources from currentHandlersMode.
                if (this.sliderSwitchAllMails.Value == 0)
                {
                    this.sliderSwitchAllMails.ToolTip = "Slide me to the right, red position, and I will show emails for all tasks.";
                    this.SetupCollectionChangedHandlers(SetupCollectionChangedMode.oneTask);
                    this.SetItemsSource(null);
                }
                else
                {
                    this.sliderSwitchAllMails.ToolTip = "Now, slide me to the left, yellow position, and I will show only Unsorted emails.";
                    this.SetupCollectionChangedHandlers(SetupCollectionChangedMode.allMail);
                    this.SetItemsSource(null);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "sliderSwitchAllMails_ValueChanged", true);
            }
        }        

        /// <summary>
        /// none is the default value, so the first SetupCollectionChangedHandlers call has nothing
        /// to detach.
        /// </summary>
        private enum SetupCollectionChangedMode
        {
            none,
            oneTask,
            allMail,
            formClosing
        }

        private void DebugTrace(string strMessage)
        {
        }
    }
}
