using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using DataProviders;
using DataProviders.Enums;
using DataProviders.Models;
using DataProvaiders.Helpers;
using Microsoft.Office.Interop.Outlook;
using OutlookStandIn;
using Xunit;

namespace VisioTask.Tests.MailJobs
{
    /// <summary>
    /// One test a mail job (the start, the first download, receiving, the mail list, replies,
    /// and the mail recycle bin), through the classes the
    /// program joins them with. What names WPF (SpBox, MainWindow, AreasManager's panels) can't run
    /// here: the receive timer and pass, AddDataCallback, the areas' lists, the windows.
    /// </summary>
    public class MailJobsTests
    {
        /// <summary>
        /// Puts the mail in the group and gives it the group's area, then saves the group and the
        /// mail together.
        /// </summary>
        private static MailData Saved(MailTestWorld w, MailData md, MailGroupData group)
        {
            md.groupGuid = group.mailGroupGuid;
            md.areaGuid = group.areaGuid;
            w.Save(new object[] { group, md });
            return md;
        }

        /// <summary>Job 1: the mail part of the start, MailManager loading what the DB holds.</summary>
        [Fact]
        public void Start_MailManagerLoadsGroupsMailsRecycledMailsAndTheLastReceivedTime()
        {
            using (var w = new MailTestWorld())
            {
                var group = new MailGroupData { subject = "Budget 'Q1'", areaGuid = "area-A" };
                MailData kept = Saved(w, w.Load(w.Deliver(w.Outlook.Inbox, "Budget 'Q1'", 5)), group);
                MailData recycled = w.Load(w.Deliver(w.Outlook.Inbox, "Old", 9));
                // Flagged before the save, so it loads into recycledMailList and not into
                // allMailList.
                recycled.inRecycle = true;
                var recycledGroup = new MailGroupData { subject = "Old", inRecycle = true };
                Saved(w, recycled, recycledGroup);
                var receivedUntil = new DateTime(2026, 3, 1, 8, 30, 0);
                w.Manager.mailManagerSettings.lastReceivedTimeUTC = receivedUntil;
                w.Manager.mailManagerSettings.Save();
                w.Save(new object[0]);

                // MailManager.LoadAllData: the settings through the DB queue, then the coder.
                var loaded = new MailManager(false);
                loaded.mailManagerSettings.Load();
                MailManagerSQLiteCoder.LoadMailGroups(loaded);
                MailManagerSQLiteCoder.LoadMailData2(loaded);

                Assert.Same(loaded, MailManager.mailManager);
                Assert.Equal(receivedUntil, loaded.mailManagerSettings.lastReceivedTimeUTC);
                Assert.Equal(group.mailGroupGuid, Assert.Single(loaded.allGroupList).mailGroupGuid);
                MailData mail = Assert.Single(loaded.allMailList);
                Assert.Equal(kept.mailGuid, mail.mailGuid);
                // The fields are compared as one array, so a failure shows all of them at once.
                Assert.Equal(new object[] { "Budget 'Q1'", "area-A", kept.EntryId, "Ann", true, MailSendReceiveType.Received, MailStatus.MailReceivedUnread },
                    new object[] { mail.subject, mail.areaGuid, mail.EntryId, mail.senderName, mail.IsUnread, mail.MailType, mail.mailStatus });
                Assert.True(loaded.m_allMailListLoaded);
                // The recycled mail can still be found by its EntryId.
                Assert.Same(loaded.recycledMailList.Single(), loaded.GetMailDataLoadedByEntryId(recycled.EntryId));
                Assert.Same(mail, loaded.FindMailDataById(kept.mailGuid));
            }
        }

