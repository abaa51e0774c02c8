using System;
using System.Linq;

namespace DataViewModels.Dictionarys
{
    /// <summary>
    /// Every entry is public const, so its text is copied into each assembly that uses it at
    /// compile time. After editing one, rebuild those assemblies too, or they keep the old text.
    /// </summary>
    public class VtMessages
    {
        /// <summary>
        /// These texts are HTML: &lt;br&gt; breaks lines, and the trailing &lt;hr&gt; separates the
        /// message from the cached text it says follows.
        /// </summary>
        public const string msgMailBeingTransmitted = "Mmm. I can't show the email before it is sent. Please wait a little while and try again. <br>For now, I've got a cached text version for you:<br><hr>";
        public const string msgMailCannotBeAccessed = "Ouch! I could not find this email where I've seen it before. The mail possibly was moved out or deleted. <br> You will not be able to reply or forward this email from here. If you need this email, try to find it in the email client. <br> For now, I've saved a text version for you:<br><hr>";
        /// <summary>
        /// Plain-text counterpart with no markup. msgMailWarningCannotAccessMail2 supplies the line
        /// breaks and the separator placed before the cached text.
        /// </summary>
        public const string msgMailWarningCannotAccessMail1 = "Ouch! I could not find this email in the inbox. The mail possibly was moved out or deleted from there. You will not be able to reply or forward this email from here. If you need this email, try to find it in the email client. For now, I've got a saved text version for you:";
        public const string msgMailWarningCannotAccessMail2 = "\n--------------------------------------\nCached version:\n";

        public const string msgHeaderOnlyLoaded = "You requested to load only the headers and your Outlook was offline, so I could not download the email. Please see this email in Outlook. Sorry for the inconvenience. We will make this work in the next version of VisioTask.";
        public const string msgHeaderOpenMail = "I could not download this header as your Outlook was offline. Please see this email in Outlook.";

        /// <summary>
        /// Both hints name CTRL+Q because one key toggles between read and unread. Being constants,
        /// the bracketed keys must be edited by hand if a binding changes.
        /// </summary>
        public const string msgMarkAsRead = "Mark as Read, I am done [CTRL+Q].";
        public const string msgMarkAsUnread = "Mark as Unread [CTRL+Q].";

        public const string msgCollapseAll = "Collapse groups.";
        public const string msgExpandAll = "Expand groups.";

        public const string msgCollapseTasks = "Collapse Tasks.";
        public const string msgExpandTasks = "Expand Tasks.";

        /// <summary>
        /// Each slider tip names the position the slider moves to next and what that position
        /// shows. The colours named here have to match the slider's look.
        /// </summary>
        public const string msgTTSliderShowAllEmail = "Now, slide me to the left, blue position, and I will show all emails for the Task.";
        public const string msgTTSliderShowUnreadEmail = "Slide me to the right, green position, and I will show only Unread emails for the Task.";
        public const string msgTTSliderShowNotSorted = "Now, slide me to the left, yellow position, and I will show only Unsorted emails.";
        public const string msgTTSliderShowAllTasks = "Slide me to the right, red position, and I will show emails for all tasks.";

        public const string msgCheckNewEmails = "Check New emails [F9].";

        /// <summary>
        /// These are verbatim strings, so a line break in the source would become part of the text.
        /// Each tip therefore stays on one line.
        /// </summary>
        public const string msgTTMailListForm = @"Here, you can keep your emails for the Task. To make email read/unread, select an email or email group and press [CTRL]+Q. Double click the crystal bead to expand/collapse the email group or select a group and press [arrow right]/[arrow left]. You may find this useful to work with keys as a fast way to change the email’s status. To move any email(s) to another Task, simply take it and drag it to any other Task box. Please note that all emails in a group are taken to another Task to ensure consistency. You can close this emails list quickly by pressing the [ESC] key. Please see what the buttons here can do for you. Right click to see the context menu options.";

