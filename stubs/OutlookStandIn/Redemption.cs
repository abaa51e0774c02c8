// Stands in for Redemption (the COM library behind the Redemption.Safe* ProgIDs), which can't
// be had here: only the types and members that MimetiaVisioTaskOutlookInterop and VisioTask call. Objects come from
// Application.CreateObject("Redemption.SafeMailItem" / "SafeMeetingItem" / "SafeReportItem" /
// "SafeCurrentUser") and read the same in-memory items as the Outlook objects do.
using System.Collections;

namespace Redemption
{
    // Fields[tag] is an indexed COM property; here it is a property whose object has the indexer.
    public interface FieldsAccessor
    {
        object this[int PropTag] { get; set; }
    }

    public interface _SafeItem
    {
        object Item { get; set; }
        FieldsAccessor Fields { get; }
        int GetIDsFromNames(string GUID, string ID);
    }

    public interface SafeMailItem : _SafeItem
    {
        string SenderName { get; }
        string SenderEmailAddress { get; }
        string ReceivedByName { get; }
        string Body { get; }
        string HTMLBody { get; }
        Attachments Attachments { get; }
    }

    public interface SafeMeetingItem : _SafeItem
    {
        string SenderName { get; }
        string Body { get; }
        Attachments Attachments { get; }
    }

    public interface SafeReportItem : _SafeItem
    {
        string Body { get; }
        Attachments Attachments { get; }
    }

    public interface SafeCurrentUser
    {
        string Name { get; }
        string Address { get; }
    }

    public interface Attachments : IEnumerable
    {
        int Count { get; }
        Attachment this[int Index] { get; }
    }

    public interface Attachment
    {
        string FileName { get; }
        string DisplayName { get; }
        int Size { get; }
        object Parent { get; }
        void SaveAsFile(string Path);
    }
}
