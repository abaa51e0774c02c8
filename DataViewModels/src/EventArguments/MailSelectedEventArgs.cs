using System;

namespace DataViewModels.EventArguments
{
    /// <summary>
    /// A mail chosen in a mail list. Source is the list item that holds the mail (the group's
    /// DataWrapper in the group list), or null.
    /// </summary>
    public class MailSelectedEventArgs : EventArgs
    {
        public MailViewModel MailViewModel { get; private set; }

        public object Source { get; set; }

        public MailSelectedEventArgs(MailViewModel mailViewModel)
        {
            MailViewModel = mailViewModel;
        }
    }
}
