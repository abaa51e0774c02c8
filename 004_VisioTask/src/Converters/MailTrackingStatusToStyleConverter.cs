using System;
using System.Windows.Media;
using System.Windows.Data;
using DataProviders.Enums;
using DataViewModels.Dictionarys;

namespace VisioTask.Converters
{
    public class MailTrackingStatusToStyleConverter : IValueConverter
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

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string imagePath = (string)TrackingStatusToSource(value);
                ImageSourceConverter converter = new ImageSourceConverter();
                if (!string.IsNullOrEmpty(imagePath))
                {
                    imagePath = "pack://application:,," + imagePath;
                    return (ImageSource)converter.ConvertFromString(imagePath);
                }
                return null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Convert", true);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                throw new NotSupportedException();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ConvertBack", true);
            }
            return null;
        }
    }
}
