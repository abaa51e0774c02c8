// Stands in for Outlook's session objects (Application, NameSpace, Store, Folder, Search,
// Results) on the in-memory running Outlook of OutlookStandIn.RunningOutlook. An Application
// belongs to the run of Outlook it was created in: after Quit or Reset its calls fail with
// RPC_S_SERVER_UNAVAILABLE, as a COM proxy of an ended Outlook does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using OutlookStandIn;

namespace Microsoft.Office.Interop.Outlook
{
    public class ApplicationClass : Application
    {
        private readonly RunningOutlook outlook;
        private readonly int run;
        private readonly StandInNameSpace session;

        /// <summary>Connects to the running Outlook, starting it first if needed.</summary>
        public ApplicationClass()
        {
            outlook = RunningOutlook.Current;
            run = outlook.Start();
            session = new StandInNameSpace(this, outlook);
        }

        internal void Check()
        {
            outlook.Check(run);
        }

        public string Name
        {
            get { Check(); return "Outlook"; }
        }

        public string Version
        {
            get { Check(); return outlook.Version; }
        }

        public NameSpace Session
        {
            get { Check(); return session; }
        }

        public NameSpace GetNamespace(string Type)
        {
            Check();
            if (!string.Equals(Type, "MAPI", StringComparison.OrdinalIgnoreCase))
            {
                throw RunningOutlook.Error("The operation failed.", 0x80004005);
            }
            return session;
        }

        /// <summary>
        /// ItemType is ignored and a mail item is always created, unlike Outlook, which creates an
        /// item of the requested type.
        /// </summary>
        public object CreateItem(OlItemType ItemType)
        {
            Check();
            return StandInMail.Create(outlook);
        }

        public object CreateObject(string ObjectName)
        {
            Check();
            switch (ObjectName)
            {
                case "Redemption.SafeMailItem": return new SafeMailObject(outlook);
                case "Redemption.SafeMeetingItem": return new SafeMeetingObject(outlook);
                case "Redemption.SafeReportItem": return new SafeReportObject(outlook);
                case "Redemption.SafeCurrentUser": return new SafeCurrentUserObject(outlook);
            }
            throw RunningOutlook.Error("Invalid class string", 0x800401F3);
        }

        public Search AdvancedSearch(string Scope, object Filter = null, object SearchSubFolders = null, object Tag = null)
        {
            Check();
            // SearchSubFolders counts only as a boxed bool, so any other value searches the scope
            // folder alone.
            return outlook.StartSearch(run, Scope, Filter as string, SearchSubFolders is bool && (bool)SearchSubFolders, Tag as string);
        }

        public void Quit()
        {
            Check();
            outlook.Quit();
        }

        public event ApplicationEvents_11_AdvancedSearchCompleteEventHandler AdvancedSearchComplete
        {
            add { Check(); outlook.AddSearchHandler(value); }
            remove { Check(); outlook.RemoveSearchHandler(value); }
        }

        public event ApplicationEvents_11_ItemSendEventHandler ItemSend
        {
            add { Check(); outlook.AddItemSendHandler(value); }
            remove { Check(); outlook.RemoveItemSendHandler(value); }
        }
    }
}

namespace OutlookStandIn
{
    internal sealed class StandInNameSpace : NameSpace
    {
        private readonly ApplicationClass application;
        private readonly RunningOutlook outlook;

        public StandInNameSpace(ApplicationClass application, RunningOutlook outlook)
        {
            this.application = application;
            this.outlook = outlook;
        }

        public NameSpace Session
        {
            get { application.Check(); return this; }
        }

        public Recipient CurrentUser
        {
            get { application.Check(); return new StandInRecipient(outlook.CurrentUserName, outlook.CurrentUserAddress); }
        }

        public Accounts Accounts
        {
            get { application.Check(); return new StandInAccounts(outlook.AccountCount); }
        }

        public Store DefaultStore
        {
            get { application.Check(); return outlook.Store; }
        }

        public Folder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            application.Check();
            return outlook.DefaultFolder(FolderType);
        }

