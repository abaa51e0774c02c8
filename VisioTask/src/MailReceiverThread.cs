using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Office.Interop.Outlook;
using Mimetia.VisioTask.OutlookInterop;
using DataProviders.Enums;
using VisioTask;
using NLog;
using Exception = System.Exception;


namespace VisioTask
{	
    public partial class MailReceiverThread
    {
        private readonly Logger _logger = LogManager.GetLogger(typeof(MailReceiverThread).FullName);

        private const bool m_bGroupDataTrace = true;
        
        MailManager mailManager;

        public  bool isReceiving;		

		static string advancedSearchTag;
        
		bool advancedSearchFailed = true;
        bool shutdownFlag;

        bool isInitialMailLoading;
        public bool isInitialMailLoadingEnded;
        
		object callbackLock = new Object();
        object loadMailThreadLoopLock = new Object();
        object receiveTimerThreadProcLock = new Object();
                
        System.Threading.Timer receiveMailTimer;
		System.Threading.Timer validationTimer;
        public bool longPeriodScan;

        /// <summary>
        /// Both values are in milliseconds: 120000 is 2 minutes, used as the retry delay after a
        /// failed search, and 60000 is 60 s.
        /// </summary>
        public static int outlookSendReceiveTimeout = 120000;  
		public static int validationTimeout = 60000;		
		
		bool userMailActivityLocal = true;
                
        /// <summary>
        /// The semaphore is static, so it is shared by all receivers. With a count and maximum of
        /// 1, a second PauseReceiver blocks until ContinueReceiver runs. A Release with no matching
        /// WaitOne throws SemaphoreFullException, which is passed to the handler.
        /// </summary>
        static Semaphore pauseSemaphore = new Semaphore(1, 1);
		
		public MailReceiveStartingCallBack OnReceivingStart;
		public MailReceiveProgressCallback OnReceivingProgress;
		public MailReceiveEndCallback OnReceivingEnd;

		/// <summary>
		/// Maps the item keys built by the Get...StringKey methods to mailGuid, so this instance
		/// converts each item only once.
		/// </summary>
		Dictionary<string, string> entryIdLoaded;

		public MailReceiverThread(MailManager _mailManager)
		{
			try { 
				mailManager = _mailManager;

				entryIdLoaded = new Dictionary<string, string>();

				isInitialMailLoading = mailManager.isInitialMailLoading;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "", true);
			}
		}


