using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DataProviders.Enums;
using DataViewModels.Dictionarys;
using VtExtensions;

namespace VisioTask
{
    /// <summary>
    /// Called by AreaForm with the area it edited, once when it is saved and once when it is
    /// cancelled (AreaCtrl.OnSaveArea / OnCancelSaveArea).
    /// </summary>
    public delegate void AreaFormCallback(AreaInfoData areaInfoData);

    /// <summary>
    /// Creates or edits one task. Every value, subtasks included, is edited on copies and written
    /// into areaInfo only by Save, so Cancel leaves the task as it was. The form registers itself
    /// as an opened form, so AreaCtrl.InputData finds it again for the same areaInfo.
    /// </summary>
    public partial class AreaForm : Window
    {
        public AreaInfoData areaInfo;
        private Settings settings;
        private AreaFormCallback onSave;
        private AreaFormCallback onCancel;
        private bool saved;

        private AreaFormSettings formSettings = new AreaFormSettings();
        private SortableObservableCollection<SubTaskData> subtasks = new SortableObservableCollection<SubTaskData>();
        private int newSubtaskOrder;
        // Window height while the subtasks are shown; with them hidden the window fits its content.
        private double subtasksHeight;

        public AreaForm(AreaCtrl _areaCtrl, AreaInfoData _areaInfo, Settings _settings, bool _newArea, AreaFormCallback _onSave, AreaFormCallback _onCancel)
        {
            try
            {
                InitializeComponent();
                // Until the subtasks are first hidden, their height is the height the window was
                // designed with.
                subtasksHeight = Height;
                areaInfo = _areaInfo;
                settings = _settings;
                onSave = _onSave;
                onCancel = _onCancel;

                // Blocks until the DB queue has read this task's layout; a task without a stored
                // layout keeps the defaults (width 0 means none was stored).
                formSettings.areaGuid = areaInfo.areaGuid;
                DBQueryQueue.instance.EnqueLoadObject(formSettings);

                FillControls();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreaForm", true);
            }
        }

        #region fill and save
        private void FillControls()
        {
            textTask.Text = areaInfo.task;
            FillStringList(comboAccountable, settings.accountables.list.Where(t => !t.deleted).Select(t => t.accountable));
            comboAccountable.Text = areaInfo.accountable;
            FillStringList(comboObjective, settings.strategics.list.Where(t => !t.deleted).Select(t => t.strategic));
            comboObjective.Text = areaInfo.strategic;

            foreach (TaskExpectation te in areaInfo.expectations)
            {
                AddExpectationControl(te);
            }
            // A task without expectations still shows one empty field to type in.
            if (stackExpectations.Children.Count == 0)
            {
                AddExpectationControl(null);
            }

            datePickerDue.SelectedDate = areaInfo.when;
            // The combo items are assumed to be in enum order, starting at index 0.
            comboImportance.SelectedIndex = (int)areaInfo.importance;
            comboUrgency.SelectedIndex = (int)areaInfo.urgency;
            comboDifficulty.SelectedIndex = (int)areaInfo.difficulty;
            comboRisk.SelectedIndex = (int)areaInfo.riskLate;
            sliderCompleteness.Value = areaInfo.status;

            // The grid edits clones; Save copies them back into the task's own subtasks.
            newSubtaskOrder = areaInfo.newSubtaskOrder;
            foreach (SubTaskData sd in areaInfo.subtaskList)
            {
                subtasks.Add(sd.Clone());
            }
            dataGridSubtasks.ItemsSource = subtasks;
            ShowPriority();
        }

        private static void FillStringList(ComboBox combo, IEnumerable<string> items)
        {
            combo.Items.Clear();
            foreach (string item in items)
            {
                combo.Items.Add(item);
            }
        }

        /// <summary>
        /// Returns the control so the caller can focus it.
        /// </summary>
        private ExpectationsControl AddExpectationControl(TaskExpectation te)
        {
            ExpectationsControl ec = new ExpectationsControl();
            ec.Tag = te;
            ec.expectation = te == null ? "" : te.expectation;
            ec.Margin = new Thickness(0, 0, 0, 2);
            // Right after the task text in the tab order.
            ec.SetTabIndex(1);
            stackExpectations.Children.Add(ec);
            return ec;
        }