        /// <summary>Job 3: --initialloading writes initialLoading.res as the installer reads it.</summary>
        [Fact]
        public void InitialLoading_WritesTheResultFileTheInstallerReads()
        {
            // The same file that LicenceTests reads, in the application's base directory.
            string resultFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "initialLoading.res");
            using (var w = new MailTestWorld())
            {
                var loading = new InitialMailLoading();
                try
                {
                    // Creating InitialMailLoading replaces the static MailManager.mailManager with
                    // a manager in initial-loading mode. The finally block sets up a plain one
                    // again.
                    Assert.Same(loading.mailManager, MailManager.mailManager);
                    Assert.True(loading.mailManager.isInitialMailLoading);

                    // With no accounts, StartInitialLoading returns false and still writes the
                    // file.
                    w.Outlook.AccountCount = 0;
                    Assert.False(loading.StartInitialLoading(null));
                    Assert.Equal(new[] { "1", "16.0.0.0", "0", "0", "0", "108" }, ReadAsTheInstaller(resultFile));

                    // The receive pass reports through the receiver's callbacks.
                    loading.mailManager.receiver.OnReceivingStart(2);
                    loading.mailManager.receiver.OnReceivingProgress(1);
                    loading.mailManager.receiver.OnReceivingProgress(2);
                    loading.mailManager.receiver.OnReceivingEnd(ErrCodesConst.errOK);
                    Assert.Equal(new[] { "1", "16.0.0.0", "0", "2", "2", "100" }, ReadAsTheInstaller(resultFile));

                    // Reset before Installed is switched off, so the InitialMailLoading created
                    // next sees it.
                    RunningOutlook.Reset();
                    RunningOutlook.Current.Installed = false;
                    Assert.False(new InitialMailLoading().StartInitialLoading(null));
                    Assert.Equal("107", ReadAsTheInstaller(resultFile)[5]);
                }
                finally
                {
                    loading.Dispose();
                    // Leaves a DB queue and a plain MailManager in place for the tests that
                    // follow.
                    DBQueryQueue.Init();
                    new MailManager(false);
                    File.Delete(resultFile);
                }
            }
        }

        /// <summary>The reading of VisioTaskInstaller MainWindow.InitialLoadingThreadProc.</summary>
        private static string[] ReadAsTheInstaller(string file)
        {
            // ReadElementString reads one element and moves past it. The file must list these
            // fields in this order, or the read throws.
            using (XmlReader reader = XmlReader.Create(file))
            {
                reader.ReadToDescendant("outlookInstalled");
                return new[] { "outlookInstalled", "outlookVersion", "accountPresent", "initialMailCount", "progressCount", "result" }
                    .Select(name => reader.ReadElementString(name)).ToArray();
            }
        }

        /// <summary>Job 8: new mail in Outlook is converted, grouped into conversations and saved.</summary>
        [Fact]
        public void NewMail_IsConvertedGroupedAndSaved_AndNotTakenTwice()
        {
            using (var w = new MailTestWorld())
            {
                var budget = new MailGroupData { subject = "Budget", areaGuid = "area-A" };
                w.Manager.allGroupList.Add(budget);
                // "RE: budget" joins the existing "Budget" group and takes its area, whatever the
                // prefix or the case.
                StandInMail reply = w.Deliver(w.Outlook.Inbox, "RE: budget", 30, "Bob");
                reply.AddAttachment("plan.xlsx", new byte[] { 1 });
                reply.AddRecipient("Me", "me@example.com");
                StandInMail lunch = w.Deliver(w.Outlook.Inbox.AddFolder("Team"), "Lunch", 20);
                // An extra space and upper case still group it with "Lunch", which came from a
                // subfolder.
                StandInMail lunchForward = w.Deliver(w.Outlook.Inbox, "FW:  LUNCH", 10);
                // An empty subject becomes "(Mail Without Subject)" and gets a group of its own.
                StandInMail noSubject = w.Deliver(w.Outlook.Inbox, "", 5);

                List<MailData> readyList = new[] { reply, lunch, lunchForward, noSubject }.Select(m => w.Load(m)).ToList();
                var neededToSave = new List<object>();
                var added = new List<MailData>();
                var addedGroups = new List<MailGroupData>();
                MailReceiverThread.GroupData(readyList, w.Manager.allMailList, w.Manager.allGroupList, neededToSave, added, addedGroups, new List<MailData>());
                // The budget group exists only in memory, so it is saved along with the results.
                w.Save(neededToSave.Concat(new object[] { budget }));

                MailData r = readyList[0];
                Assert.Equal(new object[] { reply.EntryID, "Bob", "bob@example.com", "budget", "plan.xlsx", "Me", true, MailStatus.MailReceivedUnread, MailSendReceiveType.Received },
                    new object[] { r.EntryId, r.senderName, r.from, r.parsedSubject, r.attachmentsString, r.recipientsString, r.IsUnread, r.mailStatus, r.MailType });
                Assert.Equal(new[] { budget.mailGroupGuid, "area-A" }, new[] { r.groupGuid, r.areaGuid });
                // Two new groups, Lunch and the one without a subject. Budget is reused.
                Assert.Equal(2, addedGroups.Count);
                Assert.Equal("Lunch", addedGroups[0].subject);
                Assert.Equal(addedGroups[0].mailGroupGuid, readyList[1].groupGuid);
                Assert.Equal(addedGroups[0].mailGroupGuid, readyList[2].groupGuid);
                Assert.Equal("(Mail Without Subject)", readyList[3].parsedSubject);
                Assert.Equal(addedGroups[1].mailGroupGuid, readyList[3].groupGuid);
                Assert.Equal(4, added.Count);
                Assert.Equal("area-A", w.Column("MD.areaGuid", r));
                Assert.Equal("Body of Lunch", w.Column("F.body", readyList[1]));

                // The next pass (the start loads them from the DB) skips what is already there.
                var next = new MailManager(false);
                MailManagerSQLiteCoder.LoadMailGroups(next);
                MailManagerSQLiteCoder.LoadMailData2(next);
                // Three groups: budget plus the two added. The four mails are all stored.
                Assert.Equal(3, next.allGroupList.Count);
                Assert.Equal(4, next.allMailList.Count);
                // Already in the DB, so the next pass's receiver does not convert it again.
                Assert.Null(w.Load(lunch, next.receiver));
            }
        }

