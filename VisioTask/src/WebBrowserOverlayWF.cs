using System;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Threading;
using Helpers;

namespace VisioTask
{
    /// <summary>
    /// Borderless WinForms window hosting a WebBrowser, kept over the screen area of a WPF element
    /// in its window. It follows the window's moves, resizes and opacity, reports the content's
    /// scroll range and mouse enter and leave, and scrolls on request.
    /// </summary>
    public class WebBrowserOverlayWF:IDisposable
    {
        public WebBrowserExtended WebBrowser { get { return _wb; } }
        WebBrowserExtended _wb = new WebBrowserExtended();
        /// <summary>
        /// The maxima stay -1 until GetRenderedScroll measures a document with a body. After that
        /// they are never negative.
        /// </summary>
        public int verticalScrollMinimum = -1;
        public int verticalScrollMaximum = -1;
        public int horizontalScrollMinimum = -1;
        public int horizontalScrollMaximum = -1;

        Window _owner;
        FrameworkElement _placementTarget;
        EventHandler _opacityChanged;

        Form _form;
        public Form OverlayForm { get { return _form; } }

        public bool isClosing = false;
        public bool isActive = false;

        public SimpleCallback OverlayDeactivated;
        public SimpleCallback OverlayMouseEnter;
        public SimpleCallback OverlayMouseLeave ;

        public const int SB_HORZ = 0x0;
        public const int SB_VERT = 0x1;
        public const int WM_HSCROLL = 0x0114;
        public const int WM_VSCROLL = 0x0115;
        public const int SB_THUMBPOSITION = 4;
        public const int SB_BOTTOM = 0x7;
        public const int SB_OFFSET = 13;

        public int verticalScrollPosition = 0;
        public int horizontalScrollPosition = 0;

        public OnRenderChangedCallback OnRenderChanged;
        public OnMouseWheelCallback OnMouseWheel;

        WindowExInfoList infoList = new WindowExInfoList();

        bool mouseEnterRaised = false;
        /// <summary>
        /// Needs a loaded Document. MouseOver goes to the same handler as MouseMove, so whichever
        /// arrives first raises OverlayMouseEnter.
        /// </summary>
        public void SetWBEvents()
        {
            if (isClosing) return;

            try
            {
                _wb.Document.MouseMove += new HtmlElementEventHandler(Document_MouseMove);
                _wb.Document.MouseOver += new HtmlElementEventHandler(Document_MouseMove);
                _wb.Document.MouseLeave += new HtmlElementEventHandler(Document_MouseLeave);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetWBEvents", true);
            }

        }

        /// <summary>
        /// Left, Top, Width and Height are all scaled by the ScreenSettings factors.
        /// </summary>
        private void SetInitialCoordinates()
        {
            try
            {
                Point pos = _placementTarget.TranslatePoint(new Point(), _owner);
                Point size = new Point(_placementTarget.ActualWidth, _placementTarget.ActualHeight);

                _form.Left = (int)((_owner.Left + pos.X) * ScreenSettings.dpiWidthFactor);
                _form.Top = (int)((_owner.Top + pos.Y) * ScreenSettings.dpiHeightFactor);
                _form.Width = (int)(size.X * ScreenSettings.dpiWidthFactor);
                _form.Height = (int)(size.Y * ScreenSettings.dpiHeightFactor);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetInitialCoordinates", true);
            }
        }

