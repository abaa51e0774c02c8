using DataProviders.Enums;
using Mimetia.VisioTask.OutlookInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using VtWpfLibrary.Controls;


namespace VisioTask
{
  /// <summary>
  /// Holds at most one preview form and reuses it for every mail. A one-shot timer delays each
  /// hide, and ShowTooltipForm cancels it, so a show that follows a hide keeps the same form.
  /// </summary>
  public class MailTooltipManager
  {
    private MailTooltipForm tooltipForm;
    private List<MailTooltipForm> openedForms;
    private Dictionary<MailData, MailTooltipForm> mailDataToTooltipForm;
    private Timer hideTooltipTimer;
    private Dictionary<Window, List<MailTooltipForm>> windowToTooltipList;

    // Singleton object instance
    private static MailTooltipManager Instance;

    /// <summary>
    /// Created on first access and shared for the rest of the process.
    /// </summary>
    public static MailTooltipManager instance
    {
      get
      {
        if (Instance == null)
          Instance = new MailTooltipManager();
        return Instance;
      }
    }

    /// <summary>
    /// Taken by ShowTooltipForm and by the hide-timer callback, which runs on a thread-pool thread.
    /// </summary>
    private object lockObject = new object();   // Object used for synchronisation purpose

    /// <summary>
    /// Class initialization.
    /// </summary>
    private MailTooltipManager()
    {
      try
      {
        openedForms = new List<MailTooltipForm>();
        mailDataToTooltipForm = new Dictionary<MailData, MailTooltipForm>();
        windowToTooltipList = new Dictionary<Window, List<MailTooltipForm>>();
      }
      catch (Exception exc)
      {
        ExceptionHandler.HandleException(exc, "MailTooltipManager", true);
      }
    }

    /// <summary>
    /// Calls from destructor.
    /// </summary>
    public void Dispose()
    {
      try
      {
        mailDataToTooltipForm.Clear();
        mailDataToTooltipForm = null;
        // Also disposes the shared GetDataFromOutlookQueue instance.
        GetDataFromOutlookQueue.instance.Dispose();
        openedForms.Clear();
        openedForms = null;
      }
      catch (Exception exc)
      {
        ExceptionHandler.HandleException(exc, "Dispose", true);
      }
    }

    /// <summary>
    /// Calculate coordinates for newly created preview window.
    /// </summary>
    /// <param name="form"> Mail preview form. </param>
    /// <param name="elementRect"> UI element (area color or group icon) rectangle. </param>
    /// <returns> Return calculated coordinates. </returns>
    private Point CalculateCoordinates(MailTooltipForm form, Rect elementRect)
    {
      // Stays (0,0) if anything below throws.
      Point point = new Point();
      try
      {
        // Top is clamped to 0, so an element partly above the screen still gives a non-negative
        // position.
        double formElementTop = elementRect.Top / ScreenSettings.dpiHeightFactor;
        if (formElementTop < 0)
          formElementTop = 0;
        double formElementLeft = elementRect.Left / ScreenSettings.dpiWidthFactor;
        // The form is raised 40 above the element, but its bottom may not pass screen height + 20.
        // Example: screen height 1000, form 300, element top 900 gives 900+300-40 = 1160 ≥ 1020,
        // so Y = 1020-300 = 720. An element within 40 of the top is not raised.
        if (formElementTop + form.Height - 40 >= ScreenSettings.fullScreenHeight + 20)
          point.Y = ScreenSettings.fullScreenHeight + 20 - form.Height;
        else
          if (formElementTop > 40)
          point.Y = formElementTop - 40;
        else
          point.Y = formElementTop;
        // The form goes right of the element when it fits. Otherwise it goes left of the element
        // if there is more room there and the form fits, and is pinned to the right screen edge if
        // not. Example: screen 1920, element left 1700 width 100, form 400 gives 2200 ≥ 1920, 1700
        // > 120 and 400 ≤ 1700, so X = 1300.
        if (formElementLeft + elementRect.Width + form.Width >= ScreenSettings.fullScreenWidth)
        {
          if (elementRect.Left > ScreenSettings.fullScreenWidth - formElementLeft - elementRect.Width)
          {
            // If screen width insufficient to place the form, then cover the message list by the form
            if (form.Width > formElementLeft)
              point.X = ScreenSettings.fullScreenWidth - form.Width;
            else
              point.X = formElementLeft - form.Width;
          }
          else
            point.X = ScreenSettings.fullScreenWidth - form.Width;
        }
        else
          point.X = formElementLeft + elementRect.Width;
      }
      catch (Exception exc)
      {
        ExceptionHandler.HandleException(exc, "CalculateCoordinates", true);
      }
      return point;
    }

    /// <summary>
    /// Shows mail tooltip.
    /// </summary>
    /// <param name="ownerForm"> Form that owns tooltip. </param>
    /// <param name="md"> Mail data used to populate tooltip. </param>
    /// <param name="elementRect"> UI element (area color or group icon) rectangle. </param>
    /// <returns> Return mail tooltip popup window. </returns>
    public MailTooltipForm ShowTooltipForm(Window ownerForm, MailData md, Rect elementRect, AreaCtrl _areaCtrl)
    {
      try
      {
        MailTooltipForm form = null;
        lock (lockObject)
        {
          // Check if this preview form is already opened
          if (tooltipForm != null)
          {
            // A pending hide is stopped first; otherwise the timer would hide the form just
            // refilled with md.
            CancelTooltipFormHide(tooltipForm.mailData);
            form = tooltipForm;
            form.Owner = ownerForm;
            form.mailData = md;
            // mailData must be assigned before SetTooltipData so the form shows the new mail.
            form.SetTooltipData();
            form.Activate();

            Point point = CalculateCoordinates(form, elementRect);
            form.Left = point.X;
            form.Top = point.Y;
            form.ownerForm = ownerForm;
            form.areaCtrl = _areaCtrl;
          }
          else
          {
            // Owner and position are set before ShowFormWithAnimation, and tooltipForm is assigned
            // inside the lock.
            form = new MailTooltipForm(md, _areaCtrl);

            // Calculate coordinates for the tooltip
            Point point = CalculateCoordinates(form, elementRect);
            form.Owner = ownerForm;
            form.Left = point.X;
            form.Top = point.Y;
            form.areaCtrl = _areaCtrl;
            form.ownerForm = ownerForm;
            tooltipForm = form;
            form.ShowFormWithAnimation();
          }
        }
        return form;
      }
      catch (Exception exc)
      {
        ExceptionHandler.HandleException(exc, "ShowTooltipForm", true);
      }
      // Reached only after an exception.
      return null;
    }

