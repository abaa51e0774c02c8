using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DataProviders.Enums;
using Microsoft.Office.Interop.Outlook;
using OutlookStandIn;
using Xunit;

namespace VisioTask.Tests.MailJobs
{
    /// <summary>Rules, branches and error paths the mail jobs rest on.</summary>
    public class MailRulesTests
    {
        /// <summary>
        /// What GetMailItemFromOutlook does besides a plain new mail: the sent copy of a mail
        /// recorded at ItemSend updates that record, a header-only mail is read through Redemption,
        /// a flagged mail is tracked, and an item met twice by one receiver is taken once.
        /// </summary>
        [Fact]
        public void ReceiverConversion_UpdatesTheRecordOfASentMail_ReadsHeaderOnlyMail_AndTakesAnItemOnce()
        {
            using (var w = new MailTestWorld())
            {
                var recorded = new MailData { subject = "Offer", mailStatus = MailStatus.sendedMailButFromExtApp, IsUnread = false, EntryId = "draft-id" };
                w.Manager.allMailList.Add(recorded);
                StandInMail sentCopy = w.Deliver(w.Outlook.SentMail, "Offer", 1);
                sentCopy.ReceivedByName = null;
                sentCopy.SetInternetHeader("x-pdm-mailid", recorded.mailGuid);

                Assert.Same(recorded, w.Load(sentCopy));
                Assert.Equal(new object[] { sentCopy.EntryID, MailStatus.MailSended, MailSendReceiveType.Sended, false },
                    new object[] { recorded.EntryId, recorded.mailStatus, recorded.MailType, recorded.IsUnread });
                MailTestWorld.WaitUntil(() => !sentCopy.UnRead, "the record's read state did not go to its sent copy");

                StandInMail headerOnly = w.Deliver(w.Outlook.Inbox, "Big file", 3);
                headerOnly.DownloadState = OlDownloadState.olHeaderOnly;
                MailData header = w.Load(headerOnly);
                Assert.Equal(MailStatus.MailHeaderOnly, header.mailStatus);
                Assert.Equal("Body of Big file", header.body);

                StandInMail flagged = w.Deliver(w.Outlook.Inbox, "Call me", 2);
                flagged.FlagRequest = "Follow up";
                Assert.True(w.Load(flagged).IsTracking);
                Assert.Null(w.Load(flagged));
            }
        }

        /// <summary>
        /// A mail carrying x-pdm-reply-on or x-pdm-forward-on marks the original handled and read;
        /// the read state goes to Outlook through MailStatusSynchronizationQueue.
        /// </summary>
        [Fact]
        public void ReplyAndForwardHeaders_MarkTheOriginalRead_AndOutlookFollows()
        {
            using (var w = new MailTestWorld())
            {
                StandInMail originalItem = w.Deliver(w.Outlook.Inbox, "Plan", 30);
                MailData original = w.Load(originalItem);
                w.Manager.allMailList.Add(original);
                StandInMail reply = w.Deliver(w.Outlook.Inbox, "RE: Plan", 20);
                reply.SetInternetHeader("x-pdm-reply-on", original.mailGuid);
                StandInMail forward = w.Deliver(w.Outlook.Inbox, "FW: Plan", 10);
                forward.SetInternetHeader("x-pdm-forward-on", original.mailGuid);

                var neededToSave = new List<object>();
                var updated = new List<MailData>();
                MailReceiverThread.GroupData(new List<MailData> { w.Load(reply), w.Load(forward) }, w.Manager.allMailList, w.Manager.allGroupList,
                    neededToSave, new List<MailData>(), new List<MailGroupData>(), updated);

                Assert.Equal(MailStatus.MailForwarded, original.mailStatus);
                Assert.False(original.IsUnread);
                Assert.Contains(original, neededToSave);
                Assert.Equal(new[] { original, original }, updated);
                MailTestWorld.WaitUntil(() => !originalItem.UnRead, "the read state did not reach Outlook");
            }
        }

