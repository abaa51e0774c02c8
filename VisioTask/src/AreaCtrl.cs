using DataProviders.Enums;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using VisioTask.Controls;
using VisioTask.VisioTaskWindow;
using RentaTix;
using DataProvaiders;
using DataProvaiders.Interfaces;
using DataProviders;
using DataViewModels.ViewModels;
using DataViewModels.Interfaces;
using DataViewModels.EventArguments;
using DataViewModels.ICommandImplement;
using VtExtensions;

namespace VisioTask
{
    public class AreaCtrl : BaseTaskViewModel, IComparable<AreaCtrl>, IAreaViewModel, ISubtaskViewModel
    {
        private readonly Logger _logger = LogManager.GetLogger("VisioTask.AreaCtrl");
        public OnSaveAreaCallback saveAreaCallback;
        private AreaInfoData oldAreaInfo;

        public event EventHandler MailsDataChangedEvent;

        public virtual void OnMailsDataChangedEvent()
        {
            MailsDataChangedEvent?.Invoke(this, EventArgs.Empty);
        }



        private AreaInfoData AreaInfo;
        public AreaInfoData areaInfo
        {
            get { return AreaInfo; }
            set
            {
                AreaInfo = value;
                OnPropertyChanged("areaInfo");
            }
        }

        readonly List<AreaVisual> AreaVisualList = new List<AreaVisual>();
        public List<AreaVisual> areaVisualList
        {
            get { return AreaVisualList; }
        }

        /// <summary>
        /// Builds a new list on each access, time-table visuals first, then the priority slots.
        /// Priority slots may be null, so callers check each entry.
        /// </summary>
        public List<AreaVisual> AllAreaVisual
        {
            get
            {
                var res = new List<AreaVisual>();
                res.AddRange(TimeTableAreaVisual);
                res.AddRange(areaVisualList);
                return res;
            }
        }

        private List<AreaVisual> _timeTableAreaVisual;
        public List<AreaVisual> TimeTableAreaVisual
        {
            // Created on first use, so this property never returns null.
            get { return _timeTableAreaVisual ?? (_timeTableAreaVisual = new List<AreaVisual>()); }
        }

        public void ClearTimeTableVisualList()
        {
            TimeTableAreaVisual.Clear();
        }

        public void RemoveTimeTableViauslList(object areaVisual)
        {
            var visual = areaVisual as AreaVisual;
            if (visual == null)
            {
                return;
            }

            if (!TimeTableAreaVisual.Contains(visual))
            {
                return;
            }

            TimeTableAreaVisual.Remove(visual);
        }

        private bool IsVisible;
        public bool isVisible
        {
            get { return IsVisible; }
            set
            {
                IsVisible = value;
                OnPropertyChanged("isVisible");
            }
        }
        public bool IsNew { get; set; }

        public List<Panel> parentControlList;
        public bool focused;

        private AreasManager OwnerAreasManager;
        public AreasManager ownerAreasManager
        {
            get { return OwnerAreasManager; }
            set { OwnerAreasManager = value; }
        }

        public ICommand BeginTaskCommand
        {
            get { return _beginTaskCommand ?? (_beginTaskCommand = new DelegateCommand(state => 
            {
                this.ProgressStatus = 0;
            })); }
        }

        public ICommand CompleteTaskCommand
        {
            get { return _completeTaskCommand ?? (_completeTaskCommand = new DelegateCommand(state => 
            {
                this.ProgressStatus = 3;
            })); }
        }

        private ICommand _beginTaskCommand;
        private ICommand _completeTaskCommand;


        public string Name
        {
            get { return this.AreaInfo.task; }
        }

        /// <summary>
        /// A new wrapper list is built on every access. A task with no subtasks returns itself as
        /// its only subtask, so callers always get at least one entry.
        /// </summary>
        public IList<ISubtaskViewModel> Subtasks
        {
            get
            {
                var t = this.AreaInfo.subtaskList.Select(t1 => { return (ISubtaskViewModel)new SubtaskViewModel(t1, this); }).ToList();
                return t.Count == 0 ? new List<ISubtaskViewModel> { this } : t;
            }
        }

        public int CategoryId
        {
            get { return this.AreaInfo.CategoryId; }
            set { this.AreaInfo.CategoryId = value; }
        }

        public DateTime ScheduledDate
        {
            get { return this.AreaInfo.ScheduledDate; }
            set { this.AreaInfo.ScheduledDate = value; }
        }

        public int TimeTablePriority
        {
            get { return this.areaInfo.TimeTablePriority; }
            set { this.areaInfo.TimeTablePriority = value; }
        }

        public string Guid
        {
            get { return this.areaInfo.areaGuid; }
        }

        public DateTime CreateDate
        {
            get { return this.areaInfo.CreateDate; }
        }

        public PriorityConst Priority
        {
            get { return this.areaInfo.priority; }
        }

        public DateTime DueDate
        {
            get { return this.areaInfo.@when; }
        }

        /// <summary>
        /// True only when status is exactly 100.
        /// </summary>
        public bool IsComplite
        {
            get { return (int)this.areaInfo.status == 100; }
        }


        public IAreaViewModel ParentTask
        {
            get { return this; }
        }



        #region delete subtask

        public ICommand DeleteCommand { get
        {
            return _deleteCommand ?? (_deleteCommand = new DelegateCommand(state =>
            {
                Delete();
            }));
        } }
        private ICommand _deleteCommand;

        public event EventHandler<SubtaskDeletedEventArg> SubtaskDeletedEvent;

        protected virtual void OnSubtaskDeletedEvent(SubtaskDeletedEventArg e)
        {
            SubtaskDeletedEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Recycles the subtask before removing it, then recomputes progress from the rest, saves,
        /// and raises the event. A null, empty or unknown guid does nothing.
        /// </summary>
        public void DeleteSubtask(string subtaskGuid)
        {
            if (string.IsNullOrEmpty(subtaskGuid))
            {
                return;
            }
            var subtaskData = AreaInfo.subtaskList.FirstOrDefault(t => t.subtaskGuid == subtaskGuid);
            if (subtaskData == null)
            {
                return;
            }
            Publisher.publisher.RecycleDataItems(new List<object> { subtaskData }, true);

            this.areaInfo.subtaskList.Remove(subtaskData);
            this.CalculateProgress(true);
            AreaManager.SaveArea(this, true);
            OnSubtaskDeletedEvent(new SubtaskDeletedEventArg(subtaskData.subtaskGuid));
            
        }
        #endregion


        public IAreasManager AreaManager
        {
            get { return this.ownerAreasManager; }
        }

        #region task status properties/methods
        /// <summary>
        /// Maps the 0–100 status to four levels: below 15 → 0, 15–30 → 1, 31–99 → 2, 100 or more →
        /// 3.
        /// </summary>
        public int ProgressStatus
        {
            get
            {
                if (this.areaInfo.status < 15)
                {
                    return 0;
                }
                if (this.areaInfo.status <= 30)
                {
                    return 1;
                }
                return this.areaInfo.status <= 99 ? 2 : 3;
            }
            // The setter stores a representative status per level, 0 → 0, 1 → 30, 2 → 60, anything
            // else → 100, so each level reads back as itself (30 reads as 1).
            set
            {
                if (value == 0)
                {
                    this.SetProgressStatus(0);
                }
                else
                {
                    if (value == 1)
                    {
                        this.SetProgressStatus(30);
                    }
                    else if (value == 2)
                    {
                        this.SetProgressStatus(60);
                    }
                    else
                    {
                        this.SetProgressStatus(100);
                    }
                }

                OnPropertyChanged("ProgressStatus");
                OnPropertyChanged("IsComplite");
            }
        }
        #endregion /task status properties/methods

        #region functions
        public AreaCtrl(List<Panel> parentCtrlList, AreasManager _ownerAreasManager)
        {
            try
            {
                this.ownerAreasManager = _ownerAreasManager;
                this.isVisible = false;
                this.areaInfo = new AreaInfoData(this);
                this.areaInfo.areaGuid = GuidGenerator.NewGuid();
                // One null slot per PriorityConst value, so areaVisualList can be indexed by
                // pos.priority. A slot stays null until ShowArea fills it.
                foreach (var ignored in Enum.GetValues(typeof(PriorityConst)))
                {
                    this.areaVisualList.Add(null);
                }
                this.parentControlList = parentCtrlList;
                this.IsNew = false;
                this.focused = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreaCtrl", true);
            }
        }
        /// <summary>
        /// Higher weight sorts first. At equal weight the earlier CreateDate comes first, and equal
        /// dates give -1, so only the same instance compares as 0. For example, this weight 5
        /// against 3 gives -1.
        /// </summary>
        public int CompareTo(AreaCtrl compareArea)
        {
            try
            {
                if (compareArea == this)
                {
                    return 0;
                }
                if (compareArea.areaInfo.weight == this.areaInfo.weight)
                {
                    if (compareArea.areaInfo.CreateDate < this.areaInfo.CreateDate)
                    {
                        return 1;
                    }
                    return -1;
                }
                if (compareArea.areaInfo.weight < this.areaInfo.weight)
                {
                    return -1;
                }
                return 1;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "CompareTo", true);
            }

            return 0;
        }

