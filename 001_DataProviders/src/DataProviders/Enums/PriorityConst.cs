namespace DataProviders.Enums
{
    /// <summary>
    /// NotSorted is numerically above Critical, so comparing priorities as numbers puts it highest.
    /// </summary>
    public enum PriorityConst
    {
        Low = 0,
        Medium = 1,
        High = 2,
        Critical = 3,
        NotSorted = 4
    }
}
