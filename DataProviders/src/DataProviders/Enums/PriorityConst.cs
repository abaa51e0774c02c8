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
        NotSorted = 4,
        // Kinds of area that hold no priority of their own.
        Recycle = 5,
        History = 6,
        Public = 7,
        // Names used by the callers for the same priorities.
        low = Low,
        medium = Medium,
        high = High,
        veryHigh = Critical,
        notSorted = NotSorted,
        priorityUnsorted = NotSorted
    }
}
