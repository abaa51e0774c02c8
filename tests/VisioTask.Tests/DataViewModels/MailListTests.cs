using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using DataProvaiders.Helpers;
using DataProviders;
using DataProviders.Enums;
using DataProviders.Models;
using DataViewModels.VirtualizList;
using Xunit;

namespace VisioTask.Tests.DataViewModels
{
    /// <summary>
    /// The mail lists of DataViewModels through the classes they call: MailGroupsProvaider, MailGroupViewModel
    /// and MailViewModel hold WPF values (Color, Thickness) and can't be loaded here, so the
    /// virtual list pages DataProviders' groups as MailGroupsProvaider fetches them, and the DataProviders calls are
    /// made with the arguments the view models pass.
    /// </summary>
    public class MailListTests
    {
        /// <summary>
        /// With two groups per page, the three groups span two pages. Index 2 is the only item on
        /// page 1.
        /// </summary>
        private const int PageSize = 2;

        /// <summary>
        /// Pages the groups of an area the way MailGroupsProvaider does, without its colours.
        /// </summary>
        private sealed class GroupsPages : IItemsProvider<MailGroupModel>
        {
            private readonly MailGroupDataProvider _groups = new MailGroupDataProvider();
            /// <summary>
            /// The count is cached. Only the constructor and UpdateItems refresh it, so a filter
            /// change shows only after UpdateItems.
            /// </summary>
            private int _count;

            public ReadStatus ReadStatus = ReadStatus.All;
            public TrackingCondition Tracking = TrackingCondition.All;

            public GroupsPages()
            {
                _count = FetchCount();
            }

            /// <summary>
            /// Empty accessors, because nothing here raises PropertyChanged.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            public event EventHandler DataChangedEvent;

            public int Count => _count;

            private int FetchCount() => _groups.GetMaiGroupsCount("A", ReadStatus, null, Tracking);

            public IList<MailGroupModel> FetchRange(int startIndex, int pageCount, out int overallCount)
            {
                // Every page reports the cached count rather than querying it again.
                overallCount = _count;
                // Newest received first. The groups get minutes 3, 2 and 1, so the order is g3,
                // g2, g1.
                var order = new MailGroupOrderByField(MailGroupOrderByFields.LatestReceivedTime, SortingOrder.Desc);
                return _groups.GetMailGroups("A", startIndex, pageCount, order, ReadStatus, null, Tracking).ToList();
            }

            public void UpdateItems()
            {
                _count = FetchCount();
                // The collection answers this event with one Reset and drops its loaded pages, as
                // the test checks.
                DataChangedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        private static int Mail(TestDatabase db, string guid, string group, int minute, bool unread)
        {
            // A fixed date in an invariant format, so the stored text sorts in time order. Minutes
            // 1 to 4 give the groups their order.
            string received = new DateTime(2026, 12, 1, 8, minute, 0).ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
            // last_insert_rowid returns the new mail id, which is reused as the rowid of the
            // full-text row below.
            long id = (long)db.Execute(
                "INSERT INTO MailData (mailGuid, entryId, areaGuid, groupGuid, receivedTime, unread, parsedSubject, isIncoming, mailStatus) " +
                "VALUES (@mail, @mail, 'A', @group, @received, @unread, @mail, @type, 3); SELECT last_insert_rowid();",
                "@mail", guid, "@group", group, "@received", received, "@unread", unread ? 1 : 0, "@type", (int)MailSendReceiveType.Received);
            db.Execute("INSERT INTO MailFTS (rowid, mailId, subject, body, senderName, senderAddress) VALUES (@id, @id, @mail, '', 'Sender', @address)",
                "@id", id, "@mail", guid, "@address", guid + "@example.com");
            // The group row is inserted only if it is missing, so a second mail in the same group
            // adds no duplicate.
            db.Execute("INSERT INTO MailGroupData (mailGroupGuid, areaGuid, subject) " +
                "SELECT @group, 'A', @group WHERE NOT EXISTS (SELECT 1 FROM MailGroupData WHERE mailGroupGuid = @group)", "@group", group);
            return (int)id;
        }

        /// <summary>
        /// Asks for the item and waits until the pool thread has filled its whole page.
        /// </summary>
        private static IList<string> PageOf(AsyncVirtualizingCollection<MailGroupModel> groups, int index)
        {
            // Reading the item starts the page load. The item is already there while its Data is
            // still null.
            Assert.NotNull(groups[index]);
            IList<string> guids = null;
            // Waits up to 10 seconds for the pool thread.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                DataPage<MailGroupModel> page;
                // The page number is the index divided by the page size. For example, index 2 is
                // on page 1.
                if (!groups.Pages.TryGetValue(index / PageSize, out page) || page.Items.Any(item => item.Data == null))
                {
                    return false;
                }
                guids = page.Items.Select(item => item.Data.Guid).ToList();
                return true;
            }, 10000));
            return guids;
        }

        [Fact]
        public void GroupList_PagesTheAreasGroups_WithUnreadAndTrackingFilters()
        {
            using (var db = new TestDatabase())
            {
                Mail(db, "m1", "g1", 1, true);
                Mail(db, "m2", "g2", 2, false);
                int tracked = Mail(db, "m3", "g3", 3, true);
                // This mail is moved to area B right after insertion, so area A keeps three
                // groups.
                Mail(db, "other", "gB", 4, true);
                db.Execute("UPDATE MailData SET areaGuid = 'B' WHERE groupGuid = 'gB'; UPDATE MailGroupData SET areaGuid = 'B' WHERE mailGroupGuid = 'gB'");
                // The mail also gets a task ending tomorrow, which makes g3 the only tracked
                // group.
                db.Execute("UPDATE MailData SET mailTrackingStatus = 2 WHERE mailId = @id; " +
                    "INSERT INTO MailTrackingTask (trackingMailId, startDate, endDate, correspondentAddress) VALUES (@id, @start, @end, 'x@example.com')",
                    "@id", tracked, "@start", DateTime.Now, "@end", DateTime.Now.AddDays(1));

                var pages = new GroupsPages();
                var groups = new AsyncVirtualizingCollection<MailGroupModel>(pages, PageSize, 60000);
                int resets = 0;
                ((INotifyCollectionChanged)groups).CollectionChanged += (sender, e) => resets += e.Action == NotifyCollectionChangedAction.Reset ? 1 : 0;

                Assert.Equal(3, groups.Count);
                Assert.Equal(new[] { "g3", "g2" }, PageOf(groups, 0));
                Assert.Equal(new[] { "g1" }, PageOf(groups, 2));

                pages.ReadStatus = ReadStatus.Unread;
                pages.UpdateItems();
                Assert.Equal(1, resets);
                Assert.Empty(groups.Pages);
                Assert.Equal(2, groups.Count);
                // g2 has no unread mail and drops out. Index 1 is now on page 0, together with g3.
                Assert.Equal(new[] { "g3", "g1" }, PageOf(groups, 1));

                pages.ReadStatus = ReadStatus.All;
                pages.Tracking = TrackingCondition.OnlyTracking;
                pages.UpdateItems();
                Assert.Single(groups);
                Assert.Equal(new[] { "g3" }, PageOf(groups, 0));
            }
        }
    }
}
