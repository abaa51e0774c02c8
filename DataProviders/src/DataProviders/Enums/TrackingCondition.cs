namespace DataProviders.Enums
{
    /// <summary>
    /// The numbering differs from MailTrackingStatus (ReplyExpired is 2 here and 3 there), so
    /// values must not be cast between the two enums.
    /// </summary>
    public enum TrackingCondition
    {
        Ended = 0,
        Tracking = 1,
        ReplyExpired = 2,
        Non = 3,
        // Names used by the callers for the same conditions.
        ReplyReceived = Ended,
        All = Non,
        OnlyTracking = Tracking,
        OnlyThoseRequiringOntrol = ReplyExpired
    }
}
