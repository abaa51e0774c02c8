using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DataProviders.Enums;

namespace VisioTask
{
    /// <summary>
    /// Holds all mail groups and mails (allGroupList, allMailList, recycledMailList) and hands them
    /// to the tasks by their areaGuid; an empty areaGuid is the inbox of unsorted mail. It owns
    /// the Outlook receiver (MailReceiverThread) and its pause, continue and force. Changes of the
    /// tasks' mail lists, which the desk shows, run on the thread that loaded the mail or started
    /// receiving (the UI thread when there is one); other threads post them there.
    /// </summary>
    public class MailManager
    {
        static MailManager MailMgr;
        static readonly object instanceLock = new object();

        public static MailManager mailManager
        {
            get
            {
                lock (instanceLock)
                {
                    if (MailMgr == null)
                    {
                        new MailManager(false);
                    }
                    return MailMgr;
                }
            }
        }

        readonly MailDataList AllMailList = new MailDataList();
        public readonly MailGroupList allGroupList = new MailGroupList();
        public readonly MailDataList recycledMailList = new MailDataList();
        /// <summary>
        /// Received mails that grouping left in the inbox; MailClassificationThread hands each to
        /// MailDataClassified.
        /// </summary>
        public readonly List<MailData> notSortedMailList = new List<MailData>();
        public readonly MailManagerSettings mailManagerSettings = new MailManagerSettings();
        public MailReceiverThread receiver;

        public ErrCodesConst status = ErrCodesConst.errOK;
        public bool isInitialMailLoading;
        public bool transactionFailed;
        public bool m_allMailListLoaded;
        public bool m_backgroundLoading;
        bool mailAddedToAreas;

        SynchronizationContext uiContext;
        int uiThreadId;

        /// <summary>
        /// Raised once the mail has been loaded and handed to the tasks.
        /// </summary>
        public event EventHandler AllMailListLoadedEvent;

        /// <summary>
        /// Becomes the static mailManager. With initialMailLoading the receiver makes the first
        /// download of mail at installation.
        /// </summary>
        public MailManager(bool initialMailLoading)
        {
            try
            {
                MailMgr = this;
                isInitialMailLoading = initialMailLoading;
                receiver = new MailReceiverThread(this);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MailManager", true);
            }
        }

        public MailDataList allMailList
        {
            get { return AllMailList; }
        }

        /// <summary>
        /// The same list as allMailList, for the loader, which fills it before IsAllMailListLoaded.
        /// </summary>
        public MailDataList AllMailListUnsafe
        {
            get { return AllMailList; }
        }

        public bool IsAllMailListLoaded
        {
            get { return m_allMailListLoaded && mailAddedToAreas; }
        }

        public AreasManager areasManager
        {
            get { return AreasManager.instance; }
        }

        void RememberUiThread()
        {
            if (uiContext == null && SynchronizationContext.Current != null)
            {
                uiContext = SynchronizationContext.Current;
                uiThreadId = Thread.CurrentThread.ManagedThreadId;
            }
        }