        /// <summary>
        /// EntryIDStore is ignored, since this stub has one store; Outlook uses it to choose the
        /// store the item is opened from.
        /// </summary>
        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            application.Check();
            return outlook.FindItem(EntryIDItem);
        }

        public Store GetStoreFromID(string ID)
        {
            application.Check();
            if (ID != outlook.StoreID)
            {
                throw RunningOutlook.Error("The attempted operation failed. An object could not be found.", 0x8004010F);
            }
            return outlook.Store;
        }

        /// <summary>
        /// Logoff only checks the run and keeps the session usable, unlike Outlook, which ends the
        /// MAPI logon.
        /// </summary>
        public void Logoff()
        {
            application.Check();
        }
    }

    internal sealed class StandInAccounts : Accounts
    {
        public StandInAccounts(int count)
        {
            Count = count;
        }

        public int Count { get; }
    }

    internal sealed class StandInStore : Store
    {
        private readonly RunningOutlook outlook;

        public StandInStore(RunningOutlook outlook)
        {
            this.outlook = outlook;
        }

        public string StoreID => outlook.StoreID;
        public string DisplayName => outlook.Root.Name;

        public Folder GetRootFolder()
        {
            return outlook.Root;
        }
    }

    /// <summary>A folder of the mailbox. Put and AddFolder are the test-facing way to fill it.</summary>
    public sealed class StandInFolder : Folder
    {
        private readonly RunningOutlook outlook;
        private readonly StandInFolder parent;
        private readonly List<StandInFolder> subFolders = new List<StandInFolder>();
        internal readonly List<StandInItem> ItemList = new List<StandInItem>();

        internal StandInFolder(RunningOutlook outlook, StandInFolder parent, string name)
        {
            this.outlook = outlook;
            this.parent = parent;
            Name = name;
            EntryID = RunningOutlook.NewId();
        }

        public string Name { get; }
        public string EntryID { get; }
        public string StoreID => outlook.StoreID;
        public string FolderPath => parent == null ? @"\\" + Name : parent.FolderPath + @"\" + Name;
        public Folders Folders => new StandInFolders(SubFolders);
        internal RunningOutlook Outlook => outlook;

        internal List<StandInFolder> SubFolders
        {
            get { lock (RunningOutlook.Gate) return subFolders.ToList(); }
        }

        /// <summary>The items now in this folder.</summary>
        public IReadOnlyList<StandInItem> Items
        {
            get { lock (RunningOutlook.Gate) return ItemList.ToList(); }
        }

        public StandInFolder AddFolder(string name)
        {
            var folder = new StandInFolder(outlook, this, name);
            lock (RunningOutlook.Gate) subFolders.Add(folder);
            return folder;
        }

        /// <summary>Stores the item here under a new EntryID, as delivery or saving does.</summary>
        public T Put<T>(T item) where T : StandInItem
        {
            lock (RunningOutlook.Gate)
            {
                if (item.Folder != null)
                {
                    throw new InvalidOperationException("The item is already in a folder.");
                }
                item.Outlook = outlook;
                item.Folder = this;
                outlook.Register(item);
                ItemList.Add(item);
            }
            return item;
        }

        internal void Remove(StandInItem item)
        {
            ItemList.Remove(item);
            outlook.Unregister(item);
            item.Folder = null;
        }
    }

    internal sealed class StandInFolders : Folders
    {
        private readonly List<StandInFolder> folders;

        public StandInFolders(List<StandInFolder> folders)
        {
            this.folders = folders;
        }

        public int Count => folders.Count;

        public IEnumerator GetEnumerator()
        {
            return folders.GetEnumerator();
        }
    }

    internal sealed class StandInSearch : Search, Results
    {
        internal readonly List<StandInItem> Found = new List<StandInItem>();

        public StandInSearch(string tag)
        {
            Tag = tag;
        }

        public string Tag { get; }
        public Results Results => this;

        public int Count
        {
            get { lock (RunningOutlook.Gate) return Found.Count; }
        }

        public object this[int Index]
        {
            get { lock (RunningOutlook.Gate) return Found[Index - 1]; }
        }

        /// <summary>
        /// Only "[ReceivedTime]" can be sorted on here; Outlook's Results.Sort accepts the other
        /// item properties too.
        /// </summary>
        public void Sort(string Property, object Descending = null)
        {
            if (Property != "[ReceivedTime]")
            {
                throw RunningOutlook.Error("The property is unknown.", 0x80020009);
            }
            lock (RunningOutlook.Gate)
            {
                var sorted = Descending is bool && (bool)Descending
                    ? Found.OrderByDescending(i => i.DateReceived).ToList()
                    : Found.OrderBy(i => i.DateReceived).ToList();
                Found.Clear();
                Found.AddRange(sorted);
            }
        }

        public IEnumerator GetEnumerator()
        {
            lock (RunningOutlook.Gate) return Found.ToList().GetEnumerator();
        }
    }
}
