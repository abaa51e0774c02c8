using System;
using System.IO;
using System.Runtime.InteropServices;
using Ionic.Zip;

namespace VisioTaskInstaller
{
    /// <summary>
    /// What the wizard knows about the installation: the chosen folders and their checks, the
    /// sizes, the progress flags of each step, the registration values from key.txt and the
    /// embedded application zip.
    /// </summary>
    public class InstallationInfo
    {
        public String appPath;
        public String filesPath;
        public String errorString;
        public String regName;
        public String regKey;
        public String regEmail;

        public Boolean appPathFree;
        public Boolean appPathAccess;
        public Boolean filesPathFree;
        public Boolean filesPathAccess;
        public Boolean isTrial;
        public Boolean isUpdate;
        public Boolean alreadyExtracted;
        public Boolean initialMailLoaded;
        public Boolean applicationClosed;
        public Boolean initialMailLoadingFailed;
        public Boolean filesDeleted;
        public Boolean regInfoLoaded;

        public ulong appSize;
        public ulong filesSize;
        public ulong appPathFreeSpace;
        public ulong filesPathFreeSpace;

        public ZipFile zipFile;

        /// <summary>
        /// Free bytes available to the caller, total bytes and total free bytes of the drive that
        /// holds the folder.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetDiskFreeSpaceEx(string lpDirectoryName,
            out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

        /// <summary>
        /// True when a file can be created in the folder; the probe file is deleted again.
        /// </summary>
        public static Boolean PathCanBeWritten(String path)
        {
            try
            {
                String probe = System.IO.Path.Combine(path, Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(probe, "");
                File.Delete(probe);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A byte count as text in the largest fitting unit, for example 31457280 gives "30 MB".
        /// </summary>
        public static String ToFileSize(ulong size)
        {
            String[] units = { "bytes", "KB", "MB", "GB", "TB" };
            double value = size;
            int unit = 0;
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return String.Format("{0:0.##} {1}", value, units[unit]);
        }
    }

    /// <summary>
    /// What the finish tab reports (SetTabControlFinish).
    /// </summary>
    public enum FinishTabMode
    {
        ok,
        notInstalled,
        installedButMailNotLoaded,
        showErrorString,
        updateComplete
    }
}
