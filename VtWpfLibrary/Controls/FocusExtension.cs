using System.Windows;
using System.Windows.Media;

namespace VtWpfLibrary.Controls
{
    /// <summary>
    /// Attached IsFocused: when it turns true on a loaded element, the element takes the keyboard
    /// focus, so a view model's IsFocused moves the focus. An element that takes no focus passes
    /// it to the nearest parent that does, e.g. the list item that holds it.
    /// </summary>
    public static class FocusExtension
    {
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusExtension),
                new PropertyMetadata(false, OnIsFocusedChanged));

        public static bool GetIsFocused(DependencyObject element)
        {
            return (bool)element.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject element, bool value)
        {
            element.SetValue(IsFocusedProperty, value);
        }

        private static void OnIsFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                return;
            }
            // An element that is not loaded yet (a list item made while scrolling) keeps the
            // focus where it is.
            FrameworkElement frameworkElement = d as FrameworkElement;
            if (frameworkElement != null && !frameworkElement.IsLoaded)
            {
                return;
            }
            Focus(d);
        }

        private static void Focus(DependencyObject d)
        {
            UIElement element = d as UIElement;
            while (element != null && !element.Focusable)
            {
                element = VisualTreeHelper.GetParent(element) as UIElement;
            }
            if (element != null)
            {
                element.Focus();
            }
        }
    }
}
