using System;
using DataProviders.Enums;
using DataViewModels.Dictionarys;

namespace VisioTask.Converters
{
    public class MailTrackingStatusToStyleConverter
    {
        /// <summary>
        /// Returns the image path for a MailTrackingStatus (or its int value). If value is null or
        /// of another type, the error is reported and "" is returned.
        /// </summary>
        public static object TrackingStatusToSource(object value)
        {
            try
            {
                MailTrackingStatus trackingStatus = (MailTrackingStatus)value;
                return MailTrackingImageDictionagy.GetTrakingImage(MailSendReceiveType.Received, trackingStatus);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MailTrackingStatusToStyleConverter.TrackingStatusToSource", true);
            }
            return "";
        }
    }
}
