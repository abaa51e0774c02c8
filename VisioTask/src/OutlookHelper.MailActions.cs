using System;
using Microsoft.Office.Interop.Outlook;
using Mimetia.VisioTask.OutlookInterop;
using Helpers;

namespace VisioTask
{
    public partial class OutlookHelper
    {
        /// <summary>
        /// The receiver whose AddSendedMessage/AddSendedMeeting record what the user sends.
        /// </summary>
        static MailReceiverThread itemSendReceiver;

        /// <summary>
        /// Hooks handler to AdvancedSearchComplete in place of the one hooked before. InitOutlook
        /// clears the field when it connects to a new Outlook, so a handler held in the field is
        /// always hooked to the current Application.
        /// </summary>
        public static void SetAdvancedSearchComplete(ApplicationEvents_11_AdvancedSearchCompleteEventHandler handler)
        {
            lock (lockObject)
            {
                try
                {
                    Application application = outlookApplication;
                    if (application == null)
                    {
                        return;
                    }
                    if (advancedSearchCompleteHandler != null)
                    {
                        application.AdvancedSearchComplete -= advancedSearchCompleteHandler;
                    }
                    advancedSearchCompleteHandler = handler;
                    application.AdvancedSearchComplete += advancedSearchCompleteHandler;
                }
                catch (System.Exception exc)
                {
                    Log.WriteError("SetAdvancedSearchComplete " + exc.ToString(), true);
                }
            }
        }

        /// <summary>
        /// Makes receiver record the mail and meetings sent from Outlook. The ItemSend handler is
        /// hooked once per Outlook connection (InitOutlook clears it for a new one).
        /// </summary>
        public static void SetItemSend(MailReceiverThread receiver)
        {
            lock (lockObject)
            {
                try
                {
                    itemSendReceiver = receiver;
                    Application application = outlookApplication;
                    if (application != null && itemSendHandler == null)
                    {
                        itemSendHandler = new ApplicationEvents_11_ItemSendEventHandler(OnItemSend);
                        application.ItemSend += itemSendHandler;
                    }
                }
                catch (System.Exception exc)
                {
                    Log.WriteError("SetItemSend " + exc.ToString(), true);
                }
            }
        }

        /// <summary>
        /// Records the item being sent and stamps it with x-pdm-mailid = the new record's guid.
        /// When the item shows up in Sent Items with its own EntryID, the receiver finds the record
        /// through that header and updates it instead of adding a second one.
        /// </summary>
        static void OnItemSend(object Item, ref bool Cancel)
        {
            try
            {
                MailReceiverThread receiver = itemSendReceiver;
                if (receiver == null)
                {
                    return;
                }

                MailData md = null;
                if (Item is MailItem)
                {
                    md = receiver.AddSendedMessage((MailItem)Item);
                }
                else if (Item is MeetingItem)
                {
                    md = receiver.AddSendedMeeting((MeetingItem)Item);
                }

                if (md != null)
                {
                    AddHeaderFieldToOutlookItem(Item, "x-pdm-mailid", md.mailGuid);
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHandler.HandleException(exc, "OnItemSend", true);
            }
        }

        /// <summary>
        /// Opens a new mail in Outlook. It carries the task it was written from (x-pdm-origin-area-id),
        /// so that the sent mail is filed under that task. to and subject are filled in when given.
        /// </summary>
        public static void NewMailClick(AreaCtrl areaCtrl, string to, string subject)
        {
            try
            {
                MailItem newMail = (MailItem)outlookApplication.CreateItem(OlItemType.olMailItem);
                if (to != null)
                {
                    newMail.To = to;
                }
                if (subject != null)
                {
                    newMail.Subject = subject;
                }
                if (areaCtrl != null)
                {
                    AddHeaderFieldToOutlookItem(newMail, "x-pdm-origin-area-id", areaCtrl.areaInfo.areaGuid);
                }
                newMail.Display();
            }
            catch (System.Exception exc)
            {
                ExceptionHandler.HandleException(exc, "NewMailClick", true);
            }
        }

        public static void ReplyMailClick(MailData mailData, AreaCtrl areaCtrl)
        {
            try
            {
                MailItem item = GetMailItemToAnswer(mailData);
                if (item != null)
                {
                    DisplayAnswer(item.Reply(), "x-pdm-reply-on", mailData, areaCtrl);
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHandler.HandleException(exc, "ReplyMailClick", true);
            }
        }

        public static void ReplyAllMailClick(MailData mailData, AreaCtrl areaCtrl)
        {
            try
            {
                MailItem item = GetMailItemToAnswer(mailData);
                if (item != null)
                {
                    DisplayAnswer(item.ReplyAll(), "x-pdm-reply-on", mailData, areaCtrl);
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHandler.HandleException(exc, "ReplyAllMailClick", true);
            }
        }

        public static void ForwardMailClick(MailData mailData, AreaCtrl areaCtrl)
        {
            try
            {
                MailItem item = GetMailItemToAnswer(mailData);
                if (item != null)
                {
                    DisplayAnswer(item.Forward(), "x-pdm-forward-on", mailData, areaCtrl);
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHandler.HandleException(exc, "ForwardMailClick", true);
            }
        }

        /// <summary>
        /// Forwards the mail, with its attachments, to everybody a reply-all would go to: the
        /// sender and all the recipients.
        /// </summary>
        public static void ForwardAllMailClick(MailData mailData, AreaCtrl areaCtrl)
        {
            try
            {
                MailItem item = GetMailItemToAnswer(mailData);
                if (item != null)
                {
                    MailItem replyAll = item.ReplyAll();
                    MailItem forward = item.Forward();
                    forward.To = replyAll.To;
                    forward.CC = replyAll.CC;
                    DisplayAnswer(forward, "x-pdm-forward-on", mailData, areaCtrl);
                }
            }
            catch (System.Exception exc)
            {
                ExceptionHandler.HandleException(exc, "ForwardAllMailClick", true);
            }
        }

        /// <summary>
        /// The Outlook mail behind mailData, or null (logged) when there is none, e.g. when it was
        /// moved away in Outlook or is a meeting or report.
        /// </summary>
        static MailItem GetMailItemToAnswer(MailData mailData)
        {
            if (mailData == null)
            {
                return null;
            }
            MailItem item = outlookNameSpace.GetItemFromID(mailData.EntryId) as MailItem;
            if (item == null)
            {
                Log.WriteError("OutlookHelper: the mail '" + mailData.subject + "' is not a mail item in Outlook", true);
            }
            return item;
        }

        /// <summary>
        /// Stamps the answer with the original mail's guid (x-pdm-reply-on or x-pdm-forward-on) and
        /// the task it is answered from, then shows it in Outlook. When the answer is sent, the
        /// receiver marks the original as replied or forwarded and files the answer under that task.
        /// </summary>
        static void DisplayAnswer(MailItem answer, string headerName, MailData mailData, AreaCtrl areaCtrl)
        {
            AddHeaderFieldToOutlookItem(answer, headerName, mailData.mailGuid);

            string areaGuid = areaCtrl != null ? areaCtrl.areaInfo.areaGuid : mailData.areaGuid;
            if (!String.IsNullOrEmpty(areaGuid))
            {
                AddHeaderFieldToOutlookItem(answer, "x-pdm-origin-area-id", areaGuid);
            }
            answer.Display();
        }
    }
}
