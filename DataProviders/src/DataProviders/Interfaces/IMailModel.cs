namespace DataProviders.Interfaces
{
    /// <summary>
    /// Through this interface EntryId can be set, while IsUnread is read-only.
    /// </summary>
    public interface IMailModel
    {
        string EntryId { get; set; }

        bool IsUnread { get; }
    }
}