        private void SaveControls()
        {
            areaInfo.task = textTask.Text;
            areaInfo.accountable = comboAccountable.Text;
            areaInfo.strategic = comboObjective.Text;
            // The task stores the rows of these names, so a name typed without Enter is added too.
            if (areaInfo.accountable != "") settings.accountables.AddString(areaInfo.accountable);
            if (areaInfo.strategic != "") settings.strategics.AddString(areaInfo.strategic);

            // Emptied expectations are dropped; the others keep their guid.
            areaInfo.expectations.Clear();
            foreach (ExpectationsControl ec in stackExpectations.Children)
            {
                if (ec.expectation == "")
                {
                    continue;
                }
                // Controls added in this form have no Tag, so they get a new TaskExpectation.
                TaskExpectation te = ec.Tag as TaskExpectation ?? new TaskExpectation();
                te.expectation = ec.expectation;
                areaInfo.expectations.Add(te);
            }

            // With no date chosen, the stored due date is kept.
            if (datePickerDue.SelectedDate != null)
            {
                areaInfo.when = datePickerDue.SelectedDate.Value;
            }
            // SelectedIndex is -1 when nothing is chosen; that is stored as the first value of the
            // enum.
            areaInfo.importance = (ImportanceConst)Math.Max(comboImportance.SelectedIndex, 0);
            areaInfo.urgency = (UrgencyConst)Math.Max(comboUrgency.SelectedIndex, 0);
            areaInfo.difficulty = (DifficultyConst)Math.Max(comboDifficulty.SelectedIndex, 0);
            areaInfo.riskLate = (RiskConst)Math.Max(comboRisk.SelectedIndex, 0);
            areaInfo.status = (int)sliderCompleteness.Value;

            SaveSubtasks();
        }

        /// <summary>
        /// Subtasks removed in the grid go to the recycle bin; the others are copied back into the
        /// task's own objects, new ones are added, all in the grid's order.
        /// </summary>
        private void SaveSubtasks()
        {
            // Collected from the old list before it is cleared: subtasks of the task whose guid is
            // no longer in the grid.
            List<object> deleted = new List<object>();
            foreach (SubTaskData sd in areaInfo.subtaskList)
            {
                if (!subtasks.Any(t => t.subtaskGuid == sd.subtaskGuid))
                {
                    deleted.Add(sd);
                }
            }

            List<SubTaskData> result = new List<SubTaskData>();
            foreach (SubTaskData edited in subtasks)
            {
                // Names are made unique among the grid rows before they are written into the task.
                SubTaskData.SetUniqueSubtaskName(edited, subtasks);
                SubTaskData sd = areaInfo.subtaskList.FirstOrDefault(t => t.subtaskGuid == edited.subtaskGuid);
                if (sd == null)
                {
                    // A subtask added in this form has no original, so the grid's object itself
                    // becomes the task's subtask.
                    sd = edited;
                }
                else
                {
                    sd.order = edited.order;
                    sd.eventName = edited.eventName;
                    sd.taskText = edited.taskText;
                    sd.who = edited.who;
                    sd.dueDate = edited.dueDate;
                    sd.ProgressStatus = edited.ProgressStatus;
                    sd.comment = edited.comment;
                }
                // Set on every row, new ones included.
                sd.parentAreaInfo = areaInfo;
                result.Add(sd);
            }

            if (deleted.Count > 0)
            {
                // Only the subtasks removed in the grid go to the recycle bin; kept ones are
                // updated in place.
                Publisher.publisher.RecycleDataItems(deleted, true);
            }
            // Cleared and refilled, so the task keeps the same list object in the grid's order.
            areaInfo.subtaskList.Clear();
            areaInfo.subtaskList.AddRange(result);
            // The counter is stored only on Save, so subtasks added and then cancelled do not use
            // up numbers.
            areaInfo.newSubtaskOrder = newSubtaskOrder;

            // With subtasks the completeness is their average, as AreaCtrl.CalculateProgress does.
            if (result.Count > 0)
            {
                // The slider value written above is replaced. For example, subtasks at 100, 50 and
                // 0 give 50.
                areaInfo.status = (result.Sum(t => t.ProgressStatusInt) / result.Count).RoundOff();
            }
        }
        #endregion

        #region priority
        private void PriorityInput_Changed(object sender, SelectionChangedEventArgs e)
        {
            ShowPriority();
        }

