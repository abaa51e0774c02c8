namespace DataProviders.Enums
{
    /// <summary>
    /// Address is the only sort field defined for mails here.
    /// </summary>
    public enum MailsOrderByFields
    {
        Address,
        OrderByReceivedDateField,
        // Name used by the callers for the same field.
        sender = Address
    }
}
