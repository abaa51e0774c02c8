using System;

namespace DataViewModels.TimeTableViewModels
{
    /// <summary>
    /// One date column of the time table; both ends belong to the column.
    /// </summary>
    public class TimeTableColum
    {
        public TimeTableColum(string header, DateTime startDate, DateTime endDate)
        {
            Header = header;
            StartDate = startDate;
            EndDate = endDate;
        }

        public string Header { get; private set; }

        public DateTime StartDate { get; private set; }

        public DateTime EndDate { get; private set; }

        public bool InColumnDateInterval(DateTime date)
        {
            return date >= StartDate && date <= EndDate;
        }
    }
}
