// Stands in for Outlook's items (MailItem, MeetingItem, ReportItem with their recipients,
// attachments, named properties and inspectors) in the in-memory running Outlook. Tests make
// one with `new StandInMail { Subject = ..., ... }` (a received mail) and deliver it with
// folder.Put(item). Move gives a new item with a new EntryID and leaves the old one detached;
// Delete moves to Deleted Items, or removes for good from there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    public abstract class StandInItem
    {
        private string body = "";
        private string htmlBody;
        private string conversationTopic;
        private StandInInspector inspector;
        internal Dictionary<int, object> Properties = new Dictionary<int, object>();
        internal StandInRecipients RecipientList = new StandInRecipients();
        internal StandInAttachments AttachmentList;

        protected StandInItem()
        {
            Outlook = RunningOutlook.Current;
            AttachmentList = new StandInAttachments();
            ConversationIndex = "01" + (DateTime.UtcNow.ToFileTimeUtc() >> 16).ToString("X10") + Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        internal RunningOutlook Outlook { get; set; }
        internal StandInFolder Folder { get; set; }

        /// <summary>"" until the item is stored in a folder.</summary>
        public string EntryID { get; internal set; } = "";
        public string Subject { get; set; } = "";
        public DateTime CreationTime { get; set; } = DateTime.Now;
        public bool UnRead { get; set; } = true;
        public OlDownloadState DownloadState { get; set; } = OlDownloadState.olFullItem;
        public string SenderName { get; set; } = "";
        public string SenderEmailAddress { get; set; } = "";
        public string ConversationIndex { get; set; }

        public string ConversationTopic
        {
            get { return conversationTopic ?? Subject; }
            set { conversationTopic = value; }
        }

        /// <summary>A header-only item shows no body until it is downloaded.</summary>
        public string Body
        {
            get { return DownloadState == OlDownloadState.olFullItem ? body : ""; }
            set { body = value ?? ""; }
        }

        public string HTMLBody
        {
            get { return DownloadState == OlDownloadState.olFullItem ? FullHtmlBody : ""; }
            set { htmlBody = value; }
        }

        public Recipients Recipients => RecipientList;
        public Attachments Attachments => AttachmentList;

        internal abstract DateTime DateReceived { get; }

        // What a MAPI reader (Redemption) gets: reading the content downloads a header-only item.
        internal string FullBody
        {
            get { DownloadState = OlDownloadState.olFullItem; return body; }
        }

        internal string FullHtmlBody
        {
            get
            {
                DownloadState = OlDownloadState.olFullItem;
                return htmlBody ?? "<html><body>" + WebUtility.HtmlEncode(body).Replace("\n", "<br>") + "</body></html>";
            }
        }

        public Inspector GetInspector
        {
            get
            {
                lock (RunningOutlook.Gate)
                {
                    if (inspector == null)
                    {
                        inspector = new StandInInspector(this);
                        Outlook.InspectorOpened(inspector);
                    }
                    return inspector;
                }
            }
        }

        internal void InspectorClosed(StandInInspector closed)
        {
            lock (RunningOutlook.Gate)
            {
                if (inspector == closed)
                {
                    inspector = null;
                }
                Outlook.InspectorClosed(closed);
            }
        }

        /// <summary>
        /// Modal is ignored, unlike Outlook, which shows a modal window when it is true.
        /// </summary>
        public void Display(object Modal = null)
        {
            GetInspector.Activate();
        }

        /// <summary>Sets an internet header as Outlook stores it: a named property in PS_INTERNET_HEADERS.</summary>
        public void SetInternetHeader(string name, string value)
        {
            int tag = Outlook.NamedPropertyTag(RunningOutlook.PS_INTERNET_HEADERS, name);
            lock (RunningOutlook.Gate) Properties[tag] = value;
        }

        public StandInRecipient AddRecipient(string name, string address)
        {
            var recipient = new StandInRecipient(name, address);
            RecipientList.List.Add(recipient);
            return recipient;
        }

        public StandInAttachment AddAttachment(string fileName, byte[] content)
        {
            var attachment = new StandInAttachment(this, fileName, content);
            AttachmentList.List.Add(attachment);
            return attachment;
        }

        public object Move(Folder DestFldr)
        {
            var destination = DestFldr as StandInFolder;
            StandInItem moved;
            lock (RunningOutlook.Gate)
            {
                if (Folder == null || destination == null || destination.Outlook != Folder.Outlook)
                {
                    throw RunningOutlook.Error("The item has been moved or deleted.", 0x8004010F);
                }
                moved = (StandInItem)MemberwiseClone();
                moved.Properties = new Dictionary<int, object>(Properties);
                moved.RecipientList = new StandInRecipients();
                moved.RecipientList.List.AddRange(RecipientList.List);
                moved.AttachmentList = new StandInAttachments();
                moved.AttachmentList.List.AddRange(AttachmentList.List.Select(a => new StandInAttachment(moved, a.FileName, a.Content)));
                moved.inspector = null;
                moved.Folder = null;
                Folder.Remove(this);
            }
            return destination.Put(moved);
        }

        public void Delete()
        {
            lock (RunningOutlook.Gate)
            {
                if (Folder == null)
                {
                    throw RunningOutlook.Error("The item has been moved or deleted.", 0x8004010F);
                }
                if (Folder == Folder.Outlook.DeletedItems)
                {
                    Folder.Remove(this);
                    return;
                }
            }
            Move(Outlook.DeletedItems);
        }

        protected T Answer<T>(T answer, string prefix, bool toSender, bool toAll) where T : StandInItem
        {
            answer.Subject = prefix + Subject;
            answer.ConversationTopic = ConversationTopic;
            answer.ConversationIndex = ConversationIndex + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpperInvariant();
            answer.Body = Environment.NewLine + "-----Original Message-----" + Environment.NewLine + body;
            if (toSender)
            {
                answer.AddRecipient(SenderName, SenderEmailAddress);
            }
            if (toAll)
            {
                foreach (StandInRecipient r in RecipientList.List.Where(r => r.Address != Outlook.CurrentUserAddress))
                {
                    answer.AddRecipient(r.Name, r.Address);
                }
            }
            if (!toSender)
            {
                foreach (var a in AttachmentList.List)
                {
                    answer.AddAttachment(a.FileName, a.Content);
                }
            }
            return answer;
        }
    }

    public sealed class StandInMail : StandInItem, MailItem
    {
        /// <summary>A mail received by the current user, unread.</summary>
        public StandInMail()
        {
            ReceivedByName = Outlook.CurrentUserName;
            ReceivedTime = DateTime.Now;
        }

        /// <summary>A new mail of the user, not saved yet (CreateItem, Reply, Forward).</summary>
        internal static StandInMail Create(RunningOutlook outlook)
        {
            var mail = new StandInMail { Outlook = outlook, ReceivedByName = null, UnRead = false };
            mail.SenderName = outlook.CurrentUserName;
            mail.SenderEmailAddress = outlook.CurrentUserAddress;
            return mail;
        }

        public DateTime ReceivedTime { get; set; }
        public string FlagRequest { get; set; } = "";
        public DateTime ReminderTime { get; set; } = new DateTime(4501, 1, 1);
        public string CC { get; set; } = "";
        public string BCC { get; set; } = "";

        /// <summary>Null when nobody received it: the user sent it. Outlook shows that as "".</summary>
        public string ReceivedByName { get; set; }

        string MailItem.ReceivedByName => ReceivedByName ?? "";

        public string To
        {
            get { return string.Join("; ", RecipientList.List.Select(r => r.Name)); }
            set
            {
                RecipientList.List.Clear();
                foreach (string name in (value ?? "").Split(';').Select(s => s.Trim()).Where(s => s != ""))
                {
                    RecipientList.Add(name);
                }
            }
        }

        internal override DateTime DateReceived => ReceivedTime;

        public MailItem Reply() => Answer(Create(Outlook), "RE: ", true, false);
        public MailItem ReplyAll() => Answer(Create(Outlook), "RE: ", true, true);
        public MailItem Forward() => Answer(Create(Outlook), "FW: ", false, false);

        /// <summary>
        /// Saves the mail if it is new, raises ItemSend, and unless a handler cancels files it in
        /// Sent Items (a new EntryID) as sent by the current user.
        /// </summary>
        public void Send()
        {
            if (Folder == null)
            {
                Outlook.Drafts.Put(this);
            }
            SenderName = Outlook.CurrentUserName;
            SenderEmailAddress = Outlook.CurrentUserAddress;
            ReceivedByName = null;
            ReceivedTime = DateTime.Now;
            UnRead = false;
            if (Outlook.RaiseItemSend(this))
            {
                Move(Outlook.SentMail);
            }
        }
    }

    public sealed class StandInMeeting : StandInItem, MeetingItem
    {
        public StandInMeeting()
        {
            ReceivedTime = DateTime.Now;
        }

        public DateTime ReceivedTime { get; set; }
        internal override DateTime DateReceived => ReceivedTime;

        public MailItem Reply() => Answer(StandInMail.Create(Outlook), "RE: ", true, false);
        public MailItem ReplyAll() => Answer(StandInMail.Create(Outlook), "RE: ", true, true);

        public MeetingItem Forward()
        {
            var meeting = new StandInMeeting { Outlook = Outlook, UnRead = false, SenderName = Outlook.CurrentUserName, SenderEmailAddress = Outlook.CurrentUserAddress };
            return Answer(meeting, "FW: ", false, false);
        }
    }

    /// <summary>A delivery report; it is dated by CreationTime.</summary>
    public sealed class StandInReport : StandInItem, ReportItem
    {
        internal override DateTime DateReceived => CreationTime;
    }

    public sealed class StandInRecipient : Recipient, AddressEntry
    {
        public StandInRecipient(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }
        public string Address { get; }
        public AddressEntry AddressEntry => this;
    }

    internal sealed class StandInRecipients : Recipients
    {
        internal readonly List<StandInRecipient> List = new List<StandInRecipient>();

        public int Count => List.Count;
        public Recipient this[int Index] => List[Index - 1];

        public Recipient Add(string Name)
        {
            var recipient = new StandInRecipient(Name, Name);
            List.Add(recipient);
            return recipient;
        }

        public IEnumerator GetEnumerator()
        {
            return List.ToList().GetEnumerator();
        }
    }

    /// <summary>One attachment, seen both as an Outlook and as a Redemption attachment.</summary>
    public sealed class StandInAttachment : Microsoft.Office.Interop.Outlook.Attachment, Redemption.Attachment
    {
        private readonly StandInItem parent;

        internal StandInAttachment(StandInItem parent, string fileName, byte[] content)
        {
            this.parent = parent;
            FileName = fileName;
            Content = content;
        }

        internal byte[] Content { get; }
        public string FileName { get; }
        public string DisplayName => FileName;
        public int Size => Content.Length;
        public object Parent => parent;

        public void SaveAsFile(string Path)
        {
            File.WriteAllBytes(Path, Content);
        }
    }

    internal sealed class StandInAttachments : Microsoft.Office.Interop.Outlook.Attachments, Redemption.Attachments
    {
        internal readonly List<StandInAttachment> List = new List<StandInAttachment>();

        public int Count => List.Count;
        /// <summary>
        /// Only a file path is taken as Source, and Parent is null for such an attachment. Outlook
        /// also accepts an item as Source and gives the item as Parent.
        /// </summary>
        public Microsoft.Office.Interop.Outlook.Attachment Add(object Source) { StandInAttachment a = new StandInAttachment(null, Path.GetFileName((string)Source), File.ReadAllBytes((string)Source)); List.Add(a); return a; }
        Microsoft.Office.Interop.Outlook.Attachment Microsoft.Office.Interop.Outlook.Attachments.this[int Index] => List[Index - 1];
        Redemption.Attachment Redemption.Attachments.this[int Index] => List[Index - 1];

        public IEnumerator GetEnumerator()
        {
            return List.ToList().GetEnumerator();
        }
    }

    public sealed class StandInInspector : Inspector
    {
        private readonly StandInItem item;
        private InspectorEvents_10_CloseEventHandler close;

        internal StandInInspector(StandInItem item)
        {
            this.item = item;
        }

        /// <summary>How often the window was brought to the front.</summary>
        public int ActivateCount { get; private set; }

        /// <summary>
        /// The caption always says HTML, whatever the body format. Outlook names the actual format.
        /// </summary>
        public string Caption => item.Subject + " - Message (HTML)";
        public object CurrentItem => item;

        public void Activate()
        {
            // Only counts. Unlike Outlook, no window is shown.
            ActivateCount++;
        }

        /// <summary>
        /// SaveMode is ignored and nothing is saved or discarded. Outlook saves, discards or
        /// prompts according to it.
        /// </summary>
        void _Inspector.Close(OlInspectorClose SaveMode)
        {
            item.InspectorClosed(this);
            InspectorEvents_10_CloseEventHandler handlers;
            lock (RunningOutlook.Gate) handlers = close;
            handlers?.Invoke();
        }

        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close
        {
            add { lock (RunningOutlook.Gate) close += value; }
            remove { lock (RunningOutlook.Gate) close -= value; }
        }
    }
}
