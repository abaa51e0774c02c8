using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DataProviders;
using DataProviders.Interfaces;
using DataProviders.Models;
using DataProviders.Models.Task;
using DataViewModels.EventArguments;
using DataViewModels.Interfaces;
using DataViewModels.Interfaces.TimeTableInerfaces;
using DataViewModels.TimeTableViewModels.TimeTableFilters;
using VtExtensions;

namespace DataViewModels.TimeTableViewModels
{

    /// <summary>
    /// Builds one category row per loaded task category, with date columns fixed at construction.
    /// Small changes update rows in place; structural changes rebuild them on a background worker.
    /// </summary>
    public class TimeTableViewModel : ITimeTableViewModel, INotifyPropertyChanged, IDisposable
    {
        #region Fields

        private readonly NLog.Logger _logger = NLog.LogManager.GetLogger("DataViewModels.TimeTableViewModels.TimeTableViewModel");

        private IList<ICategoryViewModel> _categorys;

        private bool _timeTableIsEnabl = true;

        private IAreasManager _areasManager;

        private List<TaskCategoryModel> _taskCategorys;

        private IList<TimeTableColum> _columns;

        private TimeTableControlSettingsData _settings;

        private FiltersViewModel _filters;

        private bool _tooltipIsEnable;

        #region ProgressCache

        private int _criticalAreasCount;
        private int _highAreasCount;
        private int _mediumAreasCount;
        private int _lowAreasCount;
        private int _complitedSubtasksCount;

        #endregion

        private DateTime _createdDate;

        private BackgroundWorker _updateBackgroundWorker;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Public Prop

        public IList<ICategoryViewModel> Categoryes
        {
            // Created lazily so iteration and Count never see null.
            get { return _categorys ?? (_categorys = new List<ICategoryViewModel>()); }
            set
            {
                _categorys = value;
                OnPropertyChanged("Categoryes");
            }
        }

        public IList<TimeTableColum> Columns
        {
            get { return _columns; }
        }

        public FiltersViewModel Filters
        {
            get { return _filters; }
            set
            {
                _filters = value;
                OnPropertyChanged("Filters");
            }
        }

        public bool TimeTableIsEnable
        {
            get { return _timeTableIsEnabl; }
            set
            {
                _timeTableIsEnabl = value;
                OnPropertyChanged("TimeTableIsEnable");
            }
        }

        public bool TooltipIsEnable
        {
            get { return _tooltipIsEnable; }
            set
            {
                _tooltipIsEnable = value;
                // Pushed down before notifying, so category rows and filters already match when
                // bindings react.
                SetTooltipIsEnable(_tooltipIsEnable);
                OnPropertyChanged("TooltipIsEnable");
            }
        }

        #endregion

        #region Ctor

        public TimeTableViewModel(IAreasManager tasksManager,
            TimeTableControlSettingsData settings,
            DateTime? timeTableDate = null,
            ITaskCategoriesDataProvider categoriesDataProvider = null,
            bool tooltipIsEnable = true)
        {
            _areasManager = tasksManager;
            _areasManager.AreasChangedEvent += AreasManagerOnAreasChangedEvent;

            ITaskCategoriesDataProvider taskCategoryDataProvider = categoriesDataProvider ?? new TaskCategoriesDataProvider();

            _taskCategorys = taskCategoryDataProvider.LoadAll().ToList() ?? new List<TaskCategoryModel>();
            // Columns are computed once from this date and are not recomputed as time passes.
            _createdDate = timeTableDate == null ? DateTime.Now : timeTableDate.Value;
            _columns = CreateColums(_createdDate);
            _settings = settings;

            _updateBackgroundWorker = new BackgroundWorker();
            _updateBackgroundWorker.WorkerSupportsCancellation = false;
            _updateBackgroundWorker.WorkerReportsProgress = false;

            _updateBackgroundWorker.DoWork += UpdateBackgroundWorker_DoWork;
            _updateBackgroundWorker.RunWorkerCompleted += UpdateBackgroundWorker_RunWorkerCompleted;

            _filters = new FiltersViewModel(_settings);
            // With rows present, a filter change only calls Update on each existing row; rows are
            // rebuilt only when there are none.
            _filters.ActiveFiltersChangeEvent += (sender, args) => UpdateAsync();
            _tooltipIsEnable = tooltipIsEnable;

            UpdateAsync();
        }

