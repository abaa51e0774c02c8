using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DataViewModels.Annotations;
using DataViewModels.Interfaces;
using DataViewModels.Interfaces.TimeTableInerfaces;

namespace DataViewModels.TimeTableViewModels
{
    /// <summary>
    /// Builds the grid for one category of one task: one column per date range and as many rows as
    /// the busiest column needs. When no subtask is left, the task is cleared and
    /// CategoryItemIsEmpty fires.
    /// </summary>
    public class CategoryItemViewModel : ICategoryItemViewModel, INotifyPropertyChanged, IDisposable
    {
        private readonly IAreasManager _areasManager;
        private readonly List<IFilter<ISubtaskViewModel>> _filters;
        private readonly int _categoryId;

        /// <summary>
        /// Modyfikujac ta komorke zostana zmodyfikowane wszystkie komorki widoczne w GUI
        /// </summary>
        private IAreaViewModel _task;
        /// <summary>
        /// Lista komorek wszystkich komorek
        /// Ilosc wierszy tabeli dynamicznie zmienia sie w zaleznosci oto ile na jeden dzien
        /// programista wspisze subtaskow w danej kategorii
        /// </summary>
        private IList<CategoryItemRow> _rows;
        /// <summary>
        /// Lista dat kolum widocznych w GUI.
        /// Moga zostac zmienione w zaleznosci jaki zostal wybrany typ zakresu (dzien, tydzien, miesiac, etc.)
        /// </summary>
        private IList<TimeTableColum> _colums;
        private bool _tooltipIsEnable;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public event EventHandler<SubtaskIsDroppedEventArg> SubtaskIsDroppedEvent;
        protected virtual void OnSubtaskIsDroppedEvent(SubtaskIsDroppedEventArg e)
        {
            EventHandler<SubtaskIsDroppedEventArg> handler = SubtaskIsDroppedEvent;
            if (handler != null) handler(this, e);
        }