        void OnUiThread(Action action)
        {
            if (uiContext == null || Thread.CurrentThread.ManagedThreadId == uiThreadId)
            {
                action();
            }
            else
            {
                uiContext.Post(delegate
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(ex, "MailManager.OnUiThread", true);
                    }
                }, null);
            }
        }

        /// <summary>
        /// Loads the receive settings, the groups and the mails. In the background the call
        /// returns at once; the DB queue then loads the mail, hands it to the tasks (on this
        /// thread) and tells the main window.
        /// </summary>
        public void LoadAllData(bool background)
        {
            try
            {
                RememberUiThread();
                m_backgroundLoading = background;
                mailManagerSettings.Load();
                // The first use of the cache starts reading the mail list layouts in the background.
                MailListFormSettingsCache cache = MailListFormSettingsCache.Cache;
                if (background)
                {
                    DBQueryQueue.instance.EnqueueLoadTask(new DBLoadQueryItem { loadObject = this });
                }
                else
                {
                    DBQueryQueue.instance.EnqueLoadObject(this);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MailManager.LoadAllData", true);
            }
        }

        /// <summary>
        /// Called by MailManagerSQLiteCoder once the mail is read.
        /// </summary>
        public void OnMailLoaded()
        {
            OnUiThread(AddLoadedMailToAreas);
        }

        void AddLoadedMailToAreas()
        {
            try
            {
                AddToAreas(allGroupList.ToList(), allMailList.ToList(), true);
                areasManager.CalculateAllWeights();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AddLoadedMailToAreas", true);
            }
            mailAddedToAreas = true;
            if (m_allMailListLoaded)
            {
                AllMailListLoadedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Adds groups and mails to the lists of the tasks named by their areaGuid. Those of tasks
        /// that are not on the desk stay only in the manager's lists.
        /// </summary>
        void AddToAreas(List<MailGroupData> groups, List<MailData> mails, bool generateResetEvent)
        {
            Dictionary<AreaCtrl, List<MailGroupData>> groupsByArea = new Dictionary<AreaCtrl, List<MailGroupData>>();
            Dictionary<AreaCtrl, List<MailData>> mailsByArea = new Dictionary<AreaCtrl, List<MailData>>();
            foreach (MailGroupData group in groups)
            {
                AreaCtrl areaCtrl = areasManager.GetAreaCtrlByContentId(group.areaGuid, ObjectType.area);
                if (areaCtrl == null)
                    continue;
                if (!groupsByArea.ContainsKey(areaCtrl))
                    groupsByArea[areaCtrl] = new List<MailGroupData>();
                groupsByArea[areaCtrl].Add(group);
            }
            foreach (MailData mail in mails)
            {
                AreaCtrl areaCtrl = areasManager.GetAreaCtrlByContentId(mail.areaGuid, ObjectType.area);
                if (areaCtrl == null)
                    continue;
                if (!mailsByArea.ContainsKey(areaCtrl))
                    mailsByArea[areaCtrl] = new List<MailData>();
                mailsByArea[areaCtrl].Add(mail);
            }
            foreach (AreaCtrl areaCtrl in groupsByArea.Keys.Union(mailsByArea.Keys).ToList())
            {
                List<MailGroupData> areaGroups;
                List<MailData> areaMails;
                if (!groupsByArea.TryGetValue(areaCtrl, out areaGroups))
                    areaGroups = new List<MailGroupData>();
                if (!mailsByArea.TryGetValue(areaCtrl, out areaMails))
                    areaMails = new List<MailData>();
                areaCtrl.AddGroupedData(areaGroups, areaMails, generateResetEvent);
            }
        }

        public void StartReceiver()
        {
            try
            {
                RememberUiThread();
                receiver.StartReceive();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "StartReceiver", true);
            }
        }

        public void StopReceiver()
        {
            try
            {
                receiver.StopReceiving();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "StopReceiver", true);
            }
        }

        public void PauseReceiver()
        {
            receiver.PauseReceiver();
        }

        public void ContinueReceiver()
        {
            receiver.ContinueReceiver();
        }

        public void ForceMailReceiving()
        {
            receiver.ForceMailReceiving();
        }

        /// <summary>
        /// The loaded mail, recycled or not, with this Outlook EntryID; null when none.
        /// </summary>
        public MailData GetMailDataLoadedByEntryId(string entryId)
        {
            if (string.IsNullOrEmpty(entryId))
                return null;
            return allMailList.GetItemByEntryId(entryId) ?? recycledMailList.GetItemByEntryId(entryId);
        }

        /// <summary>
        /// The loaded mail, recycled or not, with this mailGuid; null when none.
        /// </summary>
        public MailData FindMailDataById(string mailGuid)
        {
            if (string.IsNullOrEmpty(mailGuid))
                return null;
            return allMailList.GetItemById(mailGuid) ?? recycledMailList.GetItemById(mailGuid);
        }

        /// <summary>
        /// Takes saved new groups and mails into the manager's lists and their tasks. New received
        /// (not sent) mails left in the inbox wait in notSortedMailList for classification.
        /// </summary>
        public void AddGroupedData(List<MailGroupData> groups, List<MailData> mails, bool isSentMail)
        {
            List<MailGroupData> groupsCopy = new List<MailGroupData>(groups ?? new List<MailGroupData>());
            List<MailData> mailsCopy = new List<MailData>(mails ?? new List<MailData>());
            // Classification needs the desk, so nothing waits for it during the first download.
            if (!isSentMail && !isInitialMailLoading)
            {
                lock (notSortedMailList)
                {
                    notSortedMailList.AddRange(mailsCopy.Where(t => t.areaGuid == "" && allMailList.GetItemById(t.mailGuid) == null && !notSortedMailList.Contains(t)).ToList());
                }
            }
            OnUiThread(delegate
            {
                List<MailGroupData> newGroups = groupsCopy.Where(t => allGroupList.GetItemById(t.mailGroupGuid) == null).ToList();
                List<MailData> newMails = mailsCopy.Where(t => allMailList.GetItemById(t.mailGuid) == null).ToList();
                allGroupList.AddRange(newGroups);
                allMailList.AddRange(newMails);
                foreach (MailData md in mailsCopy)
                {
                    AreaCtrl holder = areasManager.GetAreaCtrlByContentId(md.mailGuid, ObjectType.mail);
                    if (holder != null && holder.areaInfo.areaGuid != md.areaGuid)
                    {
                        holder.areaInfo.mailDataList.Remove(md);
                        holder.areaInfo.CalculateUnreadCount();
                    }
                }
                AddToAreas(groupsCopy, mailsCopy, false);
            });
        }

        /// <summary>
        /// Mails whose status, read state or task changed: each is moved to the list of its task
        /// if needed, and the counts of the tasks are brought up to date.
        /// </summary>
        public void UpdateData(List<MailData> updatedMails)
        {
            List<MailData> mailsCopy = new List<MailData>(updatedMails ?? new List<MailData>());
            OnUiThread(delegate
            {
                HashSet<AreaCtrl> touched = new HashSet<AreaCtrl>();
                foreach (MailData md in mailsCopy)
                {
                    AreaCtrl holder = areasManager.GetAreaCtrlByContentId(md.mailGuid, ObjectType.mail);
                    AreaCtrl target = areasManager.GetAreaCtrlByContentId(md.areaGuid, ObjectType.area);
                    if (holder != target)
                    {
                        if (holder != null)
                            holder.areaInfo.mailDataList.Remove(md);
                        if (target != null && !md.inRecycle)
                            target.areaInfo.mailDataList.Add(md);
                    }
                    if (holder != null)
                        touched.Add(holder);
                    if (target != null)
                        touched.Add(target);
                }
                foreach (AreaCtrl areaCtrl in touched)
                {
                    areaCtrl.areaInfo.CalculateUnreadCount();
                    areaCtrl.CalculateWeight();
                    areaCtrl.SynchronizeDataAndControl();
                    areaCtrl.OnMailsDataChangedEvent();
                }
            });
        }

        /// <summary>
        /// After a receive pass: the tasks that got new unread received mail count it as new.
        /// With needToSave the items were not saved yet and are queued here. Nothing is counted
        /// during the first download.
        /// </summary>
        public void ReceiveNewItemsHandler(List<MailGroupData> addedGroups, List<MailData> addedMails, List<MailData> updatedMails, bool needToSave)
        {
            try
            {
                if (needToSave)
                {
                    TransactionSaveItem tsi = new TransactionSaveItem();
                    tsi.itemsToSave.AddRange(addedGroups ?? new List<MailGroupData>());
                    tsi.itemsToSave.AddRange(addedMails ?? new List<MailData>());
                    tsi.itemsToSave.AddRange(updatedMails ?? new List<MailData>());
                    DBQueryQueue.instance.EnqueueSaveTask(tsi);
                }
                if (isInitialMailLoading || addedMails == null)
                    return;
                Dictionary<string, int> newByArea = new Dictionary<string, int>();
                foreach (MailData md in addedMails)
                {
                    if (md == null || !md.IsUnread || md.MailType == MailSendReceiveType.Sended)
                        continue;
                    newByArea[md.areaGuid] = (newByArea.ContainsKey(md.areaGuid) ? newByArea[md.areaGuid] : 0) + 1;
                }
                OnUiThread(delegate
                {
                    foreach (KeyValuePair<string, int> pair in newByArea)
                    {
                        AreaCtrl areaCtrl = areasManager.GetAreaCtrlByContentId(pair.Key, ObjectType.area);
                        if (areaCtrl != null)
                            areaCtrl.IncNewMessageCount(pair.Value);
                    }
                });
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ReceiveNewItemsHandler", true);
            }
        }

        /// <summary>
        /// Runs on the UI thread for a mail of notSortedMailList: it leaves that list, and goes to
        /// the task of its conversation when that group has been put in a task meanwhile.
        /// </summary>
        public void MailDataClassified(MailData mailData)
        {
            try
            {
                lock (notSortedMailList)
                {
                    notSortedMailList.Remove(mailData);
                }
                if (mailData.areaGuid != "" || mailData.inRecycle)
                    return;
                MailGroupData group = allGroupList.GetItemById(mailData.groupGuid);
                if (group == null || group.areaGuid == "")
                    return;
                AreaCtrl areaCtrl = areasManager.GetAreaCtrlByContentId(group.areaGuid, ObjectType.area);
                if (areaCtrl == null)
                    return;
                AreaCtrl notSorted = areasManager.notSortedMailAreaCtrl;
                if (notSorted != null)
                {
                    notSorted.areaInfo.mailDataList.Remove(mailData);
                    notSorted.areaInfo.CalculateUnreadCount();
                    notSorted.CalculateWeight();
                    notSorted.SynchronizeDataAndControl();
                }
                areaCtrl.AddAndClassifyMail(mailData);
                areaCtrl.SynchronizeDataAndControl();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MailDataClassified", true);
            }
        }

        /// <summary>
        /// Collects the mails and, for each, its conversation: the group (from allGroupList, or
        /// addedGroupList while receiving) and the other mails of that group. A mail whose group
        /// is unknown gets a new group of its own subject.
        /// </summary>
        public void CollectMailForRestore(List<MailData> mailList, List<object> objectListToCancel, List<MailData> mailsToAdd, List<MailGroupData> groupsToAdd, List<MailGroupData> addedGroupList, List<MailData> addedMailList)
        {
            try
            {
                foreach (MailData md in mailList)
                {
                    if (md == null)
                        continue;
                    if (!mailsToAdd.Contains(md))
                        mailsToAdd.Add(md);
                    MailGroupData group = allGroupList.GetItemById(md.groupGuid);
                    if (group == null && addedGroupList != null)
                        group = addedGroupList.FirstOrDefault(t => t.mailGroupGuid == md.groupGuid);
                    if (group == null)
                    {
                        group = new MailGroupData();
                        group.subject = MailSubjectParser.CapitalizeFirst(MailSubjectParser.Parse(md.parsedSubject));
                        group.areaGuid = md.areaGuid;
                        md.groupGuid = group.mailGroupGuid;
                        md.Changed = true;
                    }
                    if (groupsToAdd.Contains(group))
                        continue;
                    groupsToAdd.Add(group);
                    IEnumerable<MailData> related = allMailList.Where(t => t.groupGuid == group.mailGroupGuid);
                    if (addedMailList != null)
                        related = related.Concat(addedMailList.Where(t => t.groupGuid == group.mailGroupGuid));
                    foreach (MailData relatedMail in related.ToList())
                    {
                        if (!mailsToAdd.Contains(relatedMail))
                            mailsToAdd.Add(relatedMail);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "CollectMailForRestore", true);
            }
        }

        /// <summary>
        /// Takes the mails and groups that belong to another task than areaGuid out of that task's
        /// lists.
        /// </summary>
        public void RemoveMailAndGroupsFromAreaIfNeeded(List<MailData> mails, List<MailGroupData> groups, string areaGuid)
        {
            List<MailData> mailsCopy = mails.Where(t => t.areaGuid != areaGuid).ToList();
            List<MailGroupData> groupsCopy = groups.Where(t => t.areaGuid != areaGuid).ToList();
            OnUiThread(delegate
            {
                HashSet<AreaCtrl> touched = new HashSet<AreaCtrl>();
                foreach (MailData md in mailsCopy)
                {
                    AreaCtrl holder = areasManager.GetAreaCtrlByContentId(md.mailGuid, ObjectType.mail);
                    if (holder != null && holder.areaInfo.areaGuid != areaGuid)
                    {
                        holder.areaInfo.mailDataList.Remove(md);
                        touched.Add(holder);
                    }
                }
                foreach (MailGroupData group in groupsCopy)
                {
                    AreaCtrl holder = areasManager.GetAreaCtrlByContentId(group.mailGroupGuid, ObjectType.mailGroup);
                    if (holder != null && holder.areaInfo.areaGuid != areaGuid)
                    {
                        holder.areaInfo.mailGroups.Remove(group);
                        touched.Add(holder);
                    }
                }
                foreach (AreaCtrl areaCtrl in touched)
                {
                    areaCtrl.areaInfo.CalculateUnreadCount();
                    areaCtrl.CalculateWeight();
                    areaCtrl.SynchronizeDataAndControl();
                }
            });
        }

        /// <summary>
        /// Gives the mails and groups of another task the task areaGuid. Each changed one is
        /// listed in mailsToMove or groupsToMove and, with a tsi, queued in it for saving.
        /// </summary>
        public void SetNewAreaGuidToMailAndGroupsIfNeeded(List<MailData> mails, List<MailGroupData> groups, string areaGuid, List<MailData> mailsToMove, List<MailGroupData> groupsToMove, TransactionSaveItem tsi)
        {
            try
            {
                foreach (MailData md in mails)
                {
                    if (md.areaGuid == areaGuid)
                        continue;
                    md.areaGuid = areaGuid;
                    md.Changed = true;
                    if (!mailsToMove.Contains(md))
                        mailsToMove.Add(md);
                    if (tsi != null && !tsi.itemsToSave.Contains(md))
                        tsi.itemsToSave.Add(md);
                }
                foreach (MailGroupData group in groups)
                {
                    if (group.areaGuid == areaGuid)
                        continue;
                    group.areaGuid = areaGuid;
                    if (!groupsToMove.Contains(group))
                        groupsToMove.Add(group);
                    if (tsi != null && !tsi.itemsToSave.Contains(group))
                        tsi.itemsToSave.Add(group);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SetNewAreaGuidToMailAndGroupsIfNeeded", true);
            }
        }

        /// <summary>
        /// Puts restored or moved mails and groups into the manager's lists and into the task
        /// areaGuid; new groups and changed mails not yet in the tsi are queued in it.
        /// </summary>
        public void AddMailAndGroupsToAreaIfNeeded(List<MailData> mails, List<MailGroupData> groups, string areaGuid, List<MailData> mailsToMove, List<MailGroupData> groupsToMove, TransactionSaveItem tsi)
        {
            try
            {
                List<MailData> allMails = mails.Union(mailsToMove).ToList();
                List<MailGroupData> allGroups = groups.Union(groupsToMove).ToList();
                foreach (MailGroupData group in allGroups)
                {
                    if (allGroupList.GetItemById(group.mailGroupGuid) == null && tsi != null && !tsi.itemsToSave.Contains(group))
                        tsi.itemsToSave.Add(group);
                }
                foreach (MailData md in allMails)
                {
                    if (md.Changed && tsi != null && !tsi.itemsToSave.Contains(md))
                        tsi.itemsToSave.Add(md);
                }
                OnUiThread(delegate
                {
                    allGroupList.AddRange(allGroups.Where(t => allGroupList.GetItemById(t.mailGroupGuid) == null).ToList());
                    foreach (MailData md in allMails)
                    {
                        recycledMailList.Remove(md);
                        if (allMailList.GetItemById(md.mailGuid) == null)
                            allMailList.Add(md);
                    }
                    AreaCtrl areaCtrl = areasManager.GetAreaCtrlByContentId(areaGuid, ObjectType.area);
                    if (areaCtrl != null)
                    {
                        areaCtrl.AddGroupedData(allGroups.Where(t => areaCtrl.areaInfo.mailGroups.GetItemById(t.mailGroupGuid) == null).ToList(),
                            allMails.Where(t => areaCtrl.areaInfo.mailDataList.GetItemById(t.mailGuid) == null).ToList());
                        areaCtrl.SynchronizeDataAndControl();
                    }
                });
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AddMailAndGroupsToAreaIfNeeded", true);
            }
        }
    }
}
