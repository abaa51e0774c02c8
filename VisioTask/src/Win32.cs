using System;
using System.Windows;
using System.Runtime.InteropServices;

static class Win32
{
    /// <summary>
    /// Sequential layout matches the native POINT that ClientToScreen writes back into.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// Convert.ToInt32 rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4. Values outside
        /// the int range throw OverflowException.
        /// </summary>
        public POINT(Point pt)
            : this(Convert.ToInt32(pt.X), Convert.ToInt32(pt.Y))
        {
        }
    }

    [DllImport("User32.dll")]
    internal static extern bool MoveWindow(
        IntPtr hWnd,
        int X,
        int Y,
        int nWidth,
        int nHeight,
        bool bRepaint);

    [DllImport("user32.dll")]
    internal static extern bool ClientToScreen(
        IntPtr hWnd,
        ref POINT lpPoint);

}
