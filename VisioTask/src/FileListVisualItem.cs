using System.Windows.Media;

namespace VisioTask
{
    /// <summary>
    /// One attachment or file as a list shows it: its name, the EntryID of the mail it comes from,
    /// its extension and the shell icon for that extension.
    /// </summary>
    public class FileListVisualItem
    {
        public string fileName { get; set; }
        public string entryId { get; set; }
        public string fileExt { get; set; }
        public ImageSource iconSource { get; set; }

        // The lists bind their icon to visualIcon; the icon is filled in as iconSource.
        public ImageSource visualIcon
        {
            get { return iconSource; }
        }

        public FileListVisualItem()
        {
            fileName = "";
            entryId = "";
            fileExt = "";
            iconSource = null;
        }
    }
}
