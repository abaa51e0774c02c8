using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media.Imaging;
using Microsoft.Office.Interop.Outlook;
using NLog;
using Redemption;
using Helpers;
using DataProviders;
using DataProviders.Interfaces;

using DataProviders.Enums;
using Mimetia.VisioTask.OutlookInterop;
using System.Windows.Media;

namespace VisioTask
{
    public partial class OutlookHelper : OutlookAPI
    {
        public static void ChangeMailsReadStatus(IEnumerable<IMailModel> mails)
        {
            foreach (var mail in mails)
            {
                // Each item has its own try, so one missing or failing item does not stop the
                // rest. Item types other than mail, meeting and report are left unchanged.
                try
                {
                    var itemif = outlookNameSpace.GetItemFromID(mail.EntryId);

                    if (itemif is MailItem)
                    {
                        MailItem item = (MailItem)itemif;
                        item.UnRead = mail.IsUnread;
                    }
                    else if (itemif is MeetingItem)
                    {
                        MeetingItem item = (MeetingItem)itemif;
                        item.UnRead = mail.IsUnread;
                    }
                    else if (itemif is ReportItem)
                    {
                        ReportItem item = (ReportItem)itemif;
                        item.UnRead = mail.IsUnread;
                    }

                }
                catch (System.Exception exc)
                {
                    ExceptionHandler.HandleException(exc, "SynchronizeItemWithOutlook", false);
                }
            }

        }

        static int CloseOutlook()
        {
            int n = 0;

            try
            {
                System.Diagnostics.Process[] aProc = System.Diagnostics.Process.GetProcessesByName("Outlook");
                if (aProc != null)
                {
                    for (int i = 0; i < aProc.Length; i++)
                    {
                        // Only instances with a main window are counted. Hidden instances are
                        // still closed and killed below but do not make RestartOutlook launch the
                        // client again.
                        if (aProc[i].MainWindowHandle != IntPtr.Zero)
                        {
                            n++;
                        }
                    }
                }

                // The COM logoff and Quit run only when a visible instance exists. The search
                // handler is unhooked first so that no event arrives on a handler while the
                // session is going away.
                if (n > 0)
                {
                    OutlookApplication.AdvancedSearchComplete -= advancedSearchCompleteHandler; ;
                    advancedSearchCompleteHandler = null;
                    OutlookApplication.Session.Logoff();
                    OutlookApplication.Quit();

                    OutlookNameSpace.Logoff();
                    OutlookNameSpace.Session.Logoff();
                }

                OutlookApplication = null;
                OutlookNameSpace = null;
                inboxFolder = null;
                sentFolder = null;
                deletedFolder = null;

                // Re-query the process list, since the COM Quit above may already have ended some
                // instances and their Process objects would be stale.
                aProc = System.Diagnostics.Process.GetProcessesByName("Outlook");

                // close visible ones
                for (int i = 0; i < aProc.Length; i++)
                {
                    // CloseMainWindow asks an instance with a window to exit, and Close only
                    // releases this Process component, not the process. Anything still running
                    // after this is killed below.
                    aProc[i].CloseMainWindow();
                    aProc[i].Close();
                }

                // Query a third time so that Kill is only called on instances that did not exit
                // after CloseMainWindow.
                aProc = System.Diagnostics.Process.GetProcessesByName("Outlook");

                // kill the remaining ones
                for (int i = 0; i < aProc.Length; i++)
                {
                    try
                    {
                        aProc[i].Kill();
                    }
                    catch (System.Exception killExc)
                    {
                        // The instance may have exited on its own since the query above.
                        Log.WriteError("CloseOutlook kill : " + killExc, true);
                    }
                }


            }
            catch (System.Exception exc)
            {
                Log.WriteError("CloseOutlook : " + exc, true);
                // On any failure the count is reset to 0, so RestartOutlook will not start a new
                // client window after a partial close.
                n = 0;
            }

            return n;
        }

