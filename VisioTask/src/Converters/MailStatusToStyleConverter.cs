using System;
using System.Windows.Media;
using System.Windows.Data;
using DataProviders.Enums;
using DataViewModels.Dictionarys;

namespace VisioTask.Converters
{
    public class MailStatusToStyleConverter : IValueConverter
    {
        /// <summary>
        /// Returns the image path for a MailStatus. If value is null or not a MailStatus, the error
        /// is reported and "" is returned.
        /// </summary>
        public static object MailStatusToSource(object value)
        {
            try
            {
                MailStatus mailStatus = (MailStatus)value;
                return MailItemsViewStyleDictionary.GetMailStatusImagePath(mailStatus);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MailStatusToStyleConverter.MailStatusToSource", true);
            }
            return "";
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string imagePath = (string)MailStatusToSource(value);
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

        /// <summary>
        /// Always reports NotSupportedException to the handler and returns null.
        /// </summary>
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
