using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using Mimetia.VisioTask.OutlookInterop;
using DataViewModels.Dictionarys;
using Exception = System.Exception;


namespace VisioTask
{
    public partial class MailReceiverThread
    {
        /// <summary>
        /// True while a receive pass holds SynchronizationService.receiveThreadSemaphore. The pass
        /// starts on the timer thread and ends on another one (LoadMailThreadLoop, or the
        /// validation watchdog when the search never completes), so the pass is a semaphore, not a
        /// lock, and this flag makes sure it is released once.
        /// </summary>
        bool receivePassOpen;
        object receivePassLock = new Object();


        /// <summary>
        /// One receive pass: hooks the search-complete handler and the send recorder, then starts
        /// the AdvancedSearch. While an earlier pass still waits for its results the tick is
        /// skipped; that pass re-arms the timer when it ends. If the search can't be started, the
        /// timer is re-armed here: after 10 s during initial loading, otherwise after
        /// outlookSendReceiveTimeout.
        /// </summary>
        void ReceiveTimerThreadProc(object stateObject)
        {
            lock (receiveTimerThreadProcLock)
            {
                try
                {
                    if (shutdownFlag)
                    {
                        return;
                    }

                    if (!SynchronizationService.instance.receiveThreadSemaphore.WaitOne(0))
                    {
                        Helpers.Log.Write("ReceiveTimerThreadProc :: a receive pass is still running");
                        return;
                    }
                    lock (receivePassLock)
                    {
                        receivePassOpen = true;
                    }

                    isReceiving = true;
                    advancedSearchFailed = true;

                    OutlookHelper.SetAdvancedSearchComplete(new ApplicationEvents_11_AdvancedSearchCompleteEventHandler(OnOutlookAdvancedSearchComplete));
                    OutlookHelper.SetItemSend(this);

                    if (ReceiveMail())
                    {
                        // The watchdog looks at this pass validationTimeout from now.
                        System.Threading.Timer timer = validationTimer;
                        if (timer != null)
                        {
                            timer.Change(validationTimeout, Timeout.Infinite);
                        }
                    }
                    else
                    {
                        int retryTimeout = mailManager.isInitialMailLoading ? 10000 : outlookSendReceiveTimeout;
                        SpBox.SetStatus(VtMessages.msgMailReceiverFailed + " (" + (retryTimeout / 1000).ToString() + " s) at " + (DateTime.Now + new TimeSpan(0, 0, 0, 0, retryTimeout)).ToString());
                        isReceiving = false;
                        CloseReceivePass();
                        RearmReceiveTimer(retryTimeout);
                    }
                }
                catch (Exception ex)
                {
                    isReceiving = false;
                    CloseReceivePass();
                    RearmReceiveTimer(outlookSendReceiveTimeout);
                    ExceptionHandler.HandleException(ex, "ReceiveTimerThreadProc", true);
                }
            }
        }


