// Stands in for the Outlook primary interop assembly (Microsoft.Office.Interop.Outlook), which
// can't be had here: only the types and members that MimetiaVisioTaskOutlookInterop and VisioTask call, declared as interfaces
// as the interop assembly declares them, with ApplicationClass the one creatable class. The
// objects behind them are the in-memory running Outlook of OutlookStandIn.RunningOutlook.
using System;
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// Only some of the interop enum's default folders are declared here, with the same numbers;
    /// Outlook also has contacts, tasks, notes and others.
    /// </summary>
    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderOutbox = 4,
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderCalendar = 9,
        olFolderDrafts = 16,
        olFolderSyncIssues = 20
    }

    /// <summary>
    /// Only the mail item kind is declared; the interop enum has more item types, so here
    /// CreateItem can be asked for mail only.
    /// </summary>
    public enum OlItemType { olMailItem = 0 }

    public enum OlDownloadState { olHeaderOnly = 0, olFullItem = 1 }

    public enum OlInspectorClose { olSave = 0, olDiscard = 1, olPromptForSave = 2 }

    public delegate void ApplicationEvents_11_AdvancedSearchCompleteEventHandler(Search SearchObject);
    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);
    public delegate void InspectorEvents_10_CloseEventHandler();

    public interface Application
    {
        string Name { get; }
        string Version { get; }
        NameSpace Session { get; }
        NameSpace GetNamespace(string Type);
        object CreateItem(OlItemType ItemType);
        object CreateObject(string ObjectName);
        Search AdvancedSearch(string Scope, object Filter = null, object SearchSubFolders = null, object Tag = null);
        void Quit();
        event ApplicationEvents_11_AdvancedSearchCompleteEventHandler AdvancedSearchComplete;
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;
    }

    public interface NameSpace
    {
        NameSpace Session { get; }
        Recipient CurrentUser { get; }
        Accounts Accounts { get; }
        Store DefaultStore { get; }
        Folder GetDefaultFolder(OlDefaultFolders FolderType);
        object GetItemFromID(string EntryIDItem, object EntryIDStore = null);
        Store GetStoreFromID(string ID);
        void Logoff();
    }

    public interface Accounts
    {
        int Count { get; }
    }

    public interface Store
    {
        string StoreID { get; }
        string DisplayName { get; }
        Folder GetRootFolder();
    }

    public interface Folder
    {
        string Name { get; }
        string EntryID { get; }
        string StoreID { get; }
        string FolderPath { get; }
        Folders Folders { get; }
    }

    public interface Folders : IEnumerable
    {
        int Count { get; }
    }

    public interface Search
    {
        string Tag { get; }
        Results Results { get; }
    }

    public interface Results : IEnumerable
    {
        int Count { get; }
        object this[int Index] { get; }
        void Sort(string Property, object Descending = null);
    }

    public interface MailItem
    {
        string EntryID { get; }
        string Subject { get; set; }
        DateTime CreationTime { get; }
        DateTime ReceivedTime { get; }
        bool UnRead { get; set; }
        OlDownloadState DownloadState { get; }
        string FlagRequest { get; set; }
        DateTime ReminderTime { get; set; }
        string SenderName { get; }
        string SenderEmailAddress { get; }
        string ReceivedByName { get; }
        string To { get; set; }
        string CC { get; set; }
        string BCC { get; set; }
        Recipients Recipients { get; }
        Attachments Attachments { get; }
        string ConversationIndex { get; }
        string ConversationTopic { get; }
        string Body { get; set; }
        string HTMLBody { get; set; }
        Inspector GetInspector { get; }
        object Move(Folder DestFldr);
        void Delete();
        MailItem Reply();
        MailItem ReplyAll();
        MailItem Forward();
        void Display(object Modal = null);
        void Send();
    }

    public interface MeetingItem
    {
        string EntryID { get; }
        string Subject { get; set; }
        DateTime CreationTime { get; }
        DateTime ReceivedTime { get; }
        bool UnRead { get; set; }
        OlDownloadState DownloadState { get; }
        string SenderName { get; }
        string SenderEmailAddress { get; }
        Recipients Recipients { get; }
        Attachments Attachments { get; }
        string ConversationIndex { get; }
        string ConversationTopic { get; }
        string Body { get; set; }
        Inspector GetInspector { get; }
        object Move(Folder DestFldr);
        void Delete();
        MailItem Reply();
        MailItem ReplyAll();
        MeetingItem Forward();
        void Display(object Modal = null);
    }

    public interface ReportItem
    {
        string EntryID { get; }
        string Subject { get; set; }
        DateTime CreationTime { get; }
        bool UnRead { get; set; }
        OlDownloadState DownloadState { get; }
        Attachments Attachments { get; }
        string ConversationIndex { get; }
        string ConversationTopic { get; }
        string Body { get; set; }
        Inspector GetInspector { get; }
        object Move(Folder DestFldr);
        void Delete();
        void Display(object Modal = null);
    }

    public interface Recipients : IEnumerable
    {
        int Count { get; }
        Recipient this[int Index] { get; }
        Recipient Add(string Name);
    }

    public interface Recipient
    {
        string Name { get; }
        string Address { get; }
        AddressEntry AddressEntry { get; }
    }

    public interface AddressEntry
    {
        string Name { get; }
        string Address { get; }
    }

    public interface Attachments : IEnumerable
    {
        int Count { get; }
        Attachment this[int Index] { get; }
        Attachment Add(object Source);
    }

    public interface Attachment
    {
        string DisplayName { get; }
        string FileName { get; }
        int Size { get; }
        object Parent { get; }
        void SaveAsFile(string Path);
    }

    // Close is both a method and an event of Inspector, as in the interop assembly: callers
    // cast to _Inspector to close it and to InspectorEvents_10_Event to hear it close.
    public interface _Inspector
    {
        string Caption { get; }
        object CurrentItem { get; }
        void Activate();
        void Close(OlInspectorClose SaveMode);
    }

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public interface Inspector : _Inspector, InspectorEvents_10_Event
    {
    }
}