        /// <summary>Job 9: reply, forward and new mail open in Outlook with the x-pdm headers.</summary>
        [Fact]
        public void ReplyForwardAndNewMail_OpenInOutlook_StampedForTheReceiver()
        {
            using (var w = new MailTestWorld())
            {
                StandInMail received = w.Deliver(w.Outlook.Inbox, "Plan", 10, "Bob");
                received.AddRecipient("Carl", "carl@example.com");
                received.AddAttachment("plan.doc", new byte[] { 7 });
                MailData md = w.Load(received);

                // The reply carries the mail's GUID in x-pdm-reply-on. Its origin area is empty
                // because the mail has no area yet.
                OutlookHelper.ReplyMailClick(md, null);
                StandInMail answer = Opened(w, "RE: Plan");
                Assert.Equal(md.mailGuid, Header(answer, "x-pdm-reply-on"));
                Assert.Equal("", Header(answer, "x-pdm-origin-area-id"));

                // Sent, it lands in Sent Items, where the receiver reads the header back.
                answer.Send();
                // The item in Sent Items is read back with the header, as a sent mail, and is not
                // treated as newly loaded.
                MailData sent = w.Load(w.Outlook.SentMail.Items.Single());
                Assert.Equal(new object[] { md.mailGuid, MailSendReceiveType.Sended, MailStatus.MailSended, false },
                    new object[] { sent.xReplyOnGuid, sent.MailType, sent.mailStatus, sent.isNewLoadedMail });

                // Given an area so that the forward carries it in x-pdm-origin-area-id.
                md.areaGuid = "area-A";
                OutlookHelper.ForwardAllMailClick(md, null);
                StandInMail forward = Opened(w, "FW: Plan");
                Assert.Equal(md.mailGuid, Header(forward, "x-pdm-forward-on"));
                Assert.Equal("area-A", Header(forward, "x-pdm-origin-area-id"));
                // The forward goes to the original sender and the recipients, joined with "; ".
                Assert.Equal("Bob; Carl", forward.To);
                // Outlook collections start at 1, so [1] is the first attachment.
                Assert.Equal("plan.doc", ((Microsoft.Office.Interop.Outlook.Attachments)forward.Attachments)[1].DisplayName);

                int opened = w.Outlook.Inspectors.Count;
                OutlookHelper.NewMailClick(null);
                Assert.Equal(opened + 1, w.Outlook.Inspectors.Count);
                Assert.Equal("", Header(w.Outlook.Inspectors.Last().CurrentItem, "x-pdm-origin-area-id"));
            }
        }

        private static StandInMail Opened(MailTestWorld w, string subject)
        {
            // The last match, since more than one item with the same subject can be open.
            return w.Outlook.Inspectors.Select(i => i.CurrentItem).OfType<StandInMail>().Last(m => m.Subject == subject);
        }

