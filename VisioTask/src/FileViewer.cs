using System;
using System.Diagnostics;
using System.IO;
using Helpers;

namespace VisioTask
{
    public class FileViewer
    {
        /// <summary>
        /// Returns true only when the file is missing and
        /// FileManager.instance.FindNotExistedFile(fid) succeeds. A null fid gives false.
        /// </summary>
        public static bool OpenFile(FileInfoData fid)
        {
            try
            {
                if (fid == null) return false;
                if (File.Exists(fid.fileName))
                {
                    try
                    {
                        // With a bare path, the shell opens the file in its associated program. If
                        // starting fails, the error is logged, not thrown.
                        Process process = new Process {StartInfo = new ProcessStartInfo(fid.fileName) {UseShellExecute = true}};
                        process.Start();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteError("FileListForm.dataGridFileList_MouseDoubleClick :: not assigned application\n" + "Exception: " + ex, false);
                    }
                }
                else
                {
                    if(FileManager.instance.FindNotExistedFile(fid))
                        return true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "OpenFile", true);
            }
            return false;
        }
    }
}
