using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using DataProviders.Enums;
using DataViewModels.Dictionarys;

namespace VisioTask
{
    /// <summary>
    /// Searches tasks, subtasks, mails and files by text. Each kind is one SearchObject queued with
    /// DBQueryQueue.EnqueueSearchTask; a worker thread waits for all of them and hands the hits to
    /// the window's dispatcher. Double click opens the found item.
    /// </summary>
    public partial class SearchForm : Window
    {
        /// <summary>
        /// The kinds DBQueryQueue passes on to a coder's Search, in the order they are listed.
        /// </summary>
        private static readonly ObjectType[] searchTypes = { ObjectType.area, ObjectType.subtask, ObjectType.mail, ObjectType.fileInfo };

        /// <summary>
        /// Number of the latest search; the results of an older one are dropped.
        /// </summary>
        private int searchNumber = 0;

        public SearchForm()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SearchForm", true);
            }
        }

        /// <summary>
        /// One row of the results: what was found and how it is shown.
        /// </summary>
        public class SearchResultItem
        {
            public string kind { get; set; }
            public string text { get; set; }
            public SearchResultObject result;
            public AreaCtrl areaCtrl;
            public FileInfoData fileInfo;
        }

        private void SearchWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow.mainWnd.AddOpenedForm(this);
                SetApplicationToolTipsEnabled();
                textSearch.Focus();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SearchWindow_Loaded", true);
            }
        }

        private void SearchWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                MainWindow.mainWnd.RemoveOpenedForm(this);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SearchWindow_Closing", true);
            }
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SearchWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void SearchWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void buttonSearch_Click(object sender, RoutedEventArgs e)
        {
            StartSearch();
        }

        private void textSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                StartSearch();
            }
        }

        private void StartSearch()
        {
            try
            {
                // The text is read here on the window's thread, because the worker thread must not
                // touch controls.
                string text = textSearch.Text;
                // The number is raised before the thread starts and is captured by value. If Enter
                // is pressed twice, searches 1 and 2 both run, and only search 2 shows its
                // results, whichever finishes last.
                int number = ++searchNumber;
                Thread searchThread = new Thread(() => RunSearch(text, number));
                // As a background thread, an unfinished search does not keep the process alive
                // after the window and application close.
                searchThread.IsBackground = true;
                searchThread.Start();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "StartSearch", true);
            }
        }

        /// <summary>
        /// Runs on its own thread, so the window stays alive while the DB queue works.
        /// </summary>
        private void RunSearch(string text, int number)
        {
            try
            {
                List<SearchObject> searches = new List<SearchObject>();
                foreach (ObjectType objectType in searchTypes)
                {
                    SearchObject so = new SearchObject();
                    so.searchString = text;
                    so.objectType = objectType;
                    // This starts unsignaled. WaitOne below has no timeout, so this thread waits
                    // as long as the queue takes to set it.
                    so.endEvent = new ManualResetEvent(false);
                    searches.Add(so);
                    // All four kinds are queued before any wait, so none of them waits for this
                    // thread.
                    DBQueryQueue.instance.EnqueueSearchTask(so);
                }
                // Waiting in list order costs nothing extra: the loop ends when the slowest search
                // ends.
                foreach (SearchObject so in searches)
                {
                    so.endEvent.WaitOne();
                }
                // Hits come out in searchTypes order: tasks, subtasks, mails, then files.
                List<SearchResultObject> results = searches.SelectMany(t => t.searchResults).ToList();
                SimpleDelegate d = delegate()
                {
                    ShowResults(results, number);
                };
                // BeginInvoke does not wait, so this thread ends right after handing over the
                // results.
                Dispatcher.BeginInvoke(d);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "RunSearch", true);
            }
        }

        /// <summary>
        /// Runs on the window's thread. A hit whose object is not loaded any more is left out.
        /// </summary>
        private void ShowResults(List<SearchResultObject> results, int number)
        {
            try
            {
                // This runs on the window's thread, the same one StartSearch raises searchNumber
                // on, so the comparison cannot race with a new search.
                if (number != searchNumber)
                {
                    return;
                }
                List<SearchResultItem> items = new List<SearchResultItem>();
                foreach (SearchResultObject sro in results)
                {
                    SearchResultItem item = NewResultItem(sro);
                    if (item != null)
                    {
                        items.Add(item);
                    }
                }
                dataGridResults.ItemsSource = items;
                // The count is taken after hits for unloaded objects are dropped, so it can be
                // smaller than what the queue returned. With 3 rows, the text is msgSearchTotal1,
                // then 3, then msgSearchTotal2.
                textTotal.Text = VtMessages.msgSearchTotal1 + items.Count + VtMessages.msgSearchTotal2;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ShowResults", true);
            }
        }

        /// <summary>
        /// Returns null for an unknown kind or for an object that cannot be found any more.
        /// ShowResults skips those.
        /// </summary>
        private SearchResultItem NewResultItem(SearchResultObject sro)
        {
            SearchResultItem item = new SearchResultItem();
            item.result = sro;
            if (sro.objectType == ObjectType.area)
            {
                item.areaCtrl = AreasManager.instance.GetAreaCtrlByContentId(sro.objectGuid, ObjectType.area);
                if (item.areaCtrl == null)
                {
                    return null;
                }
                item.kind = "Task";
                item.text = item.areaCtrl.areaInfo.task;
            }
            else if (sro.objectType == ObjectType.subtask)
            {
                item.areaCtrl = AreasManager.instance.GetAreaCtrlByContentId(sro.objectGuid, ObjectType.subtask);
                if (item.areaCtrl == null)
                {
                    return null;
                }
                // The subtask is looked up in its own area's list. If it is not there, the row is
                // still shown, with empty text.
                SubTaskData subtask = item.areaCtrl.areaInfo.subtaskList.FirstOrDefault(t => t != null && t.subtaskGuid == sro.objectGuid);
                item.kind = "Subtask";
                item.text = subtask == null ? "" : subtask.taskText;
            }
            else if (sro.objectType == ObjectType.mail)
            {
                MailData md = MailManager.mailManager.FindMailDataById(sro.objectGuid);
                if (md == null)
                {
                    return null;
                }
                item.kind = "Email";
                item.text = md.subject;
            }
            else if (sro.objectType == ObjectType.fileInfo)
            {
                item.fileInfo = FileManager.instance.FindFileInfoById(sro.objectGuid);
                if (item.fileInfo == null)
                {
                    return null;
                }
                item.kind = "File";
                item.text = item.fileInfo.onlyFileName;
            }
            else
            {
                return null;
            }
            return item;
        }

        private void dataGridResults_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // This is null when nothing is selected, for example after a double click on the
                // header.
                SearchResultItem item = dataGridResults.SelectedItem as SearchResultItem;
                if (item == null)
                {
                    return;
                }
                if (item.result.objectType == ObjectType.area)
                {
                    AreasManager.instance.EditArea(item.areaCtrl, "");
                }
                else if (item.result.objectType == ObjectType.subtask)
                {
                    // The area's edit window is opened at the found subtask.
                    item.areaCtrl.OpenEditWindow(item.result.objectGuid);
                }
                else if (item.result.objectType == ObjectType.mail)
                {
                    // The mail is opened by its guid, not through the MailData found when the row
                    // was built.
                    MailViewer.OpenMail(item.result.objectGuid, null, true);
                }
                else if (item.result.objectType == ObjectType.fileInfo)
                {
                    // True means the missing file was found again under a new path; it is opened then.
                    if (FileViewer.OpenFile(item.fileInfo))
                    {
                        FileViewer.OpenFile(item.fileInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "dataGridResults_MouseDoubleClick", true);
            }
        }

        public void SetApplicationToolTipsEnabled()
        {
            try
            {
                bool on = UserSettings.userSettings.applicationTooltipsEnabled;
                // Null removes the tooltip, so calling this again after the setting is turned off
                // clears it.
                gridTitle.ToolTip = on ? VtMessages.msgTTSearchForm : null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SetApplicationToolTipsEnabled", true);
            }
        }
    }
}