        private static string Header(object item, string name)
        {
            string value;
            OutlookHelper.GetHeaderFieldFromOutlookItem(item, name, out value);
            return value;
        }

        /// <summary>
        /// A task's mail list reads the groups and mails the receiver saved (DataProviders, as
        /// MailGroupsListControl pages them); marking them read goes to the DB and to Outlook.
        /// </summary>
        [Fact]
        public void TaskMailList_ShowsTheSavedMail_AndMarkingItReadReachesOutlook()
        {
            using (var w = new MailTestWorld())
            {
                var group = new MailGroupData { subject = "Plan", areaGuid = "area-A" };
                StandInMail first = w.Deliver(w.Outlook.Inbox, "Plan", 20, "Bob");
                StandInMail second = w.Deliver(w.Outlook.Inbox, "Re: Plan", 10, "Carl");
                MailData[] mails = { Saved(w, w.Load(first), group), Saved(w, w.Load(second), group) };

                var groups = new MailGroupDataProvider();
                var order = new MailGroupOrderByField(MailGroupOrderByFields.LatestReceivedTime, SortingOrder.Desc);
                // First page of ten, newest received first, with every read status.
                MailGroupModel listed = Assert.Single(groups.GetMailGroups("area-A", 0, 10, order, ReadStatus.All, null, TrackingCondition.All));
                Assert.Equal(new object[] { "Plan", 2, 2, "Carl" }, new object[] { listed.Subject, listed.MailsCount, listed.UnreadMailsCount, listed.LastMailSender });

                // MailGroupsListControl.ChangeMailsReadStatus: the view model's DataProviders update, then Outlook.
                var provider = new MailsDataProvider();
                IEnumerable<MailModel> models = provider.GetMails(group.mailGroupGuid).ToList();
                // The provider updates the models' ReadStatus through ref. The MailData flags are
                // copied from the models next.
                provider.UpdateMailUnreadStatus(ref models, ReadStatus.Read);
                foreach (MailData md in mails)
                {
                    md.IsUnread = models.Single(m => m.Guid == md.mailGuid).ReadStatus == ReadStatus.Unread;
                }
                // Outlook is updated from MailData.IsUnread, so the copy above must come first.
                OutlookHelper.ChangeMailsReadStatus(mails);

                Assert.Equal(0, groups.GetMaiGroupsCount("area-A", ReadStatus.Unread, null, TrackingCondition.All));
                Assert.False(first.UnRead);
                Assert.False(second.UnRead);
            }
        }

        /// <summary>
        /// Reply tracking: a received mail under follow-up (as MailViewModel starts it) is
        /// ended when the user's answer is saved by the receiver's save path.
        /// </summary>
        [Fact]
        public void FollowedUpMail_IsEndedWhenItsAnswerIsSaved()
        {
            using (var w = new MailTestWorld())
            {
                // Outside a task: a reply stamped with a task's id would ask AreasManager (WPF).
                var group = new MailGroupData { subject = "Plan", areaGuid = "" };
                MailData question = Saved(w, w.Load(w.Deliver(w.Outlook.Inbox, "Plan", 10, "Bob")), group);
                var tracking = new TrackingTasksDataProvider();
                // Tracking starts now and is due two days from now.
                tracking.BeginMailTracking(new MailsDataProvider().GetMails(group.mailGroupGuid).Single(), DateTime.Now, DateTime.Now.AddDays(2));

                OutlookHelper.ReplyMailClick(question, null);
                Opened(w, "RE: Plan").Send();
                // Saving the sent answer through the save path is what ends the tracking.
                Saved(w, w.Load(w.Outlook.SentMail.Items.Single()), group);

                int ended, open, overdue;
                tracking.LoadMailTasksCount(question.Key, out ended, out open, out overdue);
                // One ended, none open and none overdue.
                Assert.Equal(new[] { 1, 0, 0 }, new[] { ended, open, overdue });
            }
        }

