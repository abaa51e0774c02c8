using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Mimetia.VisioTask.OutlookInterop;
using OutlookStandIn;
using Xunit;

namespace VisioTask.Tests.OutlookInterop
{
    /// <summary>Collects what MimetiaVisioTaskOutlookInterop reports through its error channel.</summary>
    internal class RecordingErrorHandler : IErrorHandler
    {
        public readonly List<string> Messages = new List<string>();
        public readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>
        /// Messages can come from the manager's own thread ("Outlook Thread started"), so each list
        /// is locked.
        /// </summary>
        public void Report(string strMessage) { lock (this) Messages.Add(strMessage); }
        public void Warning(string strMessage) { lock (this) Messages.Add(strMessage); }
        public void Error(string strMessage) { lock (this) Messages.Add(strMessage); }
        public void Exception(Exception exception) { lock (this) Exceptions.Add(exception); }
    }

    public class OutlookManagerTests : IDisposable
    {
        private readonly RecordingErrorHandler handler = new RecordingErrorHandler();
        private readonly OutlookManager manager = new OutlookManager();

        public OutlookManagerTests()
        {
            RunningOutlook.Reset();
            // The error channel is static. Each test points it at its own handler.
            MimetiaVisioTaskOutlookInteropErrorHandling.Initialize(handler);
        }

        public void Dispose()
        {
            manager.Stop();
            RunningOutlook.Reset();
        }

        private static StandInMail Deliver(StandInFolder folder, string subject, DateTime received)
        {
            return folder.Put(new StandInMail
            {
                Subject = subject, ReceivedTime = received, SenderEmailAddress = "ann@example.com", Body = "Body of " + subject
            });
        }

        private string SearchAsText()
        {
            var completed = new ManualResetEventSlim();
            // Subscribing before the search starts, so the completion cannot be missed.
            manager.Wrapper.AdvancedSearchCompleteEvent += (sender, e) => completed.Set();
            manager.StartAdvancedSearch();
            Assert.True(completed.Wait(10000), "AdvancedSearchCompleteEvent was not raised");
            var writer = new StringWriter();
            foreach (MailItemWrapper mail in manager.Wrapper.ProcessSearchResults())
            {
                mail.WriteAsText(writer);
            }
            return writer.ToString();
        }

        [Fact]
        public void Search_covers_every_folder_but_the_special_ones_and_writes_each_mail_as_text()
        {
            var outlook = RunningOutlook.Current;
            var t = new DateTime(2026, 3, 1, 9, 0, 0);
            Deliver(outlook.Inbox.AddFolder("Projects"), "in a subfolder", t.AddHours(2));
            Deliver(outlook.Root.AddFolder("Archive"), "archived", t.AddHours(3));
            // A sent mail with no ReceivedByName must still be written.
            Deliver(outlook.SentMail, "sent", t.AddHours(1)).ReceivedByName = null;
            var first = Deliver(outlook.Inbox, "first", t);
            first.AddAttachment("plan.txt", new byte[] { 1, 2, 3 });
            first.SetInternetHeader("x-pdm-mailid", "mail-guid-1");
            // A report is not a mail and must not appear among the subjects.
            outlook.Inbox.Put(new StandInReport { Subject = "not a mail" });
            // None of these folders may be searched, including a subfolder of DeletedItems.
            foreach (var folder in new[] { outlook.Drafts, outlook.DeletedItems, outlook.DeletedItems.AddFolder("Old"),
                outlook.Outbox, outlook.SyncIssues, outlook.Calendar })
            {
                Deliver(folder, "excluded", t);
            }

            manager.Start();
            Assert.True(manager.InitializeOutlook());
            string text = SearchAsText();

            // Substring(9) skips "Subject: ", which is 9 characters. TrimEnd removes a trailing
            // "\r".
            var subjects = text.Split('\n').Where(l => l.StartsWith("Subject: ")).Select(l => l.Substring(9).TrimEnd());
            // The expected order follows the received times: t, t+1h, t+2h, t+3h.
            Assert.Equal(new[] { "first", "sent", "in a subfolder", "archived" }, subjects);
            Assert.Contains("EntryID: " + first.EntryID, text);
            Assert.Contains("SenderEmailAddress: ann@example.com", text);
            // 3 bytes, from the three-byte attachment.
            Assert.Contains("\tplan.txt (Size: 3 bytes)", text);
            Assert.Contains("x-pdm-mailid: mail-guid-1", text);
            // A header the mail does not carry is not written.
            Assert.DoesNotContain("x-pdm-reply-on", text);
            Assert.Contains("Body of first", text);
        }

