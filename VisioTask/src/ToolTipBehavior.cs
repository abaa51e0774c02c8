using System.Windows;
using System.Windows.Controls;

namespace VisioTask
{
    /// <summary>
    /// ToolTipEnabled, set on an element, switches the tooltips of the element and of everything
    /// inside it on or off (the user's "tips" setting).
    /// </summary>
    public static class ToolTipBehavior
    {
        public static readonly DependencyProperty ToolTipEnabledProperty =
            DependencyProperty.RegisterAttached("ToolTipEnabled", typeof(bool), typeof(ToolTipBehavior),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits, OnToolTipEnabledChanged));

        public static bool GetToolTipEnabled(DependencyObject element)
        {
            return (bool)element.GetValue(ToolTipEnabledProperty);
        }

        public static void SetToolTipEnabled(DependencyObject element, bool value)
        {
            element.SetValue(ToolTipEnabledProperty, value);
        }

        private static void OnToolTipEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToolTipService.SetIsEnabled(d, (bool)e.NewValue);
        }
    }
}
