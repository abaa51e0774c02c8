using System;
using System.Linq;
using DataProviders;
using DataProviders.Enums;
using DataProviders.Models;
using Xunit;

namespace VisioTask.Tests.DataProviders
{
    /// <summary>
    /// Reply tracking, as DataViewModels MailViewModel.ChangeTrackingStatusAsync starts and ends it and as
    /// received replies close it.
    /// </summary>
    public class TrackingTasksDataProviderTests
    {
        /// <summary>
        /// This is used as the areaGuid of the inserted rows and as the area of the mail counts.
        /// </summary>
        private const string Area = "AREA1";

        /// <summary>
        /// Reads the mail back from the database on every call, so status changes made by the
        /// tracking calls are seen. Single throws if the id is not in the group.
        /// </summary>
        private static MailModel Load(string groupGuid, int mailId)
        {
            return new MailsDataProvider().GetMails(groupGuid).Single(m => m.Key == mailId);
        }

        /// <summary>
        /// The expected values are in the same order as the out parameters: ended, pending,
        /// overdue.
        /// </summary>
        private static void Counts(int mailId, int ended, int pending, int overdue)
        {
            int e, p, o;
            new TrackingTasksDataProvider().LoadMailTasksCount(mailId, out e, out p, out o);
            Assert.Equal(new[] { ended, pending, overdue }, new[] { e, p, o });
        }

        [Fact]
        public void ReceivedMail_TrackedUntilTheReplyIsSent()
        {
            using (var db = new TestDatabase())
            {
                string g = MailRows.Group(db, Area, "Question");
                int question = MailRows.Mail(db, Area, g, 1, senderAddress: "Ann@Example.com");
                var tracking = new TrackingTasksDataProvider();

                // For a received mail, one task is opened on the sender's address.
                tracking.BeginMailTracking(Load(g, question), DateTime.Now, DateTime.Now.AddDays(2));

                TrackingTaskModel task = Assert.Single(tracking.GetTrackingTasks(question));
                // The address is stored as written, capitals included.
                Assert.Equal("Ann@Example.com", task.CorespondedAddress);
                Assert.Equal((long)MailTrackingStatus.WaitReply, db.Execute("SELECT mailTrackingStatus FROM MailData WHERE mailId = @id", "@id", question));
                Counts(question, 0, 1, 0);
                Assert.Equal(MailTrackingStatus.WaitReply, Load(g, question).TrackingStatus);

                int answer = MailRows.Mail(db, Area, g, 30, type: MailSendReceiveType.Sended, senderAddress: "me@example.com");
                new MailsDataProvider().InsertMailRecipientAdresses(answer, new[] { "ann@example.com" });
                tracking.CompliteTasksForChildMail(Load(g, answer));

                Assert.Empty(tracking.GetTrackingTasks(question));
                // With false, ended tasks are listed too, and the ended task points to the reply
                // as its child.
                Assert.Equal(answer, tracking.GetTrackingTasks(question, false).Single().ChildMailId);
                Counts(question, 1, 0, 0);
                Assert.Equal(MailTrackingStatus.ReplyReceived, Load(g, question).TrackingStatus);
                Assert.Equal(1, new MailsDataProvider().GetMailsCount(Area, ReadStatus.All, TrackingCondition.ReplyReceived));
            }
        }

        [Fact]
        public void SentMail_OneTaskPerRecipient_ClosedByTheReplyOfOne()
        {
            using (var db = new TestDatabase())
            {
                string g = MailRows.Group(db, Area, "Request");
                int request = MailRows.Mail(db, Area, g, 1, type: MailSendReceiveType.Sended, senderAddress: "me@example.com");
                // A sent mail gets one task for each recipient, so two tasks here.
                new MailsDataProvider().InsertMailRecipientAdresses(request, new[] { "ann@example.com", "bob@example.com" });
                var tracking = new TrackingTasksDataProvider();

                tracking.BeginMailTracking(Load(g, request), DateTime.Now, DateTime.Now.AddDays(2));
                Assert.Equal(new[] { "ann@example.com", "bob@example.com" }, tracking.GetTrackingTasks(request).Select(t => t.CorespondedAddress).OrderBy(a => a));

                // Only Bob replies, and in capitals. Both tasks still end (2 ended below), not
                // just Bob's.
                int reply = MailRows.Mail(db, Area, g, 20, senderAddress: "BOB@example.com");
                tracking.CompliteTasksForChildMail(Load(g, reply));

                Counts(request, 2, 0, 0);
                // The reply itself is then listed under the Tracking condition.
                Assert.Contains(reply, new MailsDataProvider().GetMails(g, null, ReadStatus.All, null, TrackingCondition.Tracking).Select(m => m.Key));
            }
        }

        [Fact]
        public void UpdateEndTrackingTime_MakesOpenTasksOverdue()
        {
            using (var db = new TestDatabase())
            {
                string g = MailRows.Group(db, Area, "Late");
                int mail = MailRows.Mail(db, Area, g, 1);
                var tracking = new TrackingTasksDataProvider();
                tracking.BeginMailTracking(Load(g, mail), DateTime.Now, DateTime.Now.AddDays(2));

                // Moving the end an hour into the past turns the one pending task into an overdue
                // one.
                tracking.UpdateEndTrackingTime(mail, DateTime.Now.AddHours(-1));

                Counts(mail, 0, 0, 1);
                Assert.Equal(1, new MailsDataProvider().GetMailsCount(Area, ReadStatus.All, TrackingCondition.ReplyExpired));
            }
        }

        [Fact]
        public void CompliteMailTracking_EndsOpenTasks()
        {
            using (var db = new TestDatabase())
            {
                string g = MailRows.Group(db, Area, "Stop");
                int mail = MailRows.Mail(db, Area, g, 1);
                var tracking = new TrackingTasksDataProvider();
                tracking.BeginMailTracking(Load(g, mail), DateTime.Now, DateTime.Now.AddDays(2));

                tracking.CompliteMailTracking(mail);

                Counts(mail, 0, 0, 0);
                Assert.Equal(MailTrackingStatus.NoTracking, Load(g, mail).TrackingStatus);
                // Once tracking is ended, no mail of the area counts as tracked.
                Assert.Equal(0, new MailsDataProvider().GetMailsCount(Area, ReadStatus.All, TrackingCondition.OnlyTracking));
            }
        }

        [Fact]
        public void MailOfUnknownDirection_IsNotTracked()
        {
            using (var db = new TestDatabase())
            {
                string g = MailRows.Group(db, Area, "Draft");
                // The direction is Non. Tracking must then create no task and leave the status at
                // 0.
                int draft = MailRows.Mail(db, Area, g, 1, type: MailSendReceiveType.Non);
                var tracking = new TrackingTasksDataProvider();

                tracking.BeginMailTracking(Load(g, draft), DateTime.Now, DateTime.Now.AddDays(1));

                Assert.Empty(tracking.GetTrackingTasks(draft, false));
                Assert.Equal(0L, db.Execute("SELECT mailTrackingStatus FROM MailData WHERE mailId = @id", "@id", draft));
                // An empty id array gives an empty result rather than a failing query.
                Assert.Empty(tracking.GetTrackingTasks(new int[0]));
            }
        }
    }
}
