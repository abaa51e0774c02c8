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
        Non = 2 // черновики, запланированные к отправке и возможно еще какие то, те которые еще ни кому не отпралялсь и от кого не получали.
    }
}
