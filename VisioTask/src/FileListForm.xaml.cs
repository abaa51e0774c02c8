using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataViewModels.Dictionarys;

namespace VisioTask
{
    /// <summary>
    /// The files and links of one task. Rows are the task's own FileLinkDataList, so adding, moving,
    /// dropping and recycling elsewhere show here at once. Dragging rows out offers them as
    /// "fileFormat" with the task as source, as a drag from the task card does.
    /// </summary>
    public partial class FileListForm : Window
    {
        public AreaCtrl areaCtrl;
        /// <summary>
        /// This is where the last left press on the grid happened, relative to the window root.
        /// MouseMove measures the drag distance from it.
        /// </summary>
        private Point startPoint;

        public FileListForm(AreaCtrl _areaCtrl)
        {
            try
            {
                InitializeComponent();
                areaCtrl = _areaCtrl;
                textTitle.Text = areaCtrl.areaInfo.task;
                dataGridFileList.ItemsSource = areaCtrl.areaInfo.fileLinkDataList;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "FileListForm", true);
            }
        }

        private List<FileLinkData> SelectedLinks()
        {
            // OfType drops selected items that are not FileLinkData. ToList copies the selection,
            // so callers can remove rows from the task's list while they iterate.
            return dataGridFileList.SelectedItems.OfType<FileLinkData>().ToList();
        }

