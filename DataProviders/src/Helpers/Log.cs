using System;
using System.IO;

namespace Helpers
{
    /// <summary>
    /// The program's log: logs\yyyy-MM-dd.log beside the exe, one file a day. The installer
    /// watches today's file grow while the first mail download runs.
    /// </summary>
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
                LogPath = Path.Combine(value, LogsFolderName);
            }
        }
        public static void InitLog()
        {
            logPath = AppDomain.CurrentDomain.BaseDirectory;
        }

        private static string LogFileName
        {
            get { return DateTime.Now.ToString("yyyy-MM-dd") + ".log"; }
        }

        public static void Write(string logString)
        {
            WriteToFile(LogFileName, logString);
        }

        /// <summary>
        /// This library has no UI, so a requested popup is only noted in the log.
        /// </summary>
        public static void WriteError(string logString, bool showErrorPopup = false)
        {
            WriteToFile(LogFileName, (showErrorPopup ? "ERROR (popup) " : "ERROR ") + logString);
        }

        public static void WriteTime(string mark)
        {
            WriteToFile(LogFileName, mark);
        }

        public static void WriteTime(string mark, DateTime dt1, DateTime dt2)
        {
            // For example, dt1 10:00:00.000 and dt2 10:00:01.250 log "1250ms :: mark".
            WriteToFile(LogFileName, (dt2 - dt1).TotalMilliseconds.ToString() + "ms :: " + mark);
        }

        public static void WriteToFile(string fname, string logString)
        {
            // Any logging failure is swallowed so the caller continues.
            try
            {
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }
                // Serializes appends so concurrent writers do not interleave entries.
                lock (lockObject)
                {
                    using (FileStream writer = new FileStream(Path.Combine(logPath, fname), FileMode.Append))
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
