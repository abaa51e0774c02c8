using System.Collections.Generic;
using System;
using DataProviders.Interfaces;
using System.ComponentModel;
using DataProviders.Enums;
using DataProviders.Models;
using RentaTix;

namespace VisioTask
{
    /// <summary>
    /// Contains unique mail data, which also it stores to db. 
    /// </summary>
    public class MailData : INotifyPropertyChanged, IMailModel
    {
        //*******************************
        //*       changing values       *
        //*******************************
        public String mailGuid = GuidGenerator.NewGuid();

        //Do not rename!
        public int Key { get; set; }

        private String _entryId = "";

        public String EntryId
        {
            get { return _entryId; }
            set { _entryId = value; }
        }
        
        private String AreaGuid = "";

        public String areaGuid
        {
            get { return AreaGuid; }
            set
            {
                AreaGuid = value;
                OnPropertyChanged("areaGuid");
            }
        }

        private String From = "";

        public String from
        {
            get { return From; }
            set { From = value; }
        }

        private String SenderName = "";

        public String senderName
        {
            get { return SenderName; }
            set { SenderName = value; }
        }

        private String ReceivedByName = "";

        public String receivedByName
        {
            get { return ReceivedByName; }
            set { ReceivedByName = value; }
        }

        public String decoratedHeader
        {
            get
            {
                // The sender name is preferred, and an empty name falls back to the address.
                // Example: "Ann, Today, 14:05".
                if (senderName != "")
                    return senderName + ", " + formattedReceivedTime;
                else
                    return senderAddress + ", " + formattedReceivedTime;

            }
        }

        public String xOriginAreaGuid = "";
        public String xReplyOnGuid = "";
        public String xForwardOnGuid = "";

        public String xMailGuid = "";


        public String To = "";

        public String to
        {
            get { return To; }
            set { To = value; }
        }

        private String Subject = "";

        public String subject
        {
            get { return Subject; }
            set { Subject = value; }
        }

        private String ParsedSubject = "";

        public String parsedSubject
        {
            get { return ParsedSubject; }
            set { ParsedSubject = value; }
        }

        private String Body = "";

        public String body
        {
            get { return Body; }
            set { Body = value; }
        }

        private String CC = "";

        public String cc
        {
            get { return CC; }
            set { CC = value; }
        }

        private String BCC = "";

        public String bcc
        {
            get { return BCC; }
            set { BCC = value; }
        }

        private String AttachmentsString = "";

        public String attachmentsString
        {
            get { return AttachmentsString; }
            set { AttachmentsString = value; }
        }

        private String RecipientsString = "";

        public String recipientsString
        {
            get { return RecipientsString; }
            set { RecipientsString = value; }
        }

        private String SenderAddress = "";

        public String senderAddress
        {
            get { return SenderAddress; }
            set { SenderAddress = value; }
        }

        /// <summary>
        /// Removes extra new lines
        /// </summary>
        public String emptyLinesRemovedBody
        {
            get
            {
                String resultText = "";
                // Carriage returns are dropped first so that "\r\n" line endings split the same
                // way as "\n".
                String[] sourceText = (this.Body ?? "").Replace("\r", "").Split('\n');
                bool lastLineWasEmpty = false;
                for (int lineCounter = 0; lineCounter < sourceText.Length; lineCounter++)
                {
                    // Lines are trimmed, so whitespace-only lines count as empty, and a run of
                    // empty lines becomes a single "\n". Example: "a\n\n\n  b" gives "a\n\nb\n".
                    // Every kept line ends in "\n".
                    String line = sourceText[lineCounter].Trim();
                    if (line == "" && !lastLineWasEmpty)
                    {
                        resultText += "\n";
                        lastLineWasEmpty = true;
                    }
                    else if (line != "")
                    {
                        resultText += line + "\n";
                        lastLineWasEmpty = false;
                    }
                }
                return resultText;
            }
        }

        private List<String> _recipientAddresses;

        public List<String> RecipientAddresses
        {
            get
            {
                // Created on first read, so this property never returns null and callers can add
                // to it directly.
                if (_recipientAddresses == null)
                    _recipientAddresses = new List<string>();

                return _recipientAddresses;
            }
        }

        
        private String GroupGuid = "";

        public String groupGuid
        {
            get { return GroupGuid; }
            set { GroupGuid = value; }
        }

        /// <summary>
        /// Used only for creation and interplatform interoperability.
        /// </summary>
        public DateTime receivedTimeLocal
        {
            get { return ReceivedTimeLocal; }
            // Setting either time also sets the other, so both always describe the same instant.
            // ToUniversalTime treats an Unspecified kind as local.
            set { ReceivedTimeLocal = value; ReceivedTimeUTC = ReceivedTimeLocal.ToUniversalTime(); }
        }
        private DateTime ReceivedTimeLocal;

        public DateTime receivedTimeUTC
        {
            get { return ReceivedTimeUTC; }
            set { ReceivedTimeUTC = value; ReceivedTimeLocal = ReceivedTimeUTC.ToLocalTime(); }
        }
        private DateTime ReceivedTimeUTC;



