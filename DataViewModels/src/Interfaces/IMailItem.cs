namespace DataViewModels.Interfaces
{
    /// <summary>
    /// Mail item whose focus state callers can both read and set.
    /// </summary>
    public interface IMailItem
    {
        bool IsFocused { get; set; }
    }
}
