using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VisioTask
{
    /// <summary>
    /// A button that carries an image source as a dependency property, so styles and templates can
    /// bind to it. It defaults to null.
    /// </summary>
    class LightButton : Button
    {
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
            "ImageSource", typeof(ImageSource), typeof(LightButton), 
            new UIPropertyMetadata(null));

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

    }
}