        public static void RestartOutlook()
        {
            // Shares lockObject with ReleaseOutlook and RemoveAdvancedSearchComplete, so the COM
            // references are not replaced while another thread is releasing them.
            lock (lockObject)
            {
                try
                {
                    // Decide before InitOutlook whether a visible client was open, because
                    // CloseOutlook has already ended every process by this point.
                    var ioRunning = CloseOutlook() > 0;

                    // InitOutlook runs before OUTLOOK.EXE is started. The client window is only
                    // relaunched when one was visible before the restart.
                    InitOutlook();
                    if (ioRunning)
                    {
                        System.Diagnostics.Process.Start("OUTLOOK.EXE");
                    }
                }
                catch (System.Exception exc)
                {
                    Log.WriteError("RestartOutlook " + exc.ToString(), true);
                }
            }
        }

        public static void ReleaseOutlook()
        {
            lock (lockObject)
            {
                try
                {
                    // The handler field is left set here; only RemoveAdvancedSearchComplete clears
                    // it.
                    if (advancedSearchCompleteHandler != null)
                    {
                        OutlookApplication.AdvancedSearchComplete -= advancedSearchCompleteHandler;
                    }
                }
                catch (System.Exception exc)
                {
                    Log.WriteError("ReleaseOutlook " + exc.ToString(), true);
                }

                // Dropping the references does not quit the client; only CloseOutlook does that.
                if (OutlookApplication != null) OutlookApplication = null;
                if (OutlookNameSpace != null) OutlookNameSpace = null;

            }
        }

        public static void RemoveAdvancedSearchComplete()
        {
            lock (lockObject)
            {
                try
                {
                    if (advancedSearchCompleteHandler != null)
                    {
                        // Unhook before clearing the field, so the same delegate instance is
                        // removed from the event.
                        OutlookApplication.AdvancedSearchComplete -= advancedSearchCompleteHandler;
                        advancedSearchCompleteHandler = null;
                    }
                }
                catch (System.Exception exc)
                {
                    Log.WriteError("SetAdvancedSearchComplete " + exc.ToString(), true);
                }


            }
        }

        public static void AddHeaderFieldToOutlookItem(object outlookItem, string fieldName, string fieldValue, _SafeItem useItem = null)
        {
            try
            {
                if (outlookItem == null)
                    return;

                // create redemption item
                _SafeItem item = null;
                // A caller-supplied wrapper is reused as is. Otherwise only mail and meeting items
                // get a new Redemption wrapper. Any other item type, or a null item, returns
                // without writing.
                if (useItem != null)
                {
                    item = useItem;
                }
                else
                {
                    if (outlookItem is MailItem)
                    {
                        item = (_SafeItem)OutlookAPI.outlookApplication.CreateObject("Redemption.SafeMailItem");

                    }
                    else if (outlookItem is MeetingItem)
                    {
                        item = (_SafeItem)OutlookAPI.outlookApplication.CreateObject("Redemption.SafeMeetingItem");
                    }
                }
                if (item == null)
                    return;

                // set outlook item
                item.Item = outlookItem;

                // set props
                var pidTag = item.GetIDsFromNames("{00020386-0000-0000-C000-000000000046}", fieldName);

                var type_mask = 0x1E; // PT_STRING8
                // GetIDsFromNames returns a property tag whose low word holds the type; OR-ing
                // 0x1E sets that word to the 8-bit string type. Example: an ID of 0x80120000
                // becomes the tag 0x8012001E. This only gives the string type when the returned
                // low word is zero.
                pidTag = pidTag | type_mask;
                item.Fields[pidTag] = fieldValue;

                // clear
                item = null;
            }
            catch (System.Exception exc)
            {
                ExceptionHandler.HandleException(exc, "AddGenericHeaderToOutlookItem", true);
            }
        }

