using System;
using System.Collections.Generic;
using System.Linq;
using DataProviders.Enums;
using DataProviders.Models.Task;

namespace VisioTask
{
    /// <summary>
    /// The data of one task ("area"): what AreaInfoSQLiteCoder stores in AreaInfoData, AreaInfoFTS
    /// and TaskExpectation, plus the subtasks, mails, mail groups and file links that belong to
    /// it in memory. The inbox of unsorted mail is an area with an empty areaGuid.
    /// </summary>
    public class AreaInfoData : BaseTask
    {
        public AreaCtrl owner;

        public string areaGuid { get; set; }
        public string task { get; set; }
        public string accountable { get; set; }
        public string strategic { get; set; }
        public List<TaskExpectation> expectations { get; set; }
        public DateTime when { get; set; }
        public PriorityConst priority { get; set; }
        public ImportanceConst importance { get; set; }
        public UrgencyConst urgency { get; set; }
        public DifficultyConst difficulty { get; set; }
        public RiskConst riskLate { get; set; }
        /// <summary>
        /// Completeness in percent, 0 to 100.
        /// </summary>
        public int status { get; set; }
        public int mailSortStatus { get; set; }
        public bool inRecycle { get; set; }
        public int newSubtaskOrder { get; set; }
        public int newMessageCount { get; set; }
        public int unreadMessageCount { get; set; }
        public double weight { get; set; }
        public bool isExpanded { get; set; }
        /// <summary>
        /// Category id to the priority of this task within that time-table category.
        /// </summary>
        public Dictionary<int, int> CategoryesPriority { get; set; }

        public List<SubTaskData> subtaskList { get; set; }
        public MailDataList mailDataList { get; set; }
        public MailGroupList mailGroups { get; set; }
        public FileLinkDataList fileLinkDataList { get; set; }

        /// <summary>
        /// Sort key of the task among tasks of equal priority and weight: the older first.
        /// </summary>
        public DateTime sortCreateDate
        {
            get { return CreateDate; }
        }

        public AreaInfoData(AreaCtrl _owner)
        {
            owner = _owner;
            areaGuid = "";
            task = "";
            accountable = "";
            strategic = "";
            expectations = new List<TaskExpectation>();
            CreateDate = DateTime.Now;
            when = DateTime.Now.Date;
            ScheduledDate = DateTime.Now.Date;
            // A task without subtasks stands in the time table for itself, in this category.
            CategoryId = DataProviders.TaskCategoriesDataProvider.DefaultCategoryId;
            priority = PriorityConst.Low;
            CategoryesPriority = new Dictionary<int, int>();
            subtaskList = new List<SubTaskData>();
            mailDataList = new MailDataList();
            mailGroups = new MailGroupList();
            fileLinkDataList = new FileLinkDataList();
        }

        /// <summary>
        /// Counts the unread mails of this task.
        /// </summary>
        public void CalculateUnreadCount()
        {
            try
            {
                unreadMessageCount = mailDataList.Count(t => t != null && t.IsUnread);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreaInfoData.CalculateUnreadCount", true);
            }
        }

        /// <summary>
        /// A copy of the values, sharing the lists of subtasks, mails and files. The expectations
        /// and category priorities are copied into new collections.
        /// </summary>
        public AreaInfoData Clone()
        {
            AreaInfoData copy = (AreaInfoData)MemberwiseClone();
            copy.expectations = new List<TaskExpectation>(expectations);
            copy.CategoryesPriority = new Dictionary<int, int>(CategoryesPriority);
            return copy;
        }
    }
}
