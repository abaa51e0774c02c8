using System;
using System.Text;

namespace VisioTask
{
    /// <summary>
    /// Finds a newly opened window by taking two snapshots of the desktop's child windows, one
    /// before and one after, and comparing them in GetNewHandle.
    /// </summary>
    class OutlookInspectorFinder
    {
        public void FirstEnumeration()
        {
            // Only this pass clears the second list, so call FirstEnumeration before each
            // SecondEnumeration. Otherwise the second snapshot builds up across runs.
            infoList0.Clear();
            infoList1.Clear();
            // The extra data value 0 routes results into the first snapshot.
            WindowEx.EnumChildWindows(IntPtr.Zero, new WindowEx.EnumWindowsDelegate(EnumWindowsProc), new IntPtr(0));
        }

        public void SecondEnumeration()
        {            
            // Any nonzero extra data routes results into the second snapshot.
            WindowEx.EnumChildWindows(IntPtr.Zero, new WindowEx.EnumWindowsDelegate(EnumWindowsProc), new IntPtr(1));
        }

        WindowExInfoList infoList0 = new WindowExInfoList();
        WindowExInfoList infoList1 = new WindowExInfoList();
        public string inspectorCaption = "";

        /// <summary>
        /// Called once per window. Exceptions are caught here, so one failing window does not stop
        /// the walk, and the return value is always 1, which keeps enumeration going.
        /// </summary>
        private int EnumWindowsProc(IntPtr hwnd, IntPtr extraData)
        {                        
            try
            {
                WindowExInfoList infoList;
                StringBuilder sb = new StringBuilder(10000);

                if (extraData.ToInt32() == 0)
                    infoList = infoList0;
                else
                    infoList = infoList1;
                    
                WindowExInfo info = new WindowExInfo();
                info.handle = hwnd;
                WindowEx.GetWindowText(hwnd, sb, 10000);
                info.caption = sb.ToString();                
                info.windowStyle = WindowEx.GetWindowLong(hwnd, WindowEx.GWL_STYLE);
                info.windowExStyle = WindowEx.GetWindowLong(hwnd, WindowEx.GWL_EXSTYLE);                
                info.isVisible = WindowEx.IsWindowVisible(hwnd);

                // With an empty caption, every window is recorded. Otherwise only windows whose
                // caption matches exactly are kept.
                if (inspectorCaption == "")
                {
                    infoList.Add(info);
                }
                else if(sb.ToString() == inspectorCaption)
                {
                    infoList.Add(info);
                }
                else
                {
                    info = null;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "EnumWindowProc", true);
            }

            return 1;       // continue enumeration
        }

        /// <summary>
        /// Picks in this order: a handle absent from the first snapshot; else a window that went
        /// from hidden to visible (the last such wins); else the first hidden window; else the
        /// first entry. If nothing matches or an error occurs, it returns IntPtr.Zero.
        /// </summary>
        public IntPtr GetNewHandle()
        {            
            try
            {
                WindowExInfo info = null;
                int i = 0;

                for (i = 0; i < infoList1.Count; i++)
                {
                    WindowExInfo oldWindowExInfo = infoList0.GetByHandle(infoList1[i].handle);                    

                    if (oldWindowExInfo == null)
                        return infoList1[i].handle;                    
                    else
                        if (!oldWindowExInfo.isVisible && infoList1[i].isVisible)
                            info = oldWindowExInfo;                                    
                }

                if (info != null) return info.handle;

                for (i = 0; i < infoList1.Count; i++)
                {
                    if (!infoList1[i].isVisible)
                        return infoList1[i].handle;
                }

                if (infoList1.Count > 0)
                    return infoList1[0].handle;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "GetNewHandle", true);
            }

            return IntPtr.Zero;
        }
    }
}