        /// <summary>
        /// Both timers fire once, because their period is Infinite, and must be re-armed with
        /// Change. Validation runs validationTimeout after the first receive. For example, a delay
        /// of 5000 gives a receive at 5 s and a validation at 65 s.
        /// </summary>
        public void StartReceive(int delayTimeout = 0)
        {
            try
            {
                shutdownFlag = false;
                validationTimer = new System.Threading.Timer(new TimerCallback(ValidationTimerThreadProc), null, delayTimeout + validationTimeout, Timeout.Infinite);
                receiveMailTimer = new System.Threading.Timer(new TimerCallback(ReceiveTimerThreadProc), null, delayTimeout, Timeout.Infinite);
                
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "StartReceive", true);
            }
        }


        /// <summary>
        /// While advancedSearchFailed is set, the search is taken as not completed and the receive
        /// timer is re-armed: after 10 s during initial loading, otherwise after
        /// outlookSendReceiveTimeout. The status text gives that delay in seconds, for example
        /// 120000 / 1000 = 120.
        /// </summary>
        void ValidationTimerThreadProc(object stateObject)
        {
            try
            {                
                if (advancedSearchFailed)
                {
                    SpBox.SetStatus("I could not receive emails from the Outlook. Will try again in (" + (outlookSendReceiveTimeout / 1000).ToString() + " s) at " + (DateTime.Now + new TimeSpan(0, 0, 0, 0, outlookSendReceiveTimeout)).ToString());

                    isReceiving = false;
                    CloseReceivePass();

                    if (mailManager.isInitialMailLoading)
                    {
                        receiveMailTimer.Change(10000, Timeout.Infinite);
                    }
                    else
                    {
                        receiveMailTimer.Change(outlookSendReceiveTimeout, Timeout.Infinite);
                    }

                    Helpers.Log.WriteError("ValidationTimerThreadProc :: AdvancedSearch failed", true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ValidationTimerThreadProc", true);
            }
        }


        public void PauseReceiver()
        {
            try
            {
                pauseSemaphore.WaitOne();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "PauseReceiver", true);
            }
        }

        public void ContinueReceiver()
        {
            try
            {
                pauseSemaphore.Release();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "PauseReceiver", true);
            }
        }
		

		/// <summary>
		/// Converts one Outlook mail item into a MailData and appends it to readyList. Nothing is
		/// appended if an exception occurred, and errorOccured is then true. When reloadMailData is
		/// given, that object is refreshed in place: the already-loaded shortcut and the header id
		/// lookup are skipped.
		/// </summary>
		void GetMailItemFromOutlook(Redemption.SafeMailItem safeMailItem, Object resultObject, List<MailData> readyList, out bool errorOccured, MailData reloadMailData = null)
		{
			errorOccured = false;
			try
			{
			    if (safeMailItem == null )
			    {
                    Helpers.Log.WriteError("GetMailItemFromOutlook, safeMailItem == null", true);
                    return;
			    }

                MailData mailData = reloadMailData;
                try
				{
					MailItem mailItem = resultObject as MailItem;
					if (mailItem == null)
					{
						Helpers.Log.WriteError("GetMailItemFromOutlook ---> MailItem == null", false);
						return;
					}
                    
                    if (safeMailItem == null)
                    {
                        Helpers.Log.WriteError("GetMailItemFromOutlook ---> safeMailItem == null", false);
                        return;                     
                    }

				    MailData loadedMailData = mailManager.GetMailDataLoadedByEntryId(mailItem.EntryID);
				    // A mail that is already loaded is not rebuilt. Only a change in its unread
				    // state is passed on, and only while userMailActivityLocal is false. Its
				    // status switches between receivedMail and readedMail only if it already holds
				    // one of those two, so a status such as replied or forwarded is kept.
				    if (loadedMailData != null &&
                        reloadMailData == null)
				    {
				        if (!userMailActivityLocal)
				        {
				            bool unread = mailItem.UnRead;
				            if (loadedMailData.IsUnread != unread)
				            {
				                loadedMailData.IsUnread = unread;
				                if (loadedMailData.mailStatus == MailStatus.readedMail ||
				                    loadedMailData.mailStatus == MailStatus.receivedMail)
				                {
				                    if (unread)
				                    {
				                        loadedMailData.mailStatus = MailStatus.receivedMail;
				                    }
				                    else
				                    {
				                        loadedMailData.mailStatus = MailStatus.readedMail;
				                    }
				                }
				                loadedMailData.isUpdatedOnReceive = true;
				                readyList.Add(loadedMailData);
				            }
				        }
				        return;
				    }

					Helpers.Log.WriteTime("Get MailItem " + mailItem.EntryID);

				    string headerMailId = "";
				    bool loadShortItemOnly = false;
                    // The header id can only be read from a fully downloaded item, and only while
                    // loading something new.
                    if (safeMailItem != null && 
                        reloadMailData == null &&
                        mailItem.DownloadState == OlDownloadState.olFullItem)
				    {
				        safeMailItem.Item = mailItem;

				        // The x-pdm-mailid header is read only when Redemption reports no receiver
				        // name, which is the case for mail sent from Outlook.
				        if (safeMailItem.ReceivedByName == null)
				        {
                            int propType = safeMailItem.GetIDsFromNames("{00020386-0000-0000-C000-000000000046}", "x-pdm-mailid");
                            // The low word of a MAPI property tag holds the type. Setting it here
                            // asks for the named property's value as an 8-bit string.
                            propType = propType | 0x001E; // PT_STRING8
                            object prop = safeMailItem.Fields[propType];

                            if (prop != null)
                            {
                                headerMailId = prop.ToString();
                            }     				            				     				        
				        }

				        // When the header id belongs to a record that is already known, that
				        // record is refreshed instead of creating a second one. loadShortItemOnly
				        // then stops its unread state from being overwritten below.
				        if (headerMailId != "")
				        {
				            MailData headerMailData = mailManager.FindMailDataById(headerMailId);
				            if (headerMailData != null)
				            {
                                if (headerMailData.EntryId != mailItem.EntryID)
				                {
				                    mailData = headerMailData;
				                }
				                mailData.mailDataAlreadyAdded = true;
				                loadShortItemOnly = true;
				            }
				        }
				    }

				    // The item is assigned again because the branch above skips the assignment on
				    // reloads and on items that are not fully downloaded. The Redemption reads
				    // below go through this wrapper.
				    safeMailItem.Item = mailItem;

					if (mailData == null)
					{	
						var flagText1 = mailItem.FlagRequest;
						var flagTime1 = mailItem.ReminderTime; 					

						loadShortItemOnly = false;
						// The composite key is registered before any field is read. An item that
						// fails partway through is therefore still marked, and is not tried again
						// by this instance.
						string mailKey = GetMailItemStringKey(mailItem);
						if (entryIdLoaded.ContainsKey(mailKey))
						{
							return;
						}

						mailData = new MailData();
						entryIdLoaded.Add(mailKey, mailData.mailGuid);

						mailData.isNewLoadedMail = true;;

                        OutlookHelper.GetHeaderFieldFromOutlookItem(mailItem, "x-pdm-origin-area-id", out mailData.xOriginAreaGuid, (Redemption._SafeItem)safeMailItem);
                        OutlookHelper.GetHeaderFieldFromOutlookItem(mailItem, "x-pdm-mailid", out mailData.xMailGuid, (Redemption._SafeItem)safeMailItem);
                        OutlookHelper.GetHeaderFieldFromOutlookItem(mailItem, "x-pdm-forward-on", out mailData.xForwardOnGuid, (Redemption._SafeItem)safeMailItem);
                        OutlookHelper.GetHeaderFieldFromOutlookItem(mailItem, "x-pdm-reply-on", out mailData.xReplyOnGuid, (Redemption._SafeItem)safeMailItem);

                        // The origin area from the header is adopted only outside initial loading,
                        // and only while that area still exists.
                        if (mailData.xOriginAreaGuid != "" &&
                            !MailManager.mailManager.isInitialMailLoading &&
                            AreasManager.instance.isAreaGuidValid(mailData.xOriginAreaGuid))
                        {
                            mailData.areaGuid = mailData.xOriginAreaGuid;  
                        }
					}

					mailData.subject = mailItem.Subject != null ? mailItem.Subject : "";
					try
					{
						// Redemption can throw on items that only have headers. The placeholder
						// text is stored instead of failing the whole item.
						mailData.from = safeMailItem.SenderEmailAddress != null ? safeMailItem.SenderEmailAddress : "";
					}
					catch
					{
						mailData.from = "Header only - not loaded";
					}
					mailData.senderAddress = mailData.from;
					mailData.EntryId = mailItem.EntryID != null ? mailItem.EntryID : "";
					mailData.receivedTimeLocal = mailItem.ReceivedTime;

					mailData.parsedSubject = MailSubjectParser.Parse(mailData.subject);
					// GroupData compares against this exact text to give each mail without a
					// subject its own group.
					if (mailData.parsedSubject == "")
					{
						mailData.parsedSubject = "(Mail Without Subject)";
					}

					try
					{
						mailData.senderName = safeMailItem.SenderName != null ? safeMailItem.SenderName : "";
					}
					catch
					{
						mailData.senderName = "Header only - not loaded";
					}

                    if (mailItem.DownloadState == OlDownloadState.olFullItem )
					{
						mailData.receivedByName = mailItem.ReceivedByName != null ? mailItem.ReceivedByName : "";
						mailData.cc = mailItem.CC != null ? mailItem.CC : "";
						mailData.bcc = mailItem.BCC != null ? mailItem.BCC : "";

						mailData.receivedTimeLocal = mailItem.ReceivedTime;

						string attachmentsString;
						attachmentsString = "";
                        if (mailItem.Attachments != null)
                        {
                            // Outlook collections are 1-based, hence i + 1. Names are joined with
                            // " * ".
                            for (int i = 0; i < mailItem.Attachments.Count; i++)
                            {
                                if (i > 0)
                                {
                                    attachmentsString += " * ";
                                }
                                attachmentsString += mailItem.Attachments[i + 1].DisplayName;
                            }
                        }
						mailData.attachmentsString = attachmentsString;

                        mailData.recipientsString = "";

						if (OutlookExtension.IsMarkedForTracking(mailItem) )
						{
							mailData.IsTracking = true;
						}

                        if (mailItem.Recipients != null)
                        {
                            for (int i = 0; i < mailItem.Recipients.Count; i++)
                            {
                                if (i > 0)
                                {
                                    mailData.recipientsString += " * ";
                                }

                                Microsoft.Office.Interop.Outlook.Recipient outlookRecipient = mailItem.Recipients[i + 1];
                                mailData.recipientsString += outlookRecipient.AddressEntry.Name;

		                        mailData.RecipientAddresses.Add(outlookRecipient.Address);
	                        }
                        }						
                        						
						// A record found through the header keeps its own unread state, and is
						// queued so urgency and status changes are synced.
						if (loadShortItemOnly)
						{                            
                            // We track this already loaded email to check urgency and status changes
                            MailStatusSynchronizationQueue.instance.EnqueueSyncObject(mailData);
                        }
						else
						{
							mailData.IsUnread = mailItem.UnRead;
						}

						// Records that are new or header-only get their status from the unread
						// state. An empty receivedByName overrides this and marks the mail as
						// sent. The two ...ButFromExtApp statuses, set when a sent item is
						// recorded, are turned into their final status on the next full load.
						if (mailData.mailStatus == MailStatus.unsorted ||
							mailData.mailStatus == MailStatus.shortMailDataLoaded)
						{
							if (mailData.IsUnread)
							{
								mailData.mailStatus = MailStatus.receivedMail;
								mailData.MailType = MailSendReceiveType.received;
							}
							else
							{
								mailData.mailStatus = MailStatus.readedMail;
                                mailData.MailType = MailSendReceiveType.received;
							}

							if (mailData.receivedByName == "")
							{
								mailData.mailStatus = MailStatus.sendedMail;
                                mailData.MailType = MailSendReceiveType.sended;
							}
						}
						else if (mailData.mailStatus == MailStatus.sendedMailButFromExtApp)
						{						
							mailData.mailStatus = MailStatus.sendedMail;
							mailData.MailType = MailSendReceiveType.sended;
						}
						else if (mailData.mailStatus == MailStatus.meetingRequestOnCalendarButFromExtApp)
						{
							mailData.mailStatus = MailStatus.meetingRequestOnCalendar;
						}
						
						// Mail sent from Outlook is not flagged as newly loaded.
						if (mailData.receivedByName == "")
						{
							mailData.isNewLoadedMail = false;
						}

						mailData.mailTrackingStatus = MailTrackingStatus.unknown;

                        mailData.to = safeMailItem.ReceivedByName != null ? safeMailItem.ReceivedByName : "";
                        mailData.conversationIndex = mailItem.ConversationIndex;
                        mailData.conversationTopic = mailItem.ConversationTopic;

                        try
                        {
                            mailData.body = mailItem.Body != null ? mailItem.Body : "";                            
                        }
                        catch(Exception ex)
                        {
                            Helpers.Log.WriteError("(" + mailData.decoratedHeader + ") Get mailItem.Body from Outlook exception :: " + ex.ToString(), true);
                        }
					}
					else
					{
						// A header-only item gets the status shortMailDataLoaded. When it is later
						// fully downloaded, the derivation above runs for it. The body is read
						// twice: the Redemption value replaces the Outlook value when it is
						// readable, and otherwise the Outlook value remains.
						mailData.mailStatus = MailStatus.shortMailDataLoaded;

                        try
                        {
                            mailData.body = mailItem.Body != null ? mailItem.Body : "";

                            mailData.body = safeMailItem.Body != null ? safeMailItem.Body : "";
                        }
                        catch (Exception ex)
                        {
                            Helpers.Log.WriteError("(" + mailData.decoratedHeader + ") Get mailItem.Body from Outlook exception :: " + ex.ToString(), false);
                        }
                    }
				}
				catch (Exception ex)
				{
					// The HandleException result only decides whether to return now. Either way,
					// errorOccured stops the record from reaching readyList.
					errorOccured = true;
					if (ExceptionHandler.HandleException(ex, "GetMailItemFromOutlook-getting data from outlook", true))
					{
						return;
					}
				}
				if (!errorOccured)
				{
					readyList.Add(mailData);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "GetMailItemFromOutlook", true);
			}
		}


        /// <summary>
        /// This is the meeting counterpart of GetMailItemFromOutlook. A meeting that is only partly
        /// downloaded gets meetingRequestShortItem and no sender, recipients or body. A null body
        /// is stored as "NULL" here, not as an empty string.
        /// </summary>
        void GetMeetingItemFromOutlook(Redemption.SafeMeetingItem safeMeetingItem, Object resultObject, List<MailData> readyList, out bool errorOccured)
        {
            errorOccured = false;
            try
            {
                MailData mailData = null;
                try
                {
                    MeetingItem meetingItem = resultObject as MeetingItem;
                    string entryID = meetingItem.EntryID;

                    MailData loadedMailData = mailManager.GetMailDataLoadedByEntryId(entryID);
                    if (loadedMailData != null)
                    {
                        if (!userMailActivityLocal)
                        {
                            bool unread = meetingItem.UnRead;
                            if (loadedMailData.IsUnread != unread)
                            {
                                loadedMailData.IsUnread = unread;
                                loadedMailData.isUpdatedOnReceive = true;
                                readyList.Add(loadedMailData);
                            }
                        }
                        return;
                    }
                    
					Helpers.Log.WriteTime("Get MeetingItem " + meetingItem.EntryID);                    

                    string headerMailId = "";                    
                    if (safeMeetingItem != null)
                    {
                        safeMeetingItem.Item = meetingItem;

                        if (meetingItem.DownloadState == OlDownloadState.olFullItem)
                        {
                            int propType = safeMeetingItem.GetIDsFromNames("{00020386-0000-0000-C000-000000000046}", "x-pdm-mailid");
                            propType = propType | 0x001E; // PT_STRING8
                            object prop = safeMeetingItem.Fields[propType];
                            if (prop != null)
                            {
                                headerMailId = prop.ToString();
                            }                       

                            if (headerMailId != "")
                            {
                                MailData headerMailData = mailManager.FindMailDataById(headerMailId);
                                if (headerMailData != null)
                                {
                                    if (headerMailData.EntryId != meetingItem.EntryID)
                                    {
                                        mailData = headerMailData;
                                    }                                    
                                    mailData.mailDataAlreadyAdded = true;
                                }
                            }
                        }                                                         
                    }


                    if (mailData == null)
                    {
						string meetingKey = GetMeetingItemStringKey(meetingItem);
						if (entryIdLoaded.ContainsKey(meetingKey))
						{
							return;
						}

                        mailData = new MailData();
						entryIdLoaded.Add(meetingKey, mailData.mailGuid);

                        mailData.mailItemType = MailItemType.meetingItem;		

						mailData.isNewLoadedMail = true;;
                    }
                    mailData.EntryId = meetingItem.EntryID != null ? meetingItem.EntryID : "";
                    mailData.subject = meetingItem.Subject != null ? meetingItem.Subject : "";
                    mailData.parsedSubject = MailSubjectParser.Parse(mailData.subject);
                    if (mailData.parsedSubject == "")
                    {
                        mailData.parsedSubject = "(Mail Without Subject)";
                    }
                    mailData.receivedTimeLocal = meetingItem.ReceivedTime;

                    if (meetingItem.DownloadState == OlDownloadState.olFullItem)
                    {
                        mailData.senderName = safeMeetingItem.SenderName != null ? safeMeetingItem.SenderName : "";

                        mailData.conversationIndex = meetingItem.ConversationIndex;
                        mailData.conversationTopic = meetingItem.ConversationTopic;

                        mailData.mailStatus = MailStatus.meetingRequestOnCalendar;
                        mailData.IsUnread = meetingItem.UnRead;

                        mailData.recipientsString = "";
                        // Recipients are 1-based, as in the mail path.
                        for (int i = 0; i < meetingItem.Recipients.Count; i++)
                        {
                            if (i > 0)
                            {
                                mailData.recipientsString += " * ";
                            }
                            mailData.recipientsString += meetingItem.Recipients[i + 1].AddressEntry.Name;
                        }

                        try
                        {
                            mailData.body = safeMeetingItem.Body != null ? safeMeetingItem.Body : "NULL";
                        }
                        catch (Exception ex)
                        {
                            Helpers.Log.WriteError("(" + mailData.decoratedHeader + ") Get mailItem.Body from Outlook exception :: " + ex.ToString(), false);
                        }
                    }
                    else
                    {
                        mailData.mailStatus = MailStatus.meetingRequestShortItem;
                    }
                }
                catch (Exception ex)
                {
                    errorOccured = true;
                    if (ExceptionHandler.HandleException(ex, "GetMeetingItemFromOutlook-getting data from outlook", false))
                    {
                        return;
                    }                   
                }
                if (!errorOccured)
                {
                    readyList.Add(mailData);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GetMeetingItemFromOutlook", false);
            }
        }


        /// <summary>
        /// This is the delivery report counterpart. The sender is always "Microsoft Exchange", and
        /// the received time comes from CreationTime, the same value the report key uses.
        /// </summary>
        void GetReportItemFromOutlook(Redemption.SafeReportItem safeReportItem, Object resultObject, List<MailData> readyList, out bool errorOccured)        
        {
            errorOccured = false;
            try
            {
                MailData mailData = null;
                try
                {
                    ReportItem reportItem = resultObject as ReportItem;
                    string entryID = reportItem.EntryID;

                    MailData loadedMailData = mailManager.GetMailDataLoadedByEntryId(entryID);
                    if (loadedMailData != null)
                    {
                        if (!userMailActivityLocal)
                        {
                            bool unread = reportItem.UnRead;
                            if (loadedMailData.IsUnread != unread)
                            {
                                loadedMailData.IsUnread = unread;
                                loadedMailData.isUpdatedOnReceive = true;
                                readyList.Add(loadedMailData);
                            }
                        }
                        return;
                    }

					Helpers.Log.WriteTime("Get ReportItem " + reportItem.EntryID);                    

                    string headerMailId = "";                    
                    if (safeReportItem != null)
                    {
                        safeReportItem.Item = reportItem;

                        if (reportItem.DownloadState == OlDownloadState.olFullItem)
                        {
                            int propType = safeReportItem.GetIDsFromNames("{00020386-0000-0000-C000-000000000046}", "x-pdm-mailid");
                            propType = propType | 0x001E; // PT_STRING8
                            object prop = safeReportItem.Fields[propType];
                            if (prop != null)
                            {
                                headerMailId = prop.ToString();
                            }                       

                            if (headerMailId != "")
                            {
                                MailData headerMailData = mailManager.FindMailDataById(headerMailId);
                                if (headerMailData != null)
                                {                                    
                                    if (headerMailData.EntryId != reportItem.EntryID)
                                    {
                                        mailData = headerMailData;
                                    }
                                    mailData.mailDataAlreadyAdded = true;
                                }
                            }
                        }                                                         
                    }

                    if (mailData == null)
                    {
						string reportKey = GetReportItemStringKey(reportItem);
						if (entryIdLoaded.ContainsKey(reportKey))
						{
							return;
						}

                        mailData = new MailData();
						entryIdLoaded.Add(reportKey, mailData.mailGuid);

                        mailData.mailItemType = MailItemType.reportItem;
						mailData.isNewLoadedMail = true;;
                    }

                    mailData.senderName = "Microsoft Exchange";

                    mailData.EntryId = reportItem.EntryID != null ? reportItem.EntryID : "";
                    mailData.subject = reportItem.Subject != null ? reportItem.Subject : "";
                    mailData.parsedSubject = MailSubjectParser.Parse(mailData.subject);
                    if (mailData.parsedSubject == "")
                    {
                        mailData.parsedSubject = "(Mail Without Subject)";
                    }
                    mailData.receivedTimeLocal = reportItem.CreationTime;

                    if (reportItem.DownloadState == OlDownloadState.olFullItem)
                    {
                        mailData.conversationIndex = reportItem.ConversationIndex;
                        mailData.conversationTopic = reportItem.ConversationTopic;

                        mailData.mailStatus = MailStatus.deliveryReceipt;
                        mailData.IsUnread = reportItem.UnRead;

                        try
                        {
                            mailData.body = safeReportItem.Body != null ? safeReportItem.Body : "NULL";
                        }
                        catch (Exception ex)
                        {
                            Helpers.Log.WriteError("(" + mailData.decoratedHeader + ") Get mailItem.Body from Outlook exception :: " + ex.ToString(), false);
                        }
                    }
                    else
                    {
                        mailData.mailStatus = MailStatus.deliveryReceiptShortItem;
                    }
                }
                catch (Exception ex)
                {
                    errorOccured = true;
                    if (ExceptionHandler.HandleException(ex, "GetReportItemFromOutlook-getting data from outlook", false))
                    {
                        return;
                    }                  
                }
                if (!errorOccured)
                {                    
                    readyList.Add(mailData);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GetReportItemFromOutlook", false);
            }
        }


        /// <summary>
        /// Outlook raises this event for every AdvancedSearch in the session. The tag check passes
        /// only the search started by the latest ReceiveMail call. The results are processed on a
        /// thread-pool thread, so the Outlook event handler returns without waiting for the load.
        /// </summary>
        void OnOutlookAdvancedSearchComplete(Search SearchObject)
        {            
            try
            {                
                if (SearchObject.Tag != advancedSearchTag)
				{
					return;
				}		
            }
            catch(Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnOutlookAdvancedSearchComplete", true);
			}

            try
            {   
                ThreadPool.QueueUserWorkItem(new WaitCallback(LoadMailThreadLoop), SearchObject);                
            }
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnOutlookAdvancedSearchComplete", true);
			}
        }


        /// <summary>
        /// Starts an Outlook AdvancedSearch over every folder except the excluded ones. It returns
        /// true once the search has started, and the results arrive later through the completion
        /// event. It returns false on any setup or search failure.
        /// </summary>
        public bool ReceiveMail()
        {
            try
            {
                string folderFilter = "";

                try
                {
				    Mimetia.VisioTask.OutlookInterop.OutlookAPI.InitOutlook();

                    Helpers.Log.Write("START ReceiveMail");

				    SpBox.SetStatus("I am now checking for new emails. Hold on.");
				
                    if (OutlookAPI.outlookNameSpace == null ||
                        OutlookAPI.outlookApplication == null)
                    {
                        Helpers.Log.WriteError("MailReceiverThread.ReceiveMail ERROR : oNS or oApp == null", true);
                        Helpers.Log.Write("END ReceiveMail. Error...");
                        return false;
                    }

                    Folder inboxFolder ;
				    try
				    {
					    inboxFolder = (Folder)OutlookAPI.outlookNameSpace.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
					    // Reading StoreID inside this try makes a failure on the inbox show up
					    // here, with its own log message.
					    var storeId = inboxFolder.StoreID;
				    }
				    catch (Exception ex)
				    {
					    ExceptionHandler.HandleException(ex, "ReceiveMail get inbox folder", true);
					    Helpers.Log.Write("END ReceiveMail. Error...");
					    return false;
				    }

                    Store mailStore = OutlookAPI.outlookNameSpace.GetStoreFromID(inboxFolder.StoreID);
                    if (mailStore == null)
                    {
                        Helpers.Log.WriteError("MailReceiverThread.ReceiveMail Store not found!!!", true);                    
                        return false;
                    }				
                
            	    List<string> outlookFolderPathList = new List<string>();
				    if (!GetAllOutlookFolderPathsExceptDraftsAndDeleted(mailStore.GetRootFolder().Folders, outlookFolderPathList, null))
				    {
					    return false;
				    }
                         
                    // Builds the AdvancedSearch scope as comma-separated paths in single quotes.
                    // For two folders it looks like 'path1','path2'.
                    for (int i = 0; i < outlookFolderPathList.Count; i++)
                    {
                        if (i > 0)
                        {
                            folderFilter += ",";
                        }
                        folderFilter += "'" + outlookFolderPathList[i] + "'";
                    }
                    if (outlookFolderPathList != null)
                    {
                        outlookFolderPathList.Clear();
                        outlookFolderPathList = null;
                    }                				
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, "ReceiveMail()", true);
                    Helpers.Log.Write("END ReceiveMail. Error...");
                    return false;
                }

                // The DASL filter dates use the "g" format, which is the current culture's short
                // date and short time. The window edges are therefore precise only to the minute.
                string filter = "";
                DateTime fromTime = DateTime.MinValue;
                // The initial load takes a 120-day window that ends at today's midnight. For a run
                // at 14:30, the end is today 00:00 and the start is 00:00 on the day 120 days
                // earlier, so mail received since midnight is not in this pass. The end value is
                // stored as the point later periods start from.
                if (mailManager.isInitialMailLoading)
                {
                    DateTime nowTime = DateTime.Now;
                    DateTime receiveEndTime = new DateTime(nowTime.Year, nowTime.Month, nowTime.Day);
                    DateTime receiveStartTime = new DateTime(receiveEndTime.Year, receiveEndTime.Month, receiveEndTime.Day) - new TimeSpan(120, 0, 0, 0);

                    filter = "(urn:schemas:httpmail:datereceived >= '" + (receiveStartTime).ToString("g") + "') "
                        + "and (urn:schemas:httpmail:datereceived <= '" + (receiveEndTime).ToString("g") + "')";

                    MailManager.mailManager.mailManagerSettings.receivePeriodStartTimeUTC = receiveEndTime;
                }
                else if (longPeriodScan)
                {
                    // This is a one-off 60-day look-back from now. The flag is cleared so the next
                    // timer pass goes back to the short window.
                    TimeSpan receivePeriod = new TimeSpan(60, 0, 0, 0);

                    // Subtracting the period from a time closer to DateTime.MinValue would throw
                    // ArgumentOutOfRangeException, so the start is clamped to MinValue instead.
                    if (DateTime.UtcNow > DateTime.MinValue + receivePeriod)
                    {
                        fromTime = DateTime.UtcNow - receivePeriod;
                    }
                    else
                    {
                        fromTime = DateTime.MinValue;
                    }

                    filter = "urn:schemas:httpmail:datereceived >= '" + fromTime.ToString("g") + "'";                    
                    longPeriodScan = false;
                }
                else
                {                    
                    // The normal pass starts 5 days before the last received time. For example, a
                    // last receive on day 10 at 12:00 gives a start of day 5 at 12:00. If the
                    // stored time lies in the future, the 5 days are counted back from now. The
                    // overlap is harmless because items that are already loaded return early when
                    // they are converted.
                    TimeSpan receivePeriod = new TimeSpan(5, 0, 0, 0);

                    if (mailManager.mailManagerSettings.lastReceivedTimeUTC > DateTime.UtcNow &&
                        DateTime.UtcNow > DateTime.MinValue + receivePeriod)
                    {
                        fromTime = DateTime.UtcNow - receivePeriod;
                    }
                    else if (mailManager.mailManagerSettings.lastReceivedTimeUTC > DateTime.MinValue + receivePeriod)
                    {
                        fromTime = mailManager.mailManagerSettings.lastReceivedTimeUTC - receivePeriod;
                    }
                    else
                    {
                        fromTime = DateTime.MinValue;
                    }
                    
                    filter = "urn:schemas:httpmail:datereceived >= '" + fromTime.ToString("g") + "'";                    
                }
                
                
                try
                {                    
					Helpers.Log.Write("ReceiveMail call AdvancedSearch");				
		
					SpBox.SetStatus("I've just asked Outlook for a list of new emails.");

                    // The tag is the current time as text, so it has one-second resolution.
                    // OnOutlookAdvancedSearchComplete compares against it, and a newer call
                    // replaces the tag the older search would have matched.
                    advancedSearchTag = DateTime.Now.ToString();
					
					Helpers.Log.WriteTime("Called AdvancedSearch query filter= " + filter, DateTime.Now, DateTime.Now);
					_logger.Trace("Called AdvancedSearch folders = " + folderFilter);

                    // SearchSubFolders is false because the scope already lists every subfolder
                    // path found by the recursive walk.
                    OutlookAPI.outlookApplication.AdvancedSearch(folderFilter, filter, false, advancedSearchTag);                    
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, "ReceiveMail call AdvancedSearch", true);
                    Helpers.Log.Write("END ReceiveMail. Error...");                    
                    return false;
                }

                Helpers.Log.Write("END ReceiveMail. Waiting for Outlook Results...");

				SpBox.SetStatus("I've got list of new emails. I am now recieving your new emails from Outlook. Please hold on.");

                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ReceiveMail", true);
            }
            return false;
        }
		

		/// <summary>
		/// Adds the EntryID of the given default folder to exceptList. If the folder is null, this
		/// is logged and nothing is added.
		/// </summary>
		void ExceptFolder(List<string> exceptList, OlDefaultFolders folderType, string message, bool handleException)
		{
			try
			{
                Folder folder = (Folder)OutlookAPI.outlookNameSpace.GetDefaultFolder(folderType);
				if (folder != null)
				{
					exceptList.Add(folder.EntryID);
				}
				else
				{
					Helpers.Log.WriteError("ExceptFolder(): " + message, true);
				}
			}
			catch (Exception ex)
			{
                if (handleException)
                {
					ExceptionHandler.HandleException(ex, "MailReceiverThread.ExceptFolder", true);
                }
			}
		}
		

        /// <summary>
        /// Adds the FolderPath of every folder under collFolders, walking down recursively. An
        /// excluded folder is skipped together with all of its subfolders. Only the top-level call
        /// builds the exclusion list, and the nested calls share it. An exception in one folder is
        /// swallowed so the walk continues with the next folder, but a false result from a nested
        /// call ends the whole walk with false.
        /// </summary>
        bool GetAllOutlookFolderPathsExceptDraftsAndDeleted(Folders collFolders, List<string> folderPathsList, List<string> _exceptList)
        {
			bool localExceptionList = false;
			bool result = false;

			List<string> exceptList = _exceptList;
            try
            {                                
				if (exceptList == null)
				{
					exceptList = new List<string>();
					localExceptionList = true;

					ExceptFolder(exceptList, OlDefaultFolders.olFolderDrafts, "Draft Folder not found!!!", true);
					ExceptFolder(exceptList, OlDefaultFolders.olFolderDeletedItems, "Deleted Folder not found!!!", true);
					ExceptFolder(exceptList, OlDefaultFolders.olFolderOutbox, "Outbox Folder not found!!!", true);
					// The Sync Issues folder is looked up with handleException false, so a failure
					// there is only skipped and never reported.
					ExceptFolder(exceptList, OlDefaultFolders.olFolderSyncIssues, "Sync Issues Folder not found!!!", false);
					ExceptFolder(exceptList, OlDefaultFolders.olFolderCalendar, "Calendar Folder not found!!!", true);
				}

				foreach (Folder folder in collFolders)
				{
					try
					{
						if (folder != null)
						{
							string entryID = folder.EntryID;
							bool foundInExeptionList = false;
							// Folders are matched by exact EntryID string.
							for (int i = 0; i < exceptList.Count; i++)
							{									
								if (exceptList[i] == entryID)
								{
									foundInExeptionList = true;
									break;
								}
							}
							if (foundInExeptionList)
							{
								continue;
							}

							folderPathsList.Add(folder.FolderPath);

							if (folder.Folders != null)
							{
								if (!GetAllOutlookFolderPathsExceptDraftsAndDeleted(folder.Folders, folderPathsList, exceptList))
								{
									result = false;
									return result;
								}
							}
						}
					}
					catch
					{
					}                
				}
				result = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GetAllOutlookFolderPathsExceptDraftsAndDeleted", true);
				result = false;
            }
			finally
			{
				if (localExceptionList)
				{
					exceptList.Clear();
					exceptList = null;
				}
			}
			return result;
        }

       
        /// <summary>
        /// Each timer field is nulled before its timer is stopped and disposed, so other code sees
        /// null rather than a disposed timer. Dispose with a wait handle returns without waiting
        /// for a callback that is already running.
        /// </summary>
        public void StopReceiving()
        {
			shutdownFlag = true;
            try
            {
                OutlookHelper.RemoveAdvancedSearchComplete();

				System.Threading.Timer tmpTimer;
				if (validationTimer != null)
				{
					tmpTimer = validationTimer;
					validationTimer = null;
					tmpTimer.Change(-1, -1);
					tmpTimer.Dispose(new InvalidWaitHandle());
				}
				
				if (receiveMailTimer != null)
				{
					tmpTimer = receiveMailTimer;
					receiveMailTimer = null;				
					tmpTimer.Change(-1, -1);
					tmpTimer.Dispose(new InvalidWaitHandle());
				}
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "StopReceiving", true);
            }
        }

        
		/// <summary>
		/// Returns true on the first group whose unified subject equals mailUnifiedSubject. The
		/// mail then takes that group's guid and area, which replaces any area it already had.
		/// </summary>
		private static bool TryGroupWithGroupList(MailData mailData, string mailUnifiedSubject, IList<MailGroupData> groupList, List<Object> neededToSave, List<MailData> addedMailList)
		{
			try
			{
				for (int j = 0; j < groupList.Count; j++)
				{
					MailGroupData groupCheck = groupList[j];
					string mailGroupUnifiedSubject = MailSubjectParser.UnifyString(groupCheck.subject);

					if (mailGroupUnifiedSubject == mailUnifiedSubject)
					{
						mailData.groupGuid = groupCheck.mailGroupGuid;
						mailData.areaGuid = groupCheck.areaGuid;
                                    
						neededToSave.Add(mailData);
						addedMailList.Add(mailData);
                        
						return true;
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "TryGroupWithGroupList", true);
			}
            
			return false;
		}

		/// <summary>
		/// Looks for another mail (a different mailGuid) with the same unified subject. When one is
		/// found, it creates a new group that takes the matched mail's capitalised subject and
		/// area, and puts both mails in it. The matched mail's previous groupGuid is overwritten.
		/// The loop returns right after adding, so passing addedMailList as both the searched list
		/// and the output list does not disturb the loop.
		/// </summary>
		private static bool TryGroupWithMailList(MailData mailData, string mailUnifiedSubject, IList<MailData> mailDataList, List<Object> neededToSave, List<MailData> addedMailList, List<MailGroupData> addedGroupList)
		{
			try
			{
				for (int j = 0; j < mailDataList.Count; j++)
				{
					MailData mailDataCheck = mailDataList[j];
					if (mailDataCheck == null)
					{						
						Helpers.Log.WriteError("TryGroupWithMailList 2 error : if (checkedMailData == null )", true);
						continue;
					}
					else
					{
						string mailCheckedParcedSubject = MailSubjectParser.Parse(mailDataCheck.parsedSubject);
						string mailCheckedUnifiedSubject = MailSubjectParser.UnifyString(mailCheckedParcedSubject);

						if (mailCheckedUnifiedSubject == mailUnifiedSubject &&
							mailDataCheck.mailGuid != mailData.mailGuid)
						{
							MailGroupData mailGroupDataNew = new MailGroupData();

							mailGroupDataNew.subject = MailSubjectParser.CapitalizeFirst(mailCheckedParcedSubject);
							mailGroupDataNew.areaGuid = mailDataCheck.areaGuid;

							mailData.groupGuid = mailGroupDataNew.mailGroupGuid;
							mailData.areaGuid = mailDataCheck.areaGuid;

							mailDataCheck.groupGuid = mailGroupDataNew.mailGroupGuid;
                                
							addedGroupList.Add(mailGroupDataNew);
							addedMailList.Add(mailData);
                            
							neededToSave.Add(mailGroupDataNew);
							neededToSave.Add(mailDataCheck);
							neededToSave.Add(mailData);

							return true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "TryGroupWithMailList", true);
			}
			
			return false;
		}

		/// <summary>
		/// Assigns each mail in sourceMailList to a conversation group by unified subject and
		/// appends everything touched to neededToSave. The search order matters: groups already
		/// stored, then groups created earlier in this batch, then all stored mails, then mails
		/// added in this batch, and only then a new group. Because of this order, a mail joins an
		/// existing conversation before it can start a duplicate one. A mail whose subject matches
		/// nothing gets a group of its own.
		/// </summary>
		public static void GroupData(IList<MailData> sourceMailList, IList<MailData> allMailDataList, IList<MailGroupData> allGroupList, List<Object> neededToSave, List<MailData> addedMailList, List<MailGroupData> addedGroupList, List<MailData> updatedMailList)
		{
			try
			{
				for (int i = 0; i < sourceMailList.Count; i++)
				{
					DebugTrace(String.Format("GroupData() checkpoint #1; i = {0}; neededToSave.Count = {1}", i, neededToSave.Count));
					MailGroupData mailGroupDataNew;
					MailData mailData;
					bool res = false;

					mailData = sourceMailList[i];
					// A mail that was already loaded and only had its unread state changed is
					// saved as it is. It is not regrouped, and its flag is cleared so the next
					// batch does not save it again.
					if (mailData.isUpdatedOnReceive)
					{					
						neededToSave.Add(mailData);
						mailData.isUpdatedOnReceive = false;
						DebugTrace(String.Format("GroupData() checkpoint #2; i = {0}; neededToSave.Count = {1}", i, neededToSave.Count));
						continue;
					}
					else if (mailData.parsedSubject == "(Mail Without Subject)")
					{
						mailGroupDataNew = new MailGroupData();

						string mailParcedSubject = MailSubjectParser.Parse(mailData.parsedSubject);
						mailGroupDataNew.subject = MailSubjectParser.CapitalizeFirst(mailParcedSubject);

						mailData.groupGuid = mailGroupDataNew.mailGroupGuid;
						if (mailData.areaGuid != "")
						{
							mailGroupDataNew.areaGuid = mailData.areaGuid;
						}

						addedMailList.Add(mailData);
						neededToSave.Add(mailData);

						addedGroupList.Add(mailGroupDataNew);
						neededToSave.Add(mailGroupDataNew);
						DebugTrace(String.Format("GroupData() checkpoint #3; i = {0}; neededToSave.Count = {1}", i, neededToSave.Count));
						continue;
					}

                    bool groupMail = true;
                    // A mail with an empty receivedByName is treated as sent from Outlook. If it
                    // also carries an origin area that is still valid, it is not grouped by
                    // subject. Instead it goes to the else branch, which moves it and its related
                    // mail into that area. During initial loading, subject grouping always
                    // applies.
                    if (mailData.receivedByName == "" &&
                        AreasManager.instance.isAreaGuidValid(mailData.xOriginAreaGuid))
                    {                        
                        groupMail = false;
                    }

					if (groupMail ||
						MailManager.mailManager.isInitialMailLoading ||
						mailData.xOriginAreaGuid == "")
					{
						string mailUnifiedSubject = MailSubjectParser.UnifyString(mailData.parsedSubject);

						res = TryGroupWithGroupList(mailData, mailUnifiedSubject, allGroupList, neededToSave, addedMailList);

						DebugTrace(String.Format("GroupData() checkpoint #4; i = {0}; neededToSave.Count = {1}", i, neededToSave.Count));
                        
						if (!res)
						{
							res = TryGroupWithGroupList(mailData, mailUnifiedSubject, addedGroupList, neededToSave, addedMailList);
						}
						DebugTrace(String.Format("GroupData() checkpoint #5; i = {0}; neededToSave.Count = {1}", i, neededToSave.Count));
						if (!res)
						{
							res = TryGroupWithMailList(mailData, mailUnifiedSubject, allMailDataList, neededToSave, addedMailList, addedGroupList);
						}
						DebugTrace(String.Format("GroupData() checkpoint #6; i = {0}; neededToSave.Count = {1}", i, neededToSave.Count));
						if (!res)
						{						
							res = TryGroupWithMailList(mailData, mailUnifiedSubject, addedMailList, neededToSave, addedMailList, addedGroupList);
						}
						DebugTrace(String.Format("GroupData() checkpoint #7; i = {0}; neededToSave.Count = {1}", i, neededToSave.Count));
						if (!res)
						{
							mailGroupDataNew = new MailGroupData();

							string mailParcedSubject;

							mailParcedSubject = MailSubjectParser.Parse(mailData.parsedSubject);

							mailGroupDataNew.subject = MailSubjectParser.CapitalizeFirst(mailParcedSubject);

							mailData.groupGuid = mailGroupDataNew.mailGroupGuid;
							if (mailData.areaGuid != "")
							{
								mailGroupDataNew.areaGuid = mailData.areaGuid;
							}

							addedGroupList.Add(mailGroupDataNew);
							addedMailList.Add(mailData);

							neededToSave.Add(mailGroupDataNew);
							neededToSave.Add(mailData);

							res = true;
						}
						DebugTrace(String.Format("GroupData() checkpoint #8; i = {0}; neededToSave.Count = {1}", i, neededToSave.Count));
					}
					else
					{
						// We have to move this groupping for current saving area
						List<MailData> loadedMail = new List<MailData>();
						// The related mails and groups are moved into mailData.areaGuid. Each mail
						// is added to addedMailList only once. A mail is queued for saving only
						// when it reports Changed, while every collected group is queued. The
						// IndexOf checks stop one object from being listed twice.
						List<MailData> loadedMailFromArea = new List<MailData>();
						List<MailGroupData> loadedGroupsFromArea = new List<MailGroupData>();

						loadedMail.Add(mailData);
						MailManager.mailManager.CollectMailForRestore(loadedMail, neededToSave, loadedMailFromArea, loadedGroupsFromArea, addedGroupList, addedMailList);
						DebugTrace(String.Format("GroupData() checkpoint #9; i = {0}; neededToSave.Count = {1}", i, neededToSave.Count));
						MailManager.mailManager.RemoveMailAndGroupsFromAreaIfNeeded(loadedMailFromArea, loadedGroupsFromArea, mailData.areaGuid);

						MailManager.mailManager.SetNewAreaGuidToMailAndGroupsIfNeeded(loadedMailFromArea, loadedGroupsFromArea, mailData.areaGuid, addedMailList, addedGroupList, null);

						for (int j = 0; j < loadedMailFromArea.Count; j++)
						{
							if (addedMailList.IndexOf(loadedMailFromArea[j]) < 0)
							{
								addedMailList.Add(loadedMailFromArea[j]);
							}
							if (loadedMailFromArea[j].Changed &&
								neededToSave.IndexOf(loadedMailFromArea[j]) < 0)
							{
								neededToSave.Add(loadedMailFromArea[j]);
							}
						}
						DebugTrace(String.Format("GroupData() checkpoint #10; i = {0}; neededToSave.Count = {1}", i, neededToSave.Count));
						for (int j = 0; j < loadedGroupsFromArea.Count; j++)
						{
							if (addedGroupList.IndexOf(loadedGroupsFromArea[j]) < 0)
							{
								addedGroupList.Add(loadedGroupsFromArea[j]);
							}
							if (neededToSave.IndexOf(loadedGroupsFromArea[j]) < 0)
							{
								neededToSave.Add(loadedGroupsFromArea[j]);
							}
						}
                       
						loadedMailFromArea.Clear();
						loadedGroupsFromArea.Clear();
						DebugTrace(String.Format("GroupData() checkpoint #11; i = {0}; neededToSave.Count = {1}", i, neededToSave.Count));
					}

					// The reply and forward headers mark the original mail as handled and read,
					// and queue it for status sync back to Outlook. This runs for every mail
					// except the two cases above that continue early. If both headers are present,
					// the forward status is set last and is the one that stays.
					if (mailData.xReplyOnGuid != "")
					{
						MailData originalMailData = MailManager.mailManager.allMailList.GetItemById(mailData.xReplyOnGuid);
						if (originalMailData != null)
						{
                            originalMailData.mailStatus = MailStatus.replyedMail;
							originalMailData.IsUnread = false;
							MailStatusSynchronizationQueue.instance.EnqueueSyncObject(originalMailData);
							neededToSave.Add(originalMailData);
							updatedMailList.Add(originalMailData);
						}
					}
					DebugTrace(String.Format("GroupData() checkpoint #12; i = {0}; neededToSave.Count = {1}", i, neededToSave.Count));
					if (mailData.xForwardOnGuid != "")
					{
						MailData originalMailData = MailManager.mailManager.allMailList.GetItemById(mailData.xForwardOnGuid);
						if (originalMailData != null)
						{
							originalMailData.mailStatus = MailStatus.forwardedMail;
							originalMailData.IsUnread = false;
							MailStatusSynchronizationQueue.instance.EnqueueSyncObject(originalMailData);
							neededToSave.Add(originalMailData);
							updatedMailList.Add(originalMailData);
						}
					}
					DebugTrace(String.Format("GroupData() checkpoint #13; i = {0}; neededToSave.Count = {1}", i, neededToSave.Count));
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "GroupData", true);
			}
		}


		/// <summary>
		/// Runs after a save transaction with the received data. callbackLock keeps it from
		/// overlapping AddSendedDataCallback. Once transactionFailed is set, every later callback
		/// returns without applying anything, and any exception here sets that flag.
		/// </summary>
		public void AddDataCallback(object data)
		{
			DebugTrace("AddDataCallback() checkpoint #1");
			lock (callbackLock)
			{
				DebugTrace("AddDataCallback() checkpoint #2");
				try
				{					
					if (MailManager.mailManager.transactionFailed)
					{
						return;
					}

					// It is unbelieveable, but the error took place so often, that had to check this
					if (!(data is AddDataAfterSaveParams))
					{
						return;
					}

					DateTime t1 = DateTime.Now;

					AddDataAfterSaveParams dataToAdd = (AddDataAfterSaveParams) data;					
					DebugTrace("AddDataCallback() checkpoint #3");
					mailManager.AddGroupedData(dataToAdd.addedGroupList, dataToAdd.addedMailDataList, false);
					DebugTrace("AddDataCallback() checkpoint #4");
					// A default DateTime means "do not advance the last received time".
					if (dataToAdd.lastReceivedUTC != new DateTime())
                    {                        
						mailManager.mailManagerSettings.lastReceivedTimeUTC = dataToAdd.lastReceivedUTC;
                    }
				    
					if (dataToAdd.updatedMailDataList != null)
					{
						mailManager.UpdateData(dataToAdd.updatedMailDataList);
					}
                    
					mailManager.ReceiveNewItemsHandler(dataToAdd.addedGroupList, dataToAdd.addedMailDataList, dataToAdd.updatedMailDataList, dataToAdd.needToSave);

				    // These lists are cleared only after ReceiveNewItemsHandler has been given
				    // them. Anything it keeps a reference to is emptied as well.
				    dataToAdd.addedGroupList.Clear();
                    dataToAdd.addedMailDataList.Clear();

					DateTime t2 = DateTime.Now;

					Helpers.Log.WriteTime("mailManager.AddGroupedData after adding data", t1, t2);
					DebugTrace("AddDataCallback() checkpoint #5");
					if (dataToAdd.updateAreaManager)
					{
						SimpleDelegate del = delegate
						{
							DebugTrace("AddDataCallback() checkpoint #7");
							DateTime ta1 = DateTime.Now;

							Publisher.publisher.RedrawAreasEvent("MailReceiverThread", false);
							DateTime ta2 = DateTime.Now;

							MainWindow.mainWnd.RefreshOpenedMailLists();
							DateTime ta3 = DateTime.Now;

							Helpers.Log.WriteTime("RedrawAreas after adding data", ta1, ta2);
							Helpers.Log.WriteTime("RefreshOpenedMailLists after adding data", ta2, ta3);
							DebugTrace("AddDataCallback() checkpoint #8");
						};																
						if (MainWindow.mainWnd != null)
						{
							DebugTrace("AddDataCallback() checkpoint #6");
							// BeginInvoke queues the redraw and returns, so the redraw runs on the
							// UI thread after this lock has been released. No redraw happens when
							// there is no main window.
							MainWindow.mainWnd.Dispatcher.BeginInvoke(del, null);
						}
					}
				}
				catch (Exception ex)
				{
					MailManager.mailManager.transactionFailed = true;
					ExceptionHandler.HandleException(ex, "AddDataCallback", true);
				}
			}
			DebugTrace("AddDataCallback() checkpoint #9");
		}

		/// <summary>
		/// Same as AddDataCallback, but passes true to AddGroupedData and does not time the redraw.
		/// </summary>
		public void AddSendedDataCallback(object data)
		{
			lock (callbackLock)
			{
				try
				{
					if (MailManager.mailManager.transactionFailed)
					{
						return;
					}

					// It is unbelieveable, but the error took place so often, that had to check this
					if (!(data is AddDataAfterSaveParams))
					{
						return;
					}

					AddDataAfterSaveParams dataToAdd = (AddDataAfterSaveParams) data;

					mailManager.AddGroupedData(dataToAdd.addedGroupList, dataToAdd.addedMailDataList, true);
					if (dataToAdd.lastReceivedUTC != new DateTime())
                    {                        
						mailManager.mailManagerSettings.lastReceivedTimeUTC = dataToAdd.lastReceivedUTC;
					}					

					if (dataToAdd.updatedMailDataList != null)
					{
						mailManager.UpdateData(dataToAdd.updatedMailDataList);
					}

					mailManager.ReceiveNewItemsHandler(dataToAdd.addedGroupList, dataToAdd.addedMailDataList, dataToAdd.updatedMailDataList, dataToAdd.needToSave);

                    dataToAdd.addedGroupList.Clear();
                    dataToAdd.addedMailDataList.Clear();

					if (dataToAdd.updateAreaManager)
					{
						SimpleDelegate del = delegate
						{											
							Publisher.publisher.RedrawAreasEvent("MailReceiverThread.AddSendedDataCallback", false);
							MainWindow.mainWnd.RefreshOpenedMailLists();
						};

						if (MainWindow.mainWnd != null)
						{
							MainWindow.mainWnd.Dispatcher.BeginInvoke(del, null);
						}
					}
				}
				catch (Exception ex)
				{
					MailManager.mailManager.transactionFailed = true;
					ExceptionHandler.HandleException(ex, "AddSendedDataCallback", true);
				}
			}
		}


		/// <summary>
		/// A mail is identified by received time, sender address, subject and EntryID.
		/// ReceivedTime.ToString depends on the culture and has one-second resolution. Every item
		/// whose key cannot be built gets the same constant key, so entryIdLoaded lets only the
		/// first of them through.
		/// </summary>
		string GetMailItemStringKey(MailItem mi)
		{
			try
			{
				string mailKey = "MAIL::";
				mailKey += mi.ReceivedTime.ToString();
				mailKey += "::";
				mailKey += mi.SenderEmailAddress != null ? mi.SenderEmailAddress : "NULL-ADDRESS";
				mailKey += "::";
				mailKey += mi.Subject != null ? mi.Subject : "NULL-SUBJECT";
				mailKey += "::";
				mailKey += mi.EntryID != null ? mi.EntryID : "NULL-EntryID";
				return mailKey;				
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "GetMailItemStringKey", true);
			}

			return "MAIL:KEY-EXCEPTION";
		}

        /// <summary>
        /// The meeting key has no EntryID. Meetings with the same received time, sender and subject
        /// count as one item, and a failure returns "".
        /// </summary>
        string GetMeetingItemStringKey(MeetingItem mi)
        {
            try
            {
                string meetingKey = "MEETING::";
                meetingKey += mi.ReceivedTime.ToString();
                meetingKey += "::";
                meetingKey += mi.SenderEmailAddress != null ? mi.SenderEmailAddress : "NULL-ADDRESS";
                meetingKey += "::";
                meetingKey += mi.Subject != null ? mi.Subject : "NULL-SUBJECT";
                return meetingKey;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GetMeetingItemStringKey", true);
            }
            return "";
        }

		/// <summary>
		/// A report is identified only by its creation time and subject.
		/// </summary>
		string GetReportItemStringKey(ReportItem ri)
		{
			try
			{
				string reportKey = "REPORT::";
				reportKey += ri.CreationTime.ToString();
				reportKey += "::";
				reportKey += ri.Subject != null ? ri.Subject : "NULL-SUBJECT";
				return reportKey;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "GetReportItemStringKey", true);
			}
			return "";
		}


		/// <summary>
		/// Records a mail sent from Outlook. It makes up to two attempts, 5 seconds apart, and
		/// returns null when the key is already loaded. The Outlook item is marked read, and the
		/// status ExtApp is kept until the next full load turns it into sendedMail. The save is
		/// queued, and its result is applied in AddSendedDataCallback.
		/// </summary>
		public MailData AddSendedMessage(Microsoft.Office.Interop.Outlook.MailItem mailItem)
		{
			int i = 0;
			int timeout = 5000;
			int retryCount = 2;

			while (i < retryCount)
			{
				i++;

				try
				{
					string mailKey = GetMailItemStringKey(mailItem);
					if (entryIdLoaded.ContainsKey(mailKey))
					{
						return null;
					}

					MailData md = new MailData();
					md.mailItemType = MailItemType.mailItem;

					Redemption.SafeCurrentUser user = (Redemption.SafeCurrentUser)OutlookAPI.outlookApplication.CreateObject("Redemption.SafeCurrentUser");

					Redemption.SafeMailItem safemi = (Redemption.SafeMailItem)OutlookAPI.outlookApplication.CreateObject("Redemption.SafeMailItem");
					safemi.Item = mailItem;
					bool errorOccured = false;
					List<MailData> loadMailList = new List<MailData>();					
						
					GetMailItemFromOutlook(safemi, mailItem, loadMailList, out errorOccured);

					// When the load failed or produced nothing, there is no record to save.
					if (errorOccured || loadMailList.Count == 0)
					{
						return null;
					}

					md = loadMailList[0];

					if (md != null)
					{						
						mailItem.UnRead = false;
						md.IsUnread = mailItem.UnRead;
					}

					if (user != null)
					{
						md.senderName = user.Name;
					}
					else
					{
						md.senderName = mailItem.SenderName != null ? mailItem.SenderName : "";
					}
                    
					md.mailStatus = MailStatus.sendedMailButFromExtApp;
    
					List<MailData> addedMailList = new List<MailData>();
					addedMailList.Add(md);

					List<MailData> updatedMailList = new List<MailData>();
					List<MailGroupData> addedGroupList = new List<MailGroupData>();
					List<Object> neededToSave = new List<Object>();

					List<MailData> tmpAdded = new List<MailData>();
					GroupData(addedMailList, MailManager.mailManager.allMailList, MailManager.mailManager.allGroupList, neededToSave, updatedMailList, addedGroupList, tmpAdded);

						AddDataAfterSaveParams addData = new AddDataAfterSaveParams(addedGroupList, updatedMailList, tmpAdded, MailManager.mailManager.mailManagerSettings.lastReceivedTimeUTC, true);

					// try to save a message

					DBQueryQueue.instance.TransactionSave(new List<object>(neededToSave), null, AddSendedDataCallback, addData);

					// When grouping put the sent mail into an area it did not come from, the user
					// is told and that area's mail list is shown. Dispatcher.Invoke blocks this
					// thread until the message box is dismissed.
					if (md.xOriginAreaGuid == "" &&
						md.areaGuid != "")
					{
						SimpleDelegate del = null;
						AreaCtrl area = AreasManager.instance.areasCtrlList.GetById(md.areaGuid);
						if (area != null)
						{
							if (del == null)
							{
								del = delegate
								{
									string msg = "Hey! Email with subject \n\"" + md.subject + "\" is located in Task '" + area.areaInfo.task + "\". Let me show you.";
									CheckedMessageBox.Show(msg, "", "", System.Windows.MessageBoxButton.OK, "", "", false);

									area.ShowMailList();
								};
							}                        

							MainWindow.mainWnd.Dispatcher.Invoke(del, null);
						}

					}

					addedMailList.Clear();

					return md;
				}
				catch (Exception ex)
				{
					ExceptionHandler.HandleException(ex, "AddSendedMessage", true);
				}

				if (i < retryCount)
				{
					Thread.Sleep(timeout);
				}
			}

			return null;
		}

       
        /// <summary>
        /// Records a meeting sent from Outlook in a single attempt. The key is registered before
        /// any field is read. The reply header is checked first, and the forward header is read
        /// only when the reply header left origGuid empty.
        /// </summary>
        public MailData AddSendedMeeting(Microsoft.Office.Interop.Outlook.MeetingItem meetingItem)
        {
            try
            {
                string entryID = meetingItem.EntryID;

				string meetingKey = GetMeetingItemStringKey(meetingItem);
				if (entryIdLoaded.ContainsKey(meetingKey))
				{
					return null;
				}

                MailData md = new MailData();
				entryIdLoaded.Add(meetingKey, md.mailGuid);

                md.mailItemType = MailItemType.meetingItem;

                Redemption.SafeCurrentUser user = (Redemption.SafeCurrentUser)OutlookAPI.outlookApplication.CreateObject("Redemption.SafeCurrentUser");

                Redemption.SafeMeetingItem safemi = (Redemption.SafeMeetingItem)OutlookAPI.outlookApplication.CreateObject("Redemption.SafeMeetingItem");
                safemi.Item = meetingItem;

                if (user != null)
                {
                    md.senderName = user.Name;
                }
                else
                {
                    md.senderName = safemi.SenderName != null ? safemi.SenderName : "";
                }

                md.receivedTimeLocal = meetingItem.ReceivedTime;

                md.EntryId = meetingItem.EntryID != null ? meetingItem.EntryID : "";
                md.subject = meetingItem.Subject != null ? meetingItem.Subject : "";
                
                md.parsedSubject = MailSubjectParser.Parse(md.subject);

                if (md.parsedSubject == "")
                {
                    md.parsedSubject = "(Mail Without Subject)";
                }

                md.conversationIndex = meetingItem.ConversationIndex;
                md.conversationTopic = meetingItem.ConversationTopic;

                md.mailStatus = MailStatus.meetingRequestOnCalendarButFromExtApp;
                md.IsUnread = meetingItem.UnRead;

                try
                {
                    md.body = safemi.Body != null ? safemi.Body : "";
                }
				catch (Exception ex)
				{
					Helpers.Log.WriteError("(" + md.decoratedHeader + ") Get mailItem.Body from Outlook exception :: " + ex.ToString(), true);
				}

                List<MailData> addedMailList = new List<MailData>();
                addedMailList.Add(md);

                List<MailData> tmpAdded = new List<MailData>();
                List<MailGroupData> addedGroupList = new List<MailGroupData>();
                List<Object> neededToSave = new List<Object>();
                List<MailData> updatedMailList = new List<MailData>();

                GroupData(addedMailList, MailManager.mailManager.allMailList, MailManager.mailManager.allGroupList, neededToSave, tmpAdded, addedGroupList, updatedMailList);

                string origGuid = "";
                if (OutlookHelper.GetHeaderFieldFromOutlookItem(meetingItem, "x-pdm-reply-on", out origGuid, (Redemption._SafeItem)safemi))
                {
                    MailData originalMailData = MailManager.mailManager.allMailList.GetItemById(origGuid);
                    if (originalMailData != null)
                    {
                        originalMailData.mailStatus = MailStatus.replyedMail;
                        originalMailData.IsUnread = false;
						MailStatusSynchronizationQueue.instance.EnqueueSyncObject(originalMailData);
                        neededToSave.Add(originalMailData);
                        updatedMailList.Add(originalMailData);
                    }
                }

                if (origGuid == "" &&
                    OutlookHelper.GetHeaderFieldFromOutlookItem(meetingItem, "x-pdm-forward-on", out origGuid, (Redemption._SafeItem)safemi))
                {
                    MailData originalMailData = MailManager.mailManager.allMailList.GetItemById(origGuid);
                    if (originalMailData != null)
                    {
                        originalMailData.mailStatus = MailStatus.forwardedMail;
                        originalMailData.IsUnread = false;
						MailStatusSynchronizationQueue.instance.EnqueueSyncObject(originalMailData);
                        neededToSave.Add(originalMailData);
                        updatedMailList.Add(originalMailData);
                    }
                }

                AddDataAfterSaveParams addData = new AddDataAfterSaveParams(addedGroupList, tmpAdded, updatedMailList, MailManager.mailManager.mailManagerSettings.lastReceivedTimeUTC, true);

                // try to save a message
                DBQueryQueue.instance.TransactionSave(new List<object>(neededToSave), null, this.AddSendedDataCallback, addData);

                addedMailList.Clear();

                return md;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AddSendedMeetingItem", true);
                return null;
            }
        }


		/// <summary>
		/// Refreshes md in place from the Outlook item with the same EntryId, then saves it. It
		/// returns false if the item cannot be loaded as a MailItem or the conversion fails.
		/// </summary>
		public bool ReloadItem(MailData md)
		{
			try
			{
				Redemption.SafeMailItem safemi = (Redemption.SafeMailItem)OutlookAPI.outlookApplication.CreateObject("Redemption.SafeMailItem");

				MailItem mailItem = (MailItem)OutlookAPI.outlookNameSpace.GetItemFromID(md.EntryId, System.Reflection.Missing.Value);
				List<MailData> loadMailList = new List<MailData>();
				bool errorOccured = false;
				GetMailItemFromOutlook(safemi, mailItem, loadMailList, out errorOccured, md);
				if (errorOccured)
				{
					return false;
				}

				md.Save();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "ReloadItem", true);
                return false;
			}
            return true;
		}
		

		/// <summary>
		/// Fires the receive timer at once unless a receive is already in progress.
		/// </summary>
		public void ForceMailReceiving()
		{
			try
			{
				if (!isReceiving)
				{
					receiveMailTimer.Change(0, Timeout.Infinite);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "ForceMailReceiving", true);
			}
		}
		

		/// <summary>
		/// The body is empty, but the String.Format arguments at the call sites are still
		/// evaluated.
		/// </summary>
		static void DebugTrace(string strMessage)
		{
		}
	}
}
