using DataProviders.Enums;

namespace DataProvaiders.Helpers
{
    /// <summary>
    /// GetMailGroups sorts by latest received time for CreateDate, and by subject for any other
    /// field.
    /// </summary>
    public class MailGroupOrderByField
    {
        public MailGroupOrderByFields MailGroupOrderField { get; set; }
        public SortingOrder SortingOrder { get; set; }

        public MailGroupOrderByField(MailGroupOrderByFields mailGroupOrderByField, SortingOrder sortingOrder)
        {
            MailGroupOrderField = mailGroupOrderByField;
            SortingOrder = sortingOrder;
        }
    }
}