        /// <summary>
        /// Shows the colour of the priority that the current choices give. A not sorted task keeps
        /// its own colour.
        /// </summary>
        private void ShowPriority()
        {
            try
            {
                // The combos can raise SelectionChanged while the XAML is still loading, before
                // borderPriority is set.
                if (borderPriority == null)
                {
                    return;
                }
                PriorityConst priority = areaInfo.priority;
                if (priority != PriorityConst.NotSorted)
                {
                    priority = PriorityCalculator.CalculatePriority(
                        (ImportanceConst)Math.Max(comboImportance.SelectedIndex, 0),
                        (DifficultyConst)Math.Max(comboDifficulty.SelectedIndex, 0),
                        (UrgencyConst)Math.Max(comboUrgency.SelectedIndex, 0),
                        (RiskConst)Math.Max(comboRisk.SelectedIndex, 0));
                }
                // Gray stands for NotSorted and any value not listed below.
                Brush brush = Brushes.LightGray;
                if (priority == PriorityConst.Low) brush = Brushes.LightGreen;
                else if (priority == PriorityConst.Medium) brush = Brushes.Gold;
                else if (priority == PriorityConst.High) brush = Brushes.Orange;
                else if (priority == PriorityConst.Critical) brush = Brushes.Red;
                borderPriority.Background = brush;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ShowPriority", true);
            }
        }
        #endregion

