using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using DataProviders.Enums;
using Microsoft.Win32;
using System.Data.SQLite;
using System.IO;
using System.Xml;

namespace VisioTask
{
    public class FileManager
    {
        private static string FileRootPath = "";
        /// <summary>
        /// Root folder for all task folders, always ending in a backslash. It is read once from
        /// filesPath in initialSettings.res next to the exe; on any error it falls back to the exe
        /// folder plus Files\.
        /// </summary>
        public static string fileRootPath
        {
            get
            {
                try
                {
                    // An empty FileRootPath means not loaded yet; once set, the value is cached
                    // for the life of the process.
                    if (FileRootPath == "")
                    {
                        try
                        {
                            String exePath = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                            XmlReader reader = XmlReader.Create(exePath + @"\initialSettings.res");
                            if (reader != null)
                            {
                                // A settings file without filesPath leaves the reader at the end,
                                // ReadElementString throws, and the fallback below is used.
                                reader.ReadToDescendant("filesPath");
                                String filesPath = reader.ReadElementString("filesPath");
                                // The backslash is appended so a task folder name can be
                                // concatenated directly.
                                FileRootPath = filesPath + @"\";
                                reader.Close();
                            }
                            else
                            {
                                FileRootPath = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + @"\Files\";
                            }
                        }
                        catch (Exception ex)
                        {
                            VisioTask.ExceptionHandler.HandleException(ex, "", true);
                            // A missing settings file also ends here, because XmlReader.Create
                            // throws for a file that does not exist.
                            FileRootPath = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + @"\Files\";
                        }
                    }
                }
                catch (Exception ex)
                {
                    VisioTask.ExceptionHandler.HandleException(ex, "fileRootPath getter", true);
                }

                return FileRootPath;
            }
        }

        private static FileManager Instance = null;
        /// <summary>
        /// Created on first access; the static methods go through this object.
        /// </summary>
        public static FileManager instance
        {
            get
            {
                try
                {
                    if (Instance == null)
                    {
                        Instance = new FileManager();
                    }
                }
                catch (Exception ex)
                {
                    VisioTask.ExceptionHandler.HandleException(ex, "getter instance", true);
                }

                return Instance;
            }
        }

        /// <summary>
        /// Every record created in this class is added to these lists before it is saved and
        /// removed after it is deleted; lookups here search only these lists.
        /// </summary>
        public List<FileInfoData> fileInfoList = new List<FileInfoData>();
        public List<FileLinkData> fileLinkList = new List<FileLinkData>();

        public FileManager()
        {
        }