        #endregion

        #region Private Methods

        private void SetTooltipIsEnable(bool isEnable)
        {
            foreach (ICategoryViewModel category in Categoryes)
            {
                category.TooltipIsEnable = isEnable;
            }

            if (Filters != null)
            {
                Filters.TooltipIsEnable = isEnable;
            }
        }

        #region Update

        #region AsyncUpdate

        private void UpdateBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            IList<ICategoryViewModel> categoryes = CreateCategoryes();
            System.Threading.Thread.Sleep(200);
            e.Result = categoryes;
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, so Categoryes is set there.
        /// On error or a null result the table stays disabled.
        /// </summary>
        private void UpdateBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                _logger.Error(e.Error);
                return;
            }

            var result = e.Result as IList<ICategoryViewModel>;
            if (result == null)
            {
                return;
            }

            Categoryes = result;

            // Rows were built with the tooltip flag read at build time; reapplied in case it
            // changed meanwhile.
            SetTooltipIsEnable(TooltipIsEnable);

            TimeTableIsEnable = true;
        }

        private void UpdateAsync()
        {
            // Cached so TimeTableNeedFullUpdate can tell whether the priority or completion counts
            // moved since this update.
            _criticalAreasCount = _areasManager.CriticalPriorityAreasCount;
            _highAreasCount = _areasManager.HighPriorityAreasCount;
            _mediumAreasCount = _areasManager.MediumPriorityAreasCount;
            _lowAreasCount = _areasManager.LowPriorityAreasCount;
            _complitedSubtasksCount = _areasManager.ComplitedSubtasksCount;

            // Existing rows refresh in place. A background build starts only when there are no
            // rows.
            if (Categoryes.Count > 0)
            {
                foreach (var categorieViewModel in Categoryes)
                {
                    categorieViewModel.Update();
                }
            }
            else
            {
                DisposeCategories();
                // If a build is already running, this request is dropped and the running build's
                // result is used.
                if (!_updateBackgroundWorker.IsBusy)
                {
                    TimeTableIsEnable = false;
                    _updateBackgroundWorker.RunWorkerAsync();
                }
            }
        }

        #endregion

        #endregion

        #region Base

        /// <summary>
        /// Columns in order: overdue up to the end of yesterday, today, tomorrow, this week, next
        /// week, and later from the start of the week 14 days on.
        /// </summary>
        private List<TimeTableColum> CreateColums(DateTime createDt)
        {
            var columns = new List<TimeTableColum>();

            columns.Add(new TimeTableColum("Overdue", DateTime.MinValue, createDt.AddDays(-1).EndDay()));
            var todayColumn = new TimeTableColum("Today", createDt.BeginDay(), createDt.EndDay());
            columns.Add(todayColumn);

            var tomorrowColumn = new TimeTableColum("Tomorrow", createDt.AddDays(1).BeginDay(), createDt.AddDays(1).EndDay());
            columns.Add(tomorrowColumn);

            // On Saturday and Sunday there is no "This week" column.
            if (createDt.DayOfWeek != DayOfWeek.Saturday && createDt.DayOfWeek != DayOfWeek.Sunday)
            {
                columns.Add(new TimeTableColum("This week", createDt.AddDays(2).BeginDay(), createDt.EndWeek()));
            }

            TimeTableColum nextWeekColumn = null;
            string nextWeekHeader = "Next week";
            // On Sunday the next-week column starts the day after tomorrow, so it does not overlap
            // the Tomorrow column.
            if (createDt.DayOfWeek == DayOfWeek.Sunday)
            {
                nextWeekColumn = new TimeTableColum(nextWeekHeader, createDt.AddDays(2).BeginDay(), createDt.AddDays(7).EndWeek());
            }
            else
            {
                nextWeekColumn = new TimeTableColum(nextWeekHeader, createDt.AddDays(7).BeginWeek(), createDt.AddDays(7).EndWeek());
            }

            columns.Add(nextWeekColumn);

            var laterColumn = new TimeTableColum("Later", createDt.AddDays(14).BeginWeek(), DateTime.MaxValue);
            columns.Add(laterColumn);

            return columns;
        }

        /// <summary>
        /// A rebuild runs when rows no longer match the data. Otherwise only items whose task Guid
        /// is among the changed areas are updated.
        /// </summary>
        private void AreasManagerOnAreasChangedEvent(object sender, AreasChangedEventArg e)
        {
            if (TimeTableNeedFullUpdate())
            {
                UpdateAsync();
                return;
            }

            foreach (ICategoryViewModel category in Categoryes)
            {
                // Items without a task are skipped because matching is by Task.Guid.
                var categoryItems = category.CategoryItems.Where(t => t.Task != null);

                var needUpdate = categoryItems.Where(categoryItem => e.ChangedAreas.Any(t => t.Guid == categoryItem.Task.Guid)).ToList();

                foreach (var item in needUpdate)
                {
                    item.Update();
                }
            }
        }

        /// <summary>
        /// True when a filtered subtask has no category row, its parent task is not shown in that
        /// row, or the cached counts changed.
        /// </summary>
        private bool TimeTableNeedFullUpdate()
        {
            var filteredSubtask = _areasManager.GetSubtasks().Filtering(Filters.GetActiveFilters()).ToList();

            foreach (var subtask in filteredSubtask)
            {
                ICategoryViewModel category = Categoryes.FirstOrDefault(t => t.Id == subtask.CategoryId);
                if (category == null)
                {
                    return true;
                }

                if (!category.CategoryItems.Any(t => t.Task != null && t.Task.Guid == subtask.ParentTask.Guid))
                {
                    return true;
                }
            }

            // Any change in a priority count forces a rebuild. A change in the completed-subtasks
            // count does so only when no progress filter is active.
            if (_criticalAreasCount != _areasManager.CriticalPriorityAreasCount ||
                _highAreasCount != _areasManager.HighPriorityAreasCount ||
                _mediumAreasCount != _areasManager.MediumPriorityAreasCount ||
                _lowAreasCount != _areasManager.LowPriorityAreasCount ||
                _complitedSubtasksCount != _areasManager.ComplitedSubtasksCount &&
                Filters.GetActiveFilters().Select(t => t.Filter).ToList().ContainProgressFilter() == false)
            {
                return true;
            }

            return false;
        }

        private IList<ICategoryViewModel> CreateCategoryes()
        {
            IList<ICategoryViewModel> categoryes = new List<ICategoryViewModel>();
            foreach (TaskCategoryModel model in _taskCategorys)
            {
                var category = new CategoryViewModel(model, _settings, Columns, _areasManager, Filters, TooltipIsEnable);
                categoryes.Add(category);
            }

            return categoryes;
        }

        #endregion

        #endregion

        public void Dispose()
        {
            _areasManager.AreasChangedEvent -= AreasManagerOnAreasChangedEvent;
            DisposeCategories();
        }

        /// <summary>
        /// Besides disposing the rows, clears each area's time table visual list so areas keep no
        /// entries for disposed rows.
        /// </summary>
        private void DisposeCategories()
        {
            foreach (var categoryViewModel in Categoryes)
            {
                categoryViewModel.Dispose();
            }

            foreach (var area in _areasManager.Areas)
            {
                area.ClearTimeTableVisualList();
            }
        }
    }
}
