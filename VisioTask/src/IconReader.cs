using System;
using System.Runtime.InteropServices;

namespace VisioTask
{
    /// <summary>
    /// Reads the shell's icon for a file type through SHGetFileInfo. The file need not exist: with
    /// SHGFI_USEFILEATTRIBUTES the shell answers for the extension alone (".docx" or "x.docx").
    /// </summary>
    public static class IconReader
    {
        const uint SHGFI_ICON = 0x000000100;
        const uint SHGFI_LARGEICON = 0x000000000;
        const uint SHGFI_SMALLICON = 0x000000001;
        const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
        const uint SHGFI_LINKOVERLAY = 0x000008000;
        const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Returns a copy of the icon, or null when the shell has none. The shell's handle is
        /// destroyed here, so the copy is the caller's to dispose.
        /// </summary>
        public static System.Drawing.Icon GetFileIcon(string name, IconSize size, bool linkOverlay)
        {
            try
            {
                uint flags = SHGFI_ICON | SHGFI_USEFILEATTRIBUTES;
                if (linkOverlay)
                {
                    flags |= SHGFI_LINKOVERLAY;
                }
                flags |= (size == IconSize.Small) ? SHGFI_SMALLICON : SHGFI_LARGEICON;

                SHFILEINFO shfi = new SHFILEINFO();
                SHGetFileInfo(name, FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), flags);
                if (shfi.hIcon == IntPtr.Zero)
                {
                    return null;
                }

                System.Drawing.Icon icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(shfi.hIcon).Clone();
                DestroyIcon(shfi.hIcon);
                return icon;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "IconReader.GetFileIcon", false);
            }
            return null;
        }
    }
}
