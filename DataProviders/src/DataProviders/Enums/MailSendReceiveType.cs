namespace DataProviders.Enums
{
    /// <summary>
    /// TrackingTasksDataProvider creates and closes tasks only for Sended and Received. Non creates
    /// no tasks there.
    /// </summary>
    public enum MailSendReceiveType
    {
        Sended = 0,
        Received = 1,
        // Type not known (isIncoming is NULL, or not yet decided).
        Undefined = 3,
        // Names used by the callers for the same types.
        Unknown = Undefined,
        Sent = Sended,
        sended = Sended,
        outcoming = Sended,
        received = Received,
        incoming = Received,
        Non = 2 // черновики, запланированные к отправке и возможно еще какие то, те которые еще ни кому не отпралялсь и от кого не получали.
    }
}
