using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace VisioTaskInstaller
{
    public static class Log
    {
        const string LogsFolderName = "logs";
        private static string LogPath = "";

        private static object lockObject = new object();
        public static string logPath
        {
            get
            {
                // Empty means not yet set, so the first read resolves the folder beside the
                // running executable.
                if (LogPath == "")
                {
                    InitLog();
                }
                return LogPath;
            }
            set
            {
                // Appends "logs\\" directly, so the value must end with a path separator.
                LogPath = value + "logs\\";
            }
        }
        public static void InitLog()
        {
            logPath = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + "\\";
        }
        
        public static void Write(string logString)
        {
            WriteToFile("logInstall.txt", logString);
        }

        public static void WriteError(string logString, bool showErrorPopup = false)
        {
            WriteToFile("logInstall.txt", logString);
            if (showErrorPopup) {
                MessageBox.Show(logString);
            }
        }

        public static void WriteTime(string mark, DateTime dt1, DateTime dt2)
        {
            // For example, dt1 10:00:00.000 and dt2 10:00:01.250 log "1250ms :: mark".
            WriteToFile("logInstall.txt", (dt2 - dt1).TotalMilliseconds.ToString() + "ms :: " + mark);
        }

        public static void WriteToFile(string fname, string logString)
        {
            // Any logging failure is swallowed so the caller continues.
            try
            {
                if (!System.IO.Directory.Exists(logPath))
                {
                    System.IO.Directory.CreateDirectory(logPath);
                }
                // Serializes appends so concurrent writers do not interleave entries.
                lock (lockObject)
                {
                    using (System.IO.FileStream writer = new System.IO.FileStream(logPath + fname, System.IO.FileMode.Append))
                    {
                        using (StreamWriter sw = new StreamWriter(writer))
                        {
                            sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffff") + " > " + logString);
                            sw.WriteLine("".PadRight(26, '-'));
                        }
                    }
                }
            }
            catch {
            }
        }
    }
}
