using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VisioTaskInstaller
{
    /// <summary>
    /// Button that carries an extra image for its template to show.
    /// </summary>
    class LightButton:Button
    {
        /// <summary>
        /// Registered so templates and styles can bind it; null default means no image.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
        DependencyProperty.Register(
             "ImageSource", typeof(ImageSource), typeof(LightButton), new UIPropertyMetadata(null));
        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
    }
}
