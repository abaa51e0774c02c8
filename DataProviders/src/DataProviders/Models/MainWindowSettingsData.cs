namespace DataProviders.Models
{
    /// <summary>
    /// Main window size and state, kept in the MainWindowSettings table.
    /// </summary>
    public class MainWindowSettingsData
    {
        public int Height { get; set; }

        public int Width { get; set; }

        public bool IsFullScreen { get; set; }
    }
}
