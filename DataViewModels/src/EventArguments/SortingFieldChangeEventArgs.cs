using System;
using DataProvaiders.Helpers;

namespace DataViewModels.EventArguments
{
    /// <summary>
    /// The sort chosen in the sort selector: a group field for the group list or a mail field for
    /// the flat mail list. The other one is null.
    /// </summary>
    public class SortingFieldChangeEventArgs : EventArgs
    {
        public MailGroupOrderByField MailGroupOrderByField { get; private set; }

        public MailOrderByField MailOrderByField { get; private set; }

        public SortingFieldChangeEventArgs(MailGroupOrderByField mailGroupOrderByField, MailOrderByField mailOrderByField)
        {
            MailGroupOrderByField = mailGroupOrderByField;
            MailOrderByField = mailOrderByField;
        }
    }
}