        /// <summary>
        /// Loads the results of a completed search: every mail, meeting and delivery report in
        /// received order is turned into a MailData (items already loaded are skipped), the new ones
        /// are grouped into conversations and saved in one transaction, and AddDataCallback hands them
        /// to MailManager. Progress goes to OnReceivingStart/OnReceivingProgress, and OnReceivingEnd
        /// follows once the save has been applied. The receive timer is then re-armed.
        /// </summary>
        void LoadMailThreadLoop(object searchObject)
        {
            SynchronizationService.instance.loadMailThreadSemaphore.WaitOne();
            try
            {
                ErrCodesConst result = ErrCodesConst.errOK;
                ManualResetEvent saveEndEvent = null;
                bool paused = false;
                try
                {
                    advancedSearchFailed = false;

                    DateTime startTime = DateTime.Now;
                    Results results = ((Search)searchObject).Results;
                    results.Sort("[ReceivedTime]");
                    int count = results.Count;

                    Helpers.Log.Write("LoadMailThreadLoop : " + count.ToString() + " items found");
                    SpBox.SetStatus(VtMessages.msgMailReceiverMsg4);
                    if (OnReceivingStart != null)
                    {
                        OnReceivingStart(count);
                    }

                    Redemption.SafeMailItem safeMailItem = (Redemption.SafeMailItem)OutlookAPI.outlookApplication.CreateObject("Redemption.SafeMailItem");
                    Redemption.SafeMeetingItem safeMeetingItem = (Redemption.SafeMeetingItem)OutlookAPI.outlookApplication.CreateObject("Redemption.SafeMeetingItem");
                    Redemption.SafeReportItem safeReportItem = (Redemption.SafeReportItem)OutlookAPI.outlookApplication.CreateObject("Redemption.SafeReportItem");

                    List<MailData> readyList = new List<MailData>();
                    // Results are 1-based.
                    for (int i = 1; i <= count && !shutdownFlag; i++)
                    {
                        bool errorOccured = false;
                        object resultObject = results[i];
                        if (resultObject is MailItem)
                        {
                            GetMailItemFromOutlook(safeMailItem, resultObject, readyList, out errorOccured);
                        }
                        else if (resultObject is MeetingItem)
                        {
                            GetMeetingItemFromOutlook(safeMeetingItem, resultObject, readyList, out errorOccured);
                        }
                        else if (resultObject is ReportItem)
                        {
                            GetReportItemFromOutlook(safeReportItem, resultObject, readyList, out errorOccured);
                        }

                        if (OnReceivingProgress != null)
                        {
                            OnReceivingProgress(i);
                        }
                    }
                    Helpers.Log.WriteTime("LoadMailThreadLoop : " + readyList.Count.ToString() + " items loaded", startTime, DateTime.Now);

                    // The next pass looks back from the newest item received now. With nothing
                    // new the time stays as it is.
                    DateTime lastReceivedUTC = new DateTime();
                    for (int i = 0; i < readyList.Count; i++)
                    {
                        if (readyList[i].receivedTimeUTC > lastReceivedUTC)
                        {
                            lastReceivedUTC = readyList[i].receivedTimeUTC;
                        }
                    }

                    List<Object> neededToSave = new List<Object>();
                    List<MailData> addedMailList = new List<MailData>();
                    List<MailGroupData> addedGroupList = new List<MailGroupData>();
                    List<MailData> updatedMailList = new List<MailData>();

                    // Restoring or recycling mails pauses the receiver: grouping waits for it,
                    // as it moves mails and groups between tasks too.
                    pauseSemaphore.WaitOne();
                    paused = true;
                    GroupData(readyList, mailManager.allMailList, mailManager.allGroupList, neededToSave, addedMailList, addedGroupList, updatedMailList);

                    AddDataAfterSaveParams addData = new AddDataAfterSaveParams(addedGroupList, addedMailList, updatedMailList, lastReceivedUTC, true);

                    saveEndEvent = new ManualResetEvent(false);
                    DBQueryQueue.instance.TransactionSave(new List<object>(neededToSave), saveEndEvent, AddDataCallback, addData);
                }
                catch (Exception ex)
                {
                    result = ErrCodesConst.errUnknown;
                    saveEndEvent = null;
                    ExceptionHandler.HandleException(ex, "LoadMailThreadLoop", true);
                }
                finally
                {
                    if (paused)
                    {
                        pauseSemaphore.Release();
                    }
                }

                // The event is set after AddDataCallback has run, so the lists are up to date here.
                if (saveEndEvent != null)
                {
                    saveEndEvent.WaitOne();
                    mailManager.mailManagerSettings.Save();
                }

                if (result == ErrCodesConst.errOK)
                {
                    SpBox.SetStatus(VtMessages.msgMailRecieverOK + " (" + (outlookSendReceiveTimeout / 1000).ToString() + " s) at " + (DateTime.Now + new TimeSpan(0, 0, 0, 0, outlookSendReceiveTimeout)).ToString());
                }
                else
                {
                    SpBox.SetStatus(VtMessages.msgMailReceiverFailed2 + " (" + (outlookSendReceiveTimeout / 1000).ToString() + " s) at " + (DateTime.Now + new TimeSpan(0, 0, 0, 0, outlookSendReceiveTimeout)).ToString());
                }

                if (mailManager.isInitialMailLoading)
                {
                    isInitialMailLoadingEnded = true;
                }
                if (OnReceivingEnd != null)
                {
                    OnReceivingEnd(result);
                }

                isReceiving = false;
                CloseReceivePass();
                RearmReceiveTimer(outlookSendReceiveTimeout);

                if (saveEndEvent != null)
                {
                    ClassifyNotSortedMail();
                }
            }
            catch (Exception ex)
            {
                isReceiving = false;
                CloseReceivePass();
                ExceptionHandler.HandleException(ex, "LoadMailThreadLoop", true);
            }
            finally
            {
                SynchronizationService.instance.loadMailThreadSemaphore.Release();
            }
        }


        /// <summary>
        /// Mails that grouping left outside any task are classified into tasks on the UI thread.
        /// MailManager takes the new mails into notSortedMailList there too, so the classification
        /// is queued at Background priority, behind that work.
        /// </summary>
        void ClassifyNotSortedMail()
        {
            try
            {
                SimpleDelegate classify = delegate
                {
                    try
                    {
                        if (mailManager.notSortedMailList.Count > 0)
                        {
                            Publisher.publisher.StartClassifyMail();
                            new MailClassificationThread(mailManager).ClassifyNotSortedMail();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(ex, "MailReceiverThread.ClassifyNotSortedMail", true);
                    }
                };
                if (MainWindow.mainWnd != null)
                {
                    MainWindow.mainWnd.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, classify);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MailReceiverThread.ClassifyNotSortedMail", true);
            }
        }


        /// <summary>
        /// Ends the current receive pass, once, whichever thread gets here first.
        /// </summary>
        void CloseReceivePass()
        {
            try
            {
                lock (receivePassLock)
                {
                    if (receivePassOpen)
                    {
                        receivePassOpen = false;
                        SynchronizationService.instance.receiveThreadSemaphore.Release();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "CloseReceivePass", true);
            }
        }


        void RearmReceiveTimer(int dueTime)
        {
            System.Threading.Timer timer = receiveMailTimer;
            if (!shutdownFlag && timer != null)
            {
                timer.Change(dueTime, Timeout.Infinite);
            }
        }
    }
}