        [Fact]
        public void Search_results_still_arrive_after_Outlook_was_restarted()
        {
            Deliver(RunningOutlook.Current.Inbox, "after restart", DateTime.Now);
            manager.Start();
            Assert.True(manager.InitializeOutlook());
            // After Quit, InitializeOutlook must connect again, and the search must still
            // complete.
            manager.Wrapper.Application.Quit();

            Assert.True(manager.InitializeOutlook());

            Assert.Contains("Subject: after restart", SearchAsText());
        }

        [Fact]
        public void Queued_tasks_run_in_order_and_a_failing_task_goes_to_the_error_handler()
        {
            var done = new List<object>();
            manager.Start();
            manager.ExecuteAsync(p => done.Add(p), 1);
            // No argument is passed to this task.
            manager.ExecuteAsync(p => { throw new InvalidOperationException("task failed"); });
            manager.ExecuteAsync(p => done.Add(p), 2);
            // The asserts run right after Stop, so Stop must let the queued tasks finish first.
            manager.Stop();

            Assert.Equal(new object[] { 1, 2 }, done);
            Assert.Equal("task failed", Assert.Single(handler.Exceptions).Message);
            // The thrown exception goes only to Exceptions. Messages gets just the start and stop
            // notices.
            Assert.Equal(new[] { "Outlook Thread started", "Outlook Thread stopped" }, handler.Messages);
        }
    }

    public class OutlookApiTests : IDisposable
    {
        public OutlookApiTests()
        {
            RunningOutlook.Reset();
        }

        public void Dispose()
        {
            RunningOutlook.Reset();
        }

        [Fact]
        public void Connects_and_reads_the_recipient_addresses_of_a_mail()
        {
            var mail = new StandInMail { Subject = "to two" };
            mail.AddRecipient("Ann", "ann@example.com");
            mail.AddRecipient("Bob", "bob@example.com");
            RunningOutlook.Current.Inbox.Put(mail);

            Assert.True(OutlookAPI.InitOutlook());

            // Addresses come back in the order the recipients were added.
            Assert.Equal(new[] { "ann@example.com", "bob@example.com" }, OutlookAPI.GetMailRecipientAddresses(mail.EntryID));
        }

        [Fact]
        public void Recipient_addresses_of_another_item_are_empty_and_an_empty_id_is_refused()
        {
            var report = RunningOutlook.Current.Inbox.Put(new StandInReport { Subject = "delivered" });

            Assert.Empty(OutlookAPI.GetMailRecipientAddresses(report.EntryID));
            // An empty id is refused with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => OutlookAPI.GetMailRecipientAddresses(""));
        }

        [Fact]
        public void Connects_again_after_Outlook_quit_and_fails_cleanly_when_it_cannot_start()
        {
            Assert.True(OutlookAPI.InitOutlook());
            OutlookAPI.outlookApplication.Quit();

            // Reading the application again after Quit gives a running Outlook.
            Assert.Equal("Outlook", OutlookAPI.outlookApplication.Name);
            Assert.True(RunningOutlook.Current.IsRunning);

            OutlookAPI.outlookApplication.Quit();
            // When Outlook is not installed, InitOutlook returns false instead of throwing.
            RunningOutlook.Current.Installed = false;
            Assert.False(OutlookAPI.InitOutlook());
            Assert.False(OutlookAPI.isOutlookInstalled());
        }
    }
}
