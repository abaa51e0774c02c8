using System;
using System.Windows;
using System.Windows.Interop;

namespace VisioTask
{
    /// <summary>
    /// Tells when the user starts and ends resizing a window by its border: Resizing when the size
    /// starts changing, Resized when the border is released. Moving the window raises neither.
    /// </summary>
    public class WindowResizeEventsBehavior
    {
        private const int WM_SIZING = 0x0214;
        private const int WM_EXITSIZEMOVE = 0x0232;

        private bool isResizing;
        private Window window;

        public event EventHandler Resizing;
        public event EventHandler Resized;

        public void Attach(Window _window)
        {
            window = _window;
            IntPtr handle = new WindowInteropHelper(window).Handle;
            // The handle is zero until the window's source exists, so the hook waits for
            // SourceInitialized.
            if (handle == IntPtr.Zero)
            {
                window.SourceInitialized += Window_SourceInitialized;
            }
            else
            {
                HwndSource.FromHwnd(handle).AddHook(WndProc);
            }
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // The handler detaches itself, so the hook is added once for this Attach.
            window.SourceInitialized -= Window_SourceInitialized;
            HwndSource.FromHwnd(new WindowInteropHelper(window).Handle).AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // WM_SIZING repeats through a border drag, so the flag raises Resizing only once per
            // drag. WM_EXITSIZEMOVE also ends a plain move, and the flag keeps that from raising
            // Resized.
            if (msg == WM_SIZING && !isResizing)
            {
                isResizing = true;
                EventHandler handler = Resizing;
                if (handler != null) handler(window, EventArgs.Empty);
            }
            else if (msg == WM_EXITSIZEMOVE && isResizing)
            {
                isResizing = false;
                EventHandler handler = Resized;
                if (handler != null) handler(window, EventArgs.Empty);
            }
            // Returning zero with handled left false lets the window process these messages as
            // usual.
            return IntPtr.Zero;
        }
    }
}
