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
        
    }
}
