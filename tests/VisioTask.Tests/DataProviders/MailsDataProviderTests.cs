using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using DataProvaiders;
using DataProvaiders.Helpers;
using DataProviders;
using DataProviders.Enums;
using DataProviders.Models;
using Xunit;

namespace VisioTask.Tests.DataProviders
{
    /// <summary>
    /// Mails of a task and of a group, as the mail lists (DataViewModels), the tooltip (VisioTask MailTooltipWindow),
    /// the recycle bin (VisioTask RecycleManager, AreaCtrl) and mail saving (VisioTask MailDataSQLiteCoder)
    /// call them.
    /// </summary>
    public class MailsDataProviderTests
    {
        private const string Area = "AREA1";

        [Fact]
        public void MailsOfArea_CountAndPagesSortedBySender()
        {
            using (var db = new TestDatabase())
            {
                string g1 = MailRows.Group(db, Area, "One");
                MailRows.Mail(db, Area, g1, 1, senderAddress: "carl@example.com");
                MailRows.Mail(db, Area, g1, 2, senderAddress: "ann@example.com", unread: false);
                string g2 = MailRows.Group(db, Area, "Two");
                MailRows.Mail(db, Area, g2, 3, senderAddress: "bob@example.com");
                string other = MailRows.Group(db, "AREA2", "Other");
                MailRows.Mail(db, "AREA2", other, 4, senderAddress: "zed@example.com");
                var provider = new MailsDataProvider();
                // Every mail keeps the default sender name, so only the addresses tell the rows
                // apart in this order.
                var bySender = new MailOrderByField(MailsOrderByFields.sender, SortingOrder.Ascending);

                // The AREA2 mail is left out, and of the three AREA1 mails the one at minute 2 is
                // read.
                Assert.Equal(3, provider.GetMailsCount(Area, ReadStatus.allMails, TrackingCondition.All));
                Assert.Equal(2, provider.GetMailsCount(Area, ReadStatus.unreadMail, TrackingCondition.All));
                Assert.Equal(new[] { "ann@example.com", "bob@example.com" },
                    provider.GetMails(Area, 0, 2, bySender, ReadStatus.allMails, TrackingCondition.All).Select(m => m.SenderAddress));
                // The second argument is a row offset: skip 2, take 2 leaves only the third
                // address. As a page index, 2 would start at row 4 and return nothing.
                Assert.Equal(new[] { "carl@example.com" },
                    provider.GetMails(Area, 2, 2, bySender, ReadStatus.allMails, TrackingCondition.All).Select(m => m.SenderAddress));
            }
        }

        [Fact]
        public void MailsOfGroup_NewestFirstWithTheLastMailAndUnescapedText()
        {
            using (var db = new TestDatabase())
            {
                string g = MailRows.Group(db, Area, "Offer");
                MailRows.Mail(db, Area, g, 1, unread: false, subject: "Offer");
                int last = MailRows.Mail(db, Area, g, 7, senderName: "D'Arcy", senderAddress: "d'arcy@example.com", subject: "Re: Offer's terms");
                var provider = new MailsDataProvider();

                // Descending receivedTime puts the minute-7 mail first.
                MailModel[] mails = provider.GetMails(g, new OrderByField("receivedTime", SortingOrder.Desc), ReadStatus.All, null, TrackingCondition.All).ToArray();
                MailModel lastMail = provider.GetMailGroupLastMail(g, ReadStatus.All, null, TrackingCondition.All);

                Assert.Equal(2, mails.Length);
                Assert.Equal(last, mails[0].Key);
                Assert.Equal(last, lastMail.Key);
                Assert.Equal("D'Arcy", lastMail.SenderName);
                Assert.Equal("d'arcy@example.com", lastMail.SenderAddress);
                Assert.Equal("Re: Offer's terms", lastMail.Subject);
                // The subject was stored escaped, and both the raw and the displayed subject must
                // come back unescaped.
                Assert.Equal("Re: Offer's terms", lastMail.DisplayingSubject);
                Assert.Equal(MailSendReceiveType.Received, lastMail.MailType);
                Assert.Equal(ReadStatus.Unread, lastMail.ReadStatus);
                // A null order is accepted, and of the two mails only the minute-7 one is unread.
                Assert.Single(provider.GetMails(g, null, ReadStatus.Unread));
            }
        }

