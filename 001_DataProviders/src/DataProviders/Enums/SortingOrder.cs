namespace DataProviders.Enums
{
    /// <summary>
    /// Asc is 0, so a default-initialized SortingOrder is ascending.
    /// </summary>
    public enum SortingOrder
    {
        Asc = 0,
        Desc = 1
    }
}
