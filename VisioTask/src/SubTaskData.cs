using System;
using System.Windows;
using DataProviders.Models.Task;
using System.Threading;
using RentaTix;

namespace VisioTask
{
    public class SubTaskData : BaseTask
    {
        string IdSubtask;
        string Order;

        int SortOrder;

        string EventName;

        string TaskText;
        string Who;
        DateTime DueDate;
        string Status;
        string Comment;
        bool InRecycle;
        string AreaId;
        bool _isNew;

        public AreaInfoData parentAreaInfo;

        public string subtaskGuid
        {
            get
            {
                return IdSubtask;
            }
            set
            {
                IdSubtask = value;
                OnPropertyChanged("idSubtask");
            }
        }
        public string order
        {
            get
            {
                return Order;
            }
            set
            {
                Order = value;
                // The assigned value is ignored. This only raises the intOrder notification, so
                // views bound to intOrder refresh when order changes.
                intOrder = 0;
                OnPropertyChanged("order");
            }
        }
        
        /// <summary>
        /// Parsed from order on every read. For example "12" gives 12, while empty or non-numeric
        /// text gives 0.
        /// </summary>
        public int intOrder
        {
            get
            {
                int res = 0;
                Int32.TryParse(order, out res);
                return res;
            }
            set
            {
                OnPropertyChanged("intOrder");
            }
        }  
        public int sortOrder
        {
            get
            {
                return SortOrder;
            }
            set
        {
                SortOrder = value;
                OnPropertyChanged("sortOrder");
            }
        }
        public string eventName
        {
            get
            {
                return EventName;
            }
            set
            {
                EventName = value;
                OnPropertyChanged("eventName");
            }
        }

        /// <summary>
        /// "d" is the short date pattern of the current culture.
        /// </summary>
        public string dateOpenLocal
        {
            get
            {
                return CreateDate.ToString("d");
            }
        }

        public string taskText
        {
            get
            {
                return TaskText;
            }
            set
            {
                TaskText = value;
                OnPropertyChanged("taskText");
            }
        }
        public string who
        {
            get
            {
                return Who;
            }
            set
            {
                Who = value;
            }
        }
        public DateTime dueDate
        {
            get
            {
                return DueDate;
            }
            set
            {
                DueDate = value;
            }
        }

        public string dueDateLocal
        {
            get
            {
                return dueDate.ToString("d");
            }
        }

        public string ProgressStatus
        {
            get
            {
                return Status;
            }
            set
            {
                Status = value;
            }
        }

        /// <summary>
        /// Maps progress marks to percent: "0" gives 0, "1/3" gives 30, "2/3" gives 60 and "V"
        /// gives 100. Any other value, including null, gives 0.
        /// </summary>
        public int ProgressStatusInt
        {
            get
            {
                switch (ProgressStatus)
                {
                    case "0" : return 0;
                    case "1/3" : return 30;
                    case "2/3" : return 60;
                    case "V":  return 100;
                    default: return 0;
                }
            }
        }

        public string comment
        {
            get
            {
                return Comment;
            }
            set
            {
                Comment = value;
            }
        }

        public bool inRecycle
        {
            get
            {
                return InRecycle;
            }
            set
            {
                InRecycle = value;
            }
        }
        public string areaId
        {
            get
            {
                return AreaId;
            }
            set
            {
                AreaId = value;
            }
        }

        public bool IsNew
        {
            get
            {
                return _isNew;
            }
            set
            {
                _isNew = value;
            }
        }

        /// <summary>
        /// Defaults: created and due today, category 1, progress "0", and a new GUID.
        /// </summary>
        public SubTaskData()
        {
            try
            {
                subtaskGuid = GuidGenerator.NewGuid();
                order = "";
                eventName = "";
                CreateDate = DateTime.Today;
                taskText = "New Subtask";
                who = "";
                dueDate = DateTime.Today;
                // Copies dueDate only at construction, so later dueDate changes do not move
                // ScheduledDate.
                ScheduledDate = dueDate;
                CategoryId = 1;
                ProgressStatus = "0";
                
                comment = "";
                inRecycle = false;

                parentAreaInfo = null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SubTaskData", true);
            }
        }

        /// <summary>
        /// Shallow copy. It keeps the same GUID and Id, shares the parentAreaInfo reference, and
        /// does not copy sortOrder, so the clone has 0. Returns null after a handled failure.
        /// </summary>
        public SubTaskData Clone()
        {
            try
            {
                SubTaskData subtask = new SubTaskData();
                subtask.subtaskGuid = subtaskGuid;
                subtask.order = order;
                subtask.eventName = eventName;
                subtask.CreateDate = CreateDate;
                subtask.taskText = taskText;
                subtask.who = who;
                subtask.dueDate = dueDate;
                subtask.ProgressStatus = ProgressStatus;

                subtask.comment = comment;
                subtask.inRecycle = inRecycle;

                subtask.parentAreaInfo = parentAreaInfo;
                subtask.areaId = areaId;
                subtask.CategoryId = CategoryId;
                subtask.ScheduledDate = ScheduledDate;
                subtask.CompliteDate = CompliteDate;
                subtask.TimeTablePriority = TimeTablePriority;
                subtask.Id  = Id;
                subtask.IsNew  = IsNew;
                
                return subtask;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Clone", true);
            }
            return null;
        }

        /// <summary>
        /// Only queues the save, so the write may not have happened when this returns.
        /// </summary>
        public void Save()
        {
            try
            {
                DBQueryQueue.instance.EnqueueSaveTask(this);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "", true);
            }
        }

        /// <summary>
        /// Blocks the calling thread, with no timeout, until the queue sets endLoadEvent.
        /// </summary>
        public void Load(string _subtaskGuid)
        {
            try
            {
                subtaskGuid = _subtaskGuid;
                DBLoadQueryItem loadItem = new DBLoadQueryItem();
                loadItem.loadObject = this;
                loadItem.endLoadEvent = new ManualResetEvent(false);
                DBQueryQueue.instance.EnqueueLoadTask(loadItem);
                loadItem.endLoadEvent.WaitOne();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SubTaskData.Load", true);
            }
        }



        /// <summary>
        /// Makes sd's name differ from every other item by adding " 2", " 3" and so on to the base
        /// name. For example, with "Plan" and "Plan 2" taken, sd becomes "Plan 3".
        /// </summary>
        public static void SetUniqueSubtaskName(SubTaskData sd, System.Collections.Generic.IEnumerable<SubTaskData> subTaskList)
        {
            try
            {
                int count = 2;
                string defSubtaskName;
                
                if (sd.taskText == "")
                {
                    sd.taskText = "New Subtask";
                    defSubtaskName = "New Subtask";
                }
                else
                {
                    defSubtaskName = sd.taskText;
                }
                // Checked after the empty-name default, so a null list still leaves the default
                // name in place.
                if (subTaskList == null)
                {
                    return;
                }
                do
                {
                    bool wasfind = false;
                    foreach (SubTaskData taData in subTaskList)
                    {
                        // Compared by reference, so sd can be in the list itself without counting
                        // as a duplicate.
                        if ((taData != sd) && (taData.taskText == sd.taskText))
                        {
                            wasfind = true;
                            break;
                        }
                    }
                    if (wasfind == false)
                        break;
                    // Numbering starts at 2, so the first duplicate reads "Name 2".
                    sd.taskText = String.Format("{0} {1}", defSubtaskName, count);
                    count++;
                }
                while (true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GetUniqueSubtaskName", true);
            }
        }
    }
}
