using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.ComponentModel;
using System.Windows.Input;
using System.Collections;
using System.Diagnostics;
using System.Windows.Markup;
using DataProviders;

namespace VisioTask
{
    public partial class AreaConcept9Control : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The add and remove accessors update the handler list without a lock. Delegates are
        /// immutable, so each pass builds a new combined delegate. CompareExchange stores it only
        /// if no other thread changed ec since it was read; otherwise the loop retries with the
        /// newer value.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler ec;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler c1;
                PropertyChangedEventHandler c2 = ec;
                do
                {
                    c1 = c2;
                    PropertyChangedEventHandler c3 = (PropertyChangedEventHandler)Delegate.Combine(c1, value);
                    c2 = System.Threading.Interlocked.CompareExchange(ref ec, c3, c1);

                } while (c2 != c1);
            }

            remove
            {

                PropertyChangedEventHandler c1;
                PropertyChangedEventHandler c2 = ec;
                do
                {
                    c1 = c2;
                    PropertyChangedEventHandler c3 = (PropertyChangedEventHandler)Delegate.Remove(c1,value);
                    c2 = System.Threading.Interlocked.CompareExchange(ref ec, c3, c1);

                } while (c2 != c1);
            }
        }

        protected void OnPropertyChanged(string name)
        {
            try
            {
                // The handler is copied to a local, so a concurrent remove between the null check
                // and the call cannot leave a null delegate.
                PropertyChangedEventHandler handler = ec;
                if (handler != null) { handler(this, new PropertyChangedEventArgs(name)); }
            }
            catch (Exception e) { ExceptionHandler.HandleException(e, "OnPropertyChanged", true); }
        }

        private readonly NLog.Logger _logger = NLog.LogManager.GetLogger("VisioTask.AreaConcept9Control");

        public event RequestDeleteAreaHandler RequestDeleteArea;

        public delegate void RequestDeleteAreaHandler(AreaVisual areavisual);
        List<UIElement> priorityPaths = new List<UIElement>();
        List<UIElement> priorityLighterPaths = new List<UIElement>();
        /// <summary>
        /// These three lists are indexed by (int)PriorityConst in SetCaption. The order of the Add
        /// calls must follow the enum's numeric order, and each list needs five entries because
        /// that loop runs 0..4.
        /// </summary>
        List<string> priorityIndicatorStyleNames = new List<string>();

        public bool collapsed = true;
        AreaVisual parentAreaVisual;
        public MailListPopupWindow mailListPopup;
        public IEnumerable<MailData> mailItemsSource;
        string UnreadMessageCount = "";
        public string unreadMessageCount
        {
            get
            {
                return UnreadMessageCount;
            }
            set
            {
                UnreadMessageCount = value;
                OnPropertyChanged("unreadMessageCount");
            }
        }
        string NewMessageCount = "";
        public string newMessageCount
        {
            get
            {
                return NewMessageCount;
            }
            set
            {
                NewMessageCount = value;
                OnPropertyChanged("newMessageCount");
            }
        }

        public Storyboard storyboardAddFile;

        /// <summary>
        /// InitializeComponent is not called here, so every named element stays null and SetCaption
        /// or the animation methods would fail on this instance.
        /// </summary>
        public AreaConcept9Control()
        {
                   
        }
        public AreaConcept9Control(AreaVisual areaVisual)
        {
            try
            {
                InitializeComponent();
                parentAreaVisual = areaVisual;
                priorityPaths.Add(pathHeaderLow);
                priorityPaths.Add(pathHeaderMedium);
                priorityPaths.Add(pathHeaderHigh);
                priorityPaths.Add(pathHeaderCritical);
                priorityPaths.Add(pathHeaderNotSorted);

                priorityLighterPaths.Add(pathHeaderLowLighter);
                priorityLighterPaths.Add(pathHeaderMediumLighter);
                priorityLighterPaths.Add(pathHeaderHighLighter);
                priorityLighterPaths.Add(pathHeaderCriticalLighter);
                priorityLighterPaths.Add(pathHeaderNotSortedLighter);
                priorityIndicatorStyleNames.Add("PriorityButtonStyleLow");
                priorityIndicatorStyleNames.Add("PriorityButtonStyleMedium");
                priorityIndicatorStyleNames.Add("PriorityButtonStyleHigh");
                priorityIndicatorStyleNames.Add("PriorityButtonStyleCritical");
                // The fifth entry reuses the Critical button style, so the list still has one
                // style per priority index.
                priorityIndicatorStyleNames.Add("PriorityButtonStyleCritical");
                storyboardAddFile = (Storyboard)this.Resources["StoryboardAddFile"];
                Collapse();
                // The XAML bindings to unreadMessageCount and newMessageCount resolve against this
                // control.
                this.DataContext = this;
            }
            catch (Exception e) { ExceptionHandler.HandleException(e, "AreaConcept9Control", true); }
        }

        private void Collapse()
        {
            try
            {
                if (mailListPopup != null)
                {
                    mailListPopup.Close();
                    mailListPopup = null;
                }
            }
            catch (Exception e) { ExceptionHandler.HandleException(e, "Collapse", true); }
        }
        private void Expand()
        {
        }

        public void CollapseExpand()
        {
            try
            {
                // Expand has an empty body, so only the collapse direction has any effect, which
                // is closing the mail list popup.
                collapsed = !collapsed;
                if (collapsed)
                {
                    Collapse();
                }
                else
                {
                    Expand();
                }
            }
            catch (Exception e) { ExceptionHandler.HandleException(e, "CollapseExpand", true); }
        }

        public void SetCaption(string caption, string date, int percents, DataProviders.Enums.PriorityConst priority, int unreadCount, int newCount)
        {
            try
            {
                Style style;
                // The loops below divide these copies down to zero. The original arguments are
                // still needed for the badge text.
                int unCount = unreadCount;
                int newc = newCount;

                try
                {
                    int nlen = 0;
                    int nlen1 = 0;
                    // Counts decimal digits. Zero or negative counts give 0 digits, which is then
                    // raised to the two-digit minimum. For 1234 the result is 4 digits, so the
                    // text is 40 wide and the border is 44.
                    while (unCount > 0)
                    {
                        nlen++;
                        unCount /= 10;
                    }
                    if (nlen < 2)
                    {
                        nlen = 2;
                    }
                    textUnread.Width = nlen * 10;
                    borderUnread.Width = nlen * 11;
                    while (newc > 0)
                    {
                        nlen1++;
                        newc /= 10;
                    }
                    if (nlen1 < 2)
                    {
                        nlen1 = 2;
                    }
                    textNewMessages.Width = nlen1 * 10;
                    borderNewMessages.Width = nlen1 * 11;

                    if (nlen < nlen1)
                    {
                        nlen = nlen1;
                    }
                    // The column widens by 11 for each digit past two, using the longer of the two
                    // badges. For 4 digits the width is 50 + 2*11 = 72.
                    columnButtons.Width = new GridLength(50 + (nlen - 2) * 11);
                    // A zero count is shown as an empty badge rather than "0".
                    if (unreadCount == 0)
                    {
                        unreadMessageCount = "";
                    }
                    else
                    {
                        unreadMessageCount = unreadCount.ToString();
                    }
                    if (newCount == 0)
                    {
                        newMessageCount = "";
                    }
                    else
                    {
                        newMessageCount = newCount.ToString();
                    }
                    // A priority outside 0..4 hides every header and leaves the button style as it
                    // was.
                    for (int i = 0; i < 5; i++)
                    {
                        if ((int)priority == i)
                        {
                            priorityPaths[i].Visibility = Visibility.Visible;
                            priorityLighterPaths[i].Visibility = Visibility.Visible;
                            style = (Style)this.Resources[priorityIndicatorStyleNames[i]];
                            buttonPriority.Style = style;
                        }
                        else
                        {
                            priorityPaths[i].Visibility = Visibility.Hidden;
                            priorityLighterPaths[i].Visibility = Visibility.Hidden;
                        }
                    }
                    textCaption.Text = caption;
                    textDate.Text = date;
                    textCompleted.Text = " - " + percents.ToString() + "%";
                    // The priority stored in areaInfo decides this, not the priority argument
                    // passed in.
                    if (parentAreaVisual.areaCtrl.areaInfo.priority == DataProviders.Enums.PriorityConst.NotSorted)
                    {
                        // The unsorted box gets no context menu, so tasks cannot be added, deleted
                        // or given files from it.
                        LayoutRoot.ContextMenu = null;
                        imageFiles.Visibility = Visibility.Hidden;
                        textDate.Visibility = Visibility.Hidden;
                        textCompleted.Visibility = Visibility.Hidden;
                        ToolTip = "I am a box for unsorted emails. All new emails that I could not sort automatically are kept here. You can drag-n-drop an email to the right Task box. Then, I will learn that and all new such emails will be placed in that Task next time for your convenience!";
                    }
                    else
                    {
                        ToolTip = "I am a box to keep the data for your Task or Project. Double click me to edit a Task or Project. See what the icons mean here. :)";
                    }
                    textUnread.ToolTip = "I show you how many Unread emails you have for the Task.";
                    textNewMessages.ToolTip = "I show you how many New emails have been received.";
                }
                catch (Exception e) { ExceptionHandler.HandleException(e, "SetCaption", true); }
            }
            catch (Exception e) { ExceptionHandler.HandleException(e, "SetCaption", true); }
        }

        public void BeginWinkAnimation()
        {
            try
            {
                Storyboard storyboard = (Storyboard)this.Resources["StoryboardFocusArea"];
                storyboard.Begin(this);
            }
            catch (Exception exception)
            {
                // This path only logs the error and shows no popup.
                _logger.Error(exception);
            }
        }

        public Storyboard GetFocusAreaAnimation()
        {
            try
            {
                Storyboard storyboard = (Storyboard)this.Resources["StoryboardFocusArea"];
                Storyboard st = storyboard.Clone();
                return st;
            }
            catch (Exception e) { ExceptionHandler.HandleException(e, "GetFocusAreaAnimation", true); }
            // Returns null on failure, so callers must check before using it.
            return null;
        }

        public Storyboard GetAnimationForPositionChange(Position pos)
        {
            try
            {
                Storyboard animation = null;
                Storyboard anim;
                string resName;
                int n = 1;
                // A newPos of -1 means the box leaves the visible list. An oldPos of -1 means it
                // enters the list.
                if (pos.newPos == -1)
                {
                    if (pos.scrollDirection == ScrollDirectionEnum.scrollOutDown)
                    {
                        resName = "StoryboardMoveDown";
                    }
                    else if (pos.scrollDirection == ScrollDirectionEnum.scrollOutUp)
                    {
                        resName = "StoryboardMoveUp";
                    }
                    else
                    {
                        resName = "StoryboardHideArea";
                    }
                }
                else if (pos.oldPos == -1)
                {
                    if (pos.scrollDirection == ScrollDirectionEnum.scrollInDown)
                    {
                        resName = "StoryboardScrollInDown";
                    }
                    else if (pos.scrollDirection == ScrollDirectionEnum.scrollInUp)
                    {
                        resName = "StoryboardScrollInUp";
                    }
                    else
                    {
                        resName = "StoryboardNewArea";
                    }
                }
                else if (pos.newPos < pos.oldPos)
                {
                    if (pos.newPos < 0)
                    {
                        Helpers.Log.WriteError("pos=" + pos.newPos.ToString(), false);
                    }
                    resName = "StoryboardMoveUp";
                    // n is the number of slots moved. The stored animation covers one slot.
                    n = pos.oldPos - pos.newPos;
                }
                else
                {
                    resName = "StoryboardMoveDown";
                    n = pos.newPos - pos.oldPos;
                }

                anim = (Storyboard)this.Resources[resName];
                // The cloned storyboard is modified, so scaling never changes the shared resource.
                animation = anim.Clone();
                if (n != 1)
                {
                    // This expects the first child to be a key-frame animation with at least two
                    // frames. From slot 5 to slot 2, n is 3 and the second frame's value is
                    // tripled.
                    DoubleAnimationUsingKeyFrames dblanim = (DoubleAnimationUsingKeyFrames)animation.Children[0];
                    DoubleKeyFrame dblframe = dblanim.KeyFrames[1];
                    dblframe.Value = dblframe.Value * n;
                }
                return animation;
            }
            catch (Exception e) { ExceptionHandler.HandleException(e, "GetAnimationForPositionChange", true); }
            return null;
        }

        public Thickness GetAfterAnimationPosition(Position pos)
        {
            try
            {
                // Each slot is 70 units tall, so slot 3 ends at Top 210.
                Thickness answer= new Thickness { Left = 0, Top = pos.newPos * 70 };
                return answer;
            }
            catch (Exception e) { ExceptionHandler.HandleException(e, "GetAfterAnimationPosition", true); }
            return new Thickness(0);
        }

        private void DeleteAreaClick(object sender, RoutedEventArgs e)
        {
            // With no subscriber, the menu item does nothing.
            if (RequestDeleteArea != null)
            {
                RequestDeleteArea(parentAreaVisual);
            }
        }

        private void AddAreaClick(object sender, RoutedEventArgs e)
        {
            try
            {
                AreasManager.instance.CreateArea();
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, "AddAreaClick", true); }
        }

        private void AddFileToAreaClick(object sender, RoutedEventArgs e)
        {
            try
            {
                FileManager.instance.AddFile(parentAreaVisual.areaCtrl);
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, "AddFileToAreaClick", true); }
        }

       private void MoveFileToAreaClick(object sender, RoutedEventArgs e)
        {
            try
            {
                FileManager.instance.MoveFile(parentAreaVisual.areaCtrl);
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, "MoveFileToAreaClick", true); }
        }

        private void imagePriorityIndicator_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void buttonPriority_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marked handled so the click does not reach the parent elements of the box.
                e.Handled = true;
                if(parentAreaVisual!=null && parentAreaVisual.areaCtrl!=null)
                {
                    parentAreaVisual.areaCtrl.ShowMailList();
                }
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, "buttonPriority_Click", true); }
        }

        private void buttonPriority_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, "buttonPriority_PreviewMouseDown", true); }
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                parentAreaVisual.areaCtrl.ShowFileList();
                e.Handled = true;
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, "Image_MouseLeftButtonDown", true); }
        }

        private void ShowTaskFolderClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string taskPath = FileManager.fileRootPath + FileManager.ConvertTaskNameToDirectoryName(parentAreaVisual.areaCtrl.areaInfo.task);
                // Creates the folder if it is missing and does nothing if it already exists.
                System.IO.Directory.CreateDirectory(taskPath);
                if (taskPath != "")
                {
                    if (System.IO.Directory.Exists(taskPath))
                    {
                        // Starting a folder path through the shell opens it in the file browser.
                        ProcessStartInfo startInfo = new ProcessStartInfo(taskPath);
                        startInfo.UseShellExecute = true;
                        Process process = new Process();
                        process.StartInfo = startInfo;
                        process.Start();
                    }
                    else
                    {
                        MessageBox.Show("Oops. :| I found that folder you are trying to open does not exist. It could be moved or deleted. \nPlease try to find it somewhere else");
                    }
                }
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex, "ShowTaskFolderClick", true); }
        }
    }
}
