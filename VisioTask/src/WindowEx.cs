using System;
using System.Data;
using System.Windows;
using System.Text;
using System.Runtime.InteropServices;
using Helpers;

namespace VisioTask
{
    /// <summary>
    /// Win32 declarations and helpers for changing window styles, z-order and taskbar presence.
    /// </summary>
    public class WindowEx
    {
        //GetWindowLong index option codes
        public const int GWL_HWNDPARENT = (-8);

        //GetWindowLong/SetWindowLong index option codes
        public const int GWL_STYLE = (-16);

        //GetWindowLong/SetWindowLong index option codes
        public const int GWL_EXSTYLE = (-20);

        //GetWindowLong/SetWindowLong index option codes
        public const int GWL_ID = (-12);

        //GetWindowLong/SetWindowLong index option codes
        public const int GWL_USERDATA = (-21);

        //GetWindowLong/SetWindowLong index option codes
        public const int GWL_HINSTANCE = (-6);

        //GetWindowLong/SetWindowLong index option codes
        public const int GWL_WNDPROC = (-4);

        public const int WS_EX_TOOLWINDOW = 0x00000080;

        /// ExtendedStyle to allow a window to be shown on TaskBar
        public const int WS_EX_APPWINDOW = 0x40000;            

        //SetWindowPos index option codes
        public const int SwpFramechanged = 0x0020;

        //SetWindowPos index option codes
        public const int SwpNomove = 0x0002;

        //SetWindowPos index option codes
        public const int SwpNosize = 0x0001;

        //SetWindowPos index option codes
        public const int SwpNozorder = 0x0004;

        //SetWindowPos index option codes
        public const int SwpShowWindow = 0x0040;

        //Window Exstyle identifiers
        public const int WsExDlgmodalframe = 0x0001;

        //GetWindowLong/SetWindowLong index option codes
        public const int GwlExstyle = (-20);


        [DllImport("kernel32.dll")]
        public static extern int GetLastError();

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hwnd, int index);

       

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

       

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

       

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string lclassName, string windowTitle);

       

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, String lpWindowName);

       

        /// <summary>
        /// The class name is passed as IntPtr.Zero so that windows are matched by title alone.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        public static extern IntPtr FindWindowByCaption(IntPtr ZeroOnly, string lpWindowName);

      

        [DllImport("user32.dll")]
        public static extern bool SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

      

        [DllImport("user32.dll")]
        public static extern bool BringWindowToTop(IntPtr hWnd);

       

        /// <summary>
        /// Return nonzero to continue enumeration and zero to stop. The delegate instance must stay
        /// referenced for the whole call.
        /// </summary>
        public delegate int EnumWindowsDelegate(IntPtr hwnd, IntPtr extraData); // Callback Method

        [DllImport("user32", CharSet = CharSet.Auto, SetLastError=true)]
        public static extern bool EnumWindows(EnumWindowsDelegate callback, IntPtr extraData);

        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsDelegate callback, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetWindowText(IntPtr hWnd, [Out, MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int FormatMessage(int dwFlags, String lpSource ,int dwMessageId, int dwLanguageId, StringBuilder lpBuffer, int nSize, String[] Arguments); 

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        public static bool GetShowIcon(UIElement element)
        {
            return (bool)element.GetValue(ShowIconProperty);
        }

        /// <summary>
        /// Default is true. The callback runs on any change, whichever value is set, and casts to
        /// Window, so attaching it to another element type throws.
        /// </summary>
        public static readonly DependencyProperty ShowIconProperty = 
          DependencyProperty.RegisterAttached("ShowIcon", typeof(bool), typeof(WindowEx), 
          new FrameworkPropertyMetadata(true, 
            delegate (DependencyObject d, DependencyPropertyChangedEventArgs e) 
                {
                    RemoveIcon((Window)d);
                })
            );

        /// <summary>
        /// The handler is added to SourceInitialized because the HWND does not exist earlier. On a
        /// window already past that point, it never runs.
        /// </summary>
        public static void RemoveIcon(Window window)
        {
            window.SourceInitialized += (s, e) =>
                {
                    IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
                    int extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
                    SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WsExDlgmodalframe);
                    // The style change is cached by the system until SetWindowPos with
                    // FRAMECHANGED makes it redraw the frame. The other flags keep position, size
                    // and z-order.
                    SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SwpNomove | SwpNosize | SwpNozorder | SwpFramechanged);
                };
        }

        public static void SetShowIcon(UIElement element, bool value)
        {
            element.SetValue(ShowIconProperty, value);
        }

        /// <summary>
        /// Setting TOOLWINDOW and clearing APPWINDOW removes the taskbar button.
        /// </summary>
        public static void HideTaskBarButtonWindow(IntPtr childHwnd)
        {

            int exStyle = WindowEx.GetWindowLong(childHwnd, WindowEx.GWL_EXSTYLE);

            // Make this window a tool window, which means it won't have a taskbar button:
            exStyle |= WindowEx.WS_EX_TOOLWINDOW;   // This window is a "tool window"
            exStyle &= ~WindowEx.WS_EX_APPWINDOW;   // No longer an app window (i.e. taskbar button)

            WindowEx.SetWindowLong(childHwnd, WindowEx.GWL_EXSTYLE, exStyle);

            // Activates the window!
            WindowEx.SetWindowPos(childHwnd, IntPtr.Zero, 0, 0, 0, 0,
                WindowEx.SwpNozorder + WindowEx.SwpNomove + WindowEx.SwpNosize + WindowEx.SwpShowWindow + WindowEx.SwpFramechanged);
        }

        /// <summary>
        /// HWND_TOPMOST (-1) followed by HWND_NOTOPMOST (-2) lifts the window above others without
        /// leaving it topmost.
        /// </summary>
        public static void BringToFront(IntPtr hWnd)
        {
            bool res;
            res=WindowEx.BringWindowToTop(hWnd);
            if (!res)
                Log.WriteError("BringWindowToTop error " + GetLastError().ToString(), true);

            res = WindowEx.SetWindowPos(hWnd, new IntPtr(-1), 0, 0, 0, 0,
                WindowEx.SwpNosize | WindowEx.SwpNomove | WindowEx.SwpShowWindow | WindowEx.SwpFramechanged);

            if (!res)
                Log.WriteError("SetWindowPos error " + GetLastError().ToString(),true);

            // The result of this last call is not logged.
            WindowEx.SetWindowPos(hWnd, new IntPtr(-2), 0, 0, 0, 0,
                WindowEx.SwpNosize | WindowEx.SwpNomove | WindowEx.SwpShowWindow | WindowEx.SwpFramechanged);
        }

        /// <summary>
        /// Names longer than the 128-character buffer come back truncated. A failed call yields an
        /// empty string, since the count returned is ignored.
        /// </summary>
        public static string GetWindowClassName(IntPtr hWnd)
        {
            StringBuilder className = new StringBuilder(128);
            int res = WindowEx.GetClassName(hWnd, className, className.Capacity); 
            return className.ToString();
        }
    }
}
