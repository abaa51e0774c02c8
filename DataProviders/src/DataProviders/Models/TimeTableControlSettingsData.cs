using System.Collections.Generic;
using VtExtensions;

namespace DataProviders.Models
{
    /// <summary>
    /// The defaults of 700 by 900 stay in place when the stored settings lack a height or width.
    /// </summary>
    public class TimeTableControlSettingsData
    {
        private List<int> _openCategoryId;
        private List<int> _activeFiltersId;

        public int Height { get; set; }

        public int Width { get; set; }

        public List<int> OpenCategoryId
        {
            get
            {
                // The list is created on first read, so callers can add items without a null
                // check.
                return _openCategoryId ?? (_openCategoryId = new List<int>());
            }
        }

        public string OpenCategoryIdString
        {
            get
            {
                return _openCategoryId.ToPartedString();
            }
        }

        public List<int> ActiveFiltersId
        {
            get
            {
                // Unlike OpenCategoryId, this list can be replaced. A null assignment becomes a
                // new empty list on the next read.
                return _activeFiltersId ?? (_activeFiltersId = new List<int>());
            }
            set
            {
                _activeFiltersId = value;
            }
        }

        public string ActiveFiltersIdString
        {
            get
            {
                return _activeFiltersId.ToPartedString();
            }
        }

        public TimeTableControlSettingsData()
        {
            Height = 700;
            Width = 900;
        }
    }
}