        /// <summary>
        /// Highest TimeTablePriority among subtasks in the category. Without subtasks, Subtasks
        /// yields this task, so its own category is covered. The value is 0 when nothing matches.
        /// </summary>
        public int CategoryPriority(int categoryId)
        {
            var result = this.Subtasks.Where(t => t.CategoryId == categoryId).Select(t => t).ToList();
            if (result.Count != 0)
            {
                return result.Select(t => t.TimeTablePriority).Max();
            }
            return this.CategoryId == categoryId
                ? this.TimeTablePriority
                : 0;
        }
        public int GetCategoryPriority(int categoryId)
        {
            return this.areaInfo.CategoryesPriority.ContainsKey(categoryId) ? this.areaInfo.CategoryesPriority[categoryId] : 0;
        }
        public void SetCategoryPriority(int categoryId, int priority)
        {
            if (this.areaInfo.CategoryesPriority.ContainsKey(categoryId))
            {
                this.areaInfo.CategoryesPriority[categoryId] = priority;
            }
            else
            {
                this.areaInfo.CategoryesPriority.Add(categoryId, priority);
            }
        }

        /// <summary>
        /// Status becomes the average of the non-null subtasks' ProgressStatusInt. For example,
        /// 100, 50 and 0 give 150 / 3 = 50. With no subtasks the status is left unchanged.
        /// </summary>
        public void CalculateProgress(bool syncDataAndControl = false)
        {
            if (this.areaInfo.subtaskList == null || this.areaInfo.subtaskList.Count(t => t != null) == 0)
            {
                return;
            }

            this.areaInfo.status = (this.areaInfo.subtaskList.Where(t => t != null).Sum(t => t.ProgressStatusInt) / this.areaInfo.subtaskList.Count(t => t != null)).RoundOff();

            if (!syncDataAndControl)
            {
                return;
            }
            SynchronizeDataAndControl();
        }

