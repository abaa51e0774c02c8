using DataProviders.Interfaces;
using DataViewModels;
using Helpers;
using Redemption;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DataProviders;
using Debug = System.Diagnostics.Debug;

namespace VisioTask
{
    public partial class MailTooltipForm : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        public String mailDataHTMLBody = "";
        public MailData mailData;
        public Window ownerForm;
        public Boolean statusActivated = false;
        public Boolean browserActivated = false;
        public Boolean isClosing = false;
        public Boolean contextMenuActivated = false;
        GetMailPreviewData previewDataPtr;

        private WebBrowserOverlayWF webBrowserOverlayWF;
        public AreaCtrl areaCtrl;
        Redemption.Attachments selectedRedemptionAttachments;
        SortableObservableCollection<FileListVisualItem> attachmentItems = new SortableObservableCollection<FileListVisualItem>();
        
        /// <summary>
        /// With no area control the attachment context menu is removed and the priority check is
        /// skipped, since it reads areaCtrl.areaInfo. Public areas also lose the Save all menu.
        /// </summary>
        public MailTooltipForm(MailData md, AreaCtrl _areaCtrl)
        {
            this.InitializeComponent();
            areaCtrl = _areaCtrl;
            mailData = md;
            if (areaCtrl == null)
            {
                listAttachments.ContextMenu = null;
                return;
            }
            if (areaCtrl.areaInfo.priority == DataProviders.Enums.PriorityConst.Public)
            {
                listAttachments.ContextMenu = null;
            }
        }

        /// <summary>
        /// Wheel events from the global hook arrive wherever the pointer is. Only those over the
        /// browser area scroll the body, and only while this window is visible.
        /// </summary>
        private void GlobalMouseWheel(object sender, InterceptMouseEventArgs e)
        {
            try
            {
                if (this.Visibility != System.Windows.Visibility.Visible) return;
                var s = PresentationSource.FromVisual(gridWebBrowserControls);
                // PointToScreen throws when the visual is not connected to a PresentationSource,
                // so the check comes first.
                if (s == null)
                {
                    Log.WriteError("MailTooltipForm --> " + "Visual not connected to PresentationSource", false);
                    return;
                }
                // PointToScreen of (0,0) gives the top-left screen corner and of (ActualWidth,
                // ActualHeight) the bottom-right, so the test below is a screen-space hit test.
                System.Windows.Point pLeftBottom = gridWebBrowserControls.PointToScreen(new System.Windows.Point(0, 0));
                System.Windows.Point pRightTop = gridWebBrowserControls.PointToScreen(new System.Windows.Point(gridWebBrowserControls.ActualWidth, gridWebBrowserControls.ActualHeight));
                if (e.point.X < pLeftBottom.X || e.point.X > pRightTop.X || e.point.Y < pLeftBottom.Y || e.point.Y > pRightTop.Y) return;
                // Subtracting the delta scrolls up for a positive delta. The scroll bar clamps
                // Value to its range: with Value 200 and delta 120 it becomes 80, and with delta
                // 300 it becomes 0.
                scrollBarWebBrowserVertical.Value -= e.delta;
                webBrowserOverlayWF.VerticalScrollTo((int) scrollBarWebBrowserVertical.Value);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GlobalMouseWheel");
            }
        }

        public void ShowFormWithAnimation()
        {
            try
            {
                // Without an area control the New, Reply and Forward buttons are hidden by
                // collapsing their row.
                if (areaCtrl == null)
                    this.rowHeaderButtons.Height = new GridLength(0);
                Storyboard storyboard = (Storyboard) this.Resources["StoryboardShowForm"];
                // The window is shown before the storyboard starts.
                this.Show();
                storyboard.Begin();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ShowFormWithAnimation");
            }
        }

        /// <summary>
        /// The browser overlay is created only after the show animation has finished, and loading
        /// starts only then.
        /// </summary>
        private void showAnimationCompleted(object sender, EventArgs e)
        {
            try
            {
                {
                    webBrowserOverlayWF = new WebBrowserOverlayWF(webBrowserTarget, true);

                    webBrowserOverlayWF.OverlayMouseEnter += MouseEnterHandler;
                    webBrowserOverlayWF.OverlayMouseLeave += MouseLeaveHandler;
                    webBrowserOverlayWF.OnRenderChanged += WebBrowserRenderChanged;
                    webBrowserOverlayWF.OnMouseWheel += WebBrowserMouseWheel;
                    // This is a static event; Window_Closing unsubscribes, otherwise the hook
                    // would keep referencing this form.
                    InterceptMouse.InterceptMouseWheel += GlobalMouseWheel;

                    SetTooltipData();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "showAnimationCompleted");
            }
        }