        /// <summary>
        /// Failures anywhere in setup go to ExceptionHandler, so the object may exist with some
        /// handlers unattached.
        /// </summary>
        public WebBrowserOverlayWF(FrameworkElement placementTarget, bool isTooltip)
        {
            try
            {
                _placementTarget = placementTarget;
                var owner = Window.GetWindow(placementTarget);   
                this._owner = owner;

                _wb.ScriptErrorsSuppressed = true;
                _wb.ScrollBarsEnabled = false;
                _wb.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(_wb_DocumentCompleted);

                _form = new Form();
                // Without Manual, the Form's default start position would override Left and Top
                // when it is first shown.
                _form.StartPosition = FormStartPosition.Manual;
                SetInitialCoordinates();
                _form.Opacity = owner.Opacity;
                _form.ShowInTaskbar = false;
                _form.FormBorderStyle = FormBorderStyle.None;

                _form.Activated +=new EventHandler(overlayFormActivated);
                _form.Deactivate += new EventHandler(overlayFormDeactivated);


                _wb.Dock = DockStyle.Fill;
                _form.Controls.Add(_wb);

                _form.MouseWheel += new MouseEventHandler(_form_MouseWheel);

                owner.LocationChanged += new EventHandler(delegateOnSizeLocationChanged);
                owner.SizeChanged += new SizeChangedEventHandler(delegateOnSizeLocationChanged);
                // A tooltip window follows its own minimize/restore. Any other owner must itself
                // have an Owner window, or this line throws and the rest of setup is skipped.
                if (owner is MailTooltipForm)
                {
                    owner.StateChanged += new EventHandler(delegateMinimizeRestore);
                }
                else
                {
                    owner.Owner.StateChanged += new EventHandler(delegateMinimizeRestore);
                }
                _placementTarget.SizeChanged += new SizeChangedEventHandler(delegateOnSizeLocationChanged);

                SoundOff();

                // If the window is not yet visible, showing is deferred to SourceInitialized, when
                // its HWND exists to act as the Form's owner.
                if (owner.IsVisible)
                    InitialShow();
                else
                    owner.SourceInitialized += (param0, param1) => { InitialShow(); };

                // WPF Opacity has no CLR change event, so a property descriptor is used to copy
                // every new value onto the Form.
                var dpd = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(UIElement.OpacityProperty, typeof(Window));

                _opacityChanged = (param0, param1) => { _form.Opacity = _owner.Opacity; };
                dpd.AddValueChanged(owner, _opacityChanged);


            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "WebBrowserOverlayWF", true);
            }
        }
        void _form_MouseWheel(object sender, MouseEventArgs e)
        {
            try
            {
                if (OnMouseWheel != null)
                    OnMouseWheel(e.Delta);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "_form_MouseWheel", true);
            }
        }

        void Window_Scroll(object sender, HtmlElementEventArgs e)
        {
            try
            {
                verticalScrollPosition = e.MousePosition.Y;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "Window_Scroll",true);
            }
        }

        void LogScroll()
        {
            try
            {
                if (_wb.Document.Body == null)
                    Log.WriteTime("Body == NULL");
                else
                    Log.WriteTime(
                        _wb.Document.Body.ScrollRectangle.ToString() + " "
                        + _wb.Document.Body.InnerHtml);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "LogScroll",true);
            }
        }


        void _wb_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                GetRenderedScroll();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "_wb_DocumentCompleted",true);
            }
        }

        /// <summary>
        /// Range is content size minus viewport, clamped at 0. Example: body scroll height 1500,
        /// browser height 400 gives 1100; content of 300 gives 0. It is rerun after each reposition
        /// because the viewport size changes.
        /// </summary>
        void GetRenderedScroll()
        {
            try
            {
                if (this.WebBrowser.Document == null)
                    return;

                if (this.WebBrowser.Document.Body == null)
                    return;

                horizontalScrollMaximum = this.WebBrowser.Document.Body.ScrollRectangle.Width - _wb.Width;
                verticalScrollMaximum = this.WebBrowser.Document.Body.ScrollRectangle.Height - _wb.Height;

                if (horizontalScrollMaximum < 0)
                    horizontalScrollMaximum = 0;

                if (verticalScrollMaximum < 0)
                    verticalScrollMaximum = 0;

                if (OnRenderChanged != null)
                    OnRenderChanged(horizontalScrollMaximum, verticalScrollMaximum);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "",true);
            }
        }

        /// <summary>
        /// DocumentText loads asynchronously. The scroll reset applies to whatever body exists now,
        /// and the new range arrives later through DocumentCompleted.
        /// </summary>
        public void SetDocumentText(string text)
        {
            try
            {
                WebBrowser.DocumentText = text;
                if (WebBrowser.Document.Body != null)
                    WebBrowserScrollTo(0, 0);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "SetDocumentText",true);
               
            }
        }

        void Document_MouseLeave(object sender, HtmlElementEventArgs e)
        {
            try
            {
                mouseEnterRaised = false;
                if (OverlayMouseLeave != null)
                    OverlayMouseLeave();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "_form_MouseLeave",true);
            }
        }

        /// <summary>
        /// The flag ensures enter is raised once per stay; only MouseLeave clears it.
        /// </summary>
        void Document_MouseMove(object sender, HtmlElementEventArgs e)
        {
            try
            {
                if (!mouseEnterRaised)
                {
                    mouseEnterRaised = true;
                    if (OverlayMouseEnter != null)
                        OverlayMouseEnter();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "_form_MouseEnter",true);
            }
        }

        void overlayFormActivated(object sender, EventArgs e)
        {
            try
            {
                isActive = true;
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "overlayFormActivated",true);
            }
            
        }
        void overlayFormDeactivated(object sender, EventArgs e)
        {
            try
            {
                // Cleared before the callback so the callback already sees the overlay as
                // inactive.
                isActive = false;

                if (OverlayDeactivated != null)
                    OverlayDeactivated();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "overlayFormActivated",true);
            }
            
        }

        /// <summary>
        /// Removing a new delegate instance works because delegates compare equal by target and
        /// method.
        /// </summary>
        public void DetachEventHandlers()
        {
            try
            {
                if (_opacityChanged != null)
                    System.ComponentModel.DependencyPropertyDescriptor.FromProperty(UIElement.OpacityProperty, typeof(Window)).RemoveValueChanged(_owner, _opacityChanged);
                _owner.LocationChanged -= new EventHandler(delegateOnSizeLocationChanged);
                _owner.SizeChanged -= new SizeChangedEventHandler(delegateOnSizeLocationChanged);
                _owner.Owner.StateChanged -= new EventHandler(delegateMinimizeRestore);
                _placementTarget.SizeChanged -= new SizeChangedEventHandler(delegateOnSizeLocationChanged);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc,"",true);
            }
        }

        void delegateIsClosing(object sender, EventArgs e)
        {
            isClosing = true;
        }

        public void Close()
        {
            try
            {
                // Set first so pending Reposition, show and scroll calls return early.
                isClosing = true;
               
                OverlayForm.Close();

            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "Close",true);
            }
        }



        public void ShowOverlayForm()
        {
            try
            {
                if (isClosing) return;
                OverlayForm.Show();
                
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "ShowOverlayForm",true);
            }
        }
        void delegateMinimizeRestore(object sender, EventArgs e)
        {
            try
            {
                MinimizeRestore();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "delegateMinimizeRestore",true);
            }

        }

        void delegateOnSizeLocationChanged(object sender, EventArgs e)
        {
            try
            {
                OnSizeLocationChanged();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "delegateOnSizeLocationChanged",true);
            }

        }

        /// <summary>
        /// The WPF HWND is wrapped in a NativeWindow only to serve as the IWin32Window owner, so
        /// the overlay stays above its owner and minimizes with it. ReleaseHandle detaches the
        /// wrapper without destroying the window.
        /// </summary>
        void InitialShow()
        {
            try
            {
                var nativeWin = new NativeWindow();
                nativeWin.AssignHandle(( PresentationSource.FromVisual(_owner) as System.Windows.Interop.HwndSource).Handle);

                

                if (!_form.Visible)
                    _form.Show(nativeWin);

                nativeWin.ReleaseHandle();
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "InitialShow", true);
            }
        }

        DispatcherOperation _repositionCallback;

        /// <summary>
        /// Bursts of move and size events collapse into one Reposition: only one Input-priority
        /// operation is queued until Reposition clears the field.
        /// </summary>
        void OnSizeLocationChanged()
        {
            try
            {
                if (isClosing) return;

                SimpleDelegate d = () => { Reposition(); };
                if (_repositionCallback == null)
                {
                    _repositionCallback = _owner.Dispatcher.BeginInvoke(d, DispatcherPriority.Input, null); ;
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "OnSizeLocationChanged",true);
            }
        }

        /// <summary>
        /// TranslatePoint gives device-independent units relative to the window's client area.
        /// TransformToDevice turns them into pixels and ClientToScreen into screen coordinates.
        /// Example at 1.5 scale: offset (10,20) becomes (15,30), and size 400×300 becomes 600×450.
        /// </summary>
        public void Reposition()
        {
            try
            {
                if (isClosing) return;

                // Cleared before the work so events raised during MoveWindow queue a fresh
                // reposition.
                this._repositionCallback = null;

                Point pos = _placementTarget.TranslatePoint(new Point(), _owner);
                Point size = new Point(_placementTarget.ActualWidth, _placementTarget.ActualHeight);

                HwndSource hs = PresentationSource.FromVisual(_owner) as HwndSource;

                if (hs != null)
                {
                    CompositionTarget ct = hs.CompositionTarget;
                    pos = ct.TransformToDevice.Transform(pos);
                    size = ct.TransformToDevice.Transform(size);
                    Win32.POINT p1 = new Win32.POINT(pos);
                    Win32.ClientToScreen(hs.Handle, ref p1);

                    Win32.POINT p2 = new Win32.POINT(size);

                    Win32.MoveWindow(_form.Handle, p1.X, p1.Y, p2.X, p2.Y, true);

                    GetRenderedScroll();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "Reposition",true);
            }

        }

        public void MinimizeRestore()
        {
        }

        public void SoundOff()
        {
        }

        /// <summary>
        /// Positions are stored as given, without clamping to the maxima, so the single-axis
        /// methods keep the other axis.
        /// </summary>
        public void WebBrowserScrollTo(int newHorizontalPosition, int newVerticalPosition)
        {
            try
            {
                if (null == WebBrowser.Document) return;
                if (isClosing) return;

                verticalScrollPosition = newVerticalPosition;
                horizontalScrollPosition = newHorizontalPosition;

                WebBrowser.Document.Window.ScrollTo(new System.Drawing.Point(horizontalScrollPosition, verticalScrollPosition));
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "WebBrowserScrollTo",true);
            }
        }

        public void HorizontalScrollTo(int newHorizontalPosition)
        {
            try
            {
                WebBrowserScrollTo(newHorizontalPosition, verticalScrollPosition);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "HorizontalScrollTo",true);
            }
        }

        public void VerticalScrollTo(int newVerticalPosition)
        {
            try
            {
                WebBrowserScrollTo(horizontalScrollPosition, newVerticalPosition);
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, "VerticalScrollTo",true);
            }
        }
        /// <summary>
        /// The browser is disposed before the Form that hosts it. Owner event handlers are not
        /// detached here; DetachEventHandlers does that.
        /// </summary>
        public void Dispose()
        {

            if (_wb != null) _wb.Dispose();
            if (_form != null) _form.Dispose();

        }
    }
}
