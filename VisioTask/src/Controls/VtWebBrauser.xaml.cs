using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Helpers;
namespace VisioTask.Controls
{
    public partial class VtWebBrauser : UserControl, IDisposable
    {
        /// <summary>
        /// Null until InitWebBrowser succeeds. Hide, Show, Reposition, SetMailBody and Dispose do
        /// nothing while it is null.
        /// </summary>
        private WebBrowserOverlayWF _webBrowserOverlayWf;
        public WebBrowserOverlayWF WebBrowserOverlayWf
        {
            get { return _webBrowserOverlayWf; }
        }
        public VtWebBrauser()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Creates the overlay over WebBrowserTarget and routes its render-size and wheel events to
        /// the WPF scroll bars. A failure is logged, and the overlay stays null.
        /// </summary>
        public void InitWebBrowser()
        {
            try
            {
                _webBrowserOverlayWf = new WebBrowserOverlayWF(WebBrowserTarget, false);

                _webBrowserOverlayWf.OnRenderChanged += WebBrowserRenderChanged;
                _webBrowserOverlayWf.OnMouseWheel += WebBrowserMouseWheel;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }
        /// <summary>
        /// Wheel-up gives a positive delta, so subtracting it moves toward the top. The scroll bar
        /// clamps Value to its range, and the clamped value is what is sent to the overlay.
        /// </summary>
        void WebBrowserMouseWheel(int delta)
        {
            try
            {
                ScrollBarWebBrowserVertical.Value -= delta;
                if (_webBrowserOverlayWf != null)
                {
                    _webBrowserOverlayWf.VerticalScrollTo((int)ScrollBarWebBrowserVertical.Value);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "WebBrowserMouseWheel", true);
            }
        }
        /// <summary>
        /// horMax and vertMax become the scroll ranges. A value of zero or less hides that bar and
        /// collapses its grid row or column to zero size.
        /// </summary>
        void WebBrowserRenderChanged(int horMax, int vertMax)
        {
            try
            {
                //horizontal
                if (horMax > 0)
                {
                    // The viewport is the visible width plus the range. For example, ActualWidth
                    // 400 and horMax 600 give a viewport of 1000 over a range of 0..600.
                    ScrollBarWebBrowserHorizontal.ViewportSize = ScrollBarWebBrowserHorizontal.ActualWidth + horMax;
                    ScrollBarWebBrowserHorizontal.Maximum = horMax;

                    // SmallChange is raised to at least 20 once the range exceeds 20, and it is
                    // never lowered. A step of 1 becomes 20 at horMax 600 but stays 1 at horMax
                    // 15.
                    int changeValue = (int)ScrollBarWebBrowserHorizontal.SmallChange;
                    if (changeValue < 20 && horMax > 20) changeValue = 20;
                    ScrollBarWebBrowserHorizontal.SmallChange = changeValue;

                    // LargeChange is the smaller of the range and the visible width. With a width
                    // of 400, horMax 600 gives 400 and horMax 150 gives 150.
                    if (horMax < ScrollBarWebBrowserHorizontal.ActualWidth) ScrollBarWebBrowserHorizontal.LargeChange = horMax;
                    else ScrollBarWebBrowserHorizontal.LargeChange = ScrollBarWebBrowserHorizontal.ActualWidth;

                    ScrollBarWebBrowserHorizontal.Visibility = Visibility.Visible;
                    RowWebBrowserScroll.Height = new GridLength(1, GridUnitType.Auto);
                }
                else
                {
                    ScrollBarWebBrowserHorizontal.Visibility = Visibility.Collapsed;
                    RowWebBrowserScroll.Height = new GridLength(0);
                }

                //vertical
                if (vertMax > 0)
                {
                    ScrollBarWebBrowserVertical.Maximum = vertMax;
                    ScrollBarWebBrowserVertical.ViewportSize = ScrollBarWebBrowserVertical.ActualHeight + vertMax;

                    int changeValue = (int)ScrollBarWebBrowserVertical.SmallChange;
                    if (changeValue < 20 && vertMax > 20) changeValue = 20;
                    ScrollBarWebBrowserVertical.SmallChange = changeValue;

                    // Same rule as the horizontal bar, using ActualHeight. With a height of 300,
                    // vertMax 1500 gives 300.
                    if (vertMax < ScrollBarWebBrowserVertical.ActualHeight) ScrollBarWebBrowserVertical.LargeChange = vertMax;
                    else ScrollBarWebBrowserVertical.LargeChange = ScrollBarWebBrowserVertical.ActualHeight;

                    ScrollBarWebBrowserVertical.Visibility = Visibility.Visible;
                    ColumnWebBrowserScroll.Width = new GridLength(1, GridUnitType.Auto);
                }
                else
                {
                    ScrollBarWebBrowserVertical.Visibility = Visibility.Collapsed;
                    ColumnWebBrowserScroll.Width = new GridLength(0);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "WebBrowserScrollChanged", true);
            }
        }
        /// <summary>
        /// Hide, Show and Reposition do nothing before InitWebBrowser has created the overlay.
        /// Their errors are logged, not thrown.
        /// </summary>
        public void Hide()
        {
            try
            {
                if (_webBrowserOverlayWf == null)
                    return;

                _webBrowserOverlayWf.OverlayForm.Hide();
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }

        }

        public void Show()
        {
            try
            {
                if (_webBrowserOverlayWf == null)
                    return;

                _webBrowserOverlayWf.ShowOverlayForm();
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }

        public void Reposition()
        {
            try
            {
                if (_webBrowserOverlayWf == null)
                    return;

                _webBrowserOverlayWf.Reposition();
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }

        /// <summary>
        /// A wheel over the WPF placeholder is handled the same way as a wheel reported by the
        /// overlay.
        /// </summary>
        private void WebBrowserTarget_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            WebBrowserMouseWheel(e.Delta);
        }

        /// <summary>
        /// Fires for user drags and also for values set in code, including the wheel handler and
        /// SetMailBody.
        /// </summary>
        private void ScrollBarWebBrowserVertical_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                _webBrowserOverlayWf.VerticalScrollTo((int)e.NewValue);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "scrollBarWebBrowserVertical_ValueChanged", true);
            }
        }

        private void ScrollBarWebBrowserHorizontal_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            try
            {
                _webBrowserOverlayWf.HorizontalScrollTo((int)e.NewValue);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "scrollBarWebBrowserHorizontal_ValueChanged", true);
            }
        }

        /// <summary>
        /// The overlay is repositioned and given the new text first. Then both bars are reset to 0.
        /// A bar that was not already at 0 raises ValueChanged, which scrolls the new document to
        /// its start.
        /// </summary>
        public void SetMailBody(string mailBody)
        {
            if (_webBrowserOverlayWf != null)
            {
                _webBrowserOverlayWf.Reposition();
                _webBrowserOverlayWf.SetDocumentText(mailBody);

                ScrollBarWebBrowserVertical.Value = 0;
                ScrollBarWebBrowserHorizontal.Value = 0;
            }
        }


        /// <summary>
        /// Does nothing if the overlay was never created. Errors are logged, not thrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_webBrowserOverlayWf == null)
                    return;

                _webBrowserOverlayWf.Dispose();
            }
            catch (Exception ex)
            {
                Log.WriteError(ex.ToString(), true);
            }
        }
    }
}
