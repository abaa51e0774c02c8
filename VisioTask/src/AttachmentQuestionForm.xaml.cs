using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VisioTask
{
    /// <summary>
    /// Modal question about an attachment or a file. The caller picks the question with one of the
    /// Set* methods, calls ShowDialog and reads answer, the number of the button pressed:
    /// SetQuestionNotSorted  0 open from a temp folder, 1 the same and do not remind again;
    /// SetQuestion1          0 open from a temp folder, 1 save this one to the task and open it,
    ///                       2 save all attachments and open (several only), 3 always save and open,
    ///                       4 always open from a temp folder;
    /// SetQuestion2          0 open the copy in the task folder, 1 open the attachment from the mail,
    ///                       2 always open the copy in the task folder;
    /// SetReplaceFilesRequest / SetReplaceAttachmentsRequest  0 replace, 1 skip, 2 cancel;
    /// SetDownloadFilesRequest  0 replace, 1 skip, 2 cancel, 3 replace all (several only).
    /// Closing the window without a choice gives cancel (2) for the replace questions, and -1 for the
    /// others, which the callers treat as doing nothing.
    /// The callers may ask a second question on the same form, so an answer or the close button only
    /// hides it; a hidden form is closed for good when the next one is made.
    /// </summary>
    public partial class AttachmentQuestionForm : Window
    {
        public int answer;
        private static AttachmentQuestionForm lastForm;
        private bool closeForGood;

        public AttachmentQuestionForm()
        {
            try
            {
                InitializeComponent();
                answer = -1;
                if (lastForm != null && !lastForm.IsVisible)
                {
                    lastForm.closeForGood = true;
                    lastForm.Close();
                }
                lastForm = this;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AttachmentQuestionForm", true);
            }
        }

        private void SetButtons(string question, params string[] captions)
        {
            textQuestion.Text = question;
            Button[] buttons = { button0, button1, button2, button3, button4 };
            for (int i = 0; i < buttons.Length; i++)
            {
                // A null or missing caption hides the button, so answer numbers stay fixed.
                if (i < captions.Length && captions[i] != null)
                {
                    buttons[i].Content = captions[i];
                    buttons[i].Visibility = Visibility.Visible;
                }
                else
                {
                    buttons[i].Visibility = Visibility.Collapsed;
                }
            }
        }

        public void SetQuestionNotSorted()
        {
            answer = -1;
            SetButtons("This email is not sorted to a Task yet, so its attachment can't be saved in a Task folder. It will be opened from a temporary folder.",
                "Open", "Open and do not remind me again");
        }

        public void SetQuestion1(bool severalAttachments)
        {
            answer = -1;
            SetButtons("The attachment is not saved in the Task folder yet. What would you like to do?",
                "Just open it",
                "Save it to the Task folder and open",
                severalAttachments ? "Save all attachments to the Task folder and open" : null,
                "Always save attachments to the Task folder and open",
                "Always just open attachments");
        }

        public void SetQuestion2()
        {
            answer = -1;
            SetButtons("This attachment is already saved in the Task folder. Which one would you like to open?",
                "Open the file from the Task folder",
                "Open the attachment of the email",
                "Always open the file from the Task folder");
        }

        public void SetReplaceFilesRequest(string fileName, bool severalFiles)
        {
            answer = 2;
            SetButtons("The file " + fileName + " already exists in the Task. Would you like to replace it?",
                "Replace",
                severalFiles ? "Skip this file" : "Keep the existing file",
                "Cancel");
        }

        public void SetReplaceAttachmentsRequest(string fileName, string mailSubject, bool severalFiles)
        {
            answer = 2;
            SetButtons("The attachment " + fileName + " of the email \"" + mailSubject + "\" already exists in the Task. Would you like to replace it?",
                "Replace",
                severalFiles ? "Skip this file" : "Keep the existing file",
                "Cancel");
        }

        public void SetDownloadFilesRequest(string fileName, bool severalFiles)
        {
            answer = 2;
            SetButtons("The file " + fileName + " already exists in the Task folder. Would you like to replace it?",
                "Replace",
                "Skip",
                "Cancel",
                severalFiles ? "Replace all" : null);
        }

        private void AnswerButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                answer = int.Parse((string)((Button)sender).Tag);
                Hide();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "AnswerButton_Click", true);
            }
        }

        private void QuestionWindow_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape closes with the answer that was preset for closing.
            if (e.Key == Key.Escape)
            {
                Hide();
            }
        }

        private void QuestionWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!closeForGood)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
