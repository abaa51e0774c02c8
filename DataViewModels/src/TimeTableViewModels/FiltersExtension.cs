using System.Collections.Generic;
using System.Linq;
using DataViewModels.Interfaces;
using DataViewModels.TimeTableViewModels.TimeTableFilters;

namespace DataViewModels.TimeTableViewModels
{
    public static class FiltersExtension
    {
        /// <summary>
        /// Matches the exact type only; subclasses of TaskOnlyNotEndedFilter are not counted.
        /// </summary>
        public static bool ContainProgressFilter(this IList<IFilter<ISubtaskViewModel>> filters)
        {
            if (filters == null || filters.Count == 0)
            {
                return false;
            }

            return filters.Any(t => t.GetType() == typeof(TaskOnlyNotEndedFilter));
        }

        /// <summary>
        /// An area is kept if at least one of its subtasks passes every filter.
        /// </summary>
        public static List<IAreaViewModel> Filtering(this IList<IAreaViewModel> areas, IList<FilterViewModel> filtersViewModels)
        {
            return areas.Where(t => t.Subtasks.Filtering(filtersViewModels).Any()).ToList();
        }

        /// <summary>
        /// Filters are applied in list order, each to the previous output. An empty filter list
        /// returns a copy of the input.
        /// </summary>
        public static List<ISubtaskViewModel> Filtering(this IList<ISubtaskViewModel> subtask, IList<FilterViewModel> filtersViewModels)
        {
            List<ISubtaskViewModel> result = subtask.ToList();
            return filtersViewModels.Aggregate(result, (current, filtersViewModel) => filtersViewModel.Filter.Filter(current).ToList());
        }
    }
}
