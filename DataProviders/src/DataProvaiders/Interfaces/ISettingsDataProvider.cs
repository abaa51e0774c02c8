namespace DataProvaiders.Interfaces
{
    /// <summary>
    /// The schema version is held as a plain int.
    /// </summary>
    public interface ISettingsDataProvider
    {
        int GetDataBaseVersion();
        int SetDataBaseVersion(int version);
    }
}
