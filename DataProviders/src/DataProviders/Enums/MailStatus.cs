namespace DataProviders.Enums
{
    /// <summary>
    /// Values are explicit and grouped by tens. Within a group, the header-only member is one above
    /// its item (20/21, 30/31).
    /// </summary>
    public enum MailStatus
    {
        UndefinedStatus = 0,

        // Основные
        MailDraft = 1,
        MailSended = 2,
        MailReceivedUnread = 3,
        MailReceivedRead = 4,
        // Ответные
        MailReplied = 5,
        MailForwarded = 6,
        MailArchived = 7,


        // Аналогичткные статусы с признаком что это заголовок
        MailHeaderOnly = 11,
        MeetingItem = 20,
        MeetingHeaderOnly = 21,
        ReportItem = 30,
        ReportHeaderOnly = 31,

        // Статусы доступа к почте
        MailTransmitting = 40, // Пересылается
        MeetingTransmitting = 41,

        // Statuses with no counterpart above.
        Outbox = 50,
        PostInbox = 51,
        dummy_sent = 60,
        dummy_notSentYet = 61,
        dummy_sentReport = 62,
        dummy_notSentReport = 63,
        dummy_notDownloaded = 64,
        Imap = 70,
        Pop = 71,

        // Names used by the callers for the same statuses.
        unsorted = UndefinedStatus,
        sendedMail = MailSended,
        Sent = MailSended,
        receivedMail = MailReceivedUnread,
        Inbox = MailReceivedUnread,
        readedMail = MailReceivedRead,
        PreInbox = MailReceivedRead,
        replyedMail = MailReplied,
        forwardedMail = MailForwarded,
        shortMailDataLoaded = MailHeaderOnly,
        meetingRequestOnCalendar = MeetingItem,
        meetingRequestShortItem = MeetingHeaderOnly,
        deliveryReceipt = ReportItem,
        deliveryReceiptShortItem = ReportHeaderOnly,
        sendedMailButFromExtApp = MailTransmitting,
        SentAndUnreceived = MailTransmitting,
        meetingRequestOnCalendarButFromExtApp = MeetingTransmitting,
        
    }
}
