using System;
using System.Windows.Data;
using System.Windows.Media;
using DataProviders.Enums;
using DataViewModels.Dictionarys;

namespace VisioTask.Converters
{
    public class MailStatusToTinyStyleConverter : IValueConverter
    {
        /// <summary>
        /// Same contract as MailStatusToSource, but reads the tiny image path. It returns "" when
        /// value is null or not a MailStatus.
        /// </summary>
        public static object MailStatusToTinySource(object value)
        {
            try
            {
                MailStatus mailStatus = (MailStatus)value;
                return MailItemsViewStyleDictionary.GetMailStatusTinyImagePath(mailStatus);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MailStatusToTinySourceConverter.MailStatusToTinySource", true);
            }
            return "";
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string imagePath = (string)MailStatusToTinySource(value);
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
        /// Always reports NotSupportedException and returns null.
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
