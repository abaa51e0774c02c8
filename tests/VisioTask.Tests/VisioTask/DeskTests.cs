using DataProviders.Enums;
using Xunit;

namespace VisioTask.Tests.VisioTask
{
    /// <summary>
    /// The panel of a task card (priority) and its place in the panel (weight), as
    /// AreaCtrl.CalculatePriority and CalculateWeight work them out from the task's data.
    /// </summary>
    public class DeskTests
    {
        static double Weight(AreaInfoData area)
        {
            // unreadMessageCount is worked out from mailDataList only here. Without this call the
            // weight would use an old count.
            area.CalculateUnreadCount();
            return PriorityCalculator.CalculateWeight(area.urgency, area.riskLate, area.status, area.difficulty, area.unreadMessageCount);
        }

        static MailData Mail(bool unread)
        {
            MailData mail = new MailData();
            mail.IsUnread = unread;
            return mail;
        }

        [Fact]
        public void Priority_PutsTheCardInThePanelOfItsScore()
        {
            // One combination for each panel, from Low up to Critical.
            Assert.Equal(PriorityConst.Low, PriorityCalculator.CalculatePriority(ImportanceConst.low, DifficultyConst.high, UrgencyConst.low, RiskConst.low));
            Assert.Equal(PriorityConst.Low, PriorityCalculator.CalculatePriority(ImportanceConst.medium, DifficultyConst.medium, UrgencyConst.low, RiskConst.low));
            Assert.Equal(PriorityConst.Medium, PriorityCalculator.CalculatePriority(ImportanceConst.medium, DifficultyConst.medium, UrgencyConst.medium, RiskConst.medium));
            Assert.Equal(PriorityConst.High, PriorityCalculator.CalculatePriority(ImportanceConst.high, DifficultyConst.medium, UrgencyConst.high, RiskConst.medium));
            Assert.Equal(PriorityConst.Critical, PriorityCalculator.CalculatePriority(ImportanceConst.high, DifficultyConst.low, UrgencyConst.high, RiskConst.high));
        }

        [Fact]
        public void NewMailCounts_AreKeptForTheTaskAndForTheInbox()
        {
            using (TestDatabase db = new TestDatabase())
            {
                AreaInfoData task = AreaStorageTests.NewArea("Sales");
                AreaStorageTests.SaveArea(task);
                AreaInfoData inbox = new AreaInfoData(null);
                // A NotSorted area stands for the inbox. It has no areaGuid and loads back under
                // "".
                inbox.priority = PriorityConst.NotSorted;

                // AreaCtrl.SaveNewMessageCount, twice for each: the inbox gets its own record once.
                foreach (int count in new[] { 3, 5 })
                {
                    task.newMessageCount = count;
                    inbox.newMessageCount = count + 1;
                    DbQueue.Ready().EnqueueSaveTask(new CallbackSaveItem(AreaInfoSQLiteCoder.UpdateNewMessageCountCallback, task));
                    DbQueue.Ready().EnqueueSaveTask(new CallbackSaveItem(AreaInfoSQLiteCoder.UpdateNewMessageCountCallback, inbox));
                }
                DbQueue.Flush();

                Assert.Equal(5, AreaStorageTests.LoadArea(task.areaGuid).newMessageCount);
                Assert.Equal(6, AreaStorageTests.LoadArea("").newMessageCount);
                // Two rows: the task's row and a single inbox row, not one per save.
                Assert.Equal(2L, db.Execute("SELECT COUNT(*) FROM AreaInfoData"));
            }
        }

        [Fact]
        public void Weight_RisesWithUrgencyRiskAndUnreadMail_AndFallsWithProgress()
        {
            AreaInfoData calm = new AreaInfoData(null);
            AreaInfoData urgent = new AreaInfoData(null);
            urgent.urgency = UrgencyConst.high;
            urgent.riskLate = RiskConst.high;
            Assert.True(Weight(urgent) > Weight(calm));

            double before = Weight(calm);
            calm.mailDataList.Add(Mail(true));
            calm.mailDataList.Add(Mail(true));
            calm.mailDataList.Add(Mail(false));
            // Two of the three mails are unread, and the weight rises by exactly 2, one for each
            // unread mail.
            Assert.Equal(2, Weight(calm) - before);
            Assert.Equal(2, calm.unreadMessageCount);

            AreaInfoData done = new AreaInfoData(null);
            done.status = 100;
            // This relies on a new AreaInfoData matching low urgency, low risk, status 0 and low
            // difficulty. A status of 100 then takes exactly 15 off the weight.
            Assert.Equal(PriorityCalculator.CalculateWeight(UrgencyConst.low, RiskConst.low, 0, DifficultyConst.low, 0) - 15, Weight(done));
            AreaInfoData hard = new AreaInfoData(null);
            hard.difficulty = DifficultyConst.high;
            Assert.True(Weight(hard) < Weight(new AreaInfoData(null)));
        }
    }
}
