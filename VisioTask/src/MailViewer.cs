using Mimetia.VisioTask.OutlookInterop;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Exception = System.Exception;

namespace VisioTask
{
  public class MailViewer
  {
    /// <summary>
    /// Open mail in Outlook widow and bring it to the front
    /// </summary>
    /// <param name="itemId"> Id of the mail item. </param>
    /// <returns> True if the mail was opened. </returns>
    public static bool OpenMail(string itemId, MailViewerBeforeBringToFrontCallback callback, bool showErrorMessage = false)
    {
      try
      {
        // If the id is not in allMailList, reading EntryId throws and control falls through to the
        // cached-text notice.
        MailData md = MailManager.mailManager.allMailList.GetItemById(itemId);
        string entryId = md.EntryId;

        OutlookInspectorFinder inspectorFinder = new OutlookInspectorFinder();
        Inspector newInspector = null;
        bool continueTimer = true;
        Object obj = null;
        bool result = false;
        try
        {
          // A COM error with code 0x8001010A repeats GetItemFromID at once. Any other COM error
          // ends the loop. For other exceptions, the handler's return value decides whether to try
          // again.
          while (continueTimer)
            try
            {
              obj = OutlookAPI.outlookNameSpace.GetItemFromID(entryId, Missing.Value);
              if (obj is MailItem)
              {
                MailItem item = (MailItem)obj;
                // The finder enumerates before the inspector is obtained and again after its
                // caption is set. GetNewHandle is read only after both.
                inspectorFinder.FirstEnumeration();
                newInspector = ((MailItem)obj).GetInspector;
              }
              else
                if (obj is MeetingItem)
              {
                inspectorFinder.FirstEnumeration();
                newInspector = ((MeetingItem)obj).GetInspector;
              }
              else
                  if (obj is ReportItem)
              {
                inspectorFinder.FirstEnumeration();
                newInspector = ((ReportItem)obj).GetInspector;
              }

              if (newInspector != null)
              {
                inspectorFinder.inspectorCaption = newInspector.Caption;
                inspectorFinder.SecondEnumeration();
                // When CheckIsExpired reports true, the inspector is still tracked but gets no
                // close callback.
                if (!SystemManagement.CheckIsExpired())
                  OutlookInspectorList.instance.AddInspectorWithCallback(newInspector, MainWindow.mainWnd.CloseMailInspectorCallback, md);
                else
                  OutlookInspectorList.instance.AddInspectorWithCallback(newInspector, null, md);

                newInspector.Activate();
                IntPtr inspectorWindowHandle = inspectorFinder.GetNewHandle();
                if (inspectorWindowHandle != IntPtr.Zero)
                  WindowEx.BringToFront(inspectorWindowHandle);
                newInspector.Activate();
              }
              // True is returned even for item types that open no inspector.
              continueTimer = false;
              result = true;
              return result;
            }
            catch (Exception exc)
            {
              if (exc is COMException)
              {
                COMException comExc = (COMException)exc;
                uint hr = (uint)comExc.ErrorCode;
                if (hr == 0x8001010A)
                  continue;
                else
                {
                  continueTimer = false;
                  ExceptionHandler.HandleException(exc, "OpenMailTimerProc", true);
                  break;
                }
              }
              else
                continueTimer = ExceptionHandler.HandleException(exc, "OpenMailTimerProc", true);
            }
        }
        catch (Exception exc)
        {
          ExceptionHandler.HandleException(exc, "OpenMailTimerProc", true);
        }
        finally
        {
          // Runs once with the result on success and failure alike, before any notice.
          if (callback != null)
            callback(result);
        }
      }
      catch (Exception exc)
      {
        ExceptionHandler.HandleException(exc, "OpenMailTimerProc", true);
      }

      // Reached only on failure.
      try
      {
        if (showErrorMessage)
        {
          MailData md = MailManager.mailManager.allMailList.GetItemById(itemId);
          string msg = "Ouch! I could not find this email in the inbox. The mail possibly was moved out or deleted from there. You will not be able to reply or forward this email from here. If you need this email, try to find it in the email client. For now, I've got a saved text version for you:";
          // If the mail is gone from the list, only the notice is shown.
          if (md != null)
          {
            string[] lines = md.emptyLinesRemovedBody.Split('\n');
            msg += "\n--------------------------------------\nCached version:\n";
            // Shows at most the first 20 body lines: a 35-line body gives 20, an 8-line body gives
            // 8.
            for (int i = lines.Count() <= 20 ? lines.Count() : 20, j = 0; j < i; j++)
              msg += lines[j] + "\n";
          }
          MessageBox.Show(msg);
        }
      }
      catch (Exception exc)
      {
        ExceptionHandler.HandleException(exc, "OpenMailTimerProc", true);
      }

      return false;
    }

    /// <summary>
    /// Only IMAP mails can give true. POP, other statuses and any exception give false.
    /// </summary>
    public static bool CheckMailHeaderLoaded(MailData md)
    {
      try
      {
        switch (md.mailStatus)
        {
          case DataProviders.Enums.MailStatus.Imap:
            MailItem mailItem = (MailItem)OutlookAPI.outlookNameSpace.GetItemFromID(md.EntryId, Missing.Value);
            if (mailItem.DownloadState == OlDownloadState.olFullItem)
              return true;
            // When the mail is not fully downloaded, HTMLBody is read through a Redemption
            // SafeMailItem and discarded. A read without an exception counts as loaded.
            var safeMailItem = (SafeMailItem)OutlookAPI.outlookApplication.CreateObject("Redemption.SafeMailItem");
            safeMailItem.Item = mailItem;
            var body = safeMailItem.HTMLBody;
            return true;
          case DataProviders.Enums.MailStatus.Pop:
            break;
          default:
            break;
        }
      }
      catch (Exception exc)
      {
        return false;
      }
      return false;
    }


    public delegate void MailViewerBeforeBringToFrontCallback(bool result);
  }
}
