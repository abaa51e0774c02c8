using System;
using System.IO;
using System.Xml;
using Mimetia.VisioTask.OutlookInterop;

namespace VisioTask
{
    /// <summary>
    /// What `VisioTask.exe --initialloading` does for the installer: the first download of mail
    /// from Outlook through a MailManager in initial-loading mode, with the receiver's progress
    /// callbacks, and its outcome in initialLoading.res beside the program, in the order the
    /// installer reads it: outlookInstalled, outlookVersion, accountPresent, initialMailCount,
    /// progressCount, result.
    /// </summary>
    public class InitialMailLoading : IDisposable
    {
        public MailManager mailManager;

        string outlookInstalled = "0";
        string outlookVersion = "";
        string accountPresent = "0";
        int initialMailCount;
        int progressCount;
        ErrCodesConst result = ErrCodesConst.errUnknown;

        public InitialMailLoading()
        {
            try
            {
                mailManager = new MailManager(true);
                mailManager.receiver.OnReceivingStart += OnReceivingStart;
                mailManager.receiver.OnReceivingProgress += OnReceivingProgress;
                mailManager.receiver.OnReceivingEnd += OnReceivingEnd;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "InitialMailLoading", false);
            }
        }

        void OnReceivingStart(int allMessageCount)
        {
            initialMailCount = allMessageCount;
            WriteResult();
        }

        void OnReceivingProgress(int count)
        {
            progressCount = count;
        }

        void OnReceivingEnd(ErrCodesConst status)
        {
            result = status;
            WriteResult();
        }

        /// <summary>
        /// Checks Outlook and its account, loads what the database holds and starts the receiver.
        /// Returns false, with the reason written to initialLoading.res, when Outlook or its
        /// account is missing.
        /// </summary>
        public bool StartInitialLoading(object param)
        {
            try
            {
                if (OutlookAPI.InitOutlook() && OutlookAPI.isOutlookInstalled())
                {
                    outlookInstalled = "1";
                    outlookVersion = OutlookAPI.outlookApplication.Version;
                    accountPresent = OutlookAPI.outlookNameSpace.Accounts.Count > 0 ? "1" : "0";
                }
                if (outlookInstalled != "1")
                {
                    mailManager.status = ErrCodesConst.errOutlookNotInstalled;
                    result = ErrCodesConst.errOutlookNotInstalled;
                    WriteResult();
                    return false;
                }
                if (accountPresent != "1")
                {
                    mailManager.status = ErrCodesConst.errWithoutMailLoading;
                    result = ErrCodesConst.errWithoutMailLoading;
                    WriteResult();
                    return false;
                }
                WriteResult();
                mailManager.LoadAllData(false);
                mailManager.StartReceiver();
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "StartInitialLoading", false);
                WriteResult();
            }
            return false;
        }

        void WriteResult()
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = false;
                using (XmlWriter writer = XmlWriter.Create(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "initialLoading.res"), settings))
                {
                    writer.WriteStartElement("initialLoading");
                    writer.WriteElementString("outlookInstalled", outlookInstalled);
                    writer.WriteElementString("outlookVersion", outlookVersion ?? "");
                    writer.WriteElementString("accountPresent", accountPresent);
                    writer.WriteElementString("initialMailCount", initialMailCount.ToString());
                    writer.WriteElementString("progressCount", progressCount.ToString());
                    writer.WriteElementString("result", ((int)result).ToString());
                    writer.WriteEndElement();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "InitialMailLoading.WriteResult", false);
            }
        }

        /// <summary>
        /// Stops the receiver and lets the DB queue finish what is queued.
        /// </summary>
        public void Dispose()
        {
            try
            {
                mailManager.StopReceiver();
                DBQueryQueue.FinalizeQueue();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "InitialMailLoading.Dispose", false);
            }
        }
    }
}
