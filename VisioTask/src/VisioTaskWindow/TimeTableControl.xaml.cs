using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataProviders.Models;
using DataViewModels.Interfaces;
using DataViewModels.Interfaces.DragAndDrop;
using DataViewModels.Interfaces.TimeTableInerfaces;
using DataViewModels.TimeTableViewModels;
using NLog;

namespace VisioTask.Controls
{
    /// <summary>
    /// The time table: one expander per task category, in it one block of rows per task, one cell
    /// per date column. It shows DataViewModels' TimeTableViewModel. A subtask is moved by dragging its cell
    /// onto another cell: the target cell takes it (IDropable.Drop) and the source cell lets it go
    /// (IDragable.Remove).
    /// </summary>
    public partial class TimeTableControl : UserControl, IDisposable
    {
        private readonly Logger _logger = LogManager.GetLogger(typeof(TimeTableControl).FullName);

        private TimeTableViewModel _viewModel;
        private Point _dragStartPoint;

        public TimeTableControl()
        {
            InitializeComponent();
        }

        public void SetTasksManager(IAreasManager tasksManager, TimeTableControlSettingsData settings)
        {
            Dispose();
            _viewModel = new TimeTableViewModel(tasksManager, settings, null, null, UserSettings.userSettings.applicationTooltipsEnabled);
            DataContext = _viewModel;
        }

        public void Dispose()
        {
            if (_viewModel == null)
            {
                return;
            }
            DataContext = null;
            _viewModel.Dispose();
            _viewModel = null;
        }

        /// <summary>
        /// Each task row hosts the task's card, as the desk does, so that a double click edits the
        /// task and mails and files dropped on it reach AreaCtrl.OnDropDataItem. The card stands in
        /// the task's TimeTableAreaVisual while the row is shown. The row's own name scope takes
        /// the name the card registers.
        /// </summary>
        private void TaskCard_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var row = (Grid)sender;
                var item = row.DataContext as ICategoryItemViewModel;
                var areaCtrl = item != null ? item.Task as AreaCtrl : null;
                if (areaCtrl == null || row.Tag != null)
                {
                    return;
                }
                NameScope.SetNameScope(row, new NameScope());
                var visual = new AreaVisual(areaCtrl, row)
                {
                    areaContainer = { Height = 62, VerticalAlignment = VerticalAlignment.Top }
                };
                visual.areaContainer.Visibility = Visibility.Visible;
                row.Tag = visual;
                areaCtrl.TimeTableAreaVisual.Add(visual);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void TaskCard_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var row = (Grid)sender;
                var visual = row.Tag as AreaVisual;
                if (visual == null)
                {
                    return;
                }
                row.Tag = null;
                visual.DisposeControl();
                visual.areaCtrl.RemoveTimeTableViauslList(visual);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void Cell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStartPoint = e.GetPosition(null);
            try
            {
                // A double click on a subtask opens its task with the subtask selected.
                var cell = ((FrameworkElement)sender).DataContext as TimeTableCellViewModel;
                if (e.ClickCount == 2 && cell != null && cell.Subtask != null)
                {
                    e.Handled = true;
                    cell.Subtask.OpenEditWindow();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void Cell_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    return;
                }
                Vector diff = _dragStartPoint - e.GetPosition(null);
                if (Math.Abs(diff.X) <= SystemParameters.MinimumHorizontalDragDistance
                    && Math.Abs(diff.Y) <= SystemParameters.MinimumVerticalDragDistance)
                {
                    return;
                }
                IDragable source = ((FrameworkElement)sender).DataContext as IDragable;
                var cell = source as TimeTableCellViewModel;
                if (source == null || !source.CanDrag || cell == null)
                {
                    return;
                }
                ISubtaskViewModel subtask = cell.Subtask;
                DataObject data = new DataObject(source.DataType.FullName, subtask);
                if (DragDrop.DoDragDrop((DependencyObject)sender, data, DragDropEffects.Move) == DragDropEffects.Move)
                {
                    source.Remove(subtask);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void Cell_DragOver(object sender, DragEventArgs e)
        {
            IDropable target = ((FrameworkElement)sender).DataContext as IDropable;
            e.Effects = target != null && target.CanDrop(e.Data.GetData(target.DataType.FullName))
                ? DragDropEffects.Move
                : DragDropEffects.None;
            e.Handled = true;
        }

        private void Cell_Drop(object sender, DragEventArgs e)
        {
            try
            {
                IDropable target = ((FrameworkElement)sender).DataContext as IDropable;
                if (target == null)
                {
                    return;
                }
                object data = e.Data.GetData(target.DataType.FullName);
                if (target.CanDrop(data))
                {
                    target.Drop(data);
                    e.Effects = DragDropEffects.Move;
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
    }
}
