using System;
using System.Windows.Controls;
using DataViewModels.Dictionarys;

namespace VisioTask
{
    /// <summary>
    /// The speech box at the bottom of the desk, where VisioTask tells the user what it is doing.
    /// The static methods may be called from any thread; they write into the box of the main
    /// window through its dispatcher, and do nothing while there is no box.
    /// </summary>
    public partial class SpBox : UserControl
    {
        private static SpBox instance;

        public SpBox()
        {
            InitializeComponent();
            instance = this;
        }

        public static void SetStatus(string status)
        {
            try
            {
                SpBox box = instance;
                if (box == null)
                {
                    return;
                }
                SimpleDelegate setText = delegate()
                {
                    box.textStatus.Text = status;
                };
                box.Dispatcher.BeginInvoke(setText);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SpBox.SetStatus", true);
            }
        }

        /// <summary>
        /// Names every file whose link could not be restored because the file is no longer where
        /// the link points.
        /// </summary>
        public static void ShowMissingPathWarning(FileLinkDataList brokenLinks)
        {
            try
            {
                string status = "";
                for (int i = 0; i < brokenLinks.Count; i++)
                {
                    if (status != "")
                    {
                        status += "\n";
                    }
                    status += VtMessages.msgBrokenLinkDropped1 + brokenLinks[i].fileName + VtMessages.msgBrokenLinkDropped2;
                }
                SetStatus(status);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "SpBox.ShowMissingPathWarning", true);
            }
        }
    }
}
