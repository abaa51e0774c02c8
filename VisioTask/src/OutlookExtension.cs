using Microsoft.Office.Interop.Outlook;

namespace VisioTask
{
    public static class OutlookExtension
    {
        /// <summary>
        /// A mail is marked for tracking when the user has flagged it for follow-up in Outlook:
        /// its FlagRequest then holds the flag text, such as "Follow up".
        /// </summary>
        public static bool IsMarkedForTracking(this MailItem mailItem)
        {
            if (mailItem == null)
            {
                return false;
            }
            return !string.IsNullOrEmpty(mailItem.FlagRequest);
        }
    }
}
