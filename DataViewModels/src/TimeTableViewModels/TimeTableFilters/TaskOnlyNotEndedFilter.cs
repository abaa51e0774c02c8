using System.Collections.Generic;
using System.Linq;
using DataViewModels.Interfaces;

namespace DataViewModels.TimeTableViewModels.TimeTableFilters
{
    /// <summary>
    /// Keeps the subtasks that are not completed.
    /// </summary>
    public class TaskOnlyNotEndedFilter : IFilter<ISubtaskViewModel>
    {
        public const int FilterId = 1;

        public int Id
        {
            get { return FilterId; }
        }

        public string Description
        {
            get { return "Only not ended"; }
        }

        public IList<ISubtaskViewModel> Filter(IList<ISubtaskViewModel> list)
        {
            return list.Where(subtask => !subtask.IsComplite).ToList();
        }
    }
}