        /// <summary>
        /// A mail recycled and restored (RecycleManager.Recycle and AreaCtrl.RestoreMailFromRecycle
        /// through what they call): the DB flag, the task, and the items moving between Outlook's
        /// folders with their new EntryIDs saved.
        /// </summary>
        [Fact]
        public void RecycledMail_GoesToDeletedItems_AndRestoredComesBackToItsFolderAndTask()
        {
            using (var w = new MailTestWorld())
            {
                var group = new MailGroupData { subject = "Plan", areaGuid = "area-A" };
                w.Manager.allGroupList.Add(group);
                MailData received = Saved(w, w.Load(w.Deliver(w.Outlook.Inbox, "Plan", 20)), group);
                StandInMail sentItem = w.Deliver(w.Outlook.SentMail, "Re: Plan", 10);
                sentItem.ReceivedByName = null;
                MailData sent = Saved(w, w.Load(sentItem), group);
                var mails = new List<MailData> { received, sent };
                w.Manager.allMailList.AddRange(mails);
                var provider = new MailsDataProvider();

                foreach (MailData md in mails)
                {
                    md.inRecycle = true;
                    // 1 puts the mail in the recycle bin. 0 takes it out again below.
                    provider.UpdateMailInRecycleProperty(md.mailGuid, 1);
                    w.Manager.allMailList.Remove(md);
                    w.Manager.recycledMailList.Add(md);
                }
                // The Outlook move runs on the sync queue's own thread, so the test polls with
                // WaitUntil.
                MailStatusSynchronizationQueue.instance.EnqueueSyncObject(new SyncMoveMailDataOutlookItem(mails, false));

                // Moving an item gives it a new EntryID. The wait lasts until the DB holds the new
                // one for both mails.
                MailTestWorld.WaitUntil(() => w.Outlook.DeletedItems.Items.Count == 2 && mails.All(md => w.Column("MD.entryId", md).Equals(md.EntryId)
                    && w.Outlook.DeletedItems.Items.Any(i => i.EntryID == md.EntryId)), "the mails did not reach Deleted Items with their new EntryIDs saved");
                Assert.Empty(w.Outlook.Inbox.Items);
                Assert.Empty(w.Outlook.SentMail.Items);
                // Recycled mails are no longer counted for area-A.
                Assert.Equal(0, provider.GetMailsCount("area-A", ReadStatus.All, TrackingCondition.All));

                // Restored by a drop on task B.
                var mailsToAdd = new List<MailData>();
                var groupsToAdd = new List<MailGroupData>();
                var mailsToMove = new List<MailData>();
                var groupsToMove = new List<MailGroupData>();
                var tsi = new TransactionSaveItem();
                foreach (MailData md in mails)
                {
                    // The DB flag is cleared before the mails are collected for restore.
                    md.inRecycle = false;
                    provider.UpdateMailInRecycleProperty(md.mailGuid, 0);
                }
                w.Manager.CollectMailForRestore(mails, new List<object>(), mailsToAdd, groupsToAdd, null, null);
                // Reassigns the mails and their group to area-B. The changes are gathered in tsi
                // and saved on the next line.
                w.Manager.SetNewAreaGuidToMailAndGroupsIfNeeded(mailsToAdd, groupsToAdd, "area-B", mailsToMove, groupsToMove, tsi);
                w.Save(tsi.itemsToSave);
                // true restores each item to the folder it came from: the received mail to Inbox
                // and the sent one to Sent Items.
                MailStatusSynchronizationQueue.instance.EnqueueSyncObject(new SyncMoveMailDataOutlookItem(mailsToAdd, true));

                MailTestWorld.WaitUntil(() => w.Outlook.Inbox.Items.Count == 1 && w.Outlook.SentMail.Items.Count == 1
                    && w.Column("MD.entryId", received).Equals(w.Outlook.Inbox.Items[0].EntryID)
                    && w.Column("MD.entryId", sent).Equals(w.Outlook.SentMail.Items[0].EntryID), "the mails did not come back to their folders");
                Assert.Empty(w.Outlook.DeletedItems.Items);
                Assert.Equal(2, provider.GetMailsCount("area-B", ReadStatus.All, TrackingCondition.All));
                // The existing group moved with its mails; no new group was made.
                Assert.Equal(group.mailGroupGuid, Assert.Single(new MailGroupDataProvider().GetMailGroups("area-B", 0, 10,
                    new MailGroupOrderByField(MailGroupOrderByFields.LatestReceivedTime, SortingOrder.Desc), ReadStatus.All, null, TrackingCondition.All)).Guid);
            }
        }
    }
}