        public const string msgTTMainWind = @"Hi! Here you can see all your tasks or projects in prioritized colored blocks. This is your bird's eye view of everything. Right click to open the context menu to add a new Task or Project. Many operations are available via quick right click. Switch the Tips off there in Settings. Put the cursor over an item or header of a form, and it will tell you about itself. Click on any tip to close it. That's easy, right? :)";
        /// <summary>
        /// In a verbatim string each doubled quote is one quote character, so the example phrase
        /// appears in single pairs of quotes.
        /// </summary>
        public const string msgTTSearchForm = @"Here, you can search the data throughout VisioTask. It may be your Tasks or Projects, subtasks, emails, or files. Search does not yet look into the content of files or attachments to emails. However, you can find anything by the name of the file or any text in any items. Enter any text in the search string, and I will find everything that contains such text. You can enter text in """" (e.g. ""Hi, Mike!""), then I will look for this complete phrase. Double click the found item to open it. Right click the item to see what else is available. You can sort found items by clicking the button for this. Everything for your comfort.";
        public const string msgTTUnsortedArea = @"I am a box for unsorted emails. All new emails that I could not sort automatically are kept here. You can drag-n-drop an email to the right Task box. Then, I will learn that and all new such emails will be placed in that Task next time for your convenience!";
        public const string msgTTSimpleArea = @"I am a box to keep the data for your Task or Project. Double click me to edit a Task or Project. See what the icons mean here. :)";
        public const string msgTTUnreadEmailsCount = "I show you how many Unread emails you have for the Task.";
        public const string msgTTNewMessagesCount = "I show you how many New emails have been received.";

        public const string msgTTAreaComboObjective = @"Enter your Strategic objective here for what you are going to achieve long term. Once you press [Enter], the item will be saved. To delete an item from this list, please select it and choose Delete action from right-click menu.";
        public const string msgTTAreaTask = @"Write down your task here. Use the SMART format to be more effective.";
        public const string msgTTAreaExpectations = @"Describe here what your success will look like. It could be a certain deliverable or metric.";
        public const string msgTTAreaAccountable = @"Write here who will lead the Task. Once you press [Enter], the name of the person will be saved for use elsewhere. To delete an item from this list, please select it and choose Delete action from right-click menu.";
        public const string msgTTAreaDueTask = @"Define when the Task is due.";
        public const string msgTTAreaPriority = @"I will show you the priority color.";
        public const string msgTTAreaImportance = @"Use me to define the Importance of a Task.";
        public const string msgTTAreaUrgency = @"Use me to set the Urgency of the Task.";
        public const string msgTTAreaDifficulty = @"Set how Difficult the Task is to complete. If the same tasks are equal in priority then the less difficult Task will pay off quicker for you.";
        public const string msgTTAreaCompleteness = @"Use me to measure the Completeness of the Task.";
        public const string msgTTAreaRisk = @"Well, the Risk of a delay may happen. Better measure this and take actions accordingly.";
        public const string msgTTAreaSave = @"Save your effort!";
        public const string msgTTAreaCancel = @"No, do not need to save, cancel all changes.";
        public const string msgTTAreaShowHideSubtasks = @"Push me to Show or Hide your next level of tasks.";

        public const string msgLoadingDataFromOutlook = "Loading data from Outlook...";
        public const string msgOutlookNotInitializedOrNotInstalled = "Sorry, Outlook not initialized or not installed. Please restart VisioTask and try again.";

        public const string msgTTFileListForm = @"Here, your files or links to them are kept. If you put the cursor over a file, there will be a tip where the actual file is stored. You can add links to files or move files by using buttons. You can easily move or copy your files by drag-n-drop from here to another Task box. For this, the select file(s) and drag them to another Task. Keep the [SHIFT] button pressed to select a group of files and move. Keep the [CTRL] button pressed to select files and copy a link to them. See what the buttons here can do for you.";
        public const string msgTTFileAdd = @"Push me to add a link to the file. The file will be kept in the original folder anywhere in the world. You can now quickly open and access it by double clicking the file name in the list here. All to save your time!";
        public const string msgTTFileMove = @"Press me to move a file to the Task folder and add it to the list here. Now your files are stored in an easy way with the Task.";
        public const string msgTTFileOpenFolder = @"I will open the folder where the selected file is stored in case you need that.";
        public const string msgTTFileSend = @"Select file(s) and click me to quickly attach and send files by email.";
        public const string msgTTFileDelete = @"When there is no need to keep a file or link, click me to move it to the trash can in VisioTask. The actual file will still be kept in the folder.";

        public const string msgTTRecycleForm = @"Yep, here all the deleted Tasks or other items are kept until you delete them completely. You can restore a deleted Task or Project by drag-n-dropping it back to the working desk or dropping any of items to a Task. Your deleted e-mails in VisioTask are still kept in Outlook for safety. After draining, your Files are NOT physically deleted, but rather moved to the Windows trash can. You can restore them from there in case you need them.";
        public const string msgTTGridRecycle = @"Yep, this is the trash can. Delete something you do not need any longer to see how this works.";
        /// <summary>
        /// These are used in pairs, with a count placed between msgSearchDblClick1 and 2, or
        /// between msgSearchTotal1 and 2. The spaces at the joins are inside the strings. Example:
        /// "Total " + 42 + " results" gives "Total 42 results".
        /// </summary>
        public const string msgSearchDblClick1 = "Double click here to show ";
        public const string msgSearchDblClick2 = " more results.";
        public const string msgSearchTotal1 = "Total ";
        public const string msgSearchTotal2 = " results";

        /// <summary>
        /// Ends with a comma and a space so that a name can be appended directly.
        /// </summary>
        public const string msgSplashWelcome = "Welcome home, ";
        public const string msgSplashWelcomeExpired = "You are using free trial version and trial period is over now. Please activate full version via My Status in the context menu. Thank you!";
        public const string msgSplashWelcomeFree = "Hi! How are you today? You are using FREE version of VisioTask. Enjoy!";


        public const string msgMailReceiverMsg1 = "I am now checking for new emails. Hold on.";

        /// <summary>
        /// This text and the other receiver texts ending in "in" stop mid-sentence. The retry
        /// interval has to be appended for them to read correctly.
        /// </summary>
        public const string msgMailReceiverFailed = "I've failed to receive your emails. Will try again in";

        public const string msgMailReceiverMsg2 = "I've just asked Outlook for a list of new emails.";
        public const string msgMailReceiverMsg3 = "I've got list of new emails. I am now recieving your new emails from Outlook. Please hold on.";
        public const string msgMailRecieverReceiptFailed = "I could not receive emails from the Outlook. Will try again in";

        public const string msgMailReceiverMsg4 = "OK, I am now downloading your new emails.";
        public const string msgMailReceiverFailed2 = "I could not download your emails, possibly Outlook is busy now. No worries, I'll try again in";
        public const string msgMailRecieverOK = "All good, I've downloaded all your emails. I'll check for new emails again in";

        /// <summary>
        /// These hold identifier-like values rather than sentences, so changing the text changes
        /// the identifier itself, not just wording.
        /// </summary>
        public const string scReceivePeriodStart = "ReceivePeriodStart";
        public const string scLastUpdate = "LastUpdate";
        public const string scConnectionErrorCount = "ConnectionErrorCount";

        public const string scOldVersionNumber = "OldVersionNumber";
        public const string scNewVersionNumber = "NewVersionNumber";

        public const string msgUpdateFormAsking = "I've just found a new version of software at VisioTask site. Do you want me to …";

        public const string msgNotSortedMailAreaHaveNoFileList = "Sorry! Not Sorted Mails does not have file list.";

        /// <summary>
        /// The file name goes between msgBrokenLinkDropped1 and 2. In these verbatim strings each
        /// doubled quote stands for one quote character.
        /// </summary>
        public const string msgBrokenLinkDropped1 = @"Oops! The file """"";
        public const string msgBrokenLinkDropped2 = @""""" you are trying to restore does not exist in the folder any longer. I can't restore this file. Try to find this file somewhere else.";

        public const string msgBrokenLinkFileInfoNotExists = "FileInfo for this Link not exists any longer.";

        public const string msgDeleting = "I am now deleting emails. Please hold on.";
        public const string msgRestoring = "I am now restoring emails. Please hold on.";

        public const string msgShutdown = " I am saving the last changes before shutdown. Application will shutdown shortly. Please hold on.";
        public const string msgDoubleRun = "Oops! :) VisioTask has been already launched and should not be duplicated. Please switch to opened VisioTask or restart your PC and launch again.";

        /// <summary>
        /// {0} is a string.Format placeholder for the remaining days. For example, 12 gives "There
        /// are 12 days left to use it." Any literal braces added to this text would need doubling.
        /// </summary>
        public const string msgAboutTrialPeriod = "You are using free trial version of VisioTask. There are {0} days left to use it. You may want to activate full version. Please click [Get Activation Key] in My Status window to activate full version.";
        public const string msgAboutExpired = "You are using free version of VisioTask and trial period is now expired. Creating of new Tasks or Projects, receiving emails, adding more files are not possible now, as these functions are disabled.";
        public const string msgAboutExpired2 = "Please note, that your emails are kept safely in your email client and your files are in the folders. Please click [Get Activation Key] button to activate full version. Thank you for using our products!";
        public const string msgAboutFreeVersion = "You are using FREE version of VisioTask. Enjoy!";
        public const string msgAboutFeedback = "We are working hard to make it helpful for you. We very appreciate any your feedback, please drop us an email at info@support.example or leave it at wwww.support.example\\contacts.html. Thank you!";


        /// <summary>
        /// The colours named in these tooltips match the sandclock icons chosen in
        /// MailTrackingImageDictionagy: yellow for waiting reply, red for overdue.
        /// </summary>
        public const string AllTrackingStatusComboBoxTooltip = "Slide me to blue position to see all emails.";
        public const string WhaitReplyTrackingStatusComboBoxTooltip = "Slide me to yellow position to see all emails with follow up.";
        public const string WhaitReplyOverdueTrackingStatusComboBoxTooltip = "Slide me to red position to see emails with expired follow up time.";
        public const string TrackingStatusIndicatorTooltip = "Click me to set email for follow up. I’ll track it and will indicate with sandglass when response is received or due time is expired. You may set due time via right click menu. It is an easy way to track if so awaited response is now received or still due.";


        /// <summary>
        /// The numeric suffixes follow the order the texts describe: loading data, loading
        /// libraries, tasks ready, first mail download, download done.
        /// </summary>
        public const string msgGenInitLoading1 = "Hi! I'm now loading your data. Please hold on for a minute.";
        public const string msgGenInitLoading2 = "I'm now loading .NET libraries and tasks' data. When app is launched after PC reboot, it takes a bit of time. Please hold on. Thanks!";
        public const string msgGenInitLoading3 = "Tasks' data is loaded OK. If you'd like, you can work with your tasks for now while I'm loading your emails' data. It may take a little while.";
        public const string msgGenInitLoading4 = "Hi! I'm now downloading your emails for the first time. Please, hold on.";
        public const string msgGenInitLoading5 = "I've just successfully downloaded all your emails. Enjoy!";
    }
}
