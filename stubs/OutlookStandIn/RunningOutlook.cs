// Stands in for Outlook itself, the host program that can't run here: one in-memory "running
// Outlook" per machine with a mailbox (a store whose default folders hold items, items found by
// EntryID, named properties), started by `new ApplicationClass()` and ended by Quit.
// Tests deliver mail with RunningOutlook.Current.Inbox.Put(new StandInMail { ... }), read the
// folders' Items, and call RunningOutlook.Reset() for a fresh, not yet running Outlook.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    public sealed class RunningOutlook
    {
        // One lock for the whole stand-in: Outlook is called from timer, pool and UI threads.
        internal static readonly object Gate = new object();
        private static RunningOutlook current = new RunningOutlook();

        public static RunningOutlook Current
        {
            get { lock (Gate) return current; }
        }

        /// <summary>Quits the running Outlook and puts a fresh mailbox in its place.</summary>
        public static void Reset()
        {
            RunningOutlook old;
            lock (Gate)
            {
                old = current;
                current = new RunningOutlook();
            }
            old.Quit();
        }

        internal const string PS_INTERNET_HEADERS = "{00020386-0000-0000-C000-000000000046}";

        private int generation;
        private int namedPropertyCount;
        private readonly Dictionary<string, int> namedPropertyIds = new Dictionary<string, int>();
        private readonly Dictionary<string, StandInItem> itemsById = new Dictionary<string, StandInItem>();
        private readonly List<StandInInspector> inspectors = new List<StandInInspector>();
        private ApplicationEvents_11_AdvancedSearchCompleteEventHandler advancedSearchComplete;
        private ApplicationEvents_11_ItemSendEventHandler itemSend;

        private RunningOutlook()
        {
            StoreID = NewId();
            Store = new StandInStore(this);
            Root = new StandInFolder(this, null, "Mailbox - Me");
            DeletedItems = Root.AddFolder("Deleted Items");
            Inbox = Root.AddFolder("Inbox");
            Outbox = Root.AddFolder("Outbox");
            SentMail = Root.AddFolder("Sent Items");
            Calendar = Root.AddFolder("Calendar");
            Drafts = Root.AddFolder("Drafts");
            SyncIssues = Root.AddFolder("Sync Issues");
        }

        /// <summary>False: creating an Application fails as on a machine without Outlook.</summary>
        public bool Installed { get; set; } = true;
        public bool IsRunning { get; private set; }
        public string Version { get; set; } = "16.0.0.0";
        public string CurrentUserName { get; set; } = "Me";
        public string CurrentUserAddress { get; set; } = "me@example.com";
        public int AccountCount { get; set; } = 1;

        public StandInFolder Root { get; }
        public StandInFolder Inbox { get; }
        public StandInFolder SentMail { get; }
        public StandInFolder DeletedItems { get; }
        public StandInFolder Drafts { get; }
        public StandInFolder Outbox { get; }
        public StandInFolder Calendar { get; }
        public StandInFolder SyncIssues { get; }

        /// <summary>Inspectors obtained and not closed yet.</summary>
        public IReadOnlyList<StandInInspector> Inspectors
        {
            get { lock (Gate) return inspectors.ToList(); }
        }

        internal string StoreID { get; }
        internal StandInStore Store { get; }

        internal static string NewId()
        {
            return "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        internal static COMException Error(string message, uint hresult)
        {
            return new COMException(message, unchecked((int)hresult));
        }

        // ---- the process ----

        /// <summary>Starts Outlook if it isn't running; returns the run an Application belongs to.</summary>
        internal int Start()
        {
            lock (Gate)
            {
                if (!Installed)
                {
                    throw Error("Class not registered", 0x80040154);
                }
                if (!IsRunning)
                {
                    IsRunning = true;
                    generation++;
                }
                return generation;
            }
        }

        internal void Check(int run)
        {
            lock (Gate)
            {
                if (!IsRunning || run != generation)
                {
                    throw Error("The RPC server is unavailable.", 0x800706BA);
                }
            }
        }

        internal void Quit()
        {
            List<StandInInspector> open;
            lock (Gate)
            {
                IsRunning = false;
                advancedSearchComplete = null;
                itemSend = null;
                open = inspectors.ToList();
            }
            foreach (var inspector in open)
            {
                ((_Inspector)inspector).Close(OlInspectorClose.olDiscard);
            }
        }

        internal void AddSearchHandler(ApplicationEvents_11_AdvancedSearchCompleteEventHandler handler)
        {
            lock (Gate) advancedSearchComplete += handler;
        }

        internal void RemoveSearchHandler(ApplicationEvents_11_AdvancedSearchCompleteEventHandler handler)
        {
            lock (Gate) advancedSearchComplete -= handler;
        }

        internal void AddItemSendHandler(ApplicationEvents_11_ItemSendEventHandler handler)
        {
            lock (Gate) itemSend += handler;
        }

        internal void RemoveItemSendHandler(ApplicationEvents_11_ItemSendEventHandler handler)
        {
            lock (Gate) itemSend -= handler;
        }

        internal bool RaiseItemSend(object item)
        {
            ApplicationEvents_11_ItemSendEventHandler handlers;
            lock (Gate)
            {
                if (!IsRunning)
                {
                    throw Error("The RPC server is unavailable.", 0x800706BA);
                }
                handlers = itemSend;
            }
            bool cancel = false;
            handlers?.Invoke(item, ref cancel);
            return !cancel;
        }

        internal void InspectorOpened(StandInInspector inspector)
        {
            lock (Gate) inspectors.Add(inspector);
        }

        internal void InspectorClosed(StandInInspector inspector)
        {
            lock (Gate) inspectors.Remove(inspector);
        }

        // ---- the store ----

        internal StandInFolder DefaultFolder(OlDefaultFolders folderType)
        {
            // Any other folder type, such as a contacts or tasks number cast to the enum, throws
            // not-found here, whereas Outlook returns that folder.
            switch (folderType)
            {
                case OlDefaultFolders.olFolderDeletedItems: return DeletedItems;
                case OlDefaultFolders.olFolderOutbox: return Outbox;
                case OlDefaultFolders.olFolderSentMail: return SentMail;
                case OlDefaultFolders.olFolderInbox: return Inbox;
                case OlDefaultFolders.olFolderCalendar: return Calendar;
                case OlDefaultFolders.olFolderDrafts: return Drafts;
                case OlDefaultFolders.olFolderSyncIssues: return SyncIssues;
            }
            throw Error("The attempted operation failed. An object could not be found.", 0x8004010F);
        }

        internal void Register(StandInItem item)
        {
            item.EntryID = NewId();
            itemsById.Add(item.EntryID, item);
        }

        internal void Unregister(StandInItem item)
        {
            itemsById.Remove(item.EntryID);
        }

        internal StandInItem FindItem(string entryId)
        {
            lock (Gate)
            {
                StandInItem item;
                if (entryId != null && itemsById.TryGetValue(entryId, out item))
                {
                    return item;
                }
            }
            throw Error("The attempted operation failed. An object could not be found.", 0x8004010F);
        }

        /// <summary>Named property ids are given out per store, from 0x8000 up, the type word left 0.</summary>
        internal int NamedPropertyTag(string guid, string name)
        {
            string key = guid.ToUpperInvariant() + "/" +
                (string.Equals(guid, PS_INTERNET_HEADERS, StringComparison.OrdinalIgnoreCase) ? name.ToLowerInvariant() : name);
            lock (Gate)
            {
                int id;
                if (!namedPropertyIds.TryGetValue(key, out id))
                {
                    id = 0x8000 + namedPropertyCount++;
                    namedPropertyIds.Add(key, id);
                }
                return id << 16;
            }
        }

        internal StandInFolder FindFolder(string path)
        {
            var stack = new Stack<StandInFolder>();
            stack.Push(Root);
            while (stack.Count > 0)
            {
                var folder = stack.Pop();
                if (string.Equals(folder.FolderPath, path, StringComparison.OrdinalIgnoreCase))
                {
                    return folder;
                }
                foreach (var sub in folder.SubFolders)
                {
                    stack.Push(sub);
                }
            }
            return null;
        }

        // ---- AdvancedSearch ----

        private static readonly Regex ScopePath = new Regex(@"'((?:[^']|'')*)'");
        private static readonly Regex FilterTerm = new Regex(
            @"^\(?\s*""?urn:schemas:httpmail:datereceived""?\s*(>=|<=|<>|=|>|<)\s*'([^']*)'\s*\)?$",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// Checks the scope and the DASL filter at once, then searches and raises
        /// AdvancedSearchComplete on a pool thread, as Outlook completes a search later.
        /// </summary>
        internal Search StartSearch(int run, string scope, string filter, bool searchSubFolders, string tag)
        {
            var folders = new List<StandInFolder>();
            foreach (Match m in ScopePath.Matches(scope ?? ""))
            {
                var folder = FindFolder(m.Groups[1].Value.Replace("''", "'"));
                if (folder == null)
                {
                    throw Error("The operation failed.", 0x80004005);
                }
                folders.Add(folder);
            }
            if (folders.Count == 0)
            {
                throw Error("The operation failed.", 0x80004005);
            }

            // Only urn:schemas:httpmail:datereceived compared with a quoted date, with terms
            // joined by "and", is understood. Any other DASL property, "or" or "not" throws here,
            // though Outlook accepts them.
            var conditions = new List<Func<DateTime, bool>>();
            if (!string.IsNullOrWhiteSpace(filter))
            {
                foreach (string term in Regex.Split(filter.Trim(), @"\s+and\s+", RegexOptions.IgnoreCase))
                {
                    var m = FilterTerm.Match(term.Trim());
                    DateTime bound;
                    if (!m.Success || !DateTime.TryParse(m.Groups[2].Value, out bound))
                    {
                        throw Error("The operation failed.", 0x80004005);
                    }
                    conditions.Add(Compare(m.Groups[1].Value, bound));
                }
            }

            var search = new StandInSearch(tag);
            ThreadPool.QueueUserWorkItem(_ => CompleteSearch(run, search, folders, searchSubFolders, conditions));
            return search;
        }

        private static Func<DateTime, bool> Compare(string op, DateTime bound)
        {
            switch (op)
            {
                case ">=": return t => t >= bound;
                case "<=": return t => t <= bound;
                case ">": return t => t > bound;
                case "<": return t => t < bound;
                case "=": return t => t == bound;
                default: return t => t != bound;
            }
        }

        private void CompleteSearch(int run, StandInSearch search, List<StandInFolder> folders, bool searchSubFolders,
            List<Func<DateTime, bool>> conditions)
        {
            ApplicationEvents_11_AdvancedSearchCompleteEventHandler handlers;
            lock (Gate)
            {
                if (!IsRunning || run != generation)
                {
                    return;
                }
                var searched = new List<StandInFolder>();
                foreach (var folder in folders)
                {
                    AddFolder(searched, folder, searchSubFolders);
                }
                search.Found.AddRange(searched.SelectMany(f => f.ItemList)
                    .Where(item => conditions.All(c => c(item.DateReceived))));
                handlers = advancedSearchComplete;
            }
            if (handlers == null)
            {
                return;
            }
            // A sink that throws doesn't stop Outlook or the other sinks.
            foreach (ApplicationEvents_11_AdvancedSearchCompleteEventHandler handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(search);
                }
                catch (System.Exception)
                {
                }
            }
        }

        private static void AddFolder(List<StandInFolder> searched, StandInFolder folder, bool withSubFolders)
        {
            if (!searched.Contains(folder))
            {
                searched.Add(folder);
            }
            if (withSubFolders)
            {
                foreach (var sub in folder.SubFolders)
                {
                    AddFolder(searched, sub, true);
                }
            }
        }
    }
}
