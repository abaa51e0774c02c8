using System;
using System.Linq;
using DataProvaiders.Helpers;
using DataProviders;
using DataProviders.Enums;
using DataProviders.Models;
using Xunit;

namespace VisioTask.Tests.DataProviders
{
    /// <summary>
    /// The mail groups of a task, as the group list (DataViewModels MailGroupsProvaider) and the drop of
    /// groups onto another task (VisioTask AreaCtrl) call them.
    /// </summary>
    public class MailGroupDataProviderTests
    {
        private const string Area = "AREA1";
        private const string OtherArea = "AREA2";

        /// <summary>
        /// Every paging test relies on this order: the group whose newest mail is latest comes
        /// first.
        /// </summary>
        private static readonly MailGroupOrderByField NewestFirst =
            new MailGroupOrderByField(MailGroupOrderByFields.LatestReceivedTime, SortingOrder.Desc);

        [Fact]
        public void GroupsOfArea_CountAndPagesNewestFirst()
        {
            using (var db = new TestDatabase())
            {
                // The newest mail of "Budget" is at minute 5 and of "Trip" at minute 9, so "Trip"
                // leads. The AREA2 group at minute 20 would lead instead if the area filter let it
                // through.
                string older = MailRows.Group(db, Area, "Budget");
                MailRows.Mail(db, Area, older, 1, unread: false);
                // The apostrophes are written escaped by MailRows and must come back unescaped as
                // the sender and the displayed subject.
                MailRows.Mail(db, Area, older, 5, senderName: "O'Brien", subject: "Re: Budget's plan");
                string newer = MailRows.Group(db, Area, "Trip");
                MailRows.Mail(db, Area, newer, 9, unread: false);
                string foreign = MailRows.Group(db, OtherArea, "Elsewhere");
                MailRows.Mail(db, OtherArea, foreign, 20);
                var provider = new MailGroupDataProvider();

                Assert.Equal(2, provider.GetMaiGroupsCount(Area, ReadStatus.All, null, TrackingCondition.All));
                // With a page size of 1, each call returns exactly one group, and the two calls
                // between them must cover both groups of the area.
                MailGroupModel[] first = provider.GetMailGroups(Area, 0, 1, NewestFirst, ReadStatus.All, null, TrackingCondition.All).ToArray();
                MailGroupModel[] second = provider.GetMailGroups(Area, 1, 1, NewestFirst, ReadStatus.All, null, TrackingCondition.All).ToArray();

                Assert.Equal(newer, Assert.Single(first).Guid);
                MailGroupModel budget = Assert.Single(second);
                Assert.Equal(older, budget.Guid);
                Assert.Equal(2, budget.MailsCount);
                // Only the minute-5 mail keeps the default unread flag, so 1 of the 2 mails is
                // unread.
                Assert.Equal(1, budget.UnreadMailsCount);
                Assert.Equal("O'Brien", budget.LastMailSender);
                Assert.Equal("Re: Budget's plan", budget.DisplayingSubject);
                // DateTime equality compares ticks only, so this holds whatever Kind the provider
                // gives the parsed time.
                Assert.Equal(MailRows.BaseTimeUtc.AddMinutes(5), budget.LastMailReceivedTime);
            }
        }

        [Fact]
        public void ReadFilter_KeepsGroupsWithUnreadMailOrMailAfterTheLimit()
        {
            using (var db = new TestDatabase())
            {
                string unread = MailRows.Group(db, Area, "Unread");
                MailRows.Mail(db, Area, unread, 1);
                string readOld = MailRows.Group(db, Area, "Read old");
                MailRows.Mail(db, Area, readOld, 2, unread: false);
                string readNew = MailRows.Group(db, Area, "Read new");
                MailRows.Mail(db, Area, readNew, 30, unread: false);
                var provider = new MailGroupDataProvider();
                // The limit sits at minute 10. "Read new" (minute 30) falls after it and "Read
                // old" (minute 2) before it.
                DateTime limit = MailRows.BaseTimeUtc.AddMinutes(10);

                // With no limit, only groups holding unread mail count.
                Assert.Equal(1, provider.GetMaiGroupsCount(Area, ReadStatus.Unread, null, TrackingCondition.All));
                Assert.Equal(new[] { unread }, provider.GetMailGroups(Area, 0, 10, NewestFirst, ReadStatus.Unread, null, TrackingCondition.All).Select(g => g.Guid));
                Assert.Equal(2, provider.GetMaiGroupsCount(Area, ReadStatus.Unread, limit, TrackingCondition.All));
                // Newest first puts "Read new" (minute 30) ahead of "Unread" (minute 1).
                Assert.Equal(new[] { readNew, unread }, provider.GetMailGroups(Area, 0, 10, NewestFirst, ReadStatus.Unread, limit, TrackingCondition.All).Select(g => g.Guid));
            }
        }

