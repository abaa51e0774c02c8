namespace DataProviders.Enums
{
    /// <summary>
    /// The values are explicit and not in declaration order, and None (2) is the value used when no
    /// read-status filter is wanted.
    /// </summary>
    public enum ReadStatus
    {
        Unread = 1,
        Read = 0,
        None = 2,
        // Names used by the callers for the same filters.
        All = None,
        allMails = None,
        unreadMail = Unread
    }
}
