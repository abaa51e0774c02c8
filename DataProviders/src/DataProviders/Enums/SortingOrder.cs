namespace DataProviders.Enums
{
    /// <summary>
    /// Asc is 0, so a default-initialized SortingOrder is ascending.
    /// </summary>
    public enum SortingOrder
    {
        Asc = 0,
        Desc = 1,
        // Names used by the callers for the same orders. They are not SQL keywords, so the SQL
        // is written from the value, not from the name.
        asc = Asc,
        Ascending = Asc,
        Descending = Desc
    }
}
