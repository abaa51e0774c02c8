namespace DataProviders.Enums
{
    /// <summary>
    /// The numbers are out of declaration order and are stored as ints in
    /// MailData.mailTrackingStatus, and SQL compares them with 0. Renumbering would change the
    /// meaning of stored rows.
    /// </summary>
    public enum MailTrackingStatus
    {
        WaitReply = 2,
        ReplyReceived = 1,
        NoTracking = 0,
        ReplyExpired = 3,
        // Names used by the callers for the same states. A received mail whose tracking is
        // unknown is not tracked.
        None = NoTracking,
        unknown = NoTracking,
        WhaitingReply = WaitReply,
        WhaitingReplyOverdue = ReplyExpired,
        WhaitingReplying = ReplyReceived
    }
}