        [Fact]
        public void MailBody_ByGuidAndByKey_IsUnescaped()
        {
            using (var db = new TestDatabase())
            {
                string g = MailRows.Group(db, Area, "Body");
                // The doubled quote checks that reading back does not collapse a literal '' in the
                // text into one quote.
                int id = MailRows.Mail(db, Area, g, 1, body: "It's 'quoted'' text");
                var provider = new MailsDataProvider();

                Assert.Equal("It's 'quoted'' text", provider.GetMailBody(MailRows.MailGuid(db, id)));
                Assert.Equal("It's 'quoted'' text", provider.GetMailBody(id));
            }
        }

        [Fact]
        public void Recipients_StoredInTheCallersTransactionAndLoadedByTheModel()
        {
            using (var db = new TestDatabase())
            {
                string g = MailRows.Group(db, Area, "Sent");
                int id = MailRows.Mail(db, Area, g, 1, type: MailSendReceiveType.Sent);
                var provider = new MailsDataProvider();
                // The provider writes through the caller's connection, so the rows exist only once
                // this transaction commits.
                using (SQLiteConnection connection = new DbConnectionBuilder().CreateConnection())
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        // The empty and null addresses are not kept, as the two-address result
                        // below shows.
                        provider.InsertMailRecipientAdresses(id, new[] { "x@example.com", "", null, "y@example.com" }, connection);
                        transaction.Commit();
                    }
                }

                MailModel mail = provider.GetMails(g).Single();

                Assert.Equal(new[] { "x@example.com", "y@example.com" }, mail.RecipientAddresses);
                Assert.Equal(MailSendReceiveType.Sended, mail.MailType);
            }
        }

        [Fact]
        public void RecycleFlag_HidesTheMailAndRestoreShowsIt()
        {
            using (var db = new TestDatabase())
            {
                string g = MailRows.Group(db, Area, "Bin");
                int id = MailRows.Mail(db, Area, g, 1);
                MailRows.Mail(db, Area, g, 2);
                var provider = new MailsDataProvider();
                string guid = MailRows.MailGuid(db, id);

                // 1 moves the mail to the recycle bin and hides it from both the count and the
                // group list. 0 brings it back.
                provider.UpdateMailInRecycleProperty(guid, 1);
                Assert.Equal(1, provider.GetMailsCount(Area, ReadStatus.All, TrackingCondition.All));
                Assert.DoesNotContain(id, provider.GetMails(g).Select(m => m.Key));

                provider.UpdateMailInRecycleProperty(guid, 0);
                Assert.Equal(2, provider.GetMailsCount(Area, ReadStatus.All, TrackingCondition.All));
            }
        }

        [Fact]
        public void UpdateMailUnreadStatus_SwitchesEveryMailAndItsStatus()
        {
            using (var db = new TestDatabase())
            {
                string g = MailRows.Group(db, Area, "Read");
                MailRows.Mail(db, Area, g, 1);
                MailRows.Mail(db, Area, g, 2);
                MailRows.Mail(db, Area, g, 3, type: MailSendReceiveType.Sended, unread: false);
                var provider = new MailsDataProvider();
                // ToList fixes the models before the call, and the same variable is passed by ref
                // to both updates.
                IEnumerable<MailModel> mails = provider.GetMails(g).ToList();

                provider.UpdateMailUnreadStatus(ref mails, ReadStatus.Read);

                MailModel[] stored = provider.GetMails(g, new OrderByField("receivedTime", SortingOrder.Asc)).ToArray();
                Assert.All(stored, m => Assert.Equal(ReadStatus.Read, m.ReadStatus));
                // Ordered by time, the two received mails turn MailReceivedRead and the sent one
                // stays MailSended.
                Assert.Equal(new[] { MailStatus.MailReceivedRead, MailStatus.MailReceivedRead, MailStatus.MailSended }, stored.Select(m => m.MailStatus));
                Assert.Equal(0, provider.GetMailsCount(Area, ReadStatus.Unread, TrackingCondition.All));

                provider.UpdateMailUnreadStatus(ref mails, ReadStatus.Unread);
                // The earliest mail is a received one, so it shows the unread received status
                // again.
                Assert.Equal(MailStatus.MailReceivedUnread, provider.GetMails(g, new OrderByField("receivedTime", SortingOrder.Asc)).First().MailStatus);
            }
        }
    }
}