        /// <summary>
        /// Read state and moves go to Outlook mail by mail: one whose item is gone keeps its
        /// EntryID and is not saved, and the others still go.
        /// </summary>
        [Fact]
        public void OutlookSync_AMailGoneFromOutlook_KeepsItsEntryId_AndTheOthersStillGo()
        {
            using (var w = new MailTestWorld())
            {
                StandInMail goneItem = w.Deliver(w.Outlook.Inbox, "Gone", 2);
                StandInMail keptItem = w.Deliver(w.Outlook.Inbox, "Kept", 1);
                MailData gone = w.Load(goneItem);
                MailData kept = w.Load(keptItem);
                gone.IsUnread = false;
                kept.IsUnread = false;
                goneItem.Delete();
                goneItem = (StandInMail)w.Outlook.DeletedItems.Items.Single();
                goneItem.Delete();

                OutlookHelper.ChangeMailsReadStatus(new[] { gone, kept });
                Assert.False(keptItem.UnRead);

                MailStatusSynchronizationQueue.instance.EnqueueSyncObject(new SyncMoveMailDataOutlookItem(new List<MailData> { gone, kept }, false));
                string goneId = gone.EntryId;
                MailTestWorld.WaitUntil(() => kept.EntryId == w.Outlook.DeletedItems.Items.SingleOrDefault()?.EntryID
                    && kept.EntryId.Equals(w.Column("MD.entryId", kept)), "the kept mail was not moved and saved");
                Assert.Equal(goneId, gone.EntryId);
                Assert.Null(w.Column("MD.entryId", gone));
            }
        }

        /// <summary>
        /// Restoring or moving mail takes each mail's whole conversation; a mail whose group is
        /// gone gets a new group of its subject, and what is already in the task is left alone.
        /// </summary>
        [Fact]
        public void MailForRestore_TakesTheConversation_AndANewGroupForAMailWithoutOne()
        {
            using (var w = new MailTestWorld())
            {
                var group = new MailGroupData { subject = "Plan", areaGuid = "area-A" };
                w.Manager.allGroupList.Add(group);
                var restored = new MailData { parsedSubject = "Plan", groupGuid = group.mailGroupGuid, areaGuid = "area-A" };
                var sameConversation = new MailData { parsedSubject = "Plan", groupGuid = group.mailGroupGuid, areaGuid = "area-B" };
                var orphan = new MailData { parsedSubject = "re: lost thread", groupGuid = "deleted-group" };
                w.Manager.allMailList.Add(sameConversation);

                var mails = new List<MailData>();
                var groups = new List<MailGroupData>();
                w.Manager.CollectMailForRestore(new List<MailData> { restored, orphan }, new List<object>(), mails, groups, null, null);

                Assert.Equal(new[] { restored, sameConversation, orphan }, mails);
                Assert.Equal(group, groups[0]);
                Assert.Equal("Lost thread", groups[1].subject);
                Assert.Equal(groups[1].mailGroupGuid, orphan.groupGuid);

                var moved = new List<MailData>();
                var movedGroups = new List<MailGroupData>();
                var tsi = new TransactionSaveItem();
                w.Manager.SetNewAreaGuidToMailAndGroupsIfNeeded(mails, groups, "area-B", moved, movedGroups, tsi);
                Assert.Equal(new[] { restored, orphan }, moved);
                Assert.Equal(groups, movedGroups);
                Assert.Equal(4, tsi.itemsToSave.Count);
            }
        }

        /// <summary>
        /// Moving or deleting groups that fails part-way rolls back what it began, so the next
        /// call runs in its own transaction and commits.
        /// </summary>
        [Fact]
        public void GroupMoveOrDelete_ThatFails_LeavesNoTransactionOpen()
        {
            using (var db = new TestDatabase())
            {
                db.Execute("INSERT INTO MailGroupData ([mailGroupGuid], [areaGuid]) VALUES ('g1', 'a1'), ('g2', 'a1')");
                db.Execute("INSERT INTO MailData ([mailGuid], [groupGuid], [areaGuid]) VALUES ('m1', 'g1', 'a1')");
                db.Execute("CREATE TRIGGER refuseUpdate BEFORE UPDATE ON MailGroupData BEGIN SELECT RAISE(ABORT, 'refused'); END");

                MailGroupSQLiteCoder.UpdateAreaGuid(new[] { "g1" }, "a2");
                MailGroupSQLiteCoder.DeleteMailGroups(new[] { "g1" });

                Assert.Equal("a1", db.Execute("SELECT [areaGuid] FROM MailData"));
                Assert.Equal(1L, db.Execute("SELECT COUNT(*) FROM MailGroupData"));

                db.Execute("CREATE TRIGGER refuseDelete BEFORE DELETE ON MailGroupData BEGIN SELECT RAISE(ABORT, 'refused'); END");
                MailGroupSQLiteCoder.DeleteMailGroups(new[] { "g2" });
                Assert.False(SQLiteCoder.isTransactionOpen);
            }
        }
    }
}
