using DataProviders.Enums;

namespace DataViewModels.Dictionarys
{
    /// <summary>
    /// Look of the mail items in the mail lists: the accent colour of every other row and the
    /// status icon paths inside the VisioTask assembly's resources.
    /// </summary>
    public class MailItemsViewStyleDictionary
    {
        /// <summary>
        /// Parsed by ColorConverter in the mail providers.
        /// </summary>
        public const string MailItemAccentBackGroundColorString = "#FFF0F4FA";

        public static string GetMailStatusImagePath(MailStatus mailStatus)
        {
            return "/VisioTask;component/images/" + GetMailStatusImageName(mailStatus) + ".png";
        }

        /// <summary>
        /// The small icon of the same status, shown on group rows.
        /// </summary>
        public static string GetMailStatusTinyImagePath(MailStatus mailStatus)
        {
            return "/VisioTask;component/images/" + GetMailStatusImageName(mailStatus) + "_tiny.png";
        }

        private static string GetMailStatusImageName(MailStatus mailStatus)
        {
            switch (mailStatus)
            {
                case MailStatus.MailDraft:
                    return "mail_draft";

                case MailStatus.MailSended:
                    return "mail_sent";

                case MailStatus.MailReceivedRead:
                    return "envelop_open";

                case MailStatus.MailReplied:
                    return "mail_replied";

                case MailStatus.MailForwarded:
                    return "mail_forwarded";

                case MailStatus.MailArchived:
                    return "mail_archived";

                case MailStatus.MailHeaderOnly:
                    return "mail_header";

                case MailStatus.MeetingItem:
                case MailStatus.MeetingHeaderOnly:
                case MailStatus.MeetingTransmitting:
                    return "search_meeting";

                case MailStatus.ReportItem:
                case MailStatus.ReportHeaderOnly:
                    return "search_report";

                case MailStatus.MailTransmitting:
                    return "mail_transmitting";
            }

            // Unread and any status not listed show the closed envelope.
            return "envelop";
        }
    }
}
