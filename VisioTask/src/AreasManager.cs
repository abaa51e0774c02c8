using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using DataProviders.Enums;
using DataViewModels.EventArguments;
using DataViewModels.Interfaces;

namespace VisioTask
{
    /// <summary>
    /// Holds every task of the desk (areasCtrlList) and the inbox of unsorted mail
    /// (notSortedMailAreaCtrl, the area with an empty areaGuid). It loads them through the DB queue,
    /// creates, edits and saves them, and tells the time table when they change. The desk itself
    /// is drawn by MainWindow on Publisher's RedrawAreasEvent.
    /// </summary>
    public class AreasManager : IAreasManager
    {
        static AreasManager Instance;
        static readonly object instanceLock = new object();

        public static AreasManager instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (Instance == null)
                    {
                        Instance = new AreasManager();
                    }
                    return Instance;
                }
            }
        }

        public readonly AreaCtrlList areasCtrlList = new AreaCtrlList();
        /// <summary>
        /// The desk panels, one per PriorityConst value in its order; MainWindow fills them.
        /// </summary>
        public readonly List<Panel> priorityControls = new List<Panel>();
        public AreaCtrl notSortedMailAreaCtrl;
        public Settings settings;

        public event EventHandler<AreasChangedEventArg> AreasChangedEvent;

        public AreasManager()
        {
            try
            {
                notSortedMailAreaCtrl = new AreaCtrl(priorityControls, this);
                notSortedMailAreaCtrl.areaInfo.areaGuid = "";
                notSortedMailAreaCtrl.areaInfo.task = "Not Sorted Mails";
                notSortedMailAreaCtrl.areaInfo.priority = PriorityConst.NotSorted;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreasManager", true);
            }
        }

        /// <summary>
        /// Loads all areas with their subtasks and expectations, then the accountable persons and
        /// strategic objectives. Blocks until the DB queue has done it.
        /// </summary>
        public void LoadAllData()
        {
            try
            {
                DBQueryQueue.instance.EnqueLoadObject(this);
                foreach (AreaCtrl areaCtrl in areasCtrlList)
                {
                    int priority;
                    if (areaCtrl.areaInfo.CategoryesPriority.TryGetValue(areaCtrl.areaInfo.CategoryId, out priority))
                    {
                        areaCtrl.areaInfo.TimeTablePriority = priority;
                    }
                }
                settings = new Settings();
                CalculateAllWeights();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreasManager.LoadAllData", true);
            }
        }

        IEnumerable<AreaCtrl> ListedAreas
        {
            get { return areasCtrlList.Where(t => t != null && !t.areaInfo.inRecycle).ToList(); }
        }

        public IEnumerable<IAreaViewModel> Areas
        {
            get { return ListedAreas.Cast<IAreaViewModel>().ToList(); }
        }

        public int CriticalPriorityAreasCount
        {
            get { return ListedAreas.Count(t => t.areaInfo.priority == PriorityConst.Critical); }
        }

        public int HighPriorityAreasCount
        {
            get { return ListedAreas.Count(t => t.areaInfo.priority == PriorityConst.High); }
        }

        public int MediumPriorityAreasCount
        {
            get { return ListedAreas.Count(t => t.areaInfo.priority == PriorityConst.Medium); }
        }

        public int LowPriorityAreasCount
        {
            get { return ListedAreas.Count(t => t.areaInfo.priority == PriorityConst.Low); }
        }

        public int ComplitedSubtasksCount
        {
            get { return ListedAreas.Sum(t => t.areaInfo.subtaskList.Count(s => s != null && s.ProgressStatusInt == 100)); }
        }

        /// <summary>
        /// The subtasks of all listed tasks; a task without subtasks stands for itself.
        /// </summary>
        public IList<ISubtaskViewModel> GetSubtasks()
        {
            return ListedAreas.SelectMany(t => t.Subtasks).ToList();
        }

        public void OnAreasChangedEvent(AreasChangedEventArg e)
        {
            try
            {
                AreasChangedEvent?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "OnAreasChangedEvent", true);
            }
        }

        static void RedrawAreas(string from)
        {
            if (Publisher.publisher != null)
            {
                Publisher.publisher.RedrawAreasEvent(from, false);
            }
        }

        /// <summary>
        /// Opens the task form for a new task; the task joins the desk when the form saves it.
        /// </summary>
        public void CreateArea()
        {
            try
            {
                AreaCtrl areaCtrl = new AreaCtrl(priorityControls, this);
                areaCtrl.IsNew = true;
                areaCtrl.InputData(true, OnSaveAreaCallback);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "CreateArea", true);
            }
        }

        public void EditArea(AreaCtrl areaCtrl, string subtaskGuid)
        {
            try
            {
                areaCtrl.InputData(false, OnSaveAreaCallback, subtaskGuid ?? "");
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "EditArea", true);
            }
        }

        /// <summary>
        /// Double click on a task card.
        /// </summary>
        public void OnEditAreaEvent(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Control control = sender as Control;
                AreaVisual areaVisual = control == null ? null : control.Tag as AreaVisual;
                if (areaVisual == null || areaVisual.areaCtrl == null || areaVisual.areaCtrl.isNotSortedMail())
                {
                    return;
                }
                EditArea(areaVisual.areaCtrl, "");
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "OnEditAreaEvent", true);
            }
        }

        /// <summary>
        /// Called by AreaCtrl.OnSaveArea when the task form saves: a new task joins the desk.
        /// </summary>
        public void OnSaveAreaCallback(AreaCtrl areaCtrl)
        {
            try
            {
                if (areaCtrl.IsNew)
                {
                    areaCtrl.IsNew = false;
                    areaCtrl.areaInfo.CreateDate = DateTime.Now;
                }
                if (!areaCtrl.isNotSortedMail() && areasCtrlList.IndexById(areaCtrl) < 0)
                {
                    areasCtrlList.Add(areaCtrl);
                }
                SaveArea(areaCtrl, true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "OnSaveAreaCallback", true);
            }
        }

        /// <summary>
        /// Queues the task and its subtasks for saving in one transaction. With refreshGui the desk
        /// is redrawn and the time table is told.
        /// </summary>
        public void SaveArea(IAreaViewModel area, bool refreshGui = true)
        {
            try
            {
                AreaCtrl areaCtrl = area as AreaCtrl;
                if (areaCtrl == null)
                {
                    return;
                }
                areaCtrl.CalculateWeight();
                TransactionSaveItem tsi = new TransactionSaveItem();
                tsi.itemsToSave.Add(areaCtrl.areaInfo);
                foreach (SubTaskData subtask in areaCtrl.areaInfo.subtaskList.ToList())
                {
                    if (subtask == null)
                    {
                        continue;
                    }
                    subtask.parentAreaInfo = areaCtrl.areaInfo;
                    tsi.itemsToSave.Add(subtask);
                }
                DBQueryQueue.instance.EnqueueSaveTask(tsi);
                if (refreshGui)
                {
                    RedrawAreas("SaveArea");
                    OnAreasChangedEvent(new AreasChangedEventArg(new List<IAreaViewModel> { areaCtrl }));
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SaveArea", true);
            }
        }

        /// <summary>
        /// Recounts unread mail and the weight of every task and of the inbox.
        /// </summary>
        public void CalculateAllWeights()
        {
            try
            {
                List<AreaCtrl> areas = areasCtrlList.ToList();
                if (notSortedMailAreaCtrl != null)
                {
                    areas.Add(notSortedMailAreaCtrl);
                }
                foreach (AreaCtrl areaCtrl in areas)
                {
                    areaCtrl.areaInfo.CalculateUnreadCount();
                    areaCtrl.CalculateWeight();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "CalculateAllWeights", true);
            }
        }

        /// <summary>
        /// The task that holds the object of this id: the task itself, or the task of a subtask,
        /// mail, mail group or file link. An empty area id is the inbox. Null when none.
        /// </summary>
        public AreaCtrl GetAreaCtrlByContentId(string id, ObjectType objectType)
        {
            try
            {
                if (objectType == ObjectType.area)
                {
                    if (string.IsNullOrEmpty(id))
                    {
                        return notSortedMailAreaCtrl;
                    }
                    return areasCtrlList.GetById(id);
                }
                List<AreaCtrl> areas = areasCtrlList.ToList();
                if (notSortedMailAreaCtrl != null)
                {
                    areas.Add(notSortedMailAreaCtrl);
                }
                foreach (AreaCtrl areaCtrl in areas)
                {
                    AreaInfoData areaInfo = areaCtrl.areaInfo;
                    if ((objectType == ObjectType.subtask && areaInfo.subtaskList.Any(t => t != null && t.subtaskGuid == id)) ||
                        (objectType == ObjectType.mail && areaInfo.mailDataList.GetItemById(id) != null) ||
                        (objectType == ObjectType.mailGroup && areaInfo.mailGroups.GetItemById(id) != null) ||
                        (objectType == ObjectType.fileLink && areaInfo.fileLinkDataList.GetItemById(id) != null))
                    {
                        return areaCtrl;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GetAreaCtrlByContentId", true);
            }
            return null;
        }

        /// <summary>
        /// True for the guid of a task on the desk (listed, not in the recycle bin).
        /// </summary>
        public bool isAreaGuidValid(string areaGuid)
        {
            if (string.IsNullOrEmpty(areaGuid))
            {
                return false;
            }
            AreaCtrl areaCtrl = areasCtrlList.GetById(areaGuid);
            return areaCtrl != null && !areaCtrl.areaInfo.inRecycle;
        }

        /// <summary>
        /// True when the card of the task is not where its priority and weight put it now: not
        /// in the panel of its priority, or at another place in it.
        /// </summary>
        public bool inAnimationNeededForArea(AreaCtrl areaCtrl)
        {
            try
            {
                int priority = (int)areaCtrl.areaInfo.priority;
                if (priority < 0 || priority >= areaCtrl.areaVisualList.Count || areaCtrl.areaVisualList[priority] == null)
                {
                    return true;
                }
                List<AreaCtrl> samePriority = ListedAreas.Where(t => t.areaInfo.priority == areaCtrl.areaInfo.priority).ToList();
                samePriority.Sort();
                AreaVisual visual = areaCtrl.areaVisualList[priority];
                int shownPos = (int)Math.Round(visual.areaContainer.Margin.Top / 70);
                return shownPos != samePriority.IndexOf(areaCtrl);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "inAnimationNeededForArea", true);
            }
            return true;
        }

        /// <summary>
        /// A card dropped on the recycle bin: RecycleManager has recycled the task, which leaves
        /// the desk here.
        /// </summary>
        public void OnEndDragAreaToRecycle(AreaCtrl areaCtrl)
        {
            try
            {
                areasCtrlList.Remove(areaCtrl);
                RedrawAreas("OnEndDragAreaToRecycle");
                OnAreasChangedEvent(new AreasChangedEventArg(new List<IAreaViewModel> { areaCtrl }));
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "OnEndDragAreaToRecycle", true);
            }
        }

        /// <summary>
        /// Adds a loaded or new file link to the file list of its task. Links in the recycle bin
        /// and links already listed are left out.
        /// </summary>
        public void AddFileLinkDataToArea(FileLinkData fld)
        {
            try
            {
                if (fld == null || fld.inRecycle)
                {
                    return;
                }
                AreaCtrl areaCtrl = areasCtrlList.GetById(fld.areaGuid);
                if (areaCtrl != null && !areaCtrl.areaInfo.fileLinkDataList.Contains(fld))
                {
                    areaCtrl.areaInfo.fileLinkDataList.Add(fld);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AddFileLinkDataToArea", true);
            }
        }
    }
}
