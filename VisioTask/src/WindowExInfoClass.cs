using System;
using System.Collections.Generic;
using System.Windows;

namespace VisioTask
{
    /// <summary>
    /// Snapshot of one window's handle, caption, class, styles and visibility.
    /// </summary>
    public class WindowExInfo
    {
        public IntPtr handle = IntPtr.Zero;
        public string caption = "";
        public string className = "";
        public int windowStyle = 0;
        public int windowExStyle = 0;
        public bool isVisible = false;

        public WindowExInfo()
        {
            
        }
    }

    public class WindowExInfoList:List<WindowExInfo>
    {
        /// <summary>
        /// Linear search that returns the first match, or null when no entry has the handle.
        /// </summary>
        public WindowExInfo GetByHandle(IntPtr handle)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].handle == handle)
                    return this[i];
            }
            return null;
        }



    }
}
