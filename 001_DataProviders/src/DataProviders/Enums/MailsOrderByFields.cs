namespace DataProviders.Enums
{
    /// <summary>
    /// Address is the only sort field defined for mails here.
    /// </summary>
    public enum MailsOrderByFields
    {
        Address
    }
}