        public event EventHandler CategoryItemIsEmpty;
        protected virtual void OnCategoryItemIsEmpty()
        {
            EventHandler handler = CategoryItemIsEmpty;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        #region Properties
        public IAreaViewModel Task
        {
            get { return _task; }
            set
            {
                _task = value;
                OnPropertyChanged("Task");
            }
        }
        public IList<CategoryItemRow> Rows
        {
            // The lazy empty list lets DisposeCells iterate during the first BuildRows, which runs
            // from the constructor before Rows is assigned.
            get { return _rows ?? (_rows = new List<CategoryItemRow>()); }
            set
            {
                _rows = value;
                OnPropertyChanged("Rows");
            }
        }
        public IList<TimeTableColum> Columns
        {
            get { return _colums; }
        }
        public bool TooltipIsEnable
        {
            get { return _tooltipIsEnable; }
            set
            {
                _tooltipIsEnable = value;

                // Existing rows get the new flag here; cells built later read TooltipIsEnable when
                // they are created.
                if (Rows != null)
                    foreach (var row in Rows)
                    {
                        row.TooltipIsEnable = _tooltipIsEnable;
                    }

                OnPropertyChanged("TooltipIsEnable");
            }
        }
        #endregion Properties

        public CategoryItemViewModel(IAreasManager areasManager, IAreaViewModel task, IList<TimeTableColum> columns, List<IFilter<ISubtaskViewModel>> filters, int categoryId, bool tooltipIsEnable)
        {
            _areasManager = areasManager;
            _task = task;
            _colums = columns;
            _filters = filters;
            _categoryId = categoryId;
            _tooltipIsEnable = tooltipIsEnable;

            Update();
        }

        public void Update()
        {
            // Update also raises CategoryItemIsEmpty when Task was already null before the
            // rebuild.
            Rows = BuildRows();

            // sprawdzanie czy kategoria nadal ma task obsluguejacy ja
            if (_rows.All(t => t.Cells.All(g => g.Subtask == null)))
            {
                Task = null;
            }

            if (Task == null)
            {
                OnCategoryItemIsEmpty();
            }
        }

        private List<CategoryItemRow> BuildRows()
        {
            // Old cells must be unhooked and disposed before Rows is replaced, because
            // DisposeCells walks the current Rows.
            DisposeCells();
            List<CategoryItemRow> rows = new List<CategoryItemRow>();

            if (Task == null)
            {
                // With no task, the grid is a single row of empty cells, one per column.
                rows.Add(new CategoryItemRow(null, _colums.Count));
            }
            else
            {
                // filtracja
                var subtasks = _filters.Aggregate(Task.Subtasks, (current, filter) => filter.Filter(current));

                // Sorting by priority, highest first, puts higher-priority subtasks into the upper
                // rows of each column.
                var finalSubtasks =
                    subtasks
                        .Where(subtaskItem => subtaskItem.CategoryId == _categoryId)
                        .OrderByDescending(subtaskItem => subtaskItem.TimeTablePriority)
                        .ToList();

                foreach (var subtask in finalSubtasks)
                {
                    // sprawdzanie w ktorej kolumnie nalezy znajdowac sie subtask
                    var column = _colums.FirstOrDefault(t => t.InColumnDateInterval(subtask.ScheduledDate));

                    // Subtasks whose date falls in no visible column are left out of the grid.
                    if (column != null)
                    {
                        int columNumber = _colums.IndexOf(column);

                        // jesli istnieje pusty dany od miejsce w szeregu to go zapelnij
                        var emptycell = rows.FirstOrDefault(t => t.Cells[columNumber].Subtask == null);

                        // w przeciwnym wypadku stworz wiersz z element w odpowiedniej kolumnie
                        if (emptycell != null)
                        {
                            emptycell.Cells[columNumber].Subtask = subtask;
                        }
                        else
                        {
                            // A column with 3 subtasks on one date ends with 3 rows; the other
                            // columns in those rows stay empty.
                            var cells = CreateCellsArray(_colums.Count); // wiersz zlozony z pustych komorek
                            cells[columNumber] = new TimeTableCellViewModel(subtask, TooltipIsEnable);
                            CategoryItemRow row = new CategoryItemRow(_task, cells, TooltipIsEnable);
                            rows.Add(row);
                        }
                    }
                }
            }

            // Obsluga eventu DraggingEnter i Drop dla komorki, ktora zostana wykonane do odpowiednich metod w CategoryItemViewModel.
            // Metody te znajduja sie wyzej i posiadaja wiecej danych, co pozowoli wykonac odpowiednia akcje
            foreach (var row in rows)
            {
                // Empty cells are hooked too, so a drop onto any cell reaches this view model.
                foreach (var cellViewModel in row.Cells)
                {
                    cellViewModel.SubtaskIsDroppedEvent += CellOnSubtaskIsDroppedEvent;
                    cellViewModel.SubtaskRemovedEvent += CellOnSubtaskRemovedEvent;
                }
            }

            return rows;
        }

        private void CellOnSubtaskRemovedEvent(object sender, EventArgs eventArgs)
        {
            Update();
        }

        private TimeTableCellViewModel[] CreateCellsArray(int cellsCount)
        {
            TimeTableCellViewModel[] cells = new TimeTableCellViewModel[cellsCount];

            for (int i = 0; i < cells.Length; i++)
            {
                cells[i] = new TimeTableCellViewModel(null, TooltipIsEnable);
            }

            return cells;
        }

        /// <summary>
        /// Last() throws if there are no rows.
        /// </summary>
        public void AddSubtask(int columNumber, ISubtaskViewModel subtask)
        {
            // ustawienie subtasku do ostatniego wiersza
            TimeTableCellViewModel cell = _rows.Last().Cells[columNumber];

            AddSubtask(cell, subtask);
        }

        /// <summary>
        /// Pozwala się pozostać subtask do CategoryItem w taki sposób aby newSubtaskCell pozostał wolny
        /// </summary>
        public void AddSubtask(TimeTableCellViewModel newSubtaskCell, ISubtaskViewModel subtask)
        {
            ISubtaskViewModel subtaskItem = subtask;

            // A task-less category takes the task of the first subtask added to it.
            if (Task == null)
            {
                Task = subtask.ParentTask;
            }

            TimeTableCellViewModel cell = newSubtaskCell;

            // sprwadzenie czy task, rodzic subtaska jest tym samym ktory obslugyje ta kategorie
            if (_task.Guid != subtaskItem.ParentTask.Guid) return;

            int rowNumber;
            int columNumber;
            if (!GetCellRowAndColum(cell, out rowNumber, out columNumber)) return;

            TimeTableColum tableColum = _colums[columNumber];

            if (cell == null) return;

            subtaskItem.CategoryId = _categoryId;
            subtaskItem.ScheduledDate = tableColum.StartDate == DateTime.MinValue ? tableColum.EndDate : tableColum.StartDate;

            int prio = 0;
            // Priorities are renumbered from 0 at the bottom row upward, so the top row gets the
            // highest value, matching the descending sort in BuildRows. For example, with 3 rows
            // and a drop on row 1: row 2 gets 0, the pair in row 1 gets 1 and 2, and row 0 gets 3.
            for (int i = _rows.Count - 1; i >= 0; i--) // dodawanie od dolu
            {
                TimeTableCellViewModel existSubtaskCell = _rows[i].Cells[columNumber];

                if (i == rowNumber)
                {
                    if (existSubtaskCell.Subtask != null)
                    {
                        // The dropped subtask and the occupant of the target cell swap their
                        // relative order: whichever had the higher priority before ends up below
                        // the other.
                        if (existSubtaskCell.Subtask.TimeTablePriority > subtaskItem.TimeTablePriority)
                        {
                            existSubtaskCell.Subtask.TimeTablePriority = prio;
                            prio++;
                            subtaskItem.TimeTablePriority = prio;
                            prio++;
                        }
                        else
                        {
                            subtaskItem.TimeTablePriority = prio;
                            prio++;
                            existSubtaskCell.Subtask.TimeTablePriority = prio;
                            prio++;
                        }
                    }
                    else
                    {
                        subtaskItem.TimeTablePriority = prio;
                        prio++;
                    }
                }
                else if (existSubtaskCell.Subtask != null && existSubtaskCell.Subtask.Guid != subtaskItem.Guid)
                {
                    existSubtaskCell.Subtask.TimeTablePriority = prio;
                    prio++;
                }
            }

            // The task is saved without a GUI refresh because Update rebuilds this grid right
            // after.
            _areasManager.SaveArea(_task, refreshGui: false);

            Update();
        }

        private void CellOnSubtaskIsDroppedEvent(object sender, SubtaskIsDroppedEventArg e)
        {
            int rowNumber;
            int columNumber;
            // A drop on a cell not in this grid is not forwarded. Otherwise the column index is
            // filled in before the event is raised again.
            if (!GetCellRowAndColum(e.DropedCell, out rowNumber, out columNumber)) return;
            e.ColumNumber = columNumber;

            OnSubtaskIsDroppedEvent(e);
        }

        private bool GetCellRowAndColum(TimeTableCellViewModel cell, out int rowNumber, out int columNumber)
        {
            // Both outputs stay -1 whenever the method returns false.
            rowNumber = -1;
            columNumber = -1;

            if (cell == null) return false;
            if (Rows == null || Rows.Count == 0) return false;

            // sprawdzanie w ktorej komorce number rozpoczac od zastosowania DragDrop
            var row = Rows.FirstOrDefault(t => t.Cells.Contains(cell));
            if (row == null) return false;
            rowNumber = Rows.IndexOf(row);

            columNumber = row.Cells.IndexOf(cell);

            return true;
        }

        public void Dispose()
        {
            DisposeCells();
            // Clearing Task raises PropertyChanged for "Task".
            Task = null;
        }

        private void DisposeCells()
        {
            foreach (var cell in Rows.Where(row => row.Cells != null).SelectMany(row => row.Cells))
            {
                cell.SubtaskIsDroppedEvent -= CellOnSubtaskIsDroppedEvent;
                cell.SubtaskRemovedEvent -= CellOnSubtaskRemovedEvent;
                cell.Dispose();
            }
        }
    }

    public class SubtaskIsDroppedEventArg : EventArgs
    {
        public TimeTableCellViewModel DropedCell { get; set; }
        public ISubtaskViewModel Subtask { get; set; }
        /// <summary>
        /// CategoryItemViewModel sets ColumNumber from the dropped cell's position before passing
        /// the event on.
        /// </summary>
        public int ColumNumber { get; set; }
    }
}