        [Fact]
        public void TrackingFilter_SelectsTrackedAndOverdueGroups()
        {
            using (var db = new TestDatabase())
            {
                string plain = MailRows.Group(db, Area, "Plain");
                MailRows.Mail(db, Area, plain, 1);
                string waiting = MailRows.Group(db, Area, "Waiting");
                int waitingMail = MailRows.Mail(db, Area, waiting, 2);
                string overdue = MailRows.Group(db, Area, "Overdue");
                int overdueMail = MailRows.Mail(db, Area, overdue, 3);
                var tracking = new TrackingTasksDataProvider();
                var mails = new MailsDataProvider();
                // The reply window of "Waiting" runs from now to three days ahead. The window of
                // "Overdue" ended yesterday, so only that group needs attention.
                tracking.BeginMailTracking(mails.GetMails(waiting).Single(), DateTime.Now, DateTime.Now.AddDays(3));
                tracking.BeginMailTracking(mails.GetMails(overdue).Single(), DateTime.Now.AddDays(-3), DateTime.Now.AddDays(-1));
                var provider = new MailGroupDataProvider();

                Assert.Equal(3, provider.GetMaiGroupsCount(Area, ReadStatus.All, null, TrackingCondition.All));
                Assert.Equal(2, provider.GetMaiGroupsCount(Area, ReadStatus.All, null, TrackingCondition.OnlyTracking));
                // "Overdue" has its mail at minute 3 and "Waiting" at minute 2, hence this order.
                Assert.Equal(new[] { overdue, waiting }, provider.GetMailGroups(Area, 0, 10, NewestFirst, ReadStatus.All, null, TrackingCondition.OnlyTracking).Select(g => g.Guid));
                Assert.Equal(1, provider.GetMaiGroupsCount(Area, ReadStatus.All, null, TrackingCondition.OnlyThoseRequiringOntrol));
                MailGroupModel late = Assert.Single(provider.GetMailGroups(Area, 0, 10, NewestFirst, ReadStatus.All, null, TrackingCondition.OnlyThoseRequiringOntrol));
                Assert.Equal(MailTrackingStatus.ReplyExpired, late.TrackingStatus);
            }
        }

        [Fact]
        public void UpdateAreaGuidField_MovesGroupsAndTheirMails()
        {
            using (var db = new TestDatabase())
            {
                string moved = MailRows.Group(db, Area, "Moved");
                int mail = MailRows.Mail(db, Area, moved, 1);
                string stays = MailRows.Group(db, Area, "Stays");
                MailRows.Mail(db, Area, stays, 2);
                var provider = new MailGroupDataProvider();

                provider.UpdateAreaGuidField(new[] { moved }, OtherArea);

                Assert.Equal(new[] { stays }, provider.GetMailGroups(Area, 0, 10, NewestFirst, ReadStatus.All, null, TrackingCondition.All).Select(g => g.Guid));
                Assert.Equal(new[] { moved }, provider.GetMailGroups(OtherArea, 0, 10, NewestFirst, ReadStatus.All, null, TrackingCondition.All).Select(g => g.Guid));
                // The mail row itself must carry the new area, not only its group.
                Assert.Equal(OtherArea, db.Execute("SELECT areaGuid FROM MailData WHERE mailId = @id", "@id", mail));
            }
        }

        [Fact]
        public void DeleteMailGroups_RemovesTheGroupRowsOnly()
        {
            using (var db = new TestDatabase())
            {
                string gone = MailRows.Group(db, Area, "Gone");
                int mail = MailRows.Mail(db, Area, gone, 1);
                string kept = MailRows.Group(db, Area, "Kept");
                MailRows.Mail(db, Area, kept, 2);
                var provider = new MailGroupDataProvider();

                provider.DeleteMailGroups(new[] { gone });

                Assert.Equal(1, provider.GetMaiGroupsCount(Area, ReadStatus.All, null, TrackingCondition.All));
                // SQLite's COUNT(*) comes back as a 64-bit integer, hence 0L rather than 0.
                Assert.Equal(0L, db.Execute("SELECT COUNT(*) FROM MailGroupData WHERE mailGroupGuid = @g", "@g", gone));
                // The mail row survives and still points at the deleted group's guid.
                Assert.Equal(gone, db.Execute("SELECT groupGuid FROM MailData WHERE mailId = @id", "@id", mail));
            }
        }
    }
}
