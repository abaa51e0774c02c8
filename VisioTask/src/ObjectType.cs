namespace DataProviders.Enums
{
    /// <summary>
    /// Kind of an object in the recycle bin and in searches. The numbers are stored in
    /// RecycleData.objectType and objectParentType; 0 (none) is what an unreadable value maps to.
    /// </summary>
    public enum ObjectType
    {
        none = 0,
        area = 1,
        subtask = 2,
        mail = 3,
        mailGroup = 4,
        fileInfo = 5,
        fileLink = 6
    }
}