    /// <summary>
    /// Hide previously opened tooltip preview form.
    /// </summary>
    /// <param name="state"> Mail data object for which previously opened tooltip window have to be closed. </param>
    private void HideTooltipFormTimerProc(object state)
    {
      try
      {
        if (state == null)
          return;
        MailData md = (MailData)state;
        lock (lockObject)
        {
          if (tooltipForm != null)
          {
            // The delegate runs later on the dispatcher, so it works on the form seen under the
            // lock.
            MailTooltipForm ttForm = tooltipForm;
            SimpleDelegate a = delegate ()
            {
              // While the browser or context menu is active the hide is dropped, not retried.
              if (!ttForm.browserActivated && !ttForm.contextMenuActivated)
              {
                ttForm.HideFormWithAnimation();
                tooltipForm = null;
              }
            };
            // Window changes must run on the UI thread, and this callback runs on a thread-pool
            // thread.
            MainWindow.mainWnd.Dispatcher.BeginInvoke(a);
          }
        }
      }
      catch (Exception exc)
      {
        ExceptionHandler.HandleException(exc, "HideTooltipFormTimerProc", true);
      }
    }

    /// <summary>
    /// Initiate closing preview tooltip window.
    /// </summary>
    /// <param name="md"> Mail data used to populate tooltip. </param>
    public void HideTooltipForm(MailData md)
    {
      try
      {
        if (md == null)
          return;

        // An earlier pending hide is made due at once before the new timer replaces it, so it
        // still fires.
        if (hideTooltipTimer != null)
          hideTooltipTimer.Change(0, Timeout.Infinite);

        // One-shot delay: 500 ms when groupGuid is non-empty, otherwise 200 ms. No timer is made
        // when no form is open.
        if (tooltipForm != null)
        {
          Timer newTimer = null;
          newTimer = new Timer(state =>
          {
            HideTooltipFormTimerProc(state);
            lock (lockObject)
            {
              if (hideTooltipTimer == newTimer)
                hideTooltipTimer = null;
            }
          }, md, (md.groupGuid != "" ? 500 : 200), Timeout.Infinite);
          hideTooltipTimer = newTimer;
        }
      }
      catch (Exception exc)
      {
        ExceptionHandler.HandleException(exc, "HideTooltipForm", true);
      }
    }

    /// <summary>
    /// Sync previews.
    /// </summary>
    /// <param name="form"> Form to which tooltip belongs. </param>
    /// <param name="currentDataList"> List of mails that are currently synchronized. </param>
    public void SyncPreviews(Window form, List<MailData> currentDataList)
    {
      try
      {
        // Windows with no entry are left alone.
        if (windowToTooltipList.ContainsKey(form))
        {
          // Iterates a copy, so closing a form can change the stored list without disturbing the
          // loop. Previews whose mail is absent from currentDataList are closed.
          var tooltipsFormsToClose = new List<MailTooltipForm>(windowToTooltipList[form]);
          for (int i = tooltipsFormsToClose.Count - 1; i >= 0; i--)
          {
            int row = currentDataList.IndexOf(tooltipsFormsToClose[i].mailData);
            if (row < 0)
              tooltipsFormsToClose[i].Close();
          }
          tooltipsFormsToClose.Clear();
        }
      }
      catch (Exception exc)
      {
        ExceptionHandler.HandleException(exc, "SyncPreviews", true);
      }
    }

    /// <summary>
    /// Close tooltips forms for specified window.
    /// </summary>
    /// <param name="form"> Form for which tooltip preview windows have to be closed. </param>
    public void CloseTooltipForms(Window form)
    {
      try
      {
        // Only the single shared form is closed, whatever window is passed. Forms already closing
        // are not closed again.
        if (tooltipForm != null)
        {
          if (!tooltipForm.isClosing)
            tooltipForm.Close();
          tooltipForm = null;
        }
      }
      catch (Exception exc)
      {
        ExceptionHandler.HandleException(exc, "CloseTooltipForms", true);
      }
    }

    public void RemoveTooltipForm(MailData md)
    {
    }

    /// <summary>
    /// Cancel pending hiding of preview tooltip window.
    /// </summary>
    /// <param name="md"> Mail data used to populate tooltip. </param>
    public void CancelTooltipFormHide(MailData md)
    {
      try
      {
        // Stops and disposes the pending timer; the next HideTooltipForm creates a fresh one.
        if (hideTooltipTimer != null)
        {
          hideTooltipTimer.Change(Timeout.Infinite, Timeout.Infinite);
          hideTooltipTimer.Dispose();
          hideTooltipTimer = null;
        }
      }
      catch (Exception exc)
      {
        ExceptionHandler.HandleException(exc, "CancelTooltipFormHide", false);
      }
    }

    private void SetActivatedStatus()
    {
    }
  }
}
