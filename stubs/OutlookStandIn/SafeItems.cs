// Stands in for Redemption's Safe*Item and SafeCurrentUser objects: once Item is set they read
// the same in-memory Outlook item as the Outlook objects do, straight from its properties
// (ReceivedByName stays null for mail the user sent; Body and HTMLBody download a header-only
// item), and Fields[tag] reads and writes its named properties by property tag.
using System;
using Microsoft.Office.Interop.Outlook;
using Redemption;

namespace OutlookStandIn
{
    internal abstract class SafeObject : _SafeItem, FieldsAccessor
    {
        private readonly RunningOutlook outlook;
        private StandInItem item;

        protected SafeObject(RunningOutlook outlook)
        {
            this.outlook = outlook;
        }

        public object Item
        {
            get { return item; }
            set
            {
                item = value as StandInItem;
                if (item == null)
                {
                    throw RunningOutlook.Error("The parameter is incorrect.", 0x80070057);
                }
            }
        }

        protected StandInItem Bound
        {
            get
            {
                if (item == null)
                {
                    throw RunningOutlook.Error("Item is not set.", 0x80004005);
                }
                return item;
            }
        }

        public FieldsAccessor Fields => this;

        public int GetIDsFromNames(string GUID, string ID)
        {
            return outlook.NamedPropertyTag(GUID, ID);
        }

        // The type word of the tag (PT_STRING8, PT_UNICODE) doesn't matter: strings either way.
        object FieldsAccessor.this[int PropTag]
        {
            get
            {
                object value;
                lock (RunningOutlook.Gate)
                {
                    return Bound.Properties.TryGetValue(PropTag & unchecked((int)0xFFFF0000), out value) ? value : null;
                }
            }
            set
            {
                lock (RunningOutlook.Gate) Bound.Properties[PropTag & unchecked((int)0xFFFF0000)] = value;
            }
        }

        public string SenderName => Bound.SenderName;
        public string SenderEmailAddress => Bound.SenderEmailAddress;
        public string Body => Bound.FullBody;
        public string HTMLBody => Bound.FullHtmlBody;
        public Redemption.Attachments Attachments => Bound.AttachmentList;
    }

    internal sealed class SafeMailObject : SafeObject, SafeMailItem
    {
        public SafeMailObject(RunningOutlook outlook) : base(outlook)
        {
        }

        public string ReceivedByName => (Bound as StandInMail)?.ReceivedByName;
    }

    internal sealed class SafeMeetingObject : SafeObject, SafeMeetingItem
    {
        public SafeMeetingObject(RunningOutlook outlook) : base(outlook)
        {
        }
    }

    internal sealed class SafeReportObject : SafeObject, SafeReportItem
    {
        public SafeReportObject(RunningOutlook outlook) : base(outlook)
        {
        }
    }

    internal sealed class SafeCurrentUserObject : SafeCurrentUser
    {
        private readonly RunningOutlook outlook;

        public SafeCurrentUserObject(RunningOutlook outlook)
        {
            this.outlook = outlook;
        }

        public string Name => outlook.CurrentUserName;
        public string Address => outlook.CurrentUserAddress;
    }
}
