using System;
using DataProviders.Enums;
using RentaTix;
using VtExtensions;

namespace VisioTask.Tests.DataProviders
{
    /// <summary>
    /// Writes mail groups and mails with the same statements and value forms as the program
    /// (VisioTask MailGroupData.Insert and MailDataSQLiteCoder.Insert): escaped text, 0/1 flags as text,
    /// receivedTime as UTC text with seven fractional digits, and a MailFTS row sharing the rowid.
    /// </summary>
    internal static class MailRows
    {
        /// <summary>
        /// A fixed UTC base keeps every test's ordering the same from run to run. Each mail sits
        /// the given number of minutes after it.
        /// </summary>
        public static readonly DateTime BaseTimeUtc = new DateTime(2026, 3, 10, 9, 0, 0, DateTimeKind.Utc);

        public static string Group(TestDatabase db, string areaGuid, string subject)
        {
            string guid = GuidGenerator.NewGuid();
            db.Execute("INSERT INTO MailGroupData ([mailGroupGuid], [areaGuid], [subject], [isExpanded], [inRecycle] ) VALUES (@mailGroupGuid, @areaGuid, @subject, @isExpanded, @inRecycle )",
                "@mailGroupGuid", guid, "@areaGuid", areaGuid, "@subject", subject.Escape(), "@isExpanded", "0", "@inRecycle", "0");
            return guid;
        }

        public static int Mail(TestDatabase db, string areaGuid, string groupGuid, double minutes, bool unread = true,
            string subject = "Report", string senderName = "Ann", string senderAddress = "ann@example.com",
            MailSendReceiveType type = MailSendReceiveType.Received, string body = "Body text")
        {
            // A Sended mail always gets sendedMail whatever the unread flag says. Other mails get
            // receivedMail when unread and readedMail when read.
            MailStatus status = type == MailSendReceiveType.Sended ? MailStatus.sendedMail
                : unread ? MailStatus.receivedMail : MailStatus.readedMail;
            // entryId is built from the minutes alone, so two mails with equal minutes get the
            // same entryId.
            db.Execute("INSERT INTO MailData ([mailGuid], [entryId], [areaGuid], [groupGuid], [receivedTime], [priority], [urgency], [unread], [parsedSubject], [mailItemType], [mailStatus], [mailTrackingStatus], [inRecycle], [isIncoming]) VALUES (@mailGuid, @entryId, @areaGuid, @groupGuid, @receivedTime, @priority, @urgency, @unread, @parsedSubject, @mailItemType, @mailStatus, @mailTrackingStatus, @inRecycle, @isIncoming )",
                "@mailGuid", GuidGenerator.NewGuid(), "@entryId", "entry" + minutes, "@areaGuid", areaGuid, "@groupGuid", groupGuid,
                "@receivedTime", BaseTimeUtc.AddMinutes(minutes).ToString("yyyy-MM-dd HH:mm:ss.fffffff"),
                "@priority", "0", "@urgency", "0", "@unread", unread ? "1" : "0", "@parsedSubject", subject.Escape(),
                "@mailItemType", "0", "@mailStatus", ((int)status).ToString(),
                "@mailTrackingStatus", ((int)MailTrackingStatus.unknown).ToString(), "@inRecycle", "0", "@isIncoming", (int)type);
            // Reads back the highest mailId, taken as the row just inserted, so the MailFTS row
            // below gets the same rowid.
            string rowId = db.Execute("SELECT [mailId] FROM MailData ORDER BY [mailId] DESC LIMIT 1").ToString();
            db.Execute("INSERT INTO MailFTS ([mailId], [subject], [body], [senderName], [receivedByName], [cc], [bcc], [senderAddress], [recipients], [attachments]) VALUES (@mailId, @subject, @body, @senderName, @receivedByName, @cc, @bcc, @senderAddress, @recipients, @attachments )",
                "@mailId", rowId, "@subject", subject.Escape(), "@body", body.Escape(), "@senderName", senderName.Escape(),
                "@receivedByName", type == MailSendReceiveType.Sended ? "" : "Me", "@cc", "", "@bcc", "",
                "@senderAddress", senderAddress.Escape(), "@recipients", "", "@attachments", "");
            return int.Parse(rowId);
        }

        public static string MailGuid(TestDatabase db, int mailId)
        {
            return db.Execute("SELECT mailGuid FROM MailData WHERE mailId = @id", "@id", mailId).ToString();
        }
    }
}