        #region accountable and strategic objective
        private void comboAccountable_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter && comboAccountable.Text != "")
                {
                    string text = comboAccountable.Text;
                    // The list gets the name only when settings did not have it yet, so it is
                    // never listed twice.
                    if (settings.accountables.AddString(text))
                    {
                        comboAccountable.Items.Add(text);
                    }
                    comboAccountable.Text = text;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "comboAccountable_KeyUp", true);
            }
        }

        private void DeleteAccountable_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string text = comboAccountable.Text;
                // The name leaves the list and the box only when settings deleted it.
                if (settings.accountables.DeleteAccountable(text))
                {
                    comboAccountable.Items.Remove(text);
                    comboAccountable.Text = "";
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "DeleteAccountable_Click", true);
            }
        }

        private void comboObjective_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter && comboObjective.Text != "")
                {
                    string text = comboObjective.Text;
                    if (settings.strategics.AddString(text))
                    {
                        comboObjective.Items.Add(text);
                    }
                    comboObjective.Text = text;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "comboObjective_KeyUp", true);
            }
        }

        private void DeleteObjective_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string text = comboObjective.Text;
                if (settings.strategics.DeleteStrategicObjective(text))
                {
                    comboObjective.Items.Remove(text);
                    comboObjective.Text = "";
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "DeleteObjective_Click", true);
            }
        }
        #endregion

        private void buttonAddExpectation_Click(object sender, RoutedEventArgs e)
        {
            AddExpectationControl(null).textExpectations.Focus();
        }

        /// <summary>
        /// With subtasks the completeness is worked out from them on Save; the user is told so
        /// until he asks not to be told again.
        /// </summary>
        private void sliderCompleteness_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The message is shown only for a task with subtasks; the drag itself still goes
                // on.
                if (subtasks.Count > 0 && UserSettings.userSettings.ShowAreaSliderMessageInAreaForm)
                {
                    if (MessageBox.Show("The Completeness of a Task with subtasks is calculated from its subtasks when you save it.\nShow this message next time?",
                        "VisioTask", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        UserSettings.userSettings.ShowAreaSliderMessageInAreaForm = false;
                        UserSettings.userSettings.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "sliderCompleteness_PreviewMouseLeftButtonDown", true);
            }
        }

        #region subtasks
        private void buttonShowHideSubtasks_Click(object sender, RoutedEventArgs e)
        {
            ShowSubtasks(dataGridSubtasks.Visibility != Visibility.Visible);
        }

        private void ShowSubtasks(bool show)
        {
            bool shown = dataGridSubtasks.Visibility == Visibility.Visible;
            // Before the window is laid out ActualHeight is 0, so the height kept from the
            // constructor or from ApplyFormSettings is left as it is.
            if (!show && shown && ActualHeight > 0)
            {
                subtasksHeight = ActualHeight;
            }
            dataGridSubtasks.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            buttonAddSubtask.Visibility = dataGridSubtasks.Visibility;
            buttonDeleteSubtask.Visibility = dataGridSubtasks.Visibility;
            rowSubtasks.Height = show ? new GridLength(1, GridUnitType.Star) : GridLength.Auto;
            // SizeToContent changes only when the visibility does. It is Manual while shown, so
            // the star row gives the grid the window's height, and Height while hidden, so the
            // window shrinks to its content.
            if (show != shown)
            {
                SizeToContent = show ? SizeToContent.Manual : SizeToContent.Height;
            }
            if (show && !shown)
            {
                // Restores the height kept when the subtasks were last hidden.
                Height = subtasksHeight;
            }
        }

        private void buttonAddSubtask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any row still being edited is committed before the collection changes.
                dataGridSubtasks.CommitEdit(DataGridEditingUnit.Row, true);
                // The new subtask's order is the counter after increment; with a counter of 5 it
                // gets "6".
                newSubtaskOrder++;
                SubTaskData sd = new SubTaskData();
                sd.order = newSubtaskOrder.ToString();
                sd.parentAreaInfo = areaInfo;
                sd.IsNew = true;
                SubTaskData.SetUniqueSubtaskName(sd, subtasks);
                subtasks.Add(sd);
                ShowSubtasks(true);
                dataGridSubtasks.SelectedItem = sd;
                dataGridSubtasks.ScrollIntoView(sd);
                // The new row has to be laid out before it can become the current cell and be
                // edited.
                dataGridSubtasks.UpdateLayout();
                dataGridSubtasks.CurrentCell = new DataGridCellInfo(sd, columnTask);
                dataGridSubtasks.Focus();
                dataGridSubtasks.BeginEdit();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "buttonAddSubtask_Click", true);
            }
        }

        private void buttonDeleteSubtask_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SubTaskData sd = dataGridSubtasks.SelectedItem as SubTaskData;
                if (sd == null)
                {
                    return;
                }
                // The row's edit is ended first, since the grid's view does not let an item be
                // removed during an edit.
                dataGridSubtasks.CancelEdit(DataGridEditingUnit.Row);
                subtasks.Remove(sd);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "buttonDeleteSubtask_Click", true);
            }
        }

        private void dataGridSubtasks_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete outside of a cell edit removes the selected subtask.
            if (e.Key == Key.Delete && !(e.OriginalSource is TextBox))
            {
                // Marked handled, so the grid does not also act on the key.
                e.Handled = true;
                buttonDeleteSubtask_Click(sender, e);
            }
        }

        /// <summary>
        /// The binding writes the new name after this event, so the name is made unique afterwards.
        /// </summary>
        private void dataGridSubtasks_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.Column != columnTask || e.EditAction != DataGridEditAction.Commit)
            {
                return;
            }
            SubTaskData sd = e.Row.Item as SubTaskData;
            // Runs at Background priority, after the binding has written the new name. Cancelled
            // edits and other columns are left alone.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (SimpleDelegate)delegate
            {
                if (sd != null)
                {
                    SubTaskData.SetUniqueSubtaskName(sd, subtasks);
                    // Redraws the rows so a name changed here is shown.
                    dataGridSubtasks.Items.Refresh();
                }
            });
        }

        /// <summary>
        /// Sorting reorders the subtask list itself with SortLogic, so the order is kept on Save.
        /// </summary>
        private void dataGridSubtasks_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                e.Handled = true;
                // A column that is unsorted or descending sorts ascending; an ascending one sorts
                // descending.
                ListSortDirection direction = e.Column.SortDirection == ListSortDirection.Ascending
                    ? ListSortDirection.Descending
                    : ListSortDirection.Ascending;
                SortSubtasks(e.Column, direction);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "dataGridSubtasks_Sorting", true);
            }
        }

        private void SortSubtasks(DataGridColumn column, ListSortDirection direction)
        {
            // A pending cell edit is committed so the sort uses its value.
            dataGridSubtasks.CommitEdit(DataGridEditingUnit.Row, true);
            foreach (DataGridColumn c in dataGridSubtasks.Columns)
            {
                c.SortDirection = null;
            }
            // The direction is set only after every column was cleared, so this column keeps its
            // arrow.
            subtasks.Sort(new SortLogic(direction, column));
            column.SortDirection = direction;
        }

        /// <summary>
        /// Shows the subtasks and selects the one with this guid, if the task has it.
        /// </summary>
        public void SelectSubtask(string subtaskGuid)
        {
            try
            {
                SubTaskData sd = subtasks.FirstOrDefault(t => t.subtaskGuid == subtaskGuid);
                if (sd == null)
                {
                    return;
                }
                ShowSubtasks(true);
                dataGridSubtasks.SelectedItem = sd;
                dataGridSubtasks.ScrollIntoView(sd);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SelectSubtask", true);
            }
        }

        private void ShowColumn_Click(object sender, RoutedEventArgs e)
        {
            columnEvent.Visibility = menuItemShowEvent.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            columnDateOpen.Visibility = menuItemShowDateOpen.IsChecked ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region form settings
        private DataGridColumn[] SettingsColumns()
        {
            // The order of AreaFormSettings' widths; sortColumn is an index into this array.
            return new DataGridColumn[] { columnId, columnEvent, columnDateOpen, columnTask, columnWho, columnDueDate, columnStatus, columnComment };
        }

        private void ApplyFormSettings()
        {
            menuItemShowEvent.IsChecked = formSettings.eventVisible;
            menuItemShowDateOpen.IsChecked = formSettings.openDateVisible;
            // ShowColumn_Click uses neither argument, so nulls are enough.
            ShowColumn_Click(null, null);
            if (formSettings.width > 0)
            {
                Width = formSettings.width;
                Height = formSettings.height;
            }
            double height = Height;
            // A subtask selected before Loaded, as SelectSubtask does, keeps the subtasks shown
            // even when the stored layout had them hidden.
            ShowSubtasks(formSettings.subtaskVisible || dataGridSubtasks.SelectedItem != null);
            // Hiding the subtasks stores ActualHeight, which does not show the height set above yet.
            subtasksHeight = height;
            // Width 0 means no layout was stored, so the columns keep their own widths and no sort
            // is applied.
            if (formSettings.width == 0)
            {
                return;
            }
            int[] widths = { formSettings.idColumnWidth, formSettings.eventColumnWidth, formSettings.dateOpenColumnWidth, formSettings.taskColumnWidth,
                             formSettings.whoColumnWidth, formSettings.dueDateColumnWidth, formSettings.statusColumnWidth, formSettings.commentColumnWidth };
            DataGridColumn[] columns = SettingsColumns();
            for (int i = 0; i < columns.Length; i++)
            {
                // A stored width of 0 leaves that column's own width.
                if (widths[i] > 0)
                {
                    columns[i].Width = widths[i];
                }
            }
            // sortDirection: 0 unsorted, 1 ascending, 2 descending.
            if (formSettings.sortDirection > 0 && formSettings.sortColumn >= 0 && formSettings.sortColumn < columns.Length)
            {
                SortSubtasks(columns[formSettings.sortColumn], formSettings.sortDirection == 1 ? ListSortDirection.Ascending : ListSortDirection.Descending);
            }
            // A selection made before Loaded wins over the stored one; a stored guid that no
            // longer matches a subtask leaves nothing selected.
            if (formSettings.selectedSubtaskGuid != "" && dataGridSubtasks.SelectedItem == null)
            {
                dataGridSubtasks.SelectedItem = subtasks.FirstOrDefault(t => t.subtaskGuid == formSettings.selectedSubtaskGuid);
            }
        }

        private void SaveFormSettings()
        {
            formSettings.areaGuid = areaInfo.areaGuid;
            formSettings.width = (int)ActualWidth;
            // With the subtasks hidden, ActualHeight is only the fitted content height, so the
            // height stored is always the one used while the subtasks are shown.
            formSettings.height = (int)(dataGridSubtasks.Visibility == Visibility.Visible ? ActualHeight : subtasksHeight);
            formSettings.eventVisible = columnEvent.Visibility == Visibility.Visible;
            formSettings.openDateVisible = columnDateOpen.Visibility == Visibility.Visible;
            formSettings.subtaskVisible = dataGridSubtasks.Visibility == Visibility.Visible;
            SubTaskData selected = dataGridSubtasks.SelectedItem as SubTaskData;
            formSettings.selectedSubtaskGuid = selected == null ? "" : selected.subtaskGuid;

            DataGridColumn[] columns = SettingsColumns();
            // Defaults to unsorted. SortSubtasks clears every other column first, so at most one
            // column has a direction.
            formSettings.sortColumn = 0;
            formSettings.sortDirection = 0;
            for (int i = 0; i < columns.Length; i++)
            {
                if (columns[i].SortDirection != null)
                {
                    formSettings.sortColumn = i;
                    formSettings.sortDirection = columns[i].SortDirection == ListSortDirection.Ascending ? 1 : 2;
                }
            }
            formSettings.idColumnWidth = (int)columnId.ActualWidth;
            formSettings.eventColumnWidth = (int)columnEvent.ActualWidth;
            formSettings.dateOpenColumnWidth = (int)columnDateOpen.ActualWidth;
            formSettings.taskColumnWidth = (int)columnTask.ActualWidth;
            formSettings.whoColumnWidth = (int)columnWho.ActualWidth;
            formSettings.dueDateColumnWidth = (int)columnDueDate.ActualWidth;
            formSettings.statusColumnWidth = (int)columnStatus.ActualWidth;
            formSettings.commentColumnWidth = (int)columnComment.ActualWidth;
            DBQueryQueue.instance.EnqueueSaveTask(formSettings);
        }
        #endregion

        #region window
        private void AreaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Registered when loaded and removed in AreaWindow_Closing.
                MainWindow.mainWnd.AddOpenedForm(this);
                ApplyFormSettings();
                SetApplicationToolTipsEnabled();
                textTask.Focus();
                textTask.SelectAll();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreaWindow_Loaded", true);
            }
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A cell still being edited is committed so its value is part of the saved
                // subtasks.
                dataGridSubtasks.CommitEdit(DataGridEditingUnit.Row, true);
                SaveControls();
                // Set before onSave and Close, so that AreaWindow_Closing treats this close as a
                // save and neither asks nor calls onCancel.
                saved = true;
                if (onSave != null)
                {
                    onSave(areaInfo);
                }
                Close();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "buttonSave_Click", true);
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void AreaWindow_KeyUp(object sender, KeyEventArgs e)
        {
            // In the subtask grid Escape only cancels the cell edit.
            if (e.Key == Key.Escape && !dataGridSubtasks.IsKeyboardFocusWithin)
            {
                Close();
            }
        }

        private void AreaWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Closing without Save cancels, after the user confirms it if he wants to be asked. The
        /// layout is kept either way.
        /// </summary>
        private void AreaWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (!saved)
                {
                    if (UserSettings.userSettings.showCancelAreaFormMessage
                        && MessageBox.Show("Do you want to close without saving? All changes will be lost.", "VisioTask", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        // Keeps the form open. No cancel callback runs and the layout is not
                        // stored.
                        e.Cancel = true;
                        return;
                    }
                    if (onCancel != null)
                    {
                        onCancel(areaInfo);
                    }
                }
                // Runs after a save and after a confirmed cancel alike.
                SaveFormSettings();
                MainWindow.mainWnd.RemoveOpenedForm(this);
                if (MainWindow.mainWnd != null)
                {
                    MainWindow.mainWnd.Activate();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AreaWindow_Closing", true);
            }
        }

        /// <summary>
        /// Tips of the form's parts, on or off as the user set them.
        /// </summary>
        public void SetApplicationToolTipsEnabled()
        {
            try
            {
                // When tips are off, each one is set to null.
                bool on = UserSettings.userSettings.applicationTooltipsEnabled;
                comboObjective.ToolTip = on ? VtMessages.msgTTAreaComboObjective : null;
                textTask.ToolTip = on ? VtMessages.msgTTAreaTask : null;
                stackExpectations.ToolTip = on ? VtMessages.msgTTAreaExpectations : null;
                comboAccountable.ToolTip = on ? VtMessages.msgTTAreaAccountable : null;
                datePickerDue.ToolTip = on ? VtMessages.msgTTAreaDueTask : null;
                borderPriority.ToolTip = on ? VtMessages.msgTTAreaPriority : null;
                comboImportance.ToolTip = on ? VtMessages.msgTTAreaImportance : null;
                comboUrgency.ToolTip = on ? VtMessages.msgTTAreaUrgency : null;
                comboDifficulty.ToolTip = on ? VtMessages.msgTTAreaDifficulty : null;
                sliderCompleteness.ToolTip = on ? VtMessages.msgTTAreaCompleteness : null;
                comboRisk.ToolTip = on ? VtMessages.msgTTAreaRisk : null;
                buttonSave.ToolTip = on ? VtMessages.msgTTAreaSave : null;
                buttonCancel.ToolTip = on ? VtMessages.msgTTAreaCancel : null;
                buttonShowHideSubtasks.ToolTip = on ? VtMessages.msgTTAreaShowHideSubtasks : null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SetApplicationToolTipsEnabled", true);
            }
        }
        #endregion
    }
}