        /// <summary>
        /// Open Editing task window and select specific subtask by GUID
        /// </summary>
        /// <param name="subtaskGuid"></param>
        public void OpenEditWindow(string subtaskGuid)
        {
            if (subtaskGuid == null)
            {
                throw new ArgumentNullException("subtaskGuid");
            }
            try
            {
                ownerAreasManager.EditArea(this, subtaskGuid);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Open editing task window
        /// </summary>
        public void OpenEditWindow()
        {
            OpenEditWindow("");
        }

        /// <summary>
        /// Delete task or project
        /// </summary>
        private void Delete()
        {
            try
            {
                var visual = this.areaVisualList.FirstOrDefault(t => t != null);
                if (visual == null)
                {
                    return;
                }
                visual.DeleteArea();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Status is stored before the save, so the completion flag passed to SaveArea reflects the
        /// new value.
        /// </summary>
        private void SetProgressStatus(int progress)
        {
            this.areaInfo.status = progress;
            ownerAreasManager.SaveArea(this, this.IsComplite);
            SynchronizeDataAndControl();
        }

        /// <summary>
        /// Shows or hides the visual in slot pos.priority. A new visual is placed at its
        /// post-animation position with height 62. Showing an already shown slot does not
        /// reposition it. Hiding disposes the visual and clears the slot.
        /// </summary>
        public void ShowArea(bool needShow, Position pos)
        {
            try
            {
                var av = this.areaVisualList[pos.priority];
                if (needShow)
                {
                    if (av == null)
                    {
                        av = new AreaVisual(this, this.parentControlList[pos.priority])
                        {
                            areaContainer = { Height = 62, VerticalAlignment = VerticalAlignment.Top }
                        };

                        var margin = av.GetAfterAnimationPosition(pos);
                        av.areaContainer.Margin = margin;
                        av.areaContainer.Visibility = Visibility.Visible;
                        this.areaVisualList[pos.priority] = av;
                    }
                }
                else if (av != null)
                {
                    av.DisposeControl();
                    this.areaVisualList[pos.priority] = null;
                    av = null;
                }
            }

            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ShowArea", true);
            }
        }

        public void OnSaveArea(AreaInfoData _areaInfoData)
        {
            try
            {
                this.focused = true;
                this.CalculatePriority();                
                CalculateWeight();

                if (saveAreaCallback != null)
                {
                    saveAreaCallback(this);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "OnSaveArea", true);
            }
        }

        public void OnCancelSaveArea(AreaInfoData _areaInfoData)
        {
        }

        /// <summary>
        /// Reuses an open form for this same areaInfo instance and returns true. Otherwise it opens
        /// a new form and returns false, as it also does when the trial blocks a new task.
        /// </summary>
        public bool InputData(bool newArea, OnSaveAreaCallback areasManagerSaveAreaCallback, string selectSubtaskGuid = "")
        {
            try
            {
                int q;
                for (q = 0; q < MainWindow.mainWnd.openedForms.Count; q++)
                {
                    if (MainWindow.mainWnd.openedForms[q] is AreaForm)
                    {
                        var taskForm = (AreaForm)MainWindow.mainWnd.openedForms[q];
                        if (taskForm.areaInfo != areaInfo) continue;
                        taskForm.Activate();
                        if (selectSubtaskGuid != "")
                        {
                            taskForm.SelectSubtask(selectSubtaskGuid);
                        }
                        return true;
                    }
                }
                if (newArea)
                {
                    //if new area and the trial is expired
                    // then return false and show the MessageBox
                    if (SystemManagement.CheckIsExpired())
                    {
                        MessageBox.Show("This action is disabled currently as your trial version is expired. Please check My Status in context menu.");
                        return false;
                    }

                    //new area, and the trial is not expired yet
                    saveAreaCallback = areasManagerSaveAreaCallback;
                    var taskForm = new AreaForm(null, areaInfo, this.ownerAreasManager.settings, newArea, OnSaveArea, OnCancelSaveArea)
                    {
                        textTitle = { Text = "Create Task or Project" }, 
                        Owner = MainWindow.mainWnd
                    };
                    taskForm.Show();
                }
                else
                {
                    saveAreaCallback = areasManagerSaveAreaCallback;
                    // Snapshot taken before the form can change areaInfo.
                    oldAreaInfo = areaInfo.Clone();

                    var taskForm = new AreaForm(this, areaInfo, this.ownerAreasManager.settings, newArea, OnSaveArea, OnCancelSaveArea)
                    {
                        textTitle = { Text = "Edit Task or Project" }, 
                        Owner = MainWindow.mainWnd
                    };
                    taskForm.Show();
                    // The subtask is selected after Show, once the form has been displayed.
                    if (selectSubtaskGuid != "")
                    {
                        taskForm.SelectSubtask(selectSubtaskGuid);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "InputData", true);
            }

            return false;
        }
        /// <summary>
        /// Weight depends on status and unread count, so it has to be recomputed after progress or
        /// mail changes.
        /// </summary>
        public void CalculateWeight()
        {
            try
            {
                this.areaInfo.weight = PriorityCalculator.CalculateWeight(this.areaInfo.urgency, this.areaInfo.riskLate, this.areaInfo.status, this.areaInfo.difficulty, this.areaInfo.unreadMessageCount);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "CalculateWeight", true);
            }
        }
        /// <summary>
        /// Tasks marked notSorted keep that priority. Others are recomputed from importance,
        /// difficulty, urgency and riskLate.
        /// </summary>
        public void CalculatePriority()
        {
            try
            {
                if (this.areaInfo.priority == PriorityConst.notSorted)
                {
                    return;
                }
                this.areaInfo.priority = PriorityCalculator.CalculatePriority(this.areaInfo.importance, this.areaInfo.difficulty, this.areaInfo.urgency, this.areaInfo.riskLate);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "CalculatePriority", true);
            }
        }

        // can be called from non-main thread
        public void SynchronizeDataAndControl() 
        {
            int i;
            try
            {
                if (MainWindow.mainWnd != null) // this condition is needed to avoid error at exiting
                {
                    if (Thread.CurrentThread == MainWindow.mainWnd.currentThread)
                    {
                        for (i = 0; i < AllAreaVisual.Count; i++)
                        {
                            if (AllAreaVisual[i] != null)
                            {
                                AllAreaVisual[i].SynchronizeDataAndControl();
                            }
                        }
                    }
                    else
                    {
                        SimpleDelegate simpleDelegate = delegate()
                            {
                                try
                                {
                                    for (int j = 0; j < AllAreaVisual.Count; j++)
                                    {
                                        if (AllAreaVisual[j] != null)
                                        {
                                            AllAreaVisual[j].SynchronizeDataAndControl();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ExceptionHandler.HandleException(ex, "SynchronizeDataAndControl", true);
                                }
                            };
                        MainWindow.mainWnd?.Dispatcher.Invoke(simpleDelegate);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SynchronizeDataAndControl", true);
            }
        }

        /// <summary>
        /// The slot must already be shown. A null slot ends in the exception handler.
        /// </summary>
        public void SynchronizeRenderAndControl(Position pos)
        {
            try
            {
                this.areaVisualList[pos.priority].SynchronizeRenderAndControl(pos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SynchronizeRenderAndControl", true);
            }
        }

        /// <summary>
        /// Returns null when the slot is not shown or on failure.
        /// </summary>
        public Storyboard GetAnimationForPositionChange(Position pos)
        {
            try
            {
                var av = areaVisualList[pos.priority];
                return av?.GetAnimationForPositionChange(pos);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GetAnimationForPositionChange", true);
            }

            return null;
        }
        
        /// <summary>
        /// Matches on instance identity and returns the first entry, or null.
        /// </summary>
        public ReplaceAttachmentInfo FindInRAL(List<ReplaceAttachmentInfo> RAL, MailGroupData mgd)
        {
            try
            {
                for (int i = 0; i < RAL.Count; i++)
                {
                    if (RAL[i].replaceGroupData == mgd)
                    {
                        return RAL[i];
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "FindInRAL", true);
            }

            return null;
        }

        public ReplaceAttachmentInfo FindInRAL(List<ReplaceAttachmentInfo> RAL, MailData md)
        {
            try
            {
                for (int i = 0; i < RAL.Count; i++)
                {
                    if (RAL[i].replaceMailItem == md)
                    {
                        return RAL[i];
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "FindInRAL", true);
            }

            return null;
        }

        /// <summary>
        /// Deletes the groups in the database only. areaInfo.mailGroups is left as it is.
        /// </summary>
        void DeleteMailGroups(IEnumerable<MailGroupData> mailGroupDatas)
        {
            if (mailGroupDatas == null)
            {
                return;
            }

            IEnumerable<string> mailGroupGuids = mailGroupDatas.Select(t => t.mailGroupGuid).ToList();
            IMailGroupsDataProvaider p = new MailGroupDataProvider();
            p.DeleteMailGroups(mailGroupGuids);
        }

        /// <summary>
        /// Retags the groups and adds them to this task in memory, then writes the new task guid
        /// for all of them in one call.
        /// </summary>
        void AddMailGroups(IEnumerable<MailGroupData> mailGroupDatas)
        {
            if (mailGroupDatas == null)
            {
                return;
            }

            foreach (MailGroupData md in mailGroupDatas)
            {
                md.areaGuid = areaInfo.areaGuid;
                areaInfo.mailGroups.Add(md);
            }
            
            IEnumerable<string> mailGroupGuids = mailGroupDatas.Select(t => t.mailGroupGuid).ToList();
            string areaGuid = areaInfo.areaGuid;
            IMailGroupsDataProvaider p = new MailGroupDataProvider();
            p.UpdateAreaGuidField(mailGroupGuids, areaGuid);
        }

        /// <summary>
        /// Handles drops onto the task. A recycle-bin restore is handled first, then mail data. The
        /// file sections run afterwards in every case, including after a mail drop.
        /// </summary>
        public void OnDropDataItem(object sender, DragEventArgs e)
        {
            try
            {
                var mailDragDropData = (DragDropObject)e.Data.GetData("mailFormat");
                var fileDragDropData = (DragDropObject)e.Data.GetData("fileFormat");
                var recycleDragDropData = (DragDropObject)e.Data.GetData("recycleFormat");
                string[] fileList = (string[])e.Data.GetData("FileDrop");
                int i;
                var newIdForMailGroup = "";
                var oldIdForMailGroup = "";
                var areaFilePath = FileManager.instance.GetAreaFilePath(this);
                // Only the first drag item is checked, and it must carry the restore request.
                if (recycleDragDropData != null && recycleDragDropData.dragdropList.Count > 0 
                    && recycleDragDropData.dragdropList[0] is RecycleDragDropData)
                {
                    MainWindow.mainWnd.ShowWaitMessageForm();

                    var rddd = (RecycleDragDropData)recycleDragDropData.dragdropList[0];
                    this.RestoreFromRecycle(rddd, null);

                    #region refresh time tables
                    // refresh time table colors
                    if (rddd.subtaskRecycleDataList != null && rddd.subtaskRecycleDataList.Count > 0)
                    {
                        this.CalculateProgress(true);
                        ownerAreasManager.OnAreasChangedEvent(new AreasChangedEventArg(new List<IAreaViewModel> { this }));
                    }
                    OnMailsDataChangedEvent();
                    #endregion
                    #region animation
                    var visualList = TimeTableAreaVisual.Where(t => t != null && t.areaContainer != null);
                    foreach (var visual in visualList)
                    {
                        visual.areaContainer.BeginWinkAnimation();
                    }
                    Publisher.publisher.RedrawAreasEvent("RestoreFromRecycle", false);
                    #endregion
                }

                if (mailDragDropData != null)
                {
                    var replaceFileList = new List<FileLinkData>();
                    var fileListForReplace = new List<FileLinkData>();
                    var replaceAttachmentInfoList = new List<ReplaceAttachmentInfo>();
                    var fileLastLinkedStatus = new List<FileLinkData>();
                    var mailList = new List<MailData>();
                    var groupList = new List<MailGroupData>();

                    // gather mail and groups to separate lists
                    for (i = 0; i < mailDragDropData.dragdropList.Count; i++)
                    {
                        if (mailDragDropData.dragdropList[i] is MailData)
                        {
                            var md = (MailData)mailDragDropData.dragdropList[i];
                            if (md.areaGuid == areaInfo.areaGuid)
                            {
                                mailDragDropData.cancelList.Add(md);
                                continue;
                            }
                            mailList.Add(md);
                            continue;
                        }

                        if (mailDragDropData.dragdropList[i] is MailGroupData)
                        {
                            var mgd = (MailGroupData)mailDragDropData.dragdropList[i];
                            if (mgd.areaGuid == areaInfo.areaGuid)
                            {
                                mailDragDropData.cancelList.Add(mgd);
                                continue;
                            }
                            groupList.Add(mgd);
                            continue;
                        }

                        if (!(mailDragDropData.dragdropList[i] is FileLinkData))
                        {
                            continue;
                        }

                        var fld = (FileLinkData)mailDragDropData.dragdropList[i];
                        if (fld.areaGuid == areaInfo.areaGuid)
                        {
                            mailDragDropData.cancelList.Add(fld);
                            continue;
                        }
                        fileLastLinkedStatus.Add(fld);
                    }


                    // Finds attached files whose names clash in this task. Files with no clash, or
                    // already in this task, need no question and are not tracked here.
                    for (i = 0; i < fileLastLinkedStatus.Count; i++)
                    {
                        var fld = fileLastLinkedStatus[i];

                        var alreadyInArea = FileManager.FileInfoAlreadyInArea(fld.fileInfo, areaInfo.areaGuid);

                        var fileWithTheSameFileName = areaInfo.fileLinkDataList.FindFileLinkByNameInFolder(fld.fileInfo);
                        if (fileWithTheSameFileName == null && !File.Exists(areaFilePath + fld.fileInfo.onlyFileName))
                        {
                            continue;
                        }
                        if (alreadyInArea)
                        {
                            continue;
                        }
                        var replaceAttachment = new ReplaceAttachmentInfo { replaceFileLinkData = fld };
                        // Ties the clashing file to the mail with the same EntryId, and that mail
                        // to its dropped group. If several mails match, the last one wins.
                        for (var j = 0; j < mailList.Count; j++)
                        {
                            var md = mailList[j];
                            if (md.EntryId != fld.fileInfo.entryId)
                            {
                                continue;
                            }
                            
                            replaceAttachment.replaceMailItem = md;
                            if (md.groupGuid == "")
                            {
                                continue;
                            }
                            
                            for (var k = 0; k < groupList.Count; k++)
                            {
                                var mgd = groupList[k];
                                if (mgd.mailGroupGuid == md.groupGuid)
                                {
                                    replaceAttachment.replaceGroupData = mgd;
                                }
                            }
                        }
                        // replaceAttachmentInfoList and replaceFileList are appended together, so
                        // the cancel loops below can index one by the other's count.
                        replaceAttachmentInfoList.Add(replaceAttachment);
                        replaceFileList.Add(fld);                        
                        fileListForReplace.Add(fileWithTheSameFileName);
                    }

                    var acceptedMailgroupList = new List<MailGroupData>();
                    var removableGroups = new List<MailGroupData>();
                    for (i = 0; i < groupList.Count; i++)
                    {
                        var mgd = groupList[i];
                        var replaceAnswer = FindInRAL(replaceAttachmentInfoList, mgd);
                        var processed = false;
                        int onSaveResolve = -1; // resolve option that we recive from attachment manipulation window
                        var ral = replaceAttachmentInfoList;

                        if (replaceAnswer != null)
                        {
                            // An answer below zero means the user has not been asked yet. One
                            // dialog appears per clashing file of this group, and count > 1 tells
                            // the form that there are several.
                            if (replaceAnswer.answer < 0)
                            {
                                //replace window must appear
                                var repeatWindow = false;
                                var count = 0;
                                for (var p = 0; p < replaceAttachmentInfoList.Count; p++)
                                {
                                    if (replaceAttachmentInfoList[p].replaceGroupData == mgd)
                                    {
                                        count++;
                                    }
                                }
                                for (var p = 0; p < @ral.Count; p++)
                                {
                                    if (@ral[p].replaceGroupData != mgd)
                                    {
                                        continue;
                                    }
                                    var f = new AttachmentQuestionForm();
                                    var replaceFileInfo = @ral[p].replaceFileLinkData.fileInfo;

                                    if (replaceFileInfo.entryId == "")
                                    {
                                        f.SetReplaceFilesRequest(replaceFileInfo.onlyFileName, count > 1);
                                    }
                                    else
                                    {
                                        var attachmentMail = MailManager.mailManager.allMailList.GetItemByEntryId(replaceFileInfo.entryId);
                                        var mailSubject = "";
                                        if (attachmentMail != null)
                                        {
                                            mailSubject = attachmentMail.subject;
                                        }
                                        f.SetReplaceAttachmentsRequest(replaceFileInfo.onlyFileName, mailSubject, count > 1);
                                    }
                                    f.ShowDialog();
                                    if (f.answer == 1)
                                    {
                                        repeatWindow = true;
                                        break;
                                    }
                                    // Answer 2 sets every entry of this group to 0 and stops
                                    // asking.
                                    if (f.answer == 2)
                                    {
                                        //cancel
                                        for (var j = 0; j < replaceFileList.Count; j++)
                                        {
                                            if (replaceAttachmentInfoList[j].replaceGroupData == mgd)
                                            {
                                                replaceAttachmentInfoList[j].answer = 0;
                                            }
                                        }
                                        break;
                                    }
                                    replaceAttachmentInfoList[p].answer = f.answer;
                                }
                                if (repeatWindow)
                                {
                                    continue;
                                }                                
                            }
                            // The first entry's answer drives the group. 0 processes it, 1 skips
                            // the group, 2 stops processing all remaining groups, and any other
                            // answer skips it.
                            onSaveResolve = replaceAnswer.answer;
                            if (replaceAnswer.answer == 0)
                            {
                                processed = true;
                            }
                            if (replaceAnswer.answer == 1)
                            {
                                continue;
                            }
                            if (replaceAnswer.answer == 2)
                            {
                                break;
                            }
                        }
                        if (replaceAnswer != null && !processed)
                        {
                            continue;
                        }
                        var tempId = mgd.mailGroupGuid;
                        // A group whose subject already exists in this task is merged into it. The
                        // dropped group is deleted and its mails take the existing group's guid.
                        // Otherwise the group itself is adopted.
                        var existingIdMail = GetMailGroupBySubject(mgd.subject);
                        oldIdForMailGroup = tempId;

                        if (existingIdMail != null)
                        {
                            newIdForMailGroup = existingIdMail.mailGroupGuid;
                            removableGroups.Add(mgd);
                        }
                        else
                        {
                            newIdForMailGroup = "";
                            acceptedMailgroupList.Add(mgd);
                        }

                        // Everything put on dropAcceptedList is removed from the drag source in
                        // OnEndDragDataItem, so the group, its mails and their files are listed
                        // here.
                        mailDragDropData.dropAcceptedList.Add(mgd);
                        for (var k = 0; k < mailList.Count; k++)
                        {
                            var km = mailList[k];
                            if (km.groupGuid != mgd.mailGroupGuid)
                            {
                                continue;
                            }
                            
                            mailDragDropData.dropAcceptedList.Add(km);
                            for (var j = 0; j < fileLastLinkedStatus.Count; j++)
                            {
                                var jl = fileLastLinkedStatus[j];
                                if (jl.fileInfo.entryId != km.EntryId)
                                {
                                    continue;
                                }
                                mailDragDropData.dropAcceptedList.Add(jl);
                                var jlIndex = replaceFileList.IndexOf(jl);

                                FileInfoData fi = null; // it should not be null but for warnings compiler disabling create this variable
                                // The physical file moves only when it lives in its old task's
                                // folder. onSaveResolve carries the user's replace answer to the
                                // move.
                                if (FileManager.FileInArea(jl, jl.areaGuid))
                                {
                                    FileManager.instance.SimplyMoveFile(jl.fileInfo.fileName, this, out fi, mailList.Count > 1, (string)jl.fileInfo.entryId, null, onSaveResolve);
                                } 
                                // The link is retagged and kept only if this task lacks the file
                                // info. Otherwise it is deleted, to avoid two links to one file.
                                if (!FileManager.FileInfoAlreadyInArea(jl.fileInfo, areaInfo.areaGuid))
                                {
                                    jl.areaGuid = areaInfo.areaGuid;
                                    jl.Save(null);
                                    areaInfo.fileLinkDataList.Add(jl);
                                }
                                else
                                {
                                    jl.Delete(null);
                                }
                            }
                            km.areaGuid = areaInfo.areaGuid;

                            if (km.groupGuid == "")
                            {
                                km.Save();
                            }
                            else
                            {
                                // Inside this loop km belongs to mgd, so the guid test always
                                // holds. Mails are re-saved only when their group was merged.
                                if (newIdForMailGroup != "" && km.groupGuid == tempId)
                                {
                                    km.groupGuid = newIdForMailGroup;
                                    km.Save();
                                }
                            }
                            areaInfo.mailDataList.Add(km);
                            // Recounting only for unread mail is enough, because read mail does
                            // not change the unread count.
                            if (km.IsUnread)
                            {
                                areaInfo.CalculateUnreadCount();
                            }

                        }
                    }

                    // change group field areaGuid in DB

                    DeleteMailGroups(removableGroups);
                    AddMailGroups(acceptedMailgroupList);

                    // Handles mails without a group, with the same question flow as groups. Answer
                    // 2 here stops handling the remaining ungrouped mails.
                    for (i = 0; i < mailList.Count; i++)
                    {
                        var ki = mailList[i];
                        if (ki.groupGuid != "")
                        {
                            continue;
                        }
                        var onSaveResolve = -1; // resolve option that we recive from attachment manipulation window
                        var replaceAnswer = FindInRAL(replaceAttachmentInfoList, ki);
                        if (replaceAnswer != null)
                        {
                            if (replaceAnswer.answer < 0)
                            {
                                //replace window must appear
                                var repeatWindow = false;
                                var count = 0;
                                for (var p = 0; p < replaceAttachmentInfoList.Count; p++)
                                {
                                    if (replaceAttachmentInfoList[p].replaceMailItem == ki)
                                    {
                                        count++;
                                    }
                                }
                                for (var p = 0; p < replaceAttachmentInfoList.Count; p++)
                                {
                                    if (replaceAttachmentInfoList[p].replaceMailItem != ki)
                                    {
                                        continue;
                                    }
                                    var f = new AttachmentQuestionForm();
                                    var replaceFileInfo = replaceAttachmentInfoList[p].replaceFileLinkData.fileInfo;
                                    if (replaceFileInfo.entryId == "")
                                    {
                                        f.SetReplaceFilesRequest(replaceFileInfo.onlyFileName, count > 1);
                                    }
                                    else
                                    {
                                        var mailHeader = "";
                                        if (ki != null)
                                        {
                                            mailHeader = ki.decoratedHeader;
                                        }
                                        f.SetReplaceAttachmentsRequest(replaceFileInfo.onlyFileName, mailHeader, count > 1);
                                    }

                                    f.ShowDialog();
                                    replaceAttachmentInfoList[p].answer = f.answer;
                                    if (f.answer == 1)
                                    {
                                        repeatWindow = true;
                                        break;
                                    }
                                    if (f.answer == 2)
                                    {
                                        //cancel
                                        for (var j = 0; j < replaceFileList.Count; j++)
                                        {
                                            if (replaceAttachmentInfoList[j].replaceMailItem == ki)
                                            {
                                                replaceAttachmentInfoList[j].answer = 0;
                                            }
                                        }
                                        break;
                                    }
                                    replaceAttachmentInfoList[p].answer = f.answer;
                                }
                                onSaveResolve = replaceAnswer.answer;
                                if (repeatWindow)
                                {
                                    continue;
                                }
                            }
                            if (replaceAnswer.answer == 1)
                            {
                                continue;
                            }
                            if (replaceAnswer.answer == 2)
                            {
                                break;
                            }
                        }

                        mailDragDropData.dropAcceptedList.Add(ki);
                        for (var j = 0; j < fileLastLinkedStatus.Count; j++)
                        {
                            var jl = fileLastLinkedStatus[j];
                            if (jl.fileInfo.entryId != ki.EntryId)
                            {
                                continue;
                            }
                            
                            mailDragDropData.dropAcceptedList.Add(jl);
                            var jlIndex = replaceFileList.IndexOf(jl);

                            FileInfoData fi = null; // it should not be null but for warnings compiler disabling create this variable
                            if (FileManager.FileInArea(jl, jl.areaGuid))
                            {
                                FileManager.instance.SimplyMoveFile(jl.fileInfo.fileName, this, out fi, fileLastLinkedStatus.Count > 1, (string)jl.fileInfo.entryId, null, onSaveResolve);
                            } 
                            if (!FileManager.FileInfoAlreadyInArea(jl.fileInfo, areaInfo.areaGuid))
                            {
                                jl.areaGuid = areaInfo.areaGuid;
                                jl.Save(null);
                                areaInfo.fileLinkDataList.Add(jl);
                            }
                            else
                            {
                                jl.Delete(null);
                            }
                        }
                        ki.areaGuid = areaInfo.areaGuid;

                        if (ki.groupGuid == "")
                        {
                            ki.Save();
                        }
                        else
                        {
                            if (newIdForMailGroup != "" && ki.groupGuid == oldIdForMailGroup)
                            {
                                ki.groupGuid = newIdForMailGroup;
                                ki.Save();
                            }
                        }
                        areaInfo.mailDataList.Add(ki);

                        if (ki.IsUnread)
                        {
                            areaInfo.CalculateUnreadCount();
                        }
                    }

                    // Only these three source kinds are told to drop the accepted items. Other
                    // sources keep their copies.
                    if (mailDragDropData.source is AreaCtrl)
                    {
                        ((AreaCtrl)mailDragDropData.source).OnEndDragDataItem(mailDragDropData.dropAcceptedList);
                    }
                    else if (mailDragDropData.source is MailListForm)
                    {
                        ((MailListForm)mailDragDropData.source).OnEndDragDataItem(mailDragDropData.dropAcceptedList);
                    }
                    else if (mailDragDropData.source is MailGroupsListControl)
                    {
                        ((MailGroupsListControl)mailDragDropData.source).OnEndDragDataItem(mailDragDropData.dropAcceptedList);
                    }

                    // Priority is computed before weight. Weight also depends on the unread count,
                    // which changed above.
                    CalculatePriority();
                    this.CalculateWeight();
                    SynchronizeDataAndControl();
                    OnMailsDataChangedEvent();

                    focused = true;
                    if (TimeTableAreaVisual != null)
                    {
                        foreach (var areaVisual in TimeTableAreaVisual)
                        {
                            areaVisual.areaContainer.BeginWinkAnimation();
                        }
                    }
                    Publisher.publisher.RedrawAreasEvent("", false);
                }
                {
                    var showAnimation = false;
                    if (fileDragDropData != null)
                    {
                        var fileList2 = new FileLinkDataList();
                        // Dropping links onto the task they came from ends the whole drop,
                        // including any Explorer files.
                        if (fileDragDropData.source == this) return;
                        for (i = 0; i < fileDragDropData.dragdropList.Count; i++)
                        {
                            if (fileDragDropData.dragdropList[i] is FileLinkData)
                            {
                                fileList2.Add((FileLinkData)fileDragDropData.dragdropList[i]);
                            }
                        }
                        var acceptedFileLinks = new FileLinkDataList();
                        var brokenLinks = new FileLinkDataList();
                        // A drop with Ctrl held copies; without it the links move.
                        var isCopyFlag = ((e.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey);
                        if (this.CopyMoveFileLinks(isCopyFlag, fileList2, acceptedFileLinks, brokenLinks, null, false))
                        {
                            showAnimation = true;
                        }
                        if (brokenLinks.Count > 0)
                        {
                            SpBox.ShowMissingPathWarning(brokenLinks);
                        }

                        for (i = 0; i < acceptedFileLinks.Count; i++)
                        {
                            fileDragDropData.dropAcceptedList.Add(acceptedFileLinks[i]);
                        }

                        if (fileDragDropData.source is AreaCtrl)
                        {
                            ((AreaCtrl)fileDragDropData.source).OnEndDragDataItem(fileDragDropData.dropAcceptedList);
                        }
                        if (acceptedFileLinks.Count > 0 || showAnimation)
                        {
                            ShowAddFileAnimation();
                        }
                    }

                    if (fileList != null)
                    {

                        #region add file limit
                        // The trial check covers only files dropped from outside the application.
                        if (SystemManagement.CheckIsExpired())
                        {
                            MessageBox.Show("This action is disabled currently as your trial version is expired. Please check My Status in the context menu.");
                            return;
                        }
                        #endregion
                        showAnimation = false;

                        foreach (var file in fileList)
                        {
                            if ((e.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey)
                            {
                                //copy file
                                var result = FileManager.instance.AddFileByFileName(this, file, fileList.Count() > 1, "");
                                if (result == FileOperationStatus.ok)
                                {
                                    showAnimation = true;
                                }
                                else if (result == FileOperationStatus.cancelled)
                                {
                                    // A cancel in the file manager stops the remaining files.
                                    // Other failures go on to the next file.
                                    break;
                                }
                            }
                            else
                            {
                                //move file
                                var result = FileManager.instance.MoveSingleFile(this, file, fileList.Count() > 1);
                                if (result == FileOperationStatus.ok)
                                {
                                    showAnimation = true;
                                }
                                else if (result == FileOperationStatus.cancelled)
                                {
                                    break;
                                }
                            }
                        }
                        if (showAnimation)
                        {
                            ShowAddFileAnimation();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreaCtrl.OnDropDataItem", true);
            }
        }

        /// <summary>
        /// Adds fld to this task. When it clashes with an existing link, the new link is created
        /// first, then the old one is removed. The result is reported through showAnimation; the
        /// return value is always false.
        /// </summary>
        bool CopyFileLink(FileLinkData fld, List<FileLinkData> replaceFileList, List<FileLinkData> fileListForReplace, out bool showAnimation, TransactionSaveItem tsi)
        {
            showAnimation = false;
            try
            {
                var jlIndex = replaceFileList.IndexOf(fld);

                if (jlIndex >= 0 && fileListForReplace[jlIndex] != null)
                {
                    var fl = FileManager.instance.AddFileLinkData(fld.fileInfo, areaInfo.areaGuid);
                    var jl = fileListForReplace[jlIndex];
                    //if it's not the last link to the file delete file first and then file link
                    if (FileManager.FileInArea(jl, jl.areaGuid) || FileManager.instance.GetAnotherLinkToFile(jl) == null)
                    {
                        jl.fileInfo.Delete(tsi);
                        FileManager.instance.fileInfoList.Remove(jl.fileInfo);
                        FileManager.instance.AssignFileLinksToNewFileInfo(jl.fileInfo, fl.fileInfo, tsi);
                    }
                    jl.Delete(tsi);
                    FileManager.instance.fileLinkList.Remove(jl);
                    areaInfo.fileLinkDataList.Remove(jl);
                    showAnimation = true;

                }
                else if (!FileManager.FileInfoAlreadyInArea(fld.fileInfo, areaInfo.areaGuid))
                {
                    FileManager.instance.AddFileLinkData(fld.fileInfo, areaInfo.areaGuid);
                    showAnimation = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "CopyFileLink", true);
            }

            return false;
        }

        /// <summary>
        /// Moves fld into this task. A clashing link with the same name is removed first, and its
        /// file info is deleted under the same rule as in CopyFileLink.
        /// </summary>
        void MoveFileLink(FileLinkData fld, List<FileLinkData> replaceFileList, List<FileLinkData> fileListForReplace, out bool showAnimation, TransactionSaveItem tsi, bool fromRecycle, int answer, bool severalFiles)
        {
            showAnimation = false;
            try
            {                
                var jlIndex = replaceFileList.IndexOf(fld);
                // Captured before the clashing link is deleted, so AssignFileLinksToNewFileInfo
                // can repoint the links that used it.
                FileInfoData previousLinkedFileInfo = null;
                if (jlIndex >= 0)
                {
                    previousLinkedFileInfo = fileListForReplace[jlIndex] != null ? fileListForReplace[jlIndex].fileInfo : null;
                }
                if (jlIndex >= 0 && fileListForReplace[jlIndex] != null)
                {
                    if (FileManager.FileInArea(fileListForReplace[jlIndex], fileListForReplace[jlIndex].areaGuid) || FileManager.instance.GetAnotherLinkToFile(fileListForReplace[jlIndex]) == null)
                    {
                        fileListForReplace[jlIndex].fileInfo.Delete(tsi);
                        FileManager.instance.fileInfoList.Remove(fileListForReplace[jlIndex].fileInfo);
                    }
                    fileListForReplace[jlIndex].Delete(tsi);
                    FileManager.instance.fileLinkList.Remove(fileListForReplace[jlIndex]);
                    areaInfo.fileLinkDataList.Remove(fileListForReplace[jlIndex]);
                }

                FileInfoData linkedFileInfo = null;
                // From the recycle bin the file itself moves only when it is in the application
                // folders and nothing else links to it.
                if (fromRecycle && FileManager.FileInVisioTaskFolders(fld) && FileManager.instance.GetAnotherLinkToFile(fld) == null)
                {
                    FileManager.instance.SimplyMoveFile(fld.fileInfo.fileName, this, out linkedFileInfo, severalFiles, (string)fld.fileInfo.entryId, tsi, answer);
                }

                if (FileManager.FileInArea(fld, fld.areaGuid) && !fromRecycle)
                {
                    FileManager.instance.SimplyMoveFile(fld.fileInfo.fileName, this, out linkedFileInfo, severalFiles, (string)fld.fileInfo.entryId, tsi, answer);
                }
                else
                {
                    linkedFileInfo = fld.fileInfo;
                }
                FileManager.instance.AssignFileLinksToNewFileInfo(previousLinkedFileInfo, linkedFileInfo, tsi);

                // If this task already holds the same file info, the dropped link would be a
                // duplicate, so it is deleted instead of being retagged.
                if (!FileManager.FileInfoAlreadyInArea(fld.fileInfo, areaInfo.areaGuid))
                {
                    fld.areaGuid = areaInfo.areaGuid;
                    fld.Save(tsi);
                    areaInfo.fileLinkDataList.Add(fld);
                }
                else
                {
                    fld.Delete(tsi);
                    FileManager.instance.fileLinkList.Remove(fld);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MoveFileLink", true);
            }
        }


        /// <summary>
        /// Copies or moves dropped file links into this task. Broken links go to brokenLinks and
        /// are skipped. Only moved links are added to acceptedFileLinks, so a drag source removes
        /// just those. The return value is the showAnimation of the last link copied or moved.
        /// </summary>
        public bool CopyMoveFileLinks(bool isCopyFlag, FileLinkDataList fileLinks, FileLinkDataList acceptedFileLinks, FileLinkDataList brokenLinks, TransactionSaveItem tsi, bool fromRecycle)
        {
            try
            {
                bool showAnimation = false;
                List<FileLinkData> replaceFileList = new List<FileLinkData>();
                List<FileLinkData> fileListForReplace = new List<FileLinkData>();

                string areaFilePath = FileManager.instance.GetAreaFilePath(this);
                int answer = 0; //0 - replace and accept, 1 - don't replace and accept, 2 - cancel
                for (int i = 0; i < fileLinks.Count; i++)
                {
                    FileLinkData fld = fileLinks[i]; //just dropped
                    if (fld.isBroken)
                    {
                        brokenLinks.Add(fld);
                        continue;
                    }

                    bool alreadyInArea = FileManager.FileInfoAlreadyInArea(fld.fileInfo, areaInfo.areaGuid);
                    FileLinkData fileWithTheSameFileName = areaInfo.fileLinkDataList.FindFileLinkByNameInFolder(fld.fileInfo);
                    // A name clash means a link with the same name in this task's list, or a file
                    // of that name already in the task folder. It needs a decision only if the
                    // file is not already in this task and is not the very file at that path.
                    if (fileWithTheSameFileName != null || File.Exists(areaFilePath + fld.fileInfo.onlyFileName))
                    {
                        if (!alreadyInArea && fld.fileInfo.fileName != areaFilePath + fld.fileInfo.onlyFileName)
                        {
                            // replaceFileList and fileListForReplace grow together and share
                            // indexes. The second entry is null when the clash is only on disk.
                            replaceFileList.Add(fld);
                            fileListForReplace.Add(fileWithTheSameFileName);
                        }
                    }
                    answer = 0;
                    if (replaceFileList.IndexOf(fld) >= 0)
                    {
                        var cpf = new AttachmentQuestionForm();
                        cpf.SetReplaceFilesRequest("\"" + fld.fileInfo.onlyFileName + "\"", fileLinks.Count > 1);
                        cpf.ShowDialog();
                        answer = cpf.answer;
                    }
                    // Answer 2 stops the whole batch. Links after this one are neither copied nor
                    // moved.
                    if (answer == 2)
                    {
                        break;
                    }
                    // With answer 1 the clashing link is skipped: it is neither copied nor moved.
                    if (answer == 0)
                    {
                        // Parsed as isCopyFlag || (entryId != "" && FileInArea). A link tied to a
                        // mail entry whose file sits in its task folder is always copied, even on
                        // a plain drag.
                        if (isCopyFlag || fld.fileInfo.entryId != "" && FileManager.FileInArea(fld, fld.areaGuid))
                        {
                            this.CopyFileLink(fld, replaceFileList, fileListForReplace, out showAnimation, tsi);
                        }
                        else
                        {
                            acceptedFileLinks.Add(fileLinks[i]);
                            this.MoveFileLink(fld, replaceFileList, fileListForReplace, out showAnimation, tsi, fromRecycle, answer, fileLinks.Count > 1);
                        }
                    }
                }
                
                // The recycle view is resorted only after a move that did not come from the
                // recycle bin. Copies leave the source untouched.
                if (!fromRecycle && acceptedFileLinks.Count > 0 && !isCopyFlag)
                {
                    Publisher.publisher.ResortRecycle();
                }
                return showAnimation;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "CopyMoveFileLinks", true);
            }
            return false;
        }

        /// <summary>
        /// The mail is saved before it is added to the list. Weight is recomputed only for unread
        /// mail, because only then does the unread count change.
        /// </summary>
        public void AddAndClassifyMail(MailData md)
        {
            try
            {
                md.areaGuid = areaInfo.areaGuid;
                md.Save();
                areaInfo.mailDataList.Add(md);
                if (md.IsUnread)
                {
                    areaInfo.CalculateUnreadCount();
                    this.CalculateWeight();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AddAndClassifyMail", true);
            }
        }

        /// <summary>
        /// With generateResetEvent, change notifications are held during the bulk add and replaced
        /// by a single reset on the mail list after EndUpdate.
        /// </summary>
        public void AddGroupedData(List<MailGroupData> mailGroupList, List<MailData> mailDataList, bool generateResetEvent = false)
        {
            try
            {
                if (generateResetEvent)
                {
                    areaInfo.mailDataList.BeginUpdate();
                    areaInfo.mailGroups.BeginUpdate();
                }
                areaInfo.mailGroups.AddExclusiveRange(mailGroupList);
                areaInfo.mailDataList.AddExclusiveRange(mailDataList);
                areaInfo.CalculateUnreadCount();
                this.CalculateWeight();                
                if (generateResetEvent)
                {
                    areaInfo.mailDataList.EndUpdate();
                    areaInfo.mailGroups.EndUpdate();
                    areaInfo.mailDataList.RaiseReset();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreaCtrl.AddGroupedData", true);
            }
        }

        MailGroupData GetMailGroupBySubject(string mailGroupSubject)
        {
            if (areaInfo.mailGroups == null)
            {
                return null;
            }

            return areaInfo.mailGroups.FirstOrDefault(t => t.subject == mailGroupSubject);
        }

        /// <summary>
        /// Called on the drag source after a drop, to remove what the target accepted. File links
        /// flagged doNotMoveFile stay.
        /// </summary>
        public void OnEndDragDataItem(List<object> dragDataList)
        {
            try
            {
                var mdl = new List<MailData>();
                var unreadCount = 0;
                for (var i = 0; i < dragDataList.Count; i++)
                {
                    if (dragDataList[i] is MailData)
                    {
                        mdl.Add((MailData)dragDataList[i]);
                        if (((MailData)dragDataList[i]).IsUnread)
                        {
                            unreadCount++;
                        }
                    }
                    else if (dragDataList[i] is MailGroupData)
                    {
                        areaInfo.mailGroups.Remove((MailGroupData)dragDataList[i]);
                    }
                    else if (dragDataList[i] is FileLinkData && !((FileLinkData)dragDataList[i]).doNotMoveFile)
                    {
                        areaInfo.fileLinkDataList.Remove((FileLinkData)dragDataList[i]);
                    }
                }

                areaInfo.mailDataList.RemoveRange(mdl);

                areaInfo.CalculateUnreadCount();
                this.CalculatePriority();
                this.CalculateWeight();
                SynchronizeDataAndControl();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreaCtrl.OnEndGragDataItem", true);
            }
        }

        /// <summary>
        /// Needs the full mail list loaded and mail support available. An open window for this task
        /// is reused. A new one is registered and listens for read-status changes so unread counts
        /// refresh.
        /// </summary>
        public void ShowMailList()
        {
            if (!MailManager.mailManager.IsAllMailListLoaded)
            {
                var loadForm = new DbNotLoadedForm(this);
                loadForm.Show();
                return;
            }
            MailGroupsWindow mailGroupWnd = null;
            
            if (MailManager.mailManager.status == ErrCodesConst.errWithoutMailLoading 
                || MailManager.mailManager.status == ErrCodesConst.errOutlookNotInstalled)
            {
                MessageBox.Show("VisioTask is running without mail supporting. Can you please check that your Outlook account is working properly. Just in case please reboot your PC.");
                return;
            }
            try
            {
                for (var i = 0; i < MainWindow.mainWnd.openedForms.Count; i++)
                {
                    if (!(MainWindow.mainWnd.openedForms[i] is MailGroupsWindow)) continue;
                    var form = (MailGroupsWindow)MainWindow.mainWnd.openedForms[i];
                    if (form.MailGroupsManagerCntr.AreaCtrl == this)
                    {
                        mailGroupWnd = form;
                    }

                }
                if (mailGroupWnd == null)
                {
                    AreaCtrl ar = null;
                    ar = this;
                    mailGroupWnd = new MailGroupsWindow(ar);

                    // Mails Read Status Changed Event
                    mailGroupWnd.MailGroupsManagerCntr.MailGroupsListCnt.MailsReadStatusChangedEvent += OnMailsReadStatusChangedEventHandler;
                    mailGroupWnd.Owner = MainWindow.mainWnd;
                    MainWindow.mainWnd.AddOpenedForm(mailGroupWnd);
                    mailGroupWnd.Show();
                }
                else
                {
                    mailGroupWnd.Activate();
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreaCtrl.ShowMailList", true);
            }
        }

        public void ShowAddFileAnimation()
        {
            try
            {
                for (var i = 0; i < AllAreaVisual.Count; i++)
                {
                    if (AllAreaVisual[i] != null)
                    {
                        AllAreaVisual[i].areaContainer.BeginStoryboard(AllAreaVisual[i].areaContainer.storyboardAddFile);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ShowAddFileAnimation", true);
            }
        }
        public void ShowFileList()
        {
            FileListForm wnd = null;
            try
            {
                for (var i = 0; i < MainWindow.mainWnd.openedForms.Count; i++)
                {
                    if (!(MainWindow.mainWnd.openedForms[i] is FileListForm)) continue;
                    var pt = (FileListForm)MainWindow.mainWnd.openedForms[i];
                    if (pt.areaCtrl == this)
                    {
                        wnd = pt;
                    }
                }
                if (wnd == null)
                {
                    AreaCtrl ar = null;
                    ar = this;
                    wnd = new FileListForm(ar);
                }
                else
                {
                    wnd.Activate();
                }
                wnd.Owner = MainWindow.mainWnd;
                wnd.Show();

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreaCtrl.ShowMailList", true);
            }
        }

        /// <summary>
        /// The increment runs under the lock on areaInfo, the same lock ClearNewMessageCount takes.
        /// The save is only queued.
        /// </summary>
        public void IncNewMessageCount(int count)
        {
            try
            {
                lock (areaInfo)
                {
                    areaInfo.newMessageCount += count;
                }
                SaveNewMessageCount();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "IncNewMessageCount", true);
            }
        }

        public void ClearNewMessageCount()
        {
            try
            {
                // Read before the reset, so the save is queued only when the count was above zero.
                bool isNewMessageCountIsChanged = areaInfo.newMessageCount > 0;
                lock (areaInfo)
                {
                    areaInfo.newMessageCount = 0;
                    SynchronizeDataAndControl();
                }
                if (isNewMessageCountIsChanged)
                {
                    SaveNewMessageCount();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "IncNewMessageCount", true);
            }
        }

        public void SaveNewMessageCount()
        {
            try
            {
                DBQueryQueue.instance.EnqueueSaveTask(new CallbackSaveItem(AreaInfoSQLiteCoder.UpdateNewMessageCountCallback, areaInfo));
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SaveNewMessageCount", true);
            }
        }

        public bool isNotSortedMail()
        {
            try
            {
                return areaInfo.priority == PriorityConst.notSorted;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "isNotSortedMail", true);
            }

            return false;
        }

        /// <summary>
        /// Blocks the caller, with no timeout, until the database queue sets endLoadEvent.
        /// </summary>
        public void Load(string guid)
        {
            try
            {
                areaInfo.areaGuid = guid;
                var loadItem = new DBLoadQueryItem { loadObject = areaInfo, endLoadEvent = new ManualResetEvent(false) };
                DBQueryQueue.instance.EnqueueLoadTask(loadItem);
                loadItem.endLoadEvent.WaitOne();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Load", true);
            }
        }

        public void RestoreFromRecycle(RecycleDragDropData rddd, TransactionSaveItem _tsi)
        {
            try
            {
                var needSave = false;
                // When task records are in the restore, only items whose parent is this task are
                // restored here. Otherwise every item in the lists is restored.
                var byArea = rddd.areaRecycleDataList.Count > 0;
                var tsi = _tsi;
                if (_tsi == null)
                {
                    tsi = new TransactionSaveItem();
                    needSave = true;
                }
                List<RecycleData> filteredList;
                if (byArea)
                {
                    filteredList = new List<RecycleData>();
                    for (var i = 0; i < rddd.subtaskRecycleDataList.Count; i++)
                    {
                        if (rddd.subtaskRecycleDataList[i].objectParentId == areaInfo.areaGuid)
                        {
                            filteredList.Add(rddd.subtaskRecycleDataList[i]);
                        }
                    }
                }
                else
                {
                    filteredList = new List<RecycleData>(rddd.subtaskRecycleDataList);
                }
                RestoreSubtaskFromRecycle(filteredList, rddd.acceptedList, tsi);
                if (byArea)
                {
                    filteredList = new List<RecycleData>();
                    for (int i = 0; i < rddd.fileRecycleDataList.Count; i++)
                    {
                        if (rddd.fileRecycleDataList[i].objectParentId == areaInfo.areaGuid)
                        {
                            filteredList.Add(rddd.fileRecycleDataList[i]);
                        }
                    }
                }
                else
                {
                    filteredList = new List<RecycleData>(rddd.fileRecycleDataList);
                }
                RestoreFileFromRecycle(filteredList, rddd.acceptedList, tsi);
                if (byArea)
                {
                    filteredList = new List<RecycleData>();
                    for (int i = 0; i < rddd.mailRecycleDataList.Count; i++)
                    {
                        if (rddd.mailRecycleDataList[i].objectParentId == areaInfo.areaGuid)
                        {
                            filteredList.Add(rddd.mailRecycleDataList[i]);
                        }
                    }
                }
                else
                {
                    filteredList = new List<RecycleData>(rddd.mailRecycleDataList);
                }
                // The mail receiver is paused only while the mails are restored.
                MailManager.mailManager.PauseReceiver();
                RestoreMailFromRecycle(filteredList, rddd.acceptedList, tsi);
                MailManager.mailManager.ContinueReceiver();
                // Only a transaction created here is saved here, and completion waits for the
                // save. A caller passing its own tsi saves it.
                if (needSave)
                {
                    if (rddd.saveRestoredCallback != null)
                    {
                        rddd.saveRestoredCallback(rddd, tsi);
                    }
                    ManualResetEvent endItemEvent = new ManualResetEvent(false);
                    tsi.endSaveEvent = endItemEvent;
                    DBQueryQueue.instance.EnqueueSaveTask(tsi);
                    tsi.endSaveEvent.WaitOne();
                    if (rddd.restoreCompleteCallback != null)
                    {
                        rddd.restoreCompleteCallback(rddd);
                    }
                    AreasManager.instance.CalculateAllWeights();
                    focused = true;
                }                               
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreaCtrl.RestoreFromRecycle", true);
            }
        }

        public void RestoreSubtaskFromRecycle(List<RecycleData> recycleSubtaskList, List<RecycleData> acceptedList, TransactionSaveItem tsi)
        {
            try
            {
                for (var i = 0; i < recycleSubtaskList.Count; i++)
                {

                    var subtask = (SubTaskData)recycleSubtaskList[i].objectPointer;
                    if (subtask == null)
                    {
                        subtask = new SubTaskData();
                        subtask.Load(recycleSubtaskList[i].objectId);
                    }
                    subtask.parentAreaInfo = areaInfo;
                    subtask.inRecycle = false;
                    // The restored subtask is appended after newSubtaskOrder and renamed if
                    // needed, so its name is unique among the existing subtasks.
                    subtask.order = (areaInfo.newSubtaskOrder + 1).ToString();
                    subtask.sortOrder = subtask.intOrder - 1;
                    SubTaskData.SetUniqueSubtaskName(subtask, areaInfo.subtaskList);
                    areaInfo.subtaskList.Add(subtask);
                    tsi.itemsToSave.Add(subtask);
                    acceptedList.Add(recycleSubtaskList[i]);

                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreaCtrl.RestoreSubtaskFromRecycle", true);
            }
        }


        public void RestoreFileFromRecycle(List<RecycleData> recycleFileList, List<RecycleData> acceptedList, TransactionSaveItem tsi)
        {
            try
            {
                var fileList = new FileLinkDataList();
                var acceptedFileLinks = new FileLinkDataList();
                var recycleDataDict = new Dictionary<FileLinkData, RecycleData>();

                int i;
                for (i = 0; i < recycleFileList.Count; i++)
                {
                    FileLinkData fileLinkData = (FileLinkData)recycleFileList[i].objectPointer;
                    if (fileLinkData == null)
                    {
                        fileLinkData = new FileLinkData();
                        fileLinkData.Load(recycleFileList[i].objectId);
                    }
                    fileList.Add(fileLinkData);
                    // Maps each link back to its recycle entry. The same link instance twice makes
                    // Add throw, and the exception goes to the handler.
                    recycleDataDict.Add(fileLinkData, recycleFileList[i]);
                }
                FileLinkDataList brokenLinks = new FileLinkDataList();
                this.CopyMoveFileLinks(false, fileList, acceptedFileLinks, brokenLinks, tsi, true);
                if (brokenLinks.Count > 0)
                {
                    SpBox.ShowMissingPathWarning(brokenLinks);
                }

                // Only links that were actually moved leave the recycle bin and are reported as
                // accepted.
                for (i = 0; i < acceptedFileLinks.Count; i++)
                {
                    acceptedFileLinks[i].inRecycle = false;
                    RecycleData rd;
                    if (recycleDataDict.TryGetValue(acceptedFileLinks[i], out rd))
                    {
                        acceptedList.Add(rd);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreaCtrl.RestoreFileFromRecycle", true);
            }
        }

        public void RestoreMailFromRecycle(List<RecycleData> recycleMailList, List<RecycleData> acceptedList, TransactionSaveItem tsi)
        {
            try
            {
                var dataProvaider = new MailsDataProvider();
                var mailList = new List<MailData>();
                for (var i = 0; i < recycleMailList.Count; i++)
                {
                    var mail = (MailData)recycleMailList[i].objectPointer;
                    if (mail == null)
                    {
                        mail = MailManager.mailManager.recycledMailList.GetItemById(recycleMailList[i].objectId);
                    }

                    mail.inRecycle = false;
                    // The in-recycle flag is written to the database at once, outside the tsi
                    // transaction.
                    dataProvaider.UpdateMailInRecycleProperty(mail.mailGuid, 0);
                    acceptedList.Add(recycleMailList[i]);
                    mailList.Add(mail);
                }

                #region process mail and groups
                List<object> objectListToCancel = new List<object>();
                List<MailData> mailDataToAdd = new List<MailData>();
                List<MailGroupData> mailGroupDataToAdd = new List<MailGroupData>();

                List<MailData> mailDataToMove = new List<MailData>();
                List<MailGroupData> mailGroupDataToMove = new List<MailGroupData>();
                // filter mails and choose those that we should add to relevant list
                // (add to mailDataToAdd - new mail that not in DB, mailDataToMove - mail helded in DB)

                MailManager.mailManager.CollectMailForRestore(mailList, objectListToCancel, mailDataToAdd, mailGroupDataToAdd, null, null);
                // needed in case we move from one area to another
                MailManager.mailManager.RemoveMailAndGroupsFromAreaIfNeeded(mailDataToAdd, mailGroupDataToAdd, areaInfo.areaGuid);
                MailManager.mailManager.SetNewAreaGuidToMailAndGroupsIfNeeded(mailDataToAdd, mailGroupDataToAdd, areaInfo.areaGuid, mailDataToMove, mailGroupDataToMove, tsi);
                MailManager.mailManager.AddMailAndGroupsToAreaIfNeeded(mailDataToAdd, mailGroupDataToAdd, areaInfo.areaGuid, mailDataToMove, mailGroupDataToMove, tsi);                
                MailStatusSynchronizationQueue.instance.EnqueueSyncObject(new SyncMoveMailDataOutlookItem(mailDataToAdd, true));
                #endregion
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreaCtrl.RestoreMailFromRecycle", true);
            }
        }

        #endregion //functions

        #region updated mail events

        public void OnMailsReadStatusChangedEventHandler(object sender, EventArgs e)
        {
            areaInfo.CalculateUnreadCount();
            ClearNewMessageCount();
            SynchronizeDataAndControl();
        }

        #endregion /updated mail events

    }
}