        private void FileListWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // AreaCtrl.ShowFileList looks for this form among the opened forms.
                MainWindow.mainWnd.AddOpenedForm(this);
                SetApplicationToolTipsEnabled();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "FileListWindow_Loaded", true);
            }
        }

        private void FileListWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // This is the counterpart of AddOpenedForm in the Loaded handler.
                MainWindow.mainWnd.RemoveOpenedForm(this);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "FileListWindow_Closing", true);
            }
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void FileListWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void FileListWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is down, which is always the case in this
            // handler.
            DragMove();
        }

        #region buttons
        private void buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            FileManager.instance.AddFile(areaCtrl);
        }

        private void buttonMove_Click(object sender, RoutedEventArgs e)
        {
            FileManager.instance.MoveFile(areaCtrl);
        }

        private void buttonOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FileLinkData fld = dataGridFileList.SelectedItem as FileLinkData;
                // Without a record there is no path to show in Explorer.
                if (fld == null || fld.fileInfo == null)
                {
                    return;
                }
                // Explorer opens the file's folder with the file selected.
                Process.Start("explorer.exe", "/select,\"" + fld.fileInfo.fileName + "\"");
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "buttonOpenFolder_Click", true);
            }
        }

        private void buttonSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // isBroken is false only when fileInfo is set, so the Select never reads a null
                // fileInfo. Files missing from disk are left out without a message.
                List<string> files = SelectedLinks().Where(t => !t.isBroken).Select(t => t.fileInfo.fileName).ToList();
                // If none of the selected files exists, no mail is created.
                if (files.Count == 0)
                {
                    return;
                }
                // A new mail of the task, as OutlookHelper.NewMailClick opens it, with the files attached.
                Microsoft.Office.Interop.Outlook.MailItem newMail = (Microsoft.Office.Interop.Outlook.MailItem)OutlookHelper.outlookApplication.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
                foreach (string file in files)
                {
                    newMail.Attachments.Add(file);
                }
                OutlookHelper.AddHeaderFieldToOutlookItem(newMail, "x-pdm-origin-area-id", areaCtrl.areaInfo.areaGuid);
                // Display opens the mail for the user to edit. It is not sent here.
                newMail.Display();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "buttonSend_Click", true);
            }
        }

        /// <summary>
        /// The links go to the recycle bin; the files stay where they are.
        /// </summary>
        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<FileLinkData> links = SelectedLinks();
                if (links.Count == 0)
                {
                    return;
                }
                // The links are recycled first and then taken off the task's list.
                // SynchronizeDataAndControl runs once, after all the removals.
                Publisher.publisher.RecycleDataItems(links.Cast<object>().ToList(), true);
                foreach (FileLinkData fld in links)
                {
                    areaCtrl.areaInfo.fileLinkDataList.Remove(fld);
                }
                areaCtrl.SynchronizeDataAndControl();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "buttonDelete_Click", true);
            }
        }
        #endregion

        #region grid
        private void dataGridFileList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                FileLinkData fld = dataGridFileList.SelectedItem as FileLinkData;
                // SelectedItem is null when no row is selected.
                if (fld == null)
                {
                    return;
                }
                // True means the missing file was found again under a new path; it is opened then.
                if (FileViewer.OpenFile(fld.fileInfo))
                {
                    FileViewer.OpenFile(fld.fileInfo);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "dataGridFileList_MouseDoubleClick", true);
            }
        }

        private void dataGridFileList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Marking the key handled stops the grid from acting on Delete itself, so rows are
                // only removed through buttonDelete_Click.
                e.Handled = true;
                buttonDelete_Click(sender, e);
            }
        }

        private void dataGridFileList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Recorded in the preview phase, so the press point is known before the grid handles
            // the click.
            startPoint = e.GetPosition(null);
        }

        private void dataGridFileList_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Without this check, pulling a scrollbar thumb would start a drag and drop.
                if (e.LeftButton != MouseButtonState.Pressed || e.OriginalSource is System.Windows.Controls.Primitives.ScrollBar)
                {
                    return;
                }
                Vector diff = startPoint - e.GetPosition(null);
                // A move within the system minimum on both axes counts as a click. For example,
                // with both minimums at 4, a move of (3, -2) is ignored and a move of (5, 0)
                // starts a drag.
                if (Math.Abs(diff.X) <= SystemParameters.MinimumHorizontalDragDistance
                    && Math.Abs(diff.Y) <= SystemParameters.MinimumVerticalDragDistance)
                {
                    return;
                }
                List<FileLinkData> links = SelectedLinks();
                if (links.Count == 0)
                {
                    return;
                }
                // The task is the source: after a move the target hands the accepted links back
                // to AreaCtrl.OnEndDragDataItem, which takes them off this list.
                DragDropObject dragSource = new DragDropObject();
                dragSource.source = areaCtrl;
                dragSource.dragdropList.AddRange(links);
                DataObject dataObject = new DataObject("fileFormat", dragSource);
                if (MainWindow.mainWnd != null)
                {
                    MainWindow.mainWnd.DelayedOpenedFormsToIconState();
                }
                // DoDragDrop blocks until the drop is finished or cancelled, so the forms return
                // to their normal state only after that.
                DragDrop.DoDragDrop(dataGridFileList, dataObject, DragDropEffects.Move | DragDropEffects.Copy);
                if (MainWindow.mainWnd != null)
                {
                    MainWindow.mainWnd.DelayedOpenedFormsToNormalState();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "dataGridFileList_MouseMove", true);
            }
        }
        #endregion

        #region drop
        /// <summary>
        /// Files from Explorer or from another task's list may be dropped here; Ctrl copies.
        /// </summary>
        public void OnDragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("fileFormat") || e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Without Ctrl the drop moves the items, and with Ctrl it copies them.
                e.Effects = (e.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey
                    ? DragDropEffects.Copy
                    : DragDropEffects.Move;
            }
            else
            {
                // Any other data format cannot be dropped here.
                e.Effects = DragDropEffects.None;
            }
            // Handled stops the grid's own drag handling from setting different effects.
            e.Handled = true;
        }

        public void OnDropDataItem(object sender, DragEventArgs e)
        {
            try
            {
                // The same two formats as in OnDragEnter are accepted; any other data is ignored.
                if (e.Data.GetDataPresent("fileFormat") || e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    // The task control does the actual linking or moving, so a drop here behaves
                    // like a drop on the task card.
                    areaCtrl.OnDropDataItem(sender, e);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "OnDropDataItem", true);
            }
        }
        #endregion

        public void SetApplicationToolTipsEnabled()
        {
            try
            {
                bool on = UserSettings.userSettings.applicationTooltipsEnabled;
                // Setting a tooltip to null removes one set earlier, so running this again after
                // the setting changes turns the tooltips off.
                gridTitle.ToolTip = on ? VtMessages.msgTTFileListForm : null;
                buttonAdd.ToolTip = on ? VtMessages.msgTTFileAdd : null;
                buttonMove.ToolTip = on ? VtMessages.msgTTFileMove : null;
                buttonOpenFolder.ToolTip = on ? VtMessages.msgTTFileOpenFolder : null;
                buttonSend.ToolTip = on ? VtMessages.msgTTFileSend : null;
                buttonDelete.ToolTip = on ? VtMessages.msgTTFileDelete : null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SetApplicationToolTipsEnabled", true);
            }
        }
    }
}