        public static bool GetHeaderFieldFromOutlookItem(
         object outlookItem, string fieldName, out string fieldValue, _SafeItem useItem = null)
        {
            // Every false return leaves fieldValue as an empty string, never null.
            fieldValue = "";
            try
            {
                if (outlookItem == null)
                    return false;

                // create redemption item
                _SafeItem item = null;

                if (useItem != null)
                {
                    item = useItem;
                }
                else
                {
                    if (outlookItem is MailItem)
                    {
                        item = (_SafeItem)outlookApplication.CreateObject("Redemption.SafeMailItem");
                    }
                    else if (outlookItem is MeetingItem)
                    {
                        item = (_SafeItem)outlookApplication.CreateObject("Redemption.SafeMeetingItem");
                    }
                }
                // Item types other than mail and meeting have no wrapper and report false.
                if (item == null)
                    return false;

                // set outlook item
                item.Item = outlookItem;

                // set props
                int pidTag = item.GetIDsFromNames("{00020386-0000-0000-C000-000000000046}", fieldName);
                int type_mask = 0x1E; // PT_STRING8
                // Same tag building as AddHeaderFieldToOutlookItem, so a value written there is
                // read back here under the same name. Example: 0x80120000 becomes 0x8012001E.
                pidTag = pidTag | type_mask;
                object val = item.Fields[pidTag];
                // A missing property comes back as null and is reported as false rather than as an
                // empty value.
                if (val != null)
                {
                    fieldValue = val.ToString();
                    item = null;
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (System.Exception exc)
            {
                ExceptionHandler.HandleException(exc, "GetHeaderFieldFromOutlookItem", true);
                return false;
            }
        }

        public static string GetOutlookVersion()
        {
            try
            {
                if (outlookApplication != null)
                    return outlookApplication.Version;
            }
            catch (System.Exception exc)
            {
                ExceptionHandler.HandleException(exc, "GetOutlookVersion", true);
            }

            // "0" is returned both when no application is connected and when reading the version
            // fails.
            return "0";
        }

        public static bool isAccountPresent()
        {
            try
            {
                // True only with a connected application, at least one account and a non-empty
                // address for the current user. Any COM error counts as no account.
                if ((outlookApplication != null) && (outlookNameSpace.Session.Accounts.Count > 0)
                    && (outlookNameSpace.Session.CurrentUser.Address != ""))
                    return true;
            }
            catch (System.Exception exc)
            {
                ExceptionHandler.HandleException(exc, "isAccountPresent", true);
            }

            return false;
        }

        public static bool MoveOutlookItemToFolder(string entryId, OlDefaultFolders folderType, out string newEntryId, bool deleteSource = false)
        {
            // Starts as the source ID, so every failure path hands back the unchanged ID.
            newEntryId = entryId;
            try
            {
                var outlook_item = (object)OutlookAPI.outlookNameSpace.GetItemFromID(entryId);

                if (outlook_item != null)
                {
                    // set destination folder
                    Folder destFolder = null;
                    // Deleted Items, Inbox and Sent Mail come from cached folder fields. Those
                    // fields are null after CloseOutlook until they are set again, and in that
                    // case the method returns false. Any other folder type is looked up on every
                    // call.
                    switch (folderType)
                    {
                        case OlDefaultFolders.olFolderDeletedItems:
                            destFolder = deletedFolder;
                            break;
                        case OlDefaultFolders.olFolderInbox:
                            destFolder = inboxFolder;
                            break;
                        case OlDefaultFolders.olFolderSentMail:
                            destFolder = sentFolder;
                            break;
                        default:
                            destFolder = (Folder)outlookNameSpace.GetDefaultFolder(folderType);
                            break;
                    }


                    if (destFolder == null)
                    {
                        Log.WriteTime("MoveOutlookItemToFolder: can't find destination folder");
                        return false;
                    }


                    // do move
                    bool moveDone = true;
                    // Allows up to five attempts. Retries follow one another with no delay, and
                    // the one-second pause comes only after the fifth failure, just before
                    // returning false.
                    int retryCount = 5;
                    while (moveDone)
                    {
                        try
                        {
                            if (outlook_item is MailItem)
                            {
                                MailItem imItem = (MailItem)outlook_item;
                                // Move returns a new item in the destination folder with its own
                                // EntryID. Callers must switch to newEntryId, because the old ID
                                // no longer points to the moved item.
                                MailItem newItem = (MailItem)imItem.Move(destFolder);
                                newEntryId = newItem.EntryID;
                                // bug workaround - Move does not delete the source
                                try
                                {
                                    // The source is deleted only when the caller asked for it. A
                                    // failed delete is ignored, so the move still reports success.
                                    if (deleteSource && (newItem != null))
                                    {
                                        imItem.Delete();
                                    }
                                }
                                catch
                                {
                                    // do nothing
                                }
                                moveDone = false;
                                return true;
                            }
                            else if (outlook_item is MeetingItem)
                            {
                                MeetingItem imItem = (MeetingItem)outlook_item;
                                MeetingItem newItem = (MeetingItem)imItem.Move(destFolder);
                                newEntryId = newItem.EntryID;
                                // bug workaround - Move does not delete the source
                                try
                                {
                                    if (deleteSource && (newItem != null))
                                    {
                                        imItem.Delete();
                                    }
                                }
                                catch
                                {
                                    // do nothing
                                }
                                moveDone = false;
                                return true;
                            }
                            else if (outlook_item is ReportItem)
                            {
                                ReportItem imItem = (ReportItem)outlook_item;
                                ReportItem newItem = (ReportItem)imItem.Move(destFolder);
                                newEntryId = newItem.EntryID;
                                // bug workaround - Move does not delete the source
                                try
                                {
                                    if (deleteSource && (newItem != null))
                                    {
                                        imItem.Delete();
                                    }
                                }
                                catch
                                {
                                    // do nothing
                                }
                                moveDone = false;
                                return true;
                            }
                            else
                            {
                                // Any item that is not a mail, meeting or report leaves the loop
                                // without a move, and the method returns false with newEntryId
                                // still equal to entryId.
                                moveDone = false;
                            }
                        }
                        catch (System.Exception)
                        {
                            retryCount--;
                            if (retryCount == 0)
                            {
                                System.Threading.Thread.Sleep(1000);
                                moveDone = false;
                                return false;
                            }
                        }

                    }
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHandler.HandleException(exc, "MoveOutlookItemToFolder", false);
            }

            return false;
        }

        public static bool MoveOutlookItemToRecycle(string entryId, out string newEntryId)
        {
            newEntryId = entryId;
            try
            {
                // Only the move to Deleted Items asks MoveOutlookItemToFolder to delete the source
                // item after the move.
                return MoveOutlookItemToFolder(entryId, OlDefaultFolders.olFolderDeletedItems, out newEntryId, true);
            }
            catch (System.Exception exc)
            {
                ExceptionHandler.HandleException(exc, "MoveOutlookItemToRecycle", true);
            }

            return false;
        }

        public static bool MoveOutlookItemToInbox(string entryId, out string newEntryId)
        {
            newEntryId = entryId;
            try
            {
                return MoveOutlookItemToFolder(entryId, OlDefaultFolders.olFolderInbox, out newEntryId);
            }
            catch (System.Exception exc)
            {
                ExceptionHandler.HandleException(exc, "MoveOutlookItemToInbox", true);
            }

            return false;
        }

        public static bool MoveOutlookItemToSentMail(string entryId, out string newEntryId)
        {
            newEntryId = entryId;
            try
            {
                return MoveOutlookItemToFolder(entryId, OlDefaultFolders.olFolderSentMail, out newEntryId);
            }
            catch (System.Exception exc)
            {
                ExceptionHandler.HandleException(exc, "MoveOutlookItemToFolder", true);
            }

            return false;
        }

        public static void NewMailClick(AreaCtrl areaCtrl)
        {
            // Same as the three-argument overload with no extra values.
            NewMailClick(areaCtrl, null, null);
        }

        private static void GenerateAttachmentsList(Redemption.Attachments listAttachmentsSource,
            string entryId, out Redemption.Attachments selectedRedemptionAttachments,
            List<FileListVisualItem> attachmentItems)
        {
            // Set before the loop so the caller gets the collection even when building an icon
            // fails. Items added before a failure stay in attachmentItems.
            selectedRedemptionAttachments = listAttachmentsSource;

            try
            {
                foreach (Redemption.Attachment at in listAttachmentsSource)
                {
                    FileListVisualItem fl = new FileListVisualItem();
                    fl.fileName = at.FileName;
                    fl.entryId = entryId;
                    fl.fileExt = System.IO.Path.GetExtension(fl.fileName);
                    System.Drawing.Icon icon = IconReader.GetFileIcon(fl.fileExt, IconSize.Small, false);
                    if (icon != null)
                    {
                        // The GDI icon is written to a stream and decoded back as a WPF bitmap.
                        // Only the first frame is used as the list icon.
                        System.IO.MemoryStream ms = new System.IO.MemoryStream();
                        icon.Save(ms);
                        ms.Position = 0;
                        var decoder = new IconBitmapDecoder(ms, BitmapCreateOptions.None, BitmapCacheOption.Default);
                        fl.iconSource = decoder.Frames[0];
                    }

                    attachmentItems.Add(fl);
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHandler.HandleException(exc, "GenerateAttachmentsList", true);
            }
        }

        public static void GetMailPreviewData(MailData md, out string mailBody, out Redemption.Attachments attachmentsList, List<FileListVisualItem> visualAttachmentsList)
        {
            attachmentsList = null;
            mailBody = "";

            try
            {
                // Meetings and reports use the plain Body, while ordinary mails use HTMLBody.
                if (md.mailItemType == MailItemType.meetingItem)
                {
                    try
                    {
                        MeetingItem outlookItem = (MeetingItem)OutlookAPI.outlookNameSpace.GetItemFromID(md.EntryId);
                        var item = (SafeMeetingItem)OutlookAPI.outlookApplication.CreateObject("Redemption.SafeMeetingItem");
                        item.Item = outlookItem;
                        mailBody = item.Body;
                        GenerateAttachmentsList(item.Attachments, outlookItem.EntryID, out attachmentsList, visualAttachmentsList);
                    }
                    catch (System.Exception exc)
                    {
                        string s = md.emptyLinesRemovedBody;
                        // The cached text body is plain text. Newlines become <br> so the fallback
                        // renders in the same HTML view as a real body.
                        s = s.Replace("\n", "<br>");
                        if (md.mailStatus == MailStatus.dummy_sent)
                        {
                            mailBody = "Mmm. I can't show the email before it is sent. Please wait a little while and try again. <br>" +
                                            "For now, I've got a cached text version for you:<br><hr>";

                            mailBody += s;
                        }
                        else if (md.mailStatus == MailStatus.dummy_notSentYet)
                        {
                            mailBody = "You requested to load only the headers and your Outlook was offline, so I could not download the email. Please see this email in Outlook. Sorry for the inconvenience. We will make this work in the next version of VisioTask.";
                        }
                        else
                        {
                            mailBody = "Ouch! I could not find this email where I've seen it before. The mail possibly was moved out or deleted. <br> " +
                                           "You will not be able to reply or forward this email from here. If you need this email, try to find it in the " +
                                           "email client. <br> " +
                                           "For now, I've saved a text version for you:<br><hr>";

                            mailBody += s;
                        }

                        // Errors are logged without user notification; the fallback text is the
                        // user-facing result.
                        ExceptionHandler.HandleException(exc, "GetTooltipDataThreadProc", false);
                        return;
                    }
                }
                else if (md.mailItemType == MailItemType.reportItem)
                {
                    try
                    {
                        ReportItem outlookItem = (ReportItem)OutlookAPI.outlookNameSpace.GetItemFromID(md.EntryId);
                        var item = (SafeReportItem)OutlookAPI.outlookApplication.CreateObject("Redemption.SafeReportItem");
                        item.Item = outlookItem;
                        mailBody = item.Body;
                        GenerateAttachmentsList(item.Attachments, outlookItem.EntryID, out attachmentsList, visualAttachmentsList);
                    }
                    catch (System.Exception exc)
                    {
                        string s = md.emptyLinesRemovedBody;
                        s = s.Replace("\n", "<br>");
                        if (md.mailStatus == MailStatus.dummy_sentReport)
                        {
                            mailBody = "Mmm. I can't show the email before it is sent. Please wait a little while and try again. <br>" +
                                            "For now, I've got a cached text version for you:<br><hr>";

                            mailBody += s;
                        }
                        else if (md.mailStatus == MailStatus.dummy_notSentReport)
                        {
                            mailBody = "You requested to load only the headers and your Outlook was offline, so I could not download the email. Please see this email in Outlook. Sorry for the inconvenience. We will make this work in the next version of VisioTask." + s;
                        }
                        else
                        {
                            mailBody = "Ouch! I could not find this email where I've seen it before. The mail possibly was moved out or deleted. <br> " +
                                           "You will not be able to reply or forward this email from here. If you need this email, try to find it in the " +
                                           "email client. <br> " +
                                           "For now, I've saved a text version for you:<br><hr>";

                            mailBody += s;
                        }

                        ExceptionHandler.HandleException(exc, "GetTooltipDataThreadProc", false);
                        return;
                    }
                }
                else
                {
                    try
                    {
                        // Items known to be undownloaded skip the Outlook lookup and show only the
                        // notice.
                        if (md.mailStatus == MailStatus.dummy_notDownloaded)
                            mailBody = "You requested to load only the headers and your Outlook was offline, so I could not download the email. Please see this email in Outlook. Sorry for the inconvenience. We will make this work in the next version of VisioTask.";
                        else
                        {
                            MailItem outlookItem = (MailItem)OutlookAPI.outlookNameSpace.GetItemFromID(md.EntryId);
                            var item = (SafeMailItem)OutlookAPI.outlookApplication.CreateObject("Redemption.SafeMailItem");
                            item.Item = outlookItem;
                            mailBody = item.HTMLBody;
                            GenerateAttachmentsList(item.Attachments, outlookItem.EntryID, out attachmentsList, visualAttachmentsList);
                        }

                    }
                    catch (System.Exception exc)
                    {
                        string s = md.emptyLinesRemovedBody;
                        s = s.Replace("\n", "<br>");
                        if (md.mailStatus == MailStatus.dummy_sentReport)
                        {
                            mailBody = "Mmm. I can't show the email before it is sent. Please wait a little while and try again. <br>" +
                                            "For now, I've got a cached text version for you:<br><hr>";

                            mailBody += s;
                        }
                        else if (md.mailStatus == MailStatus.dummy_notDownloaded)
                        {
                            mailBody = "You requested to load only the headers and your Outlook was offline, so I could not download the email. Please see this email in Outlook. Sorry for the inconvenience. We will make this work in the next version of VisioTask." + s;
                        }
                        else
                        {
                            mailBody = "Ouch! I could not find this email where I've seen it before. The mail possibly was moved out or deleted. <br> " +
                                           "You will not be able to reply or forward this email from here. If you need this email, try to find it in the " +
                                           "email client. <br> " +
                                           "For now, I've saved a text version for you:<br><hr>";

                            mailBody += s;
                        }

                        ExceptionHandler.HandleException(exc, "GetTooltipDataThreadProc", false);
                    }
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHandler.HandleException(exc, "GetTooltipDataThreadProc", true);

            }

        }

        public static void OpenAttachment(AreaCtrl areaCtrl, MailData mailData, FileListVisualItem selectedItem,
            Redemption.Attachments selectedRedemptionAttachments, Redemption.Attachment attachment)
        {
            try
            {
                string fileName = selectedItem.fileName;
                // is chosen from the list
                if (fileName != "")
                {
                    AttachmentQuestionForm q = new AttachmentQuestionForm();

                    // handle if we're in unsorted
                    if (areaCtrl.areaInfo.priority == PriorityConst.priorityUnsorted)
                    {
                        if (UserSettings.userSettings.doNotRemindAttachmentNotSorted)
                        {
                            FileManager.RunFromTempFolder(attachment);
                            return;
                        }
                        else
                        {
                            q.SetQuestionNotSorted();
                            q.ShowDialog();

                            switch (q.answer)
                            {
                                case 0:
                                    if (attachment != null)
                                    {
                                        FileManager.RunFromTempFolder(attachment);
                                        return;
                                    }
                                    break;
                                case 1:
                                    if (attachment != null)
                                    {
                                        UserSettings.userSettings.doNotRemindAttachmentNotSorted = true;
                                        UserSettings.userSettings.Save();
                                        FileManager.RunFromTempFolder(attachment);
                                        return;
                                    }
                                    break;
                            }
                        }
                    }


                    FileInfoData fileInfo = areaCtrl.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(fileName, mailData.EntryId);
                    // Target folder for saved attachments: file root plus the task's directory
                    // name plus a trailing backslash.
                    string copyToPath = FileManager.fileRootPath + FileManager.ConvertTaskNameToDirectoryName(areaCtrl.areaInfo.task) + @"\";
                    bool fileLinkExists = false;
                    if (fileInfo != null)
                        fileLinkExists = System.IO.File.Exists(fileInfo.fileName) == false;

                    if (fileInfo == null || fileLinkExists)
                    {
                        // check the number off attachments
                        if (fileLinkExists)
                        {
                            // The flag tells the form whether more than one attachment exists,
                            // which decides whether the save-all choices are offered.
                            q.SetQuestion1(selectedRedemptionAttachments.Count > 1);
                            q.ShowDialog();

                            switch (q.answer)
                            {
                                case 0:
                                    if (attachment != null)
                                    {
                                        FileManager.RunFromTempFolder(attachment);
                                    }
                                    break;
                                case 1:
                                    if (attachment != null)
                                    {
                                        FileOperationStatus ret = FileManager.SaveOneAttachment(areaCtrl, copyToPath, selectedRedemptionAttachments, attachment);
                                        if (ret == FileOperationStatus.ok)
                                        {
                                            // Look the link up again, since SaveOneAttachment is
                                            // expected to add the new entry to fileLinkDataList.
                                            fileInfo = areaCtrl.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(fileName, mailData.EntryId);
                                            FileManager.RunFromTaskFolder(fileInfo);
                                        }
                                    }
                                    break;
                                case 2:
                                    FileManager.SaveAllAttachments(areaCtrl, mailData, selectedRedemptionAttachments, false);
                                    fileInfo = areaCtrl.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(fileName, mailData.EntryId);
                                    if (fileInfo != null)
                                    {
                                        FileManager.RunFromTaskFolder(fileInfo);
                                    }
                                    break;
                                case 3:
                                    UserSettings.userSettings.alwaysSaveAttachmentBeforeOpening = 1;
                                    UserSettings.userSettings.Save();
                                    FileManager.SaveAllAttachments(areaCtrl, mailData, selectedRedemptionAttachments, false);
                                    fileInfo = areaCtrl.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(fileName, mailData.EntryId);
                                    if (fileInfo != null)
                                    {
                                        FileManager.RunFromTaskFolder(fileInfo);
                                    }
                                    break;
                                case 4:
                                    UserSettings.userSettings.alwaysSaveAttachmentBeforeOpening = 2;
                                    UserSettings.userSettings.Save();
                                    if (attachment != null)
                                    {
                                        FileManager.RunFromTempFolder(attachment);
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // Stored preference: 1 saves all attachments to the task folder and
                            // then opens the copy there, 2 opens from a temp copy, and any other
                            // value asks the user.
                            if (UserSettings.userSettings.alwaysSaveAttachmentBeforeOpening == 1)
                            {
                                FileOperationStatus ret = FileOperationStatus.failed;
                                // The lookup uses each attachment's own file name, so every
                                // attachment without a link is saved. Only the result for the
                                // attachment whose name matches is kept for the open step.
                                foreach (Redemption.Attachment at in selectedRedemptionAttachments)
                                {
                                    FileOperationStatus atRet = FileOperationStatus.failed;
                                    FileInfoData fi = areaCtrl.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(at.FileName, mailData.EntryId);
                                    if (fi == null)
                                    {
                                        atRet = FileManager.SaveOneAttachment(areaCtrl, copyToPath, selectedRedemptionAttachments, at);
                                    }

                                    if (at.FileName == fileName)
                                    {
                                        ret = atRet;
                                    }
                                }
                                if (ret == FileOperationStatus.ok)
                                {
                                    fileInfo = areaCtrl.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(fileName, mailData.EntryId);
                                    if (fileInfo != null)
                                    {
                                        FileManager.RunFromTaskFolder(fileInfo);
                                    }
                                }
                            }
                            else if (UserSettings.userSettings.alwaysSaveAttachmentBeforeOpening == 2)
                            {
                                if (attachment != null)
                                {
                                    FileManager.RunFromTempFolder(attachment);
                                }
                            }
                            else
                            {
                                q.SetQuestion1(selectedRedemptionAttachments.Count > 1);
                                q.ShowDialog();

                                switch (q.answer)
                                {
                                    case 0:
                                        if (attachment != null)
                                        {
                                            FileManager.RunFromTempFolder(attachment);
                                        }
                                        break;
                                    case 1:
                                        if (attachment != null)
                                        {
                                            FileOperationStatus ret = FileManager.SaveOneAttachment(areaCtrl, copyToPath, selectedRedemptionAttachments, attachment);
                                            if (ret == FileOperationStatus.ok)
                                            {
                                                fileInfo = areaCtrl.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(fileName, mailData.EntryId);
                                                FileManager.RunFromTaskFolder(fileInfo);
                                            }
                                        }
                                        break;
                                    case 2:// Save & Open - self
                                        FileManager.SaveAllAttachments(areaCtrl, mailData, selectedRedemptionAttachments, false);
                                        fileInfo = areaCtrl.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(fileName, mailData.EntryId);
                                        if (fileInfo != null)
                                        {
                                            FileManager.RunFromTaskFolder(fileInfo);
                                        }
                                        break;
                                    case 3:// Always Save & Open - self
                                        UserSettings.userSettings.alwaysSaveAttachmentBeforeOpening = 1;
                                        UserSettings.userSettings.Save();
                                        FileManager.SaveAllAttachments(areaCtrl, mailData, selectedRedemptionAttachments, false);
                                        fileInfo = areaCtrl.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(fileName, mailData.EntryId);
                                        if (fileInfo != null)
                                        {
                                            FileManager.RunFromTaskFolder(fileInfo);
                                        }
                                        break;
                                    case 4:// Always Open
                                        UserSettings.userSettings.alwaysSaveAttachmentBeforeOpening = 2;
                                        UserSettings.userSettings.Save();
                                        if (attachment != null)
                                        {
                                            FileManager.RunFromTempFolder(attachment);
                                        }
                                        break;
                                }
                            }

                        }
                    }
                    else
                    {
                        // A link exists and the file is on disk. With the remembered choice, the
                        // file opens from the task folder, but only when an attachment was passed
                        // in.
                        if (UserSettings.userSettings.alwaysOpenAttachmentFromTaskFolder == true)
                        {
                            if (attachment != null)
                                FileManager.RunFromTaskFolder(fileInfo);
                        }
                        else
                        {
                            q.SetQuestion2();
                            q.ShowDialog();

                            // Answers: 0 opens the task-folder copy, 1 opens a temp copy, and 2
                            // stores the choice and then opens the task-folder copy.
                            switch (q.answer)
                            {
                                case 0:
                                    FileManager.RunFromTaskFolder(fileInfo);
                                    break;
                                case 1:
                                    if (attachment != null)
                                    {
                                        FileManager.RunFromTempFolder(attachment);
                                    }
                                    break;
                                case 2:
                                    UserSettings.userSettings.alwaysOpenAttachmentFromTaskFolder = true;
                                    UserSettings.userSettings.Save();
                                    FileManager.RunFromTaskFolder(fileInfo);
                                    break;
                            }
                        }
                    }
                }

            }
            catch (System.Exception exc)
            {
                ExceptionHandler.HandleException(exc, "OpenAttachment", true);

            }

        }

        #region INSTANCE

        // ============================================================================
        // INSTANCE
        // ============================================================================
        /// <summary>
        /// Logger instance for VisioTask calss.
        /// </summary>
        private readonly Logger _logger = LogManager.GetLogger("VisioTask.OutlookHelper");

        public OutlookHelper() { }

        #endregion
    }
}
