using DataProviders.Enums;

namespace DataProvaiders.Helpers
{
    /// <summary>
    /// Pairs a mail sort field with the direction to sort it in.
    /// </summary>
    public class MailOrderByField
    {
        public MailsOrderByFields MailOrderField { get; set; }
        public SortingOrder SortingOrder { get; set; }

        public MailOrderByField(MailsOrderByFields mailGroupOrderByField, SortingOrder sortingOrder)
        {
            MailOrderField = mailGroupOrderByField;
            SortingOrder = sortingOrder;
        }
    }
}