        private void WebBrowserMouseWheel(int delta)
        {
            try
            {
                scrollBarWebBrowserVertical.Value -= delta;
                webBrowserOverlayWF.VerticalScrollTo((int) scrollBarWebBrowserVertical.Value);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "WebBrowserMouseWheel");
            }
        }

        public void HideFormWithAnimation()
        {
            try
            {
                // The storyboard acts only on this window, so the overlay form is hidden directly.
                if (webBrowserOverlayWF != null)
                    webBrowserOverlayWF.OverlayForm.Hide();
                Storyboard storyboard = (Storyboard) this.Resources["StoryboardHideForm"];
                storyboard.Begin();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "HideFormWithAnimation");
            }
        }

        public void SetApplicationToolTipsEnabled()
        {
            try
            {
                bool AppEnabled = UserSettings.userSettings.applicationTooltipsEnabled;
                webBrowserTarget.SetValue(ToolTipBehavior.ToolTipEnabledProperty, AppEnabled);
                gridMailPreviewHeader.SetValue(ToolTipBehavior.ToolTipEnabledProperty, AppEnabled);
                listAttachments.SetValue(ToolTipBehavior.ToolTipEnabledProperty, AppEnabled);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SetApplicationToolTipsEnabled");
            }
        }

        private void GetPreviewDataCallback(object _previewData)
        {
            SimpleDelegate del;

            try
            {
                GetMailPreviewData previewData = (GetMailPreviewData) _previewData;
                // A result is applied only if it belongs to the most recent request;
                // SetTooltipData replaces previewDataPtr on every call, so results of earlier
                // requests are dropped here.
                if (previewDataPtr != previewData) return;
                // A request still waiting in the queue will produce a newer result, so this one is
                // skipped rather than shown and then overwritten.
                if (GetDataFromOutlookQueue.instance.Count > 0) return;
                del = delegate()
                {
                    selectedRedemptionAttachments = (Redemption.Attachments) previewData.selectedRedemptionAttachments;
                    // Clear runs before BeginUpdate, and the rows are added between BeginUpdate
                    // and EndUpdate.
                    attachmentItems.Clear();
                    attachmentItems.BeginUpdate();
                    for (int i = 0; i < previewData.tempListAttachments.Count; i++)
                    {
                        attachmentItems.Add(previewData.tempListAttachments[i]);
                    }

                    // The worker's list is emptied and released once its items have been copied
                    // into attachmentItems.
                    previewData.tempListAttachments.Clear();
                    previewData.tempListAttachments = null;
                    attachmentItems.EndUpdate();
                    listAttachments.ItemsSource = attachmentItems;
                    if (webBrowserOverlayWF != null)
                    {
                        // The overlay is repositioned before the new document is set. Resetting
                        // both scroll bars also scrolls the body back through their ValueChanged
                        // handlers.
                        webBrowserOverlayWF.Reposition();
                        webBrowserOverlayWF.SetDocumentText(previewData.mailBody);
                        scrollBarWebBrowserVertical.Value = 0;
                        scrollBarWebBrowserHorizontal.Value = 0;
                        webBrowserOverlayWF.SetWBEvents();
                        webBrowserOverlayWF.ShowOverlayForm();
                    }
                };
                // The callback runs on the queue's worker thread, so the controls are updated
                // through the dispatcher; Invoke blocks the worker until the UI has applied the
                // result.
                this.Dispatcher.Invoke(del);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GetPreviewDataCallback");
            }
        }

        private void GetTooltipDataThreadProc(object state)
        {
        }

        public void SetTooltipData()
        {
            try
            {
                textSubject.Text = mailData.subject;
                // Falls back to the sender address when the name is an empty string.
                textFrom.Text = mailData.senderName != "" ? mailData.senderName : mailData.senderAddress;
                textDate.Text = mailData.formattedReceivedTime;
                SetApplicationToolTipsEnabled();
                if (webBrowserOverlayWF != null && webBrowserOverlayWF.WebBrowser != null)
                {
                    // A placeholder is shown until the worker's callback replaces it with the real
                    // body.
                    webBrowserOverlayWF.SetDocumentText("Loading data from Outlook...");
                    scrollBarWebBrowserVertical.Value = 0;
                    scrollBarWebBrowserHorizontal.Value = 0;
                    webBrowserOverlayWF.ShowOverlayForm();
                }
                DataProvaiders.Interfaces.IMailsDataProvider dataProvider = new DataProviders.MailsDataProvider();
                // The body is read here on the UI thread and handed to the worker through
                // mailData; ProcessQueryItem sets it back to null after use.
                mailData.body = dataProvider.GetMailBody(mailData.mailGuid);
                previewDataPtr = new GetMailPreviewData(mailData, new List<FileListVisualItem>(), GetPreviewDataCallback);
                GetDataFromOutlookQueue.instance.Enqueue(previewDataPtr);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SetTooltipData");
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Set first, so that mouse-leave handlers raised while the overlay closes do not
                // request another hide.
                isClosing = true;
                if (webBrowserOverlayWF != null)
                {
                    webBrowserOverlayWF.Close();
                    webBrowserOverlayWF = null;
                }
                InterceptMouse.InterceptMouseWheel -= GlobalMouseWheel;
                MailTooltipManager.instance.RemoveTooltipForm(mailData);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Window_Closing");
            }
        }

        private void MouseEnterHandler()
        {
            // browserActivated marks that the pointer is inside the browser overlay. This cancels
            // the hide that Window_MouseLeave requested when the pointer moved from the window
            // into the overlay.
            try
            {

                browserActivated = true;
                MailTooltipManager.instance.CancelTooltipFormHide(mailData);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MouseEnterHandler");
            }
        }

        private void Window_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // The pointer is back on the WPF part, so a later overlay leave must not hide the
                // form.
                browserActivated = false;
                MailTooltipManager.instance.CancelTooltipFormHide(mailData);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Window_MouseEnter");
            }
        }


        private void MouseLeaveHandler()
        {
            try
            {
                // A leave from the overlay hides the form only if the pointer entered it first.
                if (browserActivated)
                {
                    browserActivated = false;
                    if (isClosing) return;
                    MailTooltipManager.instance.HideTooltipForm(mailData);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "MouseLeaveHandler");
            }
        }

        private void Window_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                if (isClosing) return;
                MailTooltipManager.instance.HideTooltipForm(mailData);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Window_MouseLeave");
            }
        }

        /// <summary>
        /// Returns the first attachment whose FileName matches, so duplicate names always resolve
        /// to the first one. It returns null when nothing matches, and also when an exception is
        /// raised, for example while no preview result has set the attachment collection yet.
        /// </summary>
        public Redemption.Attachment FindAttachmentByFileName(String selectedFileName)
        {
            try
            {
            
                foreach (Redemption.Attachment item in selectedRedemptionAttachments)
                {
                    if (((Redemption.Attachment)item).FileName == selectedFileName)
                    {
                        return item;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "FindAttachmentByFileName");
                return null;
            }
        }


        private void listAttachments_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Opening attachments needs an area control.
                if (areaCtrl == null) return;

               var attachmentToOpen = listAttachments.SelectedItem as FileListVisualItem;

               if (attachmentToOpen != null)
               {
                   OutlookHelper.OpenAttachment(areaCtrl, mailData, attachmentToOpen,
                       selectedRedemptionAttachments, FindAttachmentByFileName(attachmentToOpen.fileName));
               }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex,"listAttachments_MouseDoubleClick");
            }
        }

        private void listAttachments_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        private void buttonNewMail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetActivatedStatus();
                OutlookHelper.NewMailClick(areaCtrl);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "buttonNewMail_Click");

            }
        }

        private void buttonReply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetActivatedStatus();
                OutlookHelper.ReplyMailClick(mailData, areaCtrl);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "buttonReply_Click");
            }
        }

        private void buttonReplyAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetActivatedStatus();
                OutlookHelper.ReplyAllMailClick(mailData, areaCtrl);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "buttonReplyAll_Click");
            }
        }

        private void buttonForward_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetActivatedStatus();
                OutlookHelper.ForwardMailClick(mailData, areaCtrl);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "buttonForward_Click");
            }
        }

        private void buttonForwardAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetActivatedStatus();
                OutlookHelper.ForwardAllMailClick(mailData, areaCtrl);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "buttonForwardAll_Click");
            }
        }

        private void SaveAllAttachments_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FileManager.SaveAllAttachments(areaCtrl, mailData, selectedRedemptionAttachments, true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SaveAllAttachments_Click");
            }
        }

        private void webBrowserTarget_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        public void SetActivatedStatus()
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "CloseButton_Click");
            }
        }
        
        private void hideAnimationCompleted(object sender, EventArgs e)
        {
            try
            {
                // Close is skipped once closing has begun.
                if(isClosing) return;
                Close();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "hideAnimationCompleted");
            }
        }

        private void listAttachments_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            try
            {
                contextMenuActivated = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "listAttachments_ContextMenuOpening");
            }
        }

        private void listAttachments_ContextMenuClosing(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            try
            {
                contextMenuActivated = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "listAttachments_ContextMenuClosing");
            }
        }

        private void WebBrowserRenderChanged(int horMax, int vertMax)
        {
            try
            {
                if (horMax > 0)
                {
                    // The thumb length is ViewportSize / (Maximum - Minimum + ViewportSize). With
                    // ActualWidth 400 and horMax 600 the viewport is 1000, so the thumb fills 1000
                    // / 1600 = 62.5% of the track.
                    scrollBarWebBrowserHorizontal.ViewportSize = scrollBarWebBrowserHorizontal.ActualWidth + horMax;
                    scrollBarWebBrowserHorizontal.Maximum = horMax;
                    int smallChange = (int)scrollBarWebBrowserHorizontal.SmallChange;
                    // One arrow click moves at least 20 units once the range is larger than 20.
                    if (smallChange < 20 && horMax > 20)
                        smallChange = 20;
                    scrollBarWebBrowserHorizontal.SmallChange = smallChange;
                    // A page step never exceeds the scrollable range or the visible length. With
                    // horMax 50 and ActualWidth 400, LargeChange is 50.
                    if (horMax < scrollBarWebBrowserHorizontal.ActualWidth)
                        scrollBarWebBrowserHorizontal.LargeChange = horMax;
                    else
                        scrollBarWebBrowserHorizontal.LargeChange =
                            scrollBarWebBrowserHorizontal.ActualWidth;
                    scrollBarWebBrowserHorizontal.Visibility = System.Windows.Visibility.Visible;
                    // An Auto row gives the bar room; the Height 0 below hides the row again.
                    rowWebBrowserScroll.Height = new GridLength(1.0, GridUnitType.Auto);
                }
                else
                {
                    scrollBarWebBrowserHorizontal.Visibility = System.Windows.Visibility.Collapsed;
                    rowWebBrowserScroll.Height = new GridLength(0);
                }
                // Same rules as the horizontal bar, using ActualHeight and the scroll column.
                if (vertMax > 0)
                {
                    scrollBarWebBrowserVertical.Maximum = vertMax;
                    scrollBarWebBrowserVertical.ViewportSize = scrollBarWebBrowserVertical.ActualHeight + vertMax;
                    int smallChange = (int)scrollBarWebBrowserVertical.SmallChange;
                    if (smallChange < 20 && vertMax > 20)
                        smallChange = 20;
                    scrollBarWebBrowserVertical.SmallChange = smallChange;
                    if (vertMax < scrollBarWebBrowserVertical.ActualHeight)
                        scrollBarWebBrowserVertical.LargeChange = vertMax;
                    else
                        scrollBarWebBrowserVertical.LargeChange = scrollBarWebBrowserVertical.ActualHeight;
                    scrollBarWebBrowserVertical.Visibility = System.Windows.Visibility.Visible;
                    columnWebBrowserScroll.Width = new GridLength(1.0, GridUnitType.Auto);
                }
                else
                {
                    scrollBarWebBrowserVertical.Visibility = System.Windows.Visibility.Collapsed;
                    columnWebBrowserScroll.Width = new GridLength(0);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "WebBrowserScrollChanged");
            }
        }

        private void scrollBarWebBrowserHorizontal_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                webBrowserOverlayWF.HorizontalScrollTo((int) e.NewValue);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "scrollBarWebBrowserHorizontal_ValueChanged");
            }
        }

        private void scrollBarWebBrowserVertical_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                webBrowserOverlayWF.VerticalScrollTo((int) e.NewValue);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "scrollBarWebBrowserVertical_ValueChanged");
            }
        }

    }

    /// <summary>
    /// Single worker thread that fetches preview data from Outlook in the background. Requests are
    /// handed over under locker.
    /// </summary>
    public class GetDataFromOutlookQueue : IDisposable
    {
        private static GetDataFromOutlookQueue Instance;
        public static GetDataFromOutlookQueue instance
        {
            get
            {
                if (Instance == null)
                {
                    Instance = new GetDataFromOutlookQueue();
                }
                return Instance;
            }
        }
        private object locker = new object();
        private List<object> queueGetData = new List<object>();
        Thread worker;
        public Boolean callCallback = true;

        public int Count
        {
            get
            {
                return queueGetData.Count;
            }
        }

        private GetDataFromOutlookQueue()
        {
            try
            {
                // Instance is assigned before the worker starts.
                Instance = this;
                worker = new Thread(Consume);
                // A Thread is a foreground thread by default, so this worker keeps the process
                // running until Dispose stops it.
                worker.Start();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GetDataFromOutlookQueue");
            }
        }


        public void Dispose()
        {
            try
            {
                // Null is the stop signal; Join then waits for the item in progress to finish.
                Enqueue(null);
                worker.Join();
                worker = null;
                // Once the list is null, Enqueue ignores further tasks.
                queueGetData = null;
                Instance = null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Dispose");
            }
        }

        public void Enqueue(object task)
        {
            try
            {
                lock (locker)
                {
                    if (queueGetData != null)
                    {
                        queueGetData.Add(task);
                        // Wakes the worker waiting in Consume.
                        Monitor.PulseAll(locker);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "EnqueSaveTask");
            }
        }

        private void ProcessQueryItem(object saveItem)
        {
            try
            {
                GetMailPreviewData data = (GetMailPreviewData) saveItem;
                // The body and the Redemption attachments are written back into the request
                // object; attachment rows are added to its temporary list.
                OutlookHelper.GetMailPreviewData(data.mailData,
                    out data.mailBody,
                    out data.selectedRedemptionAttachments,
                    data.tempListAttachments);
                data.mailData.body = null;
                if (data.callback != null)
                {
                    // The callback runs on this worker thread, not the UI thread.
                    data.callback(data);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ProcessQueryItem");
            }
        }

        private void Consume()
        {
            while (true)
            {
                object item;
                lock (locker)
                {
                    while (queueGetData.Count == 0) Monitor.Wait(locker);
                    // Only the newest entry is taken and the rest are discarded, so a burst of
                    // requests produces one fetch for the last one. A null entry stops the worker
                    // only if it is the newest when the lock is taken.
                    item = queueGetData[queueGetData.Count - 1];
                    queueGetData.Clear();
                }
                switch (item)
                {
                    // Dispose enqueues null to end this loop and let Join return.
                    case null:
                        return;
                }
                try
                {
                    ProcessQueryItem(item);
                }
                catch (Exception ex)
                {
                    Log.WriteError(@"SaveQueueService.Consume :: " + ex, true);
                }
            }
        }
    }

    /// <summary>
    /// Carries one preview request to the worker and its results back to the callback.
    /// </summary>
    public class GetMailPreviewData
    {
        public MailData mailData;
        public String mailBody;
        public Redemption.Attachments selectedRedemptionAttachments;
        public List<FileListVisualItem> tempListAttachments;
        public SingleParamCallback callback;

        public GetMailPreviewData(MailData _mailData, List<FileListVisualItem> _tempListAttachment, SingleParamCallback _callback)
        {
            try
            {
                mailData = _mailData;
                tempListAttachments = _tempListAttachment;
                callback = _callback;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "GetMailPreviewData");
            }
        }
    }
}