        private bool _isUnread = true;
        public bool IsUnread
        {
            get
            {
                return _isUnread;
            }
            set
            {
                _isUnread = value;
                // The change is raised under the name "unread", not "IsUnread", so only listeners
                // for that name see it.
                OnPropertyChanged("unread");
            }
        }

        public MailStatus mailStatus { get; set; }

        public MailTrackingStatus mailTrackingStatus { get; set; }

        public String conversationIndex { get; set; }
        public String conversationTopic { get; set; }

        public String conversationInfo
        {
            get { return conversationIndex + " :: " + conversationTopic; }
        }

        #region Fieldsets added after first release.
        public bool isUpdatedOnReceive;

        public PriorityConst priority;
        public UrgencyConst urgency;
        #endregion

        public bool forceShowInMailList;

        public MailItemType mailItemType;

        public bool isNewLoadedMail;
        public bool mailDataAlreadyAdded;

        public bool inRecycle;


        public MailData()
        {
        }

        public String formattedReceivedTime
        {
            get
            {
                try
                {

                    TimeSpan difference;
                    // This subtracts calendar dates, not timestamps, so a mail from 23:59
                    // yesterday counts as one day ago. Negative day counts are future dates.
                    difference = System.DateTime.Now.Date - this.receivedTimeLocal.Date;
                    System.DateTime now = System.DateTime.Now;

                    String result = "";

                    switch (difference.Days)
                    {
                        case -2: result = "After tomorrow, " + this.receivedTimeLocal.ToString("t"); break;
                        case -1: result = "Tomorrow, " + this.receivedTimeLocal.ToString("t"); break;
                        case 0: result = "Today, " + this.receivedTimeLocal.ToString("t"); break;
                        case 1: result = "Yesterday, " + this.receivedTimeLocal.ToString("t"); break;
                    }

                    // Any other date no earlier than exactly seven days before now shows its
                    // weekday. Older dates use the culture's short "g" pattern. Example: if today
                    // is Friday, a mail from Tuesday at 09:30 shows "Tuesday, 09:30".
                    if (result == "")
                    {
                        System.DateTime weekAgoDate = now.AddDays(-7.0);
                        if (this.receivedTimeLocal >= weekAgoDate)
                        {
                            switch (this.receivedTimeLocal.DayOfWeek)
                            {
                                case DayOfWeek.Monday: result = "Monday, "; break;
                                case DayOfWeek.Tuesday: result = "Tuesday, "; break;
                                case DayOfWeek.Wednesday: result = "Wednesday, "; break;
                                case DayOfWeek.Thursday: result = "Thursday, "; break;
                                case DayOfWeek.Friday: result = "Friday, "; break;
                                case DayOfWeek.Saturday: result = "Saturday, "; break;
                                case DayOfWeek.Sunday: result = "Sunday, "; break;
                            }

                            result = result + this.receivedTimeLocal.ToString("t");
                        }
                        else
                        {
                            result = this.receivedTimeLocal.ToString("g");
                        }
                    }

                    return result;

                }
                catch (Exception ex)
                {
                    // On failure the exception is handled and an empty string is shown.
                    ExceptionHandler.HandleException(ex, "getter formattedReceivedTime");
                }

                return "";
            }

        } // formattedReceivedTime

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String name)
        {
            try
            {
                // The handler is copied to a local, so a subscriber that unsubscribes between the
                // check and the call cannot cause a null invocation.
                var handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(name));
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "OnPropertyChanged");
            }
        }

        public void Save()
        {
            try
            {
                // The save is queued and not written here, so the record reaches the database
                // later.
                DBQueryQueue.instance.EnqueueSaveTask(this);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Save");
            }
        }

        /// <summary>
        /// Used in RecipientEditForm handling double records.
        /// </summary>
        /// <returns></returns>
        public String GetUniqueHashKey()
        {
            try
            {
                string newLine = "\n";
                // The key joins the UTC time (to the 100-ns tick), subject, sender address and
                // recipient name with newlines. Two mails give the same key only when all four
                // agree.
                String messageKey = receivedTimeUTC.ToString("yyyy-MM-dd HH:mm:ss.fffffff")
                            + newLine + subject
                            + newLine + senderAddress
                            + newLine + receivedByName;
                return messageKey;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GetUniqueHashKey");

            }
            return "";
        }

        public bool IsTracking { get; set; }

        private MailSendReceiveType _mailType = MailSendReceiveType.Unknown;
        public MailSendReceiveType MailType { get { return _mailType; } set { _mailType = value; } }

        public bool Changed { get; set; }


        public MailModel ToMailModel()
        {
            // Read status is the inverse of IsUnread, and the received time goes out in UTC.
            var model = new MailModel(_mailType)
            {
                EntryId = _entryId,
                Guid = mailGuid,
                Key = Key,
                MailStatus = mailStatus,
                ReadStatus = IsUnread ? ReadStatus.Unread : ReadStatus.Read,
                ReceivedTime = receivedTimeUTC,
                SenderName = senderName,
                Subject = subject,
                AreaGuid = areaGuid,
                DisplayingSubject = parsedSubject,
                RecipientAddresses = RecipientAddresses ?? new List<string>(),
                GroupGuid = groupGuid,
                SenderAddress = senderAddress,
                IsMarkedForTracking = IsTracking,
            };
            return model;
        }

    }
}
