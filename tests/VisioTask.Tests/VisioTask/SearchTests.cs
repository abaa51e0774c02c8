using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DataProviders.Enums;
using Xunit;

namespace VisioTask.Tests.VisioTask
{
    /// <summary>
    /// Tasks, subtasks, mails and files found by text through DBQueryQueue.EnqueueSearchTask;
    /// what is in the recycle bin is not found.
    /// </summary>
    public class SearchTests
    {
        /// <summary>
        /// Waits at most DbQueue.Bound for the search to signal, so a stalled queue fails the test
        /// instead of hanging it. Every result must be of the asked type, and the guids come back
        /// in result order.
        /// </summary>
        static List<string> Search(string text, ObjectType type)
        {
            SearchObject so = new SearchObject();
            so.searchString = text;
            so.objectType = type;
            so.endEvent = new ManualResetEvent(false);
            DbQueue.Ready().EnqueueSearchTask(so);
            Assert.True(so.endEvent.WaitOne(DbQueue.Bound));
            Assert.All(so.searchResults, r => Assert.Equal(type, r.objectType));
            return so.searchResults.Select(r => r.objectGuid).ToList();
        }

        static MailData NewMail(string subject, bool inRecycle)
        {
            MailData mail = new MailData();
            mail.mailGuid = Guid.NewGuid().ToString();
            mail.EntryId = Guid.NewGuid().ToString("N");
            mail.subject = subject;
            mail.parsedSubject = subject;
            mail.senderName = "Marta Quist";
            mail.body = "Numbers attached";
            mail.receivedTimeUTC = DateTime.UtcNow;
            mail.inRecycle = inRecycle;
            return mail;
        }

        [Fact]
        public void SearchByText_FindsTasksSubtasksMailsAndFiles_ButNotRecycledOnes()
        {
            using (new TestDatabase())
            {
                AreaInfoData budget = AreaStorageTests.NewArea("Quarterly budget review", "Collect invoices", "Budget draft");
                budget.subtaskList[0].who = "Marta";
                AreaInfoData recycled = AreaStorageTests.NewArea("Old budget");
                recycled.inRecycle = true;
                AreaInfoData other = AreaStorageTests.NewArea("Holiday plan", "Book budget hotel");
                // The task stays live but its only subtask is recycled, so "budget" must not find
                // this subtask.
                other.subtaskList[0].inRecycle = true;
                AreaStorageTests.SaveArea(budget);
                AreaStorageTests.SaveArea(recycled);
                AreaStorageTests.SaveArea(other);
                MailData mail = NewMail("Budget numbers", false);
                DbQueue.Ready().EnqueueSaveTask(mail);
                DbQueue.Ready().EnqueueSaveTask(NewMail("Budget numbers (old)", true));
                FileInfoData file = new FileInfoData();
                file.fileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Budget 2027.xlsx");
                DbQueue.Ready().EnqueueSaveTask(file);
                // All saves must be written before the searches run.
                DbQueue.Flush();

                Assert.Equal(new[] { budget.areaGuid }, Search("budget", ObjectType.area));
                // Words match in any order.
                Assert.Equal(new[] { budget.areaGuid }, Search("review quarterly", ObjectType.area));
                // A quoted phrase must appear in that order, and the title reads "Quarterly budget
                // review".
                Assert.Empty(Search("\"review quarterly\"", ObjectType.area));
                Assert.Equal(new[] { budget.subtaskList[1].subtaskGuid }, Search("budget", ObjectType.subtask));
                // Finds the subtask by its who field, not its name.
                Assert.Equal(new[] { budget.subtaskList[0].subtaskGuid }, Search("marta", ObjectType.subtask));
                // "budget" is in the subject and "marta" in the sender name, so the words may
                // match different fields. The recycled copy is left out.
                Assert.Equal(new[] { mail.mailGuid }, Search("budget marta", ObjectType.mail));
                Assert.Equal(new[] { file.fileInfoGuid }, Search("budget", ObjectType.fileInfo));
                // Whitespace alone finds nothing.
                Assert.Empty(Search("   ", ObjectType.area));
            }
        }
    }
}
