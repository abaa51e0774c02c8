using DataProviders.Enums;

namespace DataViewModels.Dictionarys
{
    /// <summary>
    /// Maps a mail's direction and follow-up status to a sandclock icon path inside the VisioTask
    /// assembly's resources.
    /// </summary>
    public class MailTrackingImageDictionagy
    {
        public static string GetTrakingImage(MailSendReceiveType mailType, MailTrackingStatus mailTrackingStatus)
        {
            // Incoming and outgoing mail map each status to the same icon, so a colour change has
            // to be made in both switches to stay consistent.
            if (mailType == MailSendReceiveType.incoming)
            {
                switch (mailTrackingStatus)
                {
                    case MailTrackingStatus.None:
                        return "/VisioTask;component/images/sandclock_grey.png";

                    case MailTrackingStatus.WhaitingReply:
                        return "/VisioTask;component/images/sandclock_yellow.png";

                    case MailTrackingStatus.WhaitingReplyOverdue:
                        return "/VisioTask;component/images/sandclock_red.png";

                    case MailTrackingStatus.WhaitingReplying:
                        return "/VisioTask;component/images/sandclock_green.png";
                    default:
                        break;
                }
            }
            else if (mailType == MailSendReceiveType.outcoming)
            {
                switch (mailTrackingStatus)
                {
                    case MailTrackingStatus.None:
                        return "/VisioTask;component/images/sandclock_grey.png";

                    case MailTrackingStatus.WhaitingReply:
                        return "/VisioTask;component/images/sandclock_yellow.png";

                    case MailTrackingStatus.WhaitingReplyOverdue:
                        return "/VisioTask;component/images/sandclock_red.png";

                    case MailTrackingStatus.WhaitingReplying:
                        return "/VisioTask;component/images/sandclock_green.png";
                }
            }

            // Reached for any other direction or any unlisted status, so new enum values show the
            // grey icon until they are mapped.
            return "/VisioTask;component/images/sandclock_grey.png";
        }
    }
}
