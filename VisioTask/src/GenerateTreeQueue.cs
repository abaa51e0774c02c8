using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Helpers;

namespace VisioTask
{
    public delegate void MailTreeGeneratedCallback(GenerateTreeItem generatedItem);
    public delegate void ActiveItemChangedCallback(TreeViewItem activeItem);

    /// <summary>
    /// How MailListForm listens to the mail collections: one task, all tasks, or none while closing.
    /// </summary>
    public enum SetupCollectionChangedMode
    {
        oneTask,
        allMail,
        formClosing
    }

    /// <summary>
    /// One request to build the nodes of the tree mail list: the mails and groups of one task, or,
    /// when areas is given, one node per task holding that task's mails. TreeNodes holds the result
    /// when the callback runs.
    /// </summary>
    public class GenerateTreeItem
    {
        public List<AreaCtrl> areas;
        public AreaCtrl areaCtrl;
        public IList<MailGroupData> mailGroups;
        public IList<MailData> mails;
        public MailTreeGeneratedCallback callback;
        public bool showAll;
        public bool sortAddress;
        public bool areaNodes;
        /// <summary>
        /// Read only when forceSetAreaExpanded is true; otherwise the task node keeps its default
        /// isExpanded. Neither flag is set by the constructor.
        /// </summary>
        public bool forceAreaExpandedFlag;
        public bool forceSetAreaExpanded;
        /// <summary>
        /// Generate only appends to TreeNodes, so an item must not be enqueued a second time.
        /// </summary>
        public SortableObservableCollection<TreeViewMailNode> TreeNodes = new SortableObservableCollection<TreeViewMailNode>();

        public GenerateTreeItem(List<AreaCtrl> _areas, AreaCtrl _areaCtrl, IList<MailGroupData> _mailGroups, IList<MailData> _mails,
            MailTreeGeneratedCallback _callback, bool _showAll, bool _sortAddress, bool _areaNodes)
        {
            areas = _areas;
            areaCtrl = _areaCtrl;
            mailGroups = _mailGroups;
            mails = _mails;
            callback = _callback;
            showAll = _showAll;
            sortAddress = _sortAddress;
            areaNodes = _areaNodes;
        }
    }

    /// <summary>
    /// Builds the tree mail list's nodes on a worker thread. Only the newest request waiting is
    /// built; its callback runs on the worker thread.
    /// </summary>
    public class GenerateTreeQueue : IDisposable
    {
        private object locker = new object();
        private List<GenerateTreeItem> queueItems = new List<GenerateTreeItem>();
        private bool stopped;
        private Thread worker;

        public GenerateTreeQueue()
        {
            // Started here so that requests can be queued as soon as the queue exists. As a
            // background thread, it does not keep the process alive.
            worker = new Thread(Consume);
            worker.IsBackground = true;
            worker.Start();
        }

        public void EnqueueGenerateTree(GenerateTreeItem item)
        {
            lock (locker)
            {
                // After Dispose, new requests are dropped and their callbacks never run.
                if (stopped) return;
                queueItems.Add(item);
                Monitor.PulseAll(locker);
            }
        }

        public void Dispose()
        {
            lock (locker)
            {
                stopped = true;
                // Waiting requests are discarded. A request already being built still finishes,
                // and its callback still runs.
                queueItems.Clear();
                Monitor.PulseAll(locker);
            }
        }