        /// <summary>
        /// Turns a task name into a folder name by replacing quotes, *, ?, slashes and line breaks
        /// with '_'. A null name gives "". Different names can meet: a/b and a*b both become a_b.
        /// </summary>
        public static string ConvertTaskNameToDirectoryName(string escapeString)
        {
            string result = "";
            try
            {
                if (escapeString == null)
                {
                    Helpers.Log.Write("SQLiteCoder.Escape : escapeString == null !!!");
                    return "";
                }
                result = escapeString;

                // For example, Plan "Q3"/draft becomes Plan _Q3__draft.
                result = result.Replace(@"""", "_");
                result = result.Replace("'", "_");
                result = result.Replace("*", "_");
                result = result.Replace("?", "_");
                result = result.Replace("/", "_");
                result = result.Replace("\\", "_");
                result = result.Replace("\n", "_");
                result = result.Replace("\r", "_");
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "ConvertTaskNameToDirectoryName", true);
            }

            return result;
        }

        /// <summary>
        /// Looks for a link in this area whose file has the same bare name, ignoring case. There
        /// are three outcomes: null and false means no link has that name. The link and true means
        /// it already points at this exact path with this entryId. The link and false means the
        /// name is taken by a different path or entryId.
        /// </summary>
        public bool FindFileLinkDataInAreaByName(AreaCtrl areaCtrl, out FileLinkData fldResult, string fileName, string entryId)
        {
            fldResult = null;
            try
            {
                // Only the first link with a matching bare name counts; later links with the same
                // name are never looked at.
                for (int i = 0; i < areaCtrl.areaInfo.fileLinkDataList.Count; i++)
                {
                    FileLinkData fld = areaCtrl.areaInfo.fileLinkDataList[i];
                    if (fld.fileInfo != null)
                    {
                        if (fld.fileInfo.onlyFileName.ToLower() == Path.GetFileName(fileName).ToLower())
                        {
                            fldResult = fld;
                            // A full path compare needs an identical entryId as well, so the same
                            // path saved from a different mail still counts as a clash.
                            if (fld.fileInfo.fileName.ToLower() == fileName.ToLower() && fld.fileInfo.entryId == entryId)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "FindFileLinkDataInAreaByName", true);
            }
            return false;

        }


        /// <summary>
        /// Links a file to the area without moving it. Returns ok when a link is made or the user
        /// agrees to replace. Returns failed when the exact link already exists or the user
        /// declines, and cancelled for any other answer.
        /// </summary>
        public FileOperationStatus AddFileByFileName(AreaCtrl areaCtrl, string fileName, bool severalFiles, string entryId = "")
        {
            try
            {
                FileLinkData fldResult = null;
                bool fldFounded = FindFileLinkDataInAreaByName(areaCtrl, out fldResult, fileName, entryId);
                if (fldResult == null)
                {
                    FileInfoData fid = CreateFileInfoData(fileName, entryId);
                    if (!FileInfoAlreadyInArea(fid, areaCtrl.areaInfo.areaGuid))
                    {
                        AddFileLinkData(fid, areaCtrl.areaInfo.areaGuid);
                    }
                    return FileOperationStatus.ok;
                }
                else
                {
                    if (fldFounded)
                    {
                        return FileOperationStatus.failed;
                    }
                    else
                    {
                        AttachmentQuestionForm questionForm = new AttachmentQuestionForm();
                        questionForm.SetReplaceFilesRequest(System.IO.Path.GetFileName(fileName), severalFiles);
                        questionForm.ShowDialog();
                        if (questionForm.answer == 0)
                        {
                            // If the clashing file sits inside this area's folder, its record is
                            // repointed in place so every link to it follows. Otherwise only this
                            // link gets a new record, and the old record is not deleted here.
                            if (FileInArea(fldResult, areaCtrl.areaInfo.areaGuid))
                            {
                                fldResult.fileInfo.fileName = fileName;
                                fldResult.fileInfo.entryId = entryId;
                                fldResult.fileInfo.Save();
                            }
                            else
                            {
                                FileInfoData fid = CreateFileInfoData(fileName, entryId);

                                fldResult.fileInfo = fid;
                                fldResult.fileInfoGuid = fid.fileInfoGuid;
                                fldResult.Save();
                            }
                            return FileOperationStatus.ok;
                        }
                        else
                        {
                            // Answer 0 replaces, 1 skips this file (failed), and anything else
                            // cancels.
                            if (questionForm.answer == 1)
                            {
                                return FileOperationStatus.failed;
                            }
                            else
                            {
                                return FileOperationStatus.cancelled;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "AddFileByFileName", true);
            }
            return FileOperationStatus.failed;
        }


        /// <summary>
        /// Links files picked by the user to the area without moving them. The action is blocked
        /// once the trial has expired.
        /// </summary>
        public void AddFile(AreaCtrl areaCtrl)
        {
            try
            {
                if (SystemManagement.CheckIsExpired())
                {
                    MessageBox.Show("This action is disabled currently as your trial version is expired. Please check My Status in context menu.");
                    return;
                }
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Title = "Add file to " + areaCtrl.areaInfo.task;
                openFileDialog.Filter = "All files (*.*)|*.*;";
                openFileDialog.Multiselect = true;
                bool success = false;
                if (openFileDialog.ShowDialog() == true)
                {
                    // Unlike MoveFile, failed and cancelled results do not stop the loop; the
                    // animation plays if any file was linked.
                    foreach (String fileName in openFileDialog.FileNames)
                    {
                        FileOperationStatus fStatus = AddFileByFileName(areaCtrl, fileName, false);
                        if (fStatus == FileOperationStatus.ok)
                        {
                            success = true;
                        }
                    }
                    if (success)
                    {
                        areaCtrl.ShowAddFileAnimation();
                    }
                }
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "FileManager.AddFile", true);
            }
        }


        /// <summary>
        /// Looks up the area by its guid; an unknown guid gives failed and touches no file.
        /// </summary>
        public FileOperationStatus SimplyMoveFile(string fileName, string destinationAreaGuid, out FileInfoData fidResult, TransactionSaveItem tsi, bool severalFiles)
        {
            fidResult = null;
            try
            {
                AreaCtrl destinationAreaCtrl = AreasManager.instance.areasCtrlList.GetById(destinationAreaGuid);
                if (destinationAreaCtrl == null)
                {
                    return FileOperationStatus.failed;
                }
                return SimplyMoveFile(fileName, destinationAreaCtrl, out fidResult, severalFiles, "", tsi);
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "FileManager.SimplyMoveFile", true);
            }
            return FileOperationStatus.failed;
        }

        public FileInfoData FindFileInfoByName(string fileName)
        {
            try
            {
                for (int i = 0; i < fileInfoList.Count; i++)
                {
                    if (fileInfoList[i].fileName.ToLower() == fileName.ToLower())
                    {
                        return fileInfoList[i];
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "FindFileInfoByName", true);
            }
            return null;
        }

        /// <summary>
        /// Moves the file into the task folder when no link in the area uses its name. On success a
        /// fresh record for the new path takes over the links of both the source record and any
        /// record already at the target path, and those records are deleted.
        /// </summary>
        private FileOperationStatus SimplyMoveFileToEmptySpace(string oldFileName, string newFileName, string destinationPath, out FileInfoData fidResult, bool severalFiles, string entryId, TransactionSaveItem tsi, int forceAnswer = -1)
        {
            fidResult = null;
            try
            {
                // Both lookups run before the new record joins fileInfoList, so they only find
                // records that existed before this call.
                FileInfoData fidOld = instance.GetFileInfoByName(oldFileName);
                FileInfoData fidNew = instance.GetFileInfoByName(newFileName);

                // The folder is created first because File.Delete throws
                // DirectoryNotFoundException for a missing folder but does nothing for a missing
                // file.
                Directory.CreateDirectory(destinationPath);

                int answer = forceAnswer;
                // When source and target are the same path (ignoring case), the file stays where
                // it is and only the records are replaced.
                if (oldFileName.ToLower() != newFileName.ToLower())
                {
                    if (File.Exists(newFileName.ToLower()))
                    {
                        if (answer < 0)
                        {
                            AttachmentQuestionForm questionForm = new AttachmentQuestionForm();
                            questionForm.SetReplaceFilesRequest(System.IO.Path.GetFileName(oldFileName), severalFiles);
                            questionForm.ShowDialog();
                            answer = questionForm.answer;
                        }
                    }
                    else
                    {
                        // A free target needs no question and is always moved.
                        answer = 0;
                    }

                    if (answer == 0)
                    {
                        // File.Move throws if the destination exists, so any file already at the
                        // target is deleted first.
                        File.Delete(newFileName);
                        File.Move(oldFileName, newFileName);
                    }
                    else
                    {
                        if (answer == 1)
                        {
                            return FileOperationStatus.failed;
                        }
                        else if (answer == 2)
                        {
                            return FileOperationStatus.cancelled;
                        }
                    }
                }

                FileInfoData newFid = null;
                {
                    newFid = new FileInfoData();
                    newFid.fileName = newFileName;
                    newFid.entryId = entryId;
                    fileInfoList.Add(newFid);
                    newFid.Save(tsi);

                }
                {
                    // The source record's links move to the new record before the source record is
                    // deleted, so no link is left pointing at a deleted record.
                    if (fidOld != null)
                    {
                        AssignFileLinksToNewFileInfo(fidOld, newFid, tsi);
                        fidOld.Delete(tsi);
                        fileInfoList.Remove(fidOld);
                       instance.fileInfoList.Remove(fidOld);
                    }
                }
                if (fidNew != null)
                {
                    // If both paths are equal, both lookups return the same record, which was
                    // already retired just above.
                    if (fidNew != fidOld)
                    {
                        AssignFileLinksToNewFileInfo(fidNew, newFid, tsi);
                        fidNew.Delete(tsi);
                        instance.fileInfoList.Remove(fidNew);
                        fileInfoList.Remove(fidNew);
                    }
                }
                fidResult = newFid;
                return FileOperationStatus.ok;
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "SimplyMoveFileToEmptySpace", true);
            }
            return FileOperationStatus.failed;
        }

        /// <summary>
        /// Used when a link in the area already has this bare name but points at another path or
        /// entryId. Asks the user unless forceAnswer is 0 or more, then repoints that link to a new
        /// record for the moved file.
        /// </summary>
        private FileOperationStatus SimplyMoveFileWithReplace(string oldFileName, string newFileName, string destinationPath, FileLinkData fldDestination, out FileInfoData fidResult, bool severalFiles, string entryId, TransactionSaveItem tsi, int forceAnswer = -1)
        {
            fidResult = null;
            try
            {

                FileInfoData fidOld = instance.GetFileInfoByName(oldFileName);
                FileInfoData fidNew = instance.GetFileInfoByName(newFileName);
                int answer = forceAnswer;
                // Unlike SimplyMoveFileToEmptySpace, the question is asked even if no file exists
                // at the target, because the clash is with a link, not with a file.
                if (answer < 0)
                {
                    AttachmentQuestionForm questionForm = new AttachmentQuestionForm();
                    questionForm.SetReplaceFilesRequest(System.IO.Path.GetFileName(oldFileName), severalFiles);
                    questionForm.ShowDialog();
                    answer = questionForm.answer;
                }
                if (answer == 0)
                {
                    Directory.CreateDirectory(destinationPath);
                    if (oldFileName.ToLower() != newFileName.ToLower())
                    {
                        File.Delete(newFileName);
                        File.Move(oldFileName, newFileName);
                    }
                    FileInfoData newFid = null;
                    {
                        newFid = new FileInfoData();
                        newFid.fileName = newFileName;
                        newFid.entryId = entryId;
                        fileInfoList.Add(newFid);
                        newFid.Save(tsi);
                    }
                    {
                        if (fidOld != null)
                        {
                            AssignFileLinksToNewFileInfo(fidOld, newFid, tsi);
                            fidOld.Delete(tsi);
                            fileInfoList.Remove(fidOld);
                            instance.fileInfoList.Remove(fidOld);
                        }
                    }
                    if (fidNew != null)
                    {
                        // A record already at the target path is retired only when it is the one
                        // the clashing link uses; otherwise it is left as it is.
                        if (fldDestination.fileInfo == fidNew)
                        {
                            AssignFileLinksToNewFileInfo(fidNew, newFid, tsi);
                            fidNew.Delete(tsi);
                            fileInfoList.Remove(fidNew);
                            instance.fileInfoList.Remove(fidNew);
                        }
                    }
                    // The clashing link is repointed last, after the link transfers above, so it
                    // ends up on the new record whatever it pointed to before.
                    fldDestination.fileInfo = newFid;
                    fldDestination.fileInfoGuid = newFid.fileInfoGuid;
                    fldDestination.Save(tsi);
                    fidResult = newFid;
                    return FileOperationStatus.ok;
                }
                else
                {
                    if (answer == 1)
                    {
                        return FileOperationStatus.failed;
                    }
                    else if (answer == 2)
                    {
                        return FileOperationStatus.cancelled;
                    }
                }
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "SimplyMoveFileWithReplace", true);
            }
            return FileOperationStatus.failed;
        }
        /// <summary>
        /// Moves a file into the area's task folder and keeps records and links consistent. The
        /// result goes to fidResult; failed is also returned when an exception is logged.
        /// </summary>
        public FileOperationStatus SimplyMoveFile(string fileName, AreaCtrl areaCtrl, out FileInfoData fidResult, bool severalFiles, string entryId, TransactionSaveItem tsi, int forceAnswer = -1)
        {
            fidResult = null;
            try
            {
                try
                {
                    string normalizedTaskName = ConvertTaskNameToDirectoryName(areaCtrl.areaInfo.task);
                    string destinationPath = FileManager.fileRootPath + normalizedTaskName;
                    string oldFileName = fileName;
                    string onlyFileName = Path.GetFileName(oldFileName);
                    // For example, root C:\VT\, task a/b and source D:\in\x.doc give
                    // C:\VT\a_b\x.doc.
                    string newFileName = destinationPath + @"\" + onlyFileName;

                    FileInfoData fidOld = instance.GetFileInfoByName(fileName);
                    FileInfoData fidNew = instance.GetFileInfoByName(newFileName);

                    FileLinkData fldDestination = null;
                    // Matched by the source path, so fldFounded means the area already links this
                    // very source file.
                    bool fldFounded = FindFileLinkDataInAreaByName(areaCtrl, out fldDestination, fileName, entryId);

                    if (fldDestination == null)
                    {
                        return SimplyMoveFileToEmptySpace(oldFileName, newFileName, destinationPath, out fidResult, severalFiles, entryId, tsi, forceAnswer);
                    }
                    else
                    {
                        if (!fldFounded)
                        {
                            return SimplyMoveFileWithReplace(oldFileName, newFileName, destinationPath, fldDestination, out fidResult, severalFiles, entryId, tsi, forceAnswer);
                        }
                        else
                        {
                            fidResult = fldDestination.fileInfo;
                            // The linked file is already at its task folder path, so there is
                            // nothing to move.
                            if (oldFileName.ToLower() == newFileName.ToLower())
                            {
                                return FileOperationStatus.failed;
                            }
                            FileInfoData oldFileInfoData = fldDestination.fileInfo;
                            Directory.CreateDirectory(destinationPath);

                            // No question here: the link already refers to this file, so whatever
                            // sits at the target is overwritten.
                            File.Delete(newFileName);
                            File.Move(oldFileName, newFileName);

                            fidResult = new FileInfoData();
                            fidResult.fileName = newFileName;
                            fidResult.entryId = entryId;
                            fileInfoList.Add(fidResult);
                            fidResult.Save(tsi);

                            AssignFileLinksToNewFileInfo(oldFileInfoData, fidResult, tsi);
                            oldFileInfoData.Delete(tsi);
                            fileInfoList.Remove(oldFileInfoData);
                            instance.fileInfoList.Remove(oldFileInfoData);
                            return FileOperationStatus.ok;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This inner handler only logs; the outer handler is reached only if logging
                    // itself throws.
                    Helpers.Log.WriteError("FileManager.SimplyMoveFile ---> " + ex.ToString(), true);
                }
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "FileManager.SimplyMoveFile", true);
            }
            return FileOperationStatus.failed;
        }

        /// <summary>
        /// Finds a link in any area, other than fld, that shares the same record object; returns
        /// the first one found or null.
        /// </summary>
        public FileLinkData GetAnotherLinkToFile(FileLinkData fld)
        {
            try
            {
                for (int i = 0; i < AreasManager.instance.areasCtrlList.Count; i++)
                {
                    AreaCtrl areaCtrl = AreasManager.instance.areasCtrlList[i];
                    for (int j = 0; j < areaCtrl.areaInfo.fileLinkDataList.Count; j++)
                    {
                        FileLinkData fldNew = areaCtrl.areaInfo.fileLinkDataList[j];
                        if (fldNew.fileInfo == fld.fileInfo && fldNew != fld)
                        {
                            return fldNew;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "GetAnotherLinkToFile", true);
            }
            return null;
        }

        /// <summary>
        /// Moves one file into the area's folder and links it. A file already recorded with a
        /// non-empty entryId is an attachment, so it is only linked and not moved.
        /// </summary>
        public FileOperationStatus MoveSingleFile(AreaCtrl areaCtrl, string fileName, bool severalFiles)
        {

            FileInfoData fid = null;
            FileOperationStatus fStatus = FileOperationStatus.failed;

            try
            {
                FileInfoData fidExists = FindFileInfoByName(fileName);
                if (fidExists != null)
                {
                    if (fidExists.entryId != "")
                    {
                        if (!FileInfoAlreadyInArea(fidExists, areaCtrl.areaInfo.areaGuid))
                        {
                            instance.AddFileLinkData(fidExists, areaCtrl.areaInfo.areaGuid);
                        }
                        return FileOperationStatus.ok;
                    }
                }

                fStatus = FileManager.instance.SimplyMoveFile(fileName, areaCtrl, out fid, severalFiles, "", null);
                if (fStatus == FileOperationStatus.ok)
                {
                    if (!FileInfoAlreadyInArea(fid, areaCtrl.areaInfo.areaGuid))
                    {
                        instance.AddFileLinkData(fid, areaCtrl.areaInfo.areaGuid);
                    }
                }
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "MoveSingleFile", true);
            }
            return fStatus;
        }

        /// <summary>
        /// Lets the user pick files to move into the area's folder; blocked once the trial has
        /// expired.
        /// </summary>
        public void MoveFile(AreaCtrl areaCtrl)
        {
            try
            {
                if (SystemManagement.CheckIsExpired())
                {
                    MessageBox.Show("This action is disabled currently as your trial version is expired. Please check My Status in context menu.");
                    return;
                }

                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Title = "Move file to " + areaCtrl.areaInfo.task;
                openFileDialog.Filter = "All files (*.*)|*.*;";
                openFileDialog.Multiselect = true;
                if (openFileDialog.ShowDialog() == true)
                {
                    try
                    {
                        bool success = false;
                        foreach (string fileName in openFileDialog.FileNames)
                        {
                            // severalFiles is true when more than one file was picked.
                            FileOperationStatus fStatus = MoveSingleFile(areaCtrl, fileName, (openFileDialog.FileNames.Count() > 1));
                            if (fStatus == FileOperationStatus.ok)
                            {
                                success = true;
                            }
                            else if (fStatus == FileOperationStatus.cancelled)
                            {
                                // Cancel stops the remaining files; failed only skips this one.
                                break;
                            }
                        }
                        if (success)
                        {
                            areaCtrl.ShowAddFileAnimation();
                        }
                    }
                    catch (Exception ex)
                    {
                        Helpers.Log.WriteError("FileManager.MoveFile ---> " + ex.ToString(), true);
                    }
                }
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "FileManager.MoveFile", true);
            }
        }


        /// <summary>
        /// Asks the user where a missing file now is. The record is repointed to the chosen path as
        /// it is; the file is not copied into the task folder. Returns true only after the record
        /// is saved.
        /// </summary>
        public bool FindNotExistedFile(FileInfoData fid)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();

                if (fid.entryId != "")
                {
                    openFileDialog.Title = "Oops! I could not find attachment " + fid.onlyFileName + " in the folder. Will you try to find it?";
                }
                else
                {
                    openFileDialog.Title = "Oops! I could not find file " + fid.onlyFileName + " in the folder. Will you try to find it?";
                }
                openFileDialog.Filter = "All files (*.*)|*.*;";
                // The dialog starts at the stored path.
                openFileDialog.FileName = fid.fileName;
                if (openFileDialog.ShowDialog() == true)
                {
                    try
                    {
                        fid.fileName = openFileDialog.FileName;
                        fid.Save();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Helpers.Log.WriteError("FileManager.FindNotExistedFile ---> " + ex.ToString(), true);
                    }
                }
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "FileManager.FindNotExistedFile", true);
            }

            return false;
        }

        /// <summary>
        /// Returns the existing record for this path (ignoring case) without changing its entryId;
        /// otherwise creates, lists and saves a new one. Returns null if an exception is handled.
        /// </summary>
        public FileInfoData CreateFileInfoData(string fullName, string entryId = "")
        {
            FileInfoData fidResult = null;
            try
            {
                string fileName = fullName;
                for (int i = 0; i < fileInfoList.Count; i++)
                {
                    if (fileInfoList[i].fileName.ToLower() == fileName.ToLower())
                    {
                        return fileInfoList[i];
                    }
                }
                fidResult = new FileInfoData();
                fidResult.fileName = fileName;
                fidResult.entryId = entryId;
                fileInfoList.Add(fidResult);
                fidResult.Save();
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "FileManager.CreateFileInfoData", true);
            }
            return fidResult;
        }

        /// <summary>
        /// Creates a link from the area to the record, saves it and registers it with the area.
        /// Duplicates are not checked here, so callers check FileInfoAlreadyInArea first. Returns
        /// null on failure.
        /// </summary>
        public FileLinkData AddFileLinkData(FileInfoData fid, string areaGuid)
        {
            try
            {
                FileLinkData flResult = new FileLinkData();
                flResult.areaGuid = areaGuid;
                flResult.fileInfoGuid = fid.fileInfoGuid;
                flResult.fileInfo = fid;
                fileLinkList.Add(flResult);
                flResult.Save();

                AreasManager.instance.AddFileLinkDataToArea(flResult);
                return flResult;
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "FileManager.AddFileLinkData", true);
            }

            return null;
        }

        /// <summary>
        /// The links are connected to their records before they are handed to the areas, because
        /// FindFileLinkDataInAreaByName skips links whose fileInfo is null.
        /// </summary>
        public void LoadAllData()
        {
            try
            {
                DBQueryQueue.instance.EnqueLoadObject(this);

                ConnectLinks();

                for (int i = 0; i < fileLinkList.Count; i++)
                {
                    AreasManager.instance.AddFileLinkDataToArea(fileLinkList[i]);
                }
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "FileManager.LoadAllData", true);
            }
        }

        /// <summary>
        /// Matches the link to a record by guid. With no match, fileInfo is left unchanged.
        /// </summary>
        public void ConnectLink(FileLinkData fld)
        {
            try
            {
                for (int j = 0; j < fileInfoList.Count; j++)
                {
                    if (fld.fileInfoGuid == fileInfoList[j].fileInfoGuid)
                    {
                        fld.fileInfo = fileInfoList[j];
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "", true);
            }
        }

        public void ConnectLinks()
        {
            try
            {
                for (int i = 0; i < fileLinkList.Count; i++)
                {
                    ConnectLink(fileLinkList[i]);
                }
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "FileManager.ConnectLinks", true);
            }
        }

        /// <summary>
        /// True when the stored path lies inside this area's task folder, ignoring case. The
        /// trailing backslash stops folder Task from matching Task2. An unknown area gives false.
        /// </summary>
        public static bool FileInArea(FileLinkData fld, string areaGuid)
        {
            try
            {
                AreaCtrl areaCtrl = AreasManager.instance.areasCtrlList.GetById(areaGuid);
                if (areaCtrl == null)
                {
                    return false;
                }
                string filesPath = fileRootPath + ConvertTaskNameToDirectoryName(areaCtrl.areaInfo.task) + @"\";
                if (fld.fileInfo.fileName.ToLower().StartsWith(filesPath.ToLower()))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "FileInArea", true);
            }
            return false;
        }


        /// <summary>
        /// Compares record objects by reference, not by path.
        /// </summary>
        public static bool FileInfoAlreadyInArea(FileInfoData fid, string areaGuid)
        {
            try
            {
                AreaCtrl areaCtrl = AreasManager.instance.areasCtrlList.GetById(areaGuid);
                if (areaCtrl == null)
                {
                    return false;
                }
                for (int i = 0; i < areaCtrl.areaInfo.fileLinkDataList.Count; i++)
                {
                    if (areaCtrl.areaInfo.fileLinkDataList[i].fileInfo == fid)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "FileInfoAlreadyInArea", true);
            }
            return false;
        }


        /// <summary>
        /// True when the stored path lies anywhere under the root folder, ignoring case.
        /// </summary>
        public static bool FileInVisioTaskFolders(FileLinkData fld)
        {
            try
            {
                if (fld.fileInfo.fileName.ToLower().StartsWith(fileRootPath.ToLower()))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "FileInVisioTaskFolders", true);
            }
            return false;
        }


        /// <summary>
        /// Ends with a backslash, unlike destinationPath in SimplyMoveFile. Returns "" if an
        /// exception is handled.
        /// </summary>
        public string GetAreaFilePath(AreaCtrl areaCtrl)
        {
            try
            {
                string normalizedTaskName = ConvertTaskNameToDirectoryName(areaCtrl.areaInfo.task);
                string destinationPath = FileManager.fileRootPath + normalizedTaskName + @"\";
                return destinationPath;
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "GetAreaFilePath", true);
            }
            return "";
        }

        /// <summary>
        /// Saves one attachment into the area's folder under its bare name. A forceAnswer of 0 or
        /// more is used as the answer without asking: 0 saves, 1 gives failed, and 2 gives
        /// cancelled.
        /// </summary>
        public FileOperationStatus AddOneAttachment(AreaCtrl areaCtrl, Redemption.Attachment attachment, string entryId, bool severalFiles, int forceAnswer)
        {
            try
            {
                FileLinkData fldExists = null;
                string destinationPath = GetAreaFilePath(areaCtrl);
                string fileName = destinationPath + GetAttachmentFileName(attachment);
                if (!Directory.Exists(destinationPath))
                {
                    Directory.CreateDirectory(destinationPath);
                }
                bool exists = instance.FindFileLinkDataInAreaByName(areaCtrl, out fldExists, fileName, entryId);
                if (fldExists == null)
                {
                    int answer = forceAnswer;
                    // The user is asked only when a file with this name is already on disk and no
                    // answer was forced.
                    if (File.Exists(fileName) && forceAnswer < 0)
                    {
                        AttachmentQuestionForm questionForm = new AttachmentQuestionForm();
                        questionForm.SetReplaceFilesRequest(Path.GetFileName(fileName), severalFiles);
                        questionForm.ShowDialog();
                        answer = questionForm.answer;
                    }
                    // No file on disk and no forced answer means saving without a question.
                    if (answer < 0)
                    {
                        answer = 0;
                    }
                    if (answer == 0)
                    {
                        attachment.SaveAsFile(fileName);
                        // No link with this name exists, so AddFileByFileName also finds none and
                        // links the file without asking again.
                        instance.AddFileByFileName(areaCtrl, fileName, severalFiles, entryId);
                        return FileOperationStatus.ok;
                    }
                    else
                    {
                        if (answer == 1)
                        {
                            return FileOperationStatus.failed;
                        }
                        else if (answer == 2)
                        {
                            return FileOperationStatus.cancelled;
                        }
                    }
                }
                else
                {
                    if (exists)
                    {
                        // The exact link exists. An existing file is left alone (failed); a
                        // missing one is written back, and the link is not changed.
                        if (File.Exists(fileName))
                        {
                            return FileOperationStatus.failed;
                        }
                        else
                        {
                            attachment.SaveAsFile(fileName);
                            return FileOperationStatus.ok;
                        }
                    }
                    else
                    {
                        int answer = forceAnswer;
                        if (answer < 0)
                        {
                            AttachmentQuestionForm questionForm = new AttachmentQuestionForm();
                            questionForm.SetReplaceFilesRequest(System.IO.Path.GetFileName(fileName), severalFiles);
                            questionForm.ShowDialog();
                            answer = questionForm.answer;
                        }

                        if (answer == 0)
                        {
                            attachment.SaveAsFile(fileName);
                            // The attachment is written before the records change, so the records
                            // only ever point at a path that has been saved.
                            if (FileInArea(fldExists, areaCtrl.areaInfo.areaGuid))
                            {
                                fldExists.fileInfo.fileName = fileName;
                                fldExists.fileInfo.entryId = entryId;
                                fldExists.fileInfo.Save();
                            }
                            else
                            {
                                FileInfoData fid = CreateFileInfoData(fileName, entryId);
                                fldExists.fileInfo = fid;
                                fldExists.fileInfoGuid = fid.fileInfoGuid;
                                fid.entryId = entryId;
                                fldExists.Save();
                            }
                            return FileOperationStatus.ok;
                        }
                        else
                        {
                            if (answer == 1)
                            {
                                return FileOperationStatus.failed;
                            }
                            else
                            {
                                return FileOperationStatus.cancelled;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "AddOneAttachment", true);
            }
            return FileOperationStatus.failed;
        }

        /// <summary>
        /// Keeps only the last part of the attachment's name, so directory parts cannot send the
        /// file outside the target folder. Empty names, "." and ".." throw ArgumentException, which
        /// the callers' handlers report as failed.
        /// </summary>
        private static string GetAttachmentFileName(Redemption.Attachment attachment)
        {
            string name = Path.GetFileName(attachment.FileName);
            if (string.IsNullOrEmpty(name) || name == "." || name == "..")
            {
                throw new ArgumentException("Invalid attachment file name.");
            }
            return name;
        }

        /// <summary>
        /// Lists the programs the current user has used to open files with this extension; ext is
        /// given without a dot. The result is empty when the keys are missing, and holds what was
        /// read so far if an exception is handled.
        /// </summary>
        public static IEnumerable<string> RecommendedPrograms(string ext)
        {
            List<string> recommendedProgramsResult = null;
            try
            {
                recommendedProgramsResult = new List<string>();
                string keyPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\." + ext;
                using (RegistryKey openWithListKey = Registry.CurrentUser.OpenSubKey(keyPath + @"\OpenWithList"))
                {
                    if (openWithListKey != null)
                    {
                        // Each character of MRUList names a value in the same key, and the
                        // programs are added in that order.
                        string mrulist = (string)openWithListKey.GetValue("MRUList");
                        if (mrulist != null)
                        {
                            foreach (char character in mrulist.ToString())
                            {
                                recommendedProgramsResult.Add(openWithListKey.GetValue(character.ToString()).ToString());
                            }
                        }
                    }
                }

                // Only the value names are used here; they are the program identifiers.
                using (RegistryKey openWithProgIdsKey = Registry.CurrentUser.OpenSubKey(keyPath + @"\OpenWithProgids"))
                {
                    if (openWithProgIdsKey != null)
                        foreach (string fileAssociation in openWithProgIdsKey.GetValueNames())
                        {
                            recommendedProgramsResult.Add(fileAssociation);
                        }
                }
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "RecommendedPrograms", true);
            }
            return recommendedProgramsResult;
        }

        /// <summary>
        /// Unlike the lookups by full path, the bare name is compared with case.
        /// </summary>
        public FileInfoData FindFileInfoByNameAndEntry(string fileName, string entryId)
        {
            try
            {
                for (int i = 0; i < fileInfoList.Count; i++)
                {
                    if (fileInfoList[i].entryId == entryId && fileInfoList[i].onlyFileName == fileName)
                    {
                        return fileInfoList[i];
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "FindFileInfoByNameAndEntry", true);
            }
            return null;
        }

        /// <summary>
        /// Returns the first record whose full path matches, ignoring case.
        /// </summary>
        public FileInfoData GetFileInfoByName(string fileName)
        {
            try
            {
                string testFileName = fileName.ToLower();
                for (int i = 0; i < fileInfoList.Count; i++)
                {
                    if (fileInfoList[i].fileName.ToLower() == testFileName)
                    {
                        return fileInfoList[i];
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GetFileInfoByName", true);
            }
            return null;
        }

        public FileInfoData FindFileInfoById(string guid)
        {
            try
            {
                for (int i = 0; i < fileInfoList.Count; i++)
                {
                    if (fileInfoList[i].fileInfoGuid == guid)
                    {
                        return fileInfoList[i];
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "FindFileInfoById", true);
            }
            return null;
        }

        /// <summary>
        /// Repoints every link to oldFileInfo at newFileInfo and saves it. A null oldFileInfo does
        /// nothing.
        /// </summary>
        public void AssignFileLinksToNewFileInfo(FileInfoData oldFileInfo, FileInfoData newFileInfo, TransactionSaveItem tsi = null)
        {
            try
            {
                if (oldFileInfo == null)
                {
                    return;
                }

                for (int i = 0; i < fileLinkList.Count; i++)
                {
                    if (fileLinkList[i].fileInfo == oldFileInfo)
                    {
                        fileLinkList[i].fileInfo = newFileInfo;
                        fileLinkList[i].fileInfoGuid = newFileInfo.fileInfoGuid;
                        fileLinkList[i].Save(tsi);
                    }
                }
                // The links held by RecycleManager are repointed the same way.
                RecycleManager.instance.AssignFileLinksToNewFileInfo(oldFileInfo, newFileInfo, tsi);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AssignFileLinksToNewFileInfo", true);
            }
        }

        /// <summary>
        /// Opens the file with its associated program. If the file is missing, the user is asked to
        /// find it first and the new path is opened.
        /// </summary>
        public static void RunFromTaskFolder(FileInfoData fid)
        {
            try
            {
                if (File.Exists(fid.fileName))
                {
                    ProcessStartInfo info = new ProcessStartInfo(fid.fileName) { UseShellExecute = true };
                    Process p = new Process();
                    p.StartInfo = info;
                    p.Start();
                }
                else
                {
                    if (instance.FindNotExistedFile(fid))
                    {
                        ProcessStartInfo info = new ProcessStartInfo(fid.fileName) { UseShellExecute = true };
                        Process p = new Process();
                        p.StartInfo = info;
                        p.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "RunFromTaskFolder", true);
            }
        }

        /// <summary>
        /// Saves the attachment to the temp folder under its bare name and opens it from there; the
        /// copy is not linked to any task.
        /// </summary>
        public static void RunFromTempFolder(Redemption.Attachment attachment)
        {
            try
            {
                string tempPath = System.IO.Path.GetTempPath();
                string tempFileName = tempPath + GetAttachmentFileName(attachment);
                attachment.SaveAsFile(tempFileName);
                ProcessStartInfo info = new ProcessStartInfo(tempFileName) { UseShellExecute = true };
                Process p = new Process();
                p.StartInfo = info;
                p.Start();
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "RunFromTempFolder", true);
            }
        }

        /// <summary>
        /// Saves the selected attachments into the area's folder in two passes. All replace
        /// questions are asked first, so answer 2 stops before any file is written.
        /// </summary>
        public static void SaveAllAttachments(AreaCtrl areaCtrl, MailData mailData, Redemption.Attachments selectedRedemptionAttachments, bool showMessage)
        {
            try
            {
                if (mailData == null)
                {
                    return;
                }

                // Mails that are not sorted have no task folder to save into.
                if (areaCtrl.areaInfo.priority == PriorityConst.NotSorted)
                {
                    MessageBox.Show("I can't download files to the Task folder for not sorted emails.");
                    return;
                }
                string destinationPath = instance.GetAreaFilePath(areaCtrl);
                if (!Directory.Exists(destinationPath))
                {
                    Directory.CreateDirectory(destinationPath);
                }

                List<ReplaceAttachmentInfo> replaceAttachmentInfos = new List<ReplaceAttachmentInfo>();

                int downlaodedAttachmentsCount = 0;
                int existsAttachments = selectedRedemptionAttachments.Count;

                int existedAttachmentsCount = 0;
                FileLinkData fldExists = null;
                Dictionary<string, int> DicFileNameToStatus = new Dictionary<string, int>();
                bool replaceToAll = false;
                // First pass: collects an answer for each attachment whose name clashes with a
                // link or with a file on disk.
                foreach (Redemption.Attachment attachment in selectedRedemptionAttachments)
                {
                    string fileName = destinationPath + GetAttachmentFileName(attachment);
                    string curEntryId = "";
                    // The entryId comes from the parent item when it is a mail, meeting or report;
                    // any other parent leaves it as "".
                    object parent = attachment.Parent;
                    if (parent is Microsoft.Office.Interop.Outlook.MailItem)
                    {
                        curEntryId = (parent as Microsoft.Office.Interop.Outlook.MailItem).EntryID;
                    }
                    else if (parent is Microsoft.Office.Interop.Outlook.MeetingItem)
                    {
                        curEntryId = (parent as Microsoft.Office.Interop.Outlook.MeetingItem).EntryID;
                    }
                    if (parent is Microsoft.Office.Interop.Outlook.ReportItem)
                    {
                        curEntryId = (parent as Microsoft.Office.Interop.Outlook.ReportItem).EntryID;
                    }

                    bool exists = instance.FindFileLinkDataInAreaByName(areaCtrl, out fldExists, fileName, curEntryId);
                    // An exact link needs no question; the second pass passes 0 for it, so
                    // AddOneAttachment restores the file if it is missing.
                    if (exists)
                    {
                        existedAttachmentsCount++;
                    }
                    else
                    {
                        // A clash is either a link with the same bare name or an unlinked file
                        // already on disk.
                        if (fldExists != null || File.Exists(fileName))
                        {
                            if (replaceToAll)
                            {
                                DicFileNameToStatus[attachment.FileName] = 0;
                            }
                            else
                            {

                                AttachmentQuestionForm questionForm = new AttachmentQuestionForm();
                                questionForm.SetDownloadFilesRequest(attachment.FileName, (existsAttachments > 1));
                                questionForm.ShowDialog();
                                if (questionForm.answer == 0)
                                {
                                    DicFileNameToStatus[attachment.FileName] = questionForm.answer;
                                }
                                else if (questionForm.answer == 1)
                                {
                                    DicFileNameToStatus[attachment.FileName] = questionForm.answer;
                                }
                                else if (questionForm.answer == 2)
                                {
                                    // Returning here leaves every attachment unsaved, including
                                    // those already answered.
                                    return;
                                }
                                else if (questionForm.answer == 3)
                                {
                                    // Answer 3 means replace this file and all later clashes
                                    // without asking.
                                    replaceToAll = true;
                                    DicFileNameToStatus[attachment.FileName] = 0;
                                }
                            }
                        }
                    }
                }

                int answer2 = 0;
                // Second pass: saves with the collected answers.
                foreach (Redemption.Attachment attachment in selectedRedemptionAttachments)
                {
                    string entryId = "";
                    object parent = attachment.Parent;
                    if (parent is Microsoft.Office.Interop.Outlook.MailItem)
                    {
                        entryId = (parent as Microsoft.Office.Interop.Outlook.MailItem).EntryID;
                    }
                    else if (parent is Microsoft.Office.Interop.Outlook.MeetingItem)
                    {
                        entryId = (parent as Microsoft.Office.Interop.Outlook.MeetingItem).EntryID;
                    }
                    if (parent is Microsoft.Office.Interop.Outlook.ReportItem)
                    {
                        entryId = (parent as Microsoft.Office.Interop.Outlook.ReportItem).EntryID;
                    }

                    // Attachments without a stored answer had no clash and are saved.
                    if (!DicFileNameToStatus.TryGetValue(attachment.FileName, out answer2))
                    {
                        answer2 = 0;
                    }

                    FileOperationStatus fOperation = FileOperationStatus.failed;
                    // Answer 0 is passed as forceAnswer, so AddOneAttachment does not ask a second
                    // time; answer 1 skips the attachment.
                    if (answer2 == 0)
                    {
                        fOperation = instance.AddOneAttachment(areaCtrl, attachment, entryId, (selectedRedemptionAttachments.Count > 1), answer2);
                    }
                    if (fOperation == FileOperationStatus.ok)
                    {
                        downlaodedAttachmentsCount++;
                    }
                    if (fOperation == FileOperationStatus.cancelled)
                    {
                        break;
                    }
                }

                // Nothing is shown when no attachment was saved or showMessage is false.
                if (downlaodedAttachmentsCount > 0)
                {
                    if (showMessage)
                    {
                        areaCtrl.ShowAddFileAnimation();
                        MessageBox.Show("Attachments downloaded to Task folder");
                    }
                }
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "SaveAllAttachments", true);
            }
        }
        /// <summary>
        /// Saves one attachment, asking about a clash because no answer is forced. path is not read
        /// here.
        /// </summary>
        public static FileOperationStatus SaveOneAttachment(AreaCtrl areaCtrl, string path, Redemption.Attachments selectedRedemptionAttachments, Redemption.Attachment attachment)
        {
            try
            {
                {
                    string entryId = "";
                    object parent = attachment.Parent;
                    if (parent is Microsoft.Office.Interop.Outlook.MailItem)
                    {
                        entryId = (parent as Microsoft.Office.Interop.Outlook.MailItem).EntryID;
                    }
                    else if (parent is Microsoft.Office.Interop.Outlook.MeetingItem)
                    {
                        entryId = (parent as Microsoft.Office.Interop.Outlook.MeetingItem).EntryID;
                    }
                    if (parent is Microsoft.Office.Interop.Outlook.ReportItem)
                    {
                        entryId = (parent as Microsoft.Office.Interop.Outlook.ReportItem).EntryID;
                    }
                    // severalFiles reflects how many attachments were selected, not how many
                    // clash.
                    return instance.AddOneAttachment(areaCtrl, attachment, entryId, (selectedRedemptionAttachments.Count > 1), -1);
                }
            }
            catch (Exception ex)
            {
                VisioTask.ExceptionHandler.HandleException(ex, "SaveOneAttachment", true);
            }
            return FileOperationStatus.failed;
        }
    }
}
