namespace DataProviders.Enums
{
    /// <summary>
    /// These are the fields a mail group list can be sorted by.
    /// </summary>
    public enum MailGroupOrderByFields
    {
        LastMailDateTime,
        Subject,
        // Names used by the callers for the same fields.
        CreateDate = LastMailDateTime,
        LatestReceivedTime = LastMailDateTime,
        modifyDate = LastMailDateTime,
        subject = Subject
    }
}