        private void Consume()
        {
            while (true)
            {
                GenerateTreeItem item;
                lock (locker)
                {
                    while (queueItems.Count == 0 && !stopped) Monitor.Wait(locker);
                    if (stopped) return;
                    // Only the newest request is built; older ones are dropped without their
                    // callbacks. Example: if A, B and C are queued while a build runs, only C is
                    // built next.
                    item = queueItems[queueItems.Count - 1];
                    queueItems.Clear();
                }
                // A failing build or callback is only logged, so the worker keeps serving later
                // requests.
                try
                {
                    Generate(item);
                    if (item.callback != null)
                    {
                        item.callback(item);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteError("GenerateTreeQueue.Consume :: " + ex, true);
                }
            }
        }

        private static void Generate(GenerateTreeItem item)
        {
            // With areas, mails and mailGroups are shared by all tasks, and GenerateNodes filters
            // them by areaGuid. areaCtrl is then not read.
            if (item.areas != null)
            {
                foreach (AreaCtrl area in item.areas)
                {
                    if (area == null) continue;
                    TreeViewMailNode areaNode = GenerateNodeForArea(area, item);
                    if (areaNode != null)
                    {
                        item.TreeNodes.Add(areaNode);
                    }
                }
            }
            else
            {
                // Here areaCtrl must be set, because GenerateNodes reads areaCtrl.areaInfo.
                GenerateNodes(item.TreeNodes, null, item.mailGroups, item.mails, item.showAll, item.sortAddress, item.areaCtrl);
            }
        }

        /// <summary>
        /// A task node with the task's mails and groups as its items.
        /// </summary>
        public static TreeViewMailNode GenerateNodeForArea(AreaCtrl areaCtrl, GenerateTreeItem item)
        {
            try
            {
                TreeViewMailNode areaNode = new TreeViewMailNode();
                areaNode.data = areaCtrl;
                areaNode.isArea = true;
                areaNode.areaGuid = areaCtrl.areaInfo.areaGuid;
                areaNode.subject = areaCtrl.areaInfo.task;
                areaNode.decoratedHeader = areaCtrl.areaInfo.task;
                if (item.forceSetAreaExpanded)
                {
                    areaNode.isExpanded = item.forceAreaExpandedFlag;
                }
                // The task node is passed as parent, so its child nodes point back to it.
                GenerateNodes(areaNode.items, areaNode, item.mailGroups, item.mails, item.showAll, item.sortAddress, areaCtrl);
                // Runs only after all child nodes are in areaNode.items.
                areaNode.CalculateUnreadStatus();
                return areaNode;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GenerateNodeForArea", true);
            }
            return null;
        }

        /// <summary>
        /// The task's mails without a group and its groups. Sorted by sender, every mail is a node
        /// of its own.
        /// </summary>
        private static void GenerateNodes(SortableObservableCollection<TreeViewMailNode> collection, TreeViewMailNode parentNode,
            IList<MailGroupData> mailGroups, IList<MailData> mails, bool showAll, bool sortAddress, AreaCtrl areaCtrl)
        {
            // Mails and groups of other tasks are skipped by comparing areaGuid.
            string areaGuid = areaCtrl.areaInfo.areaGuid;
            Dictionary<string, List<MailData>> groupMails = new Dictionary<string, List<MailData>>();
            foreach (MailData md in mails)
            {
                if (md.areaGuid != areaGuid) continue;
                // With sortAddress, mails are not grouped. Every mail becomes a node here, and the
                // group pass below is skipped.
                if (string.IsNullOrEmpty(md.groupGuid) || sortAddress)
                {
                    TreeViewMailNode node = GenerateNodeForMailData(md, showAll, areaCtrl);
                    if (node != null)
                    {
                        node.parentNode = parentNode;
                        collection.Add(node);
                    }
                    continue;
                }
                List<MailData> list;
                if (!groupMails.TryGetValue(md.groupGuid, out list))
                {
                    list = new List<MailData>();
                    groupMails.Add(md.groupGuid, list);
                }
                list.Add(md);
            }
            if (sortAddress) return;

            // Ungrouped mails come first, then groups in mailGroups order. A group with no
            // collected mails is skipped. A grouped mail whose group is not in mailGroups gets no
            // node.
            foreach (MailGroupData mgd in mailGroups)
            {
                List<MailData> list;
                if (mgd.areaGuid != areaGuid || !groupMails.TryGetValue(mgd.mailGroupGuid, out list)) continue;
                TreeViewMailNode node = GenerateNodeForMailGroup(collection, mgd, list, showAll, areaCtrl);
                if (node != null)
                {
                    node.parentNode = parentNode;
                    collection.Add(node);
                }
            }
        }

        /// <summary>
        /// The node of one mail, or null for a mail in the recycle bin and, unless all mails are
        /// shown, for a read mail.
        /// </summary>
        public static TreeViewMailNode GenerateNodeForMailData(MailData md, bool showAll, AreaCtrl areaCtrl)
        {
            try
            {
                if (md == null || md.inRecycle) return null;
                // forceShowInMailList keeps a read mail in the list even when showAll is false.
                if (!showAll && !md.IsUnread && !md.forceShowInMailList) return null;

                TreeViewMailNode node = new TreeViewMailNode();
                node.data = md;
                node.areaGuid = md.areaGuid;
                // The sender's address stands in when the name is null or empty.
                node.from = string.IsNullOrEmpty(md.senderName) ? md.senderAddress : md.senderName;
                node.subject = md.subject;
                node.decoratedHeader = md.decoratedHeader;
                // sortAddress is never null, even when the mail has no address.
                node.sortAddress = md.senderAddress ?? "";
                node.unread = md.IsUnread;
                node.mailStatus = (int)md.mailStatus;
                node.mailTrackingStatus = (int)md.mailTrackingStatus;
                node.receivedTime = md.receivedTimeLocal;
                node.levelMargin = new Thickness(17, 0, 0, 0);
                return node;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GenerateNodeForMailData", true);
            }
            return null;
        }

        /// <summary>
        /// The node of a group with its shown mails as items, newest first in the header. A group
        /// that shows one mail gives that mail's node; one that shows none, or one already in the
        /// collection, gives null.
        /// </summary>
        public static TreeViewMailNode GenerateNodeForMailGroup(IList<TreeViewMailNode> collection, MailGroupData mgd, IList<MailData> mails, bool showAll, AreaCtrl areaCtrl)
        {
            try
            {
                // Compared by reference against mgd, with a linear scan over the collection.
                foreach (TreeViewMailNode existing in collection)
                {
                    if (existing.data == mgd) return null;
                }

                List<TreeViewMailNode> mailNodes = new List<TreeViewMailNode>();
                foreach (MailData md in mails)
                {
                    if (md.groupGuid != mgd.mailGroupGuid) continue;
                    TreeViewMailNode mailNode = GenerateNodeForMailData(md, showAll, areaCtrl);
                    if (mailNode != null) mailNodes.Add(mailNode);
                }
                if (mailNodes.Count == 0) return null;
                // A single shown mail is returned without a group node. The caller then sets its
                // parentNode.
                if (mailNodes.Count == 1) return mailNodes[0];

                // Ascending receivedTime, so the last node is the newest, and the group header
                // copies from it.
                mailNodes.Sort((x, y) => x.receivedTime.CompareTo(y.receivedTime));
                TreeViewMailNode last = mailNodes[mailNodes.Count - 1];

                TreeViewMailNode groupNode = new TreeViewMailNode();
                groupNode.data = mgd;
                groupNode.isGroup = true;
                groupNode.areaGuid = mgd.areaGuid;
                groupNode.from = last.from;
                groupNode.subject = mgd.subject;
                groupNode.decoratedHeader = last.decoratedHeader;
                groupNode.sortAddress = last.sortAddress;
                groupNode.mailStatus = last.mailStatus;
                groupNode.mailTrackingStatus = last.mailTrackingStatus;
                groupNode.receivedTime = last.receivedTime;
                groupNode.isExpanded = mgd.isExpanded;
                for (int i = 0; i < mailNodes.Count; i++)
                {
                    TreeViewMailNode mailNode = mailNodes[i];
                    mailNode.isGroupedData = true;
                    mailNode.parentNode = groupNode;
                    mailNode.groupOrder = i;
                    // The oldest mail is indented most. Example with 3 mails: levelMargin left is
                    // 27, 22, 17 and imagesMargin left is 10, 5, 0 for i = 0, 1, 2.
                    mailNode.levelMargin = new Thickness(5 * (mailNodes.Count - i - 1) + 17, 0, 0, 0);
                    mailNode.imagesMargin = new Thickness(5 * (mailNodes.Count - i - 1), 0, 0, 0);
                    groupNode.items.Add(mailNode);
                }
                groupNode.CalculateUnreadStatus();
                return groupNode;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GenerateNodeForMailGroup", true);
            }
            return null;
        }
    }
}
