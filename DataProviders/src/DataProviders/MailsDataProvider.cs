using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using DataProvaiders;
using DataProvaiders.Helpers;
using DataProvaiders.Interfaces;
using DataProviders.Enums;
using DataProviders.Models;
using NLog;
using VtExtensions;

namespace DataProviders
{
    /// <summary>
    /// Suppresses the naming-style analyzer rule for this class.
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Стили именования", Justification="<Ожидание>")]
    public class MailsDataProvider : SQLiteDataProvider, IMailsDataProvider
    {
        private readonly DbConnectionBuilder _dbConnection;
        private readonly Logger _logger = LogManager.GetLogger("DataProviders.MailsDataProvider");

        /// <summary>
        /// Each method creates and disposes its own connection through this builder. The provider
        /// holds no open connection between calls.
        /// </summary>
        public MailsDataProvider()
        {
            _dbConnection = new DbConnectionBuilder();
        }

        /// <summary>
        /// Lists the mails of one group that are not in the recycle bin, optionally filtered by
        /// read state and tracking state. A null orderByField leaves the row order to SQLite.
        /// </summary>
        public IEnumerable<MailModel> GetMails(
            string mailGroupGuid, 
            OrderByField orderByField = null, 
            ReadStatus readMailStatus = ReadStatus.None, 
            DateTime? mailReceivedTimeLimit = null, 
            TrackingCondition trackingStatus = TrackingCondition.Non)
        {
            // These fragments filter on column aliases defined in the SELECT list. They are only
            // valid when appended to a query that defines those aliases. Non adds no condition.
            string searchTrackingStatus = null;
            if (trackingStatus == TrackingCondition.ReplyExpired)
            {
                searchTrackingStatus = $" and ( notEndedAndOverdueTasksCount > 0 ) ";
            }
            else if (trackingStatus == TrackingCondition.ReplyReceived)
            {
                searchTrackingStatus = $" and ( endedTasksCount > 0 ) ";
            }
            else if (trackingStatus == TrackingCondition.Tracking)
            {
                // Tracking matches a mail that has any task, in any state, or that answers at
                // least one tracked mail (parentMailsCount).
                searchTrackingStatus = $" and ( notEndedAndNotOverdueTasksCount > 0 or endedTasksCount > 0 or  notEndedAndOverdueTasksCount > 0 or parentMailsCount > 0 ) ";
            }
            
            IEnumerable<MailModel> mailModels;
            using (var connection = _dbConnection.CreateConnection())
            using (var command = connection.CreateCommand())
            {
                // The numeric value of ReadStatus is compared directly with the unread column;
                // ParseMailDataRow reads it back the same way. With a time limit, mails received
                // after it pass regardless of read state. For example, with limit 10:00 a read
                // mail received at 10:05 still appears in an unread listing.
                var readStatus = readMailStatus == ReadStatus.None 
                    ? "" 
                    : $"and ( md.unread = {(int)readMailStatus} {(mailReceivedTimeLimit.HasValue ? $"or md.receivedTime > @receivedTime" : "")} )";

                // OrderByField.ToString produces "FieldName Direction", so FieldName must be a
                // column or alias of this query.
                var orderBy = orderByField == null ? "" : $" ORDER BY {orderByField} ";
                // Task states: ended means a child mail is set and the tracked mail's status is
                // non-zero. Pending and overdue both mean no child, split by endDate against
                // @dateTimeNow. A task whose endDate equals that instant falls into neither count.
                // parentMailsCount is how many tasks of tracked mails point at this mail as their
                // child. IFNULL turns "not a child of any" into 0.
                var text = $@" SELECT md.[mailId],md.[entryId],md.[mailGuid],md.[inRecycle],mf.senderAddress as senderAddress,md.[groupGuid],md.[areaGuid],md.[receivedTime],mf.[senderName],mf.[subject], md.parsedSubject as displayingSubject,md.[unread],md.[mailItemType],md.isIncoming, mf.[senderAddress],md.[mailstatus],md.[mailTrackingStatus], (select count(*) from MailTrackingTask mt where md.[mailId] = mt.[trackingMailId] and mt.[childMailId] is not null and md.mailTrackingStatus <> 0 ) as endedTasksCount,  (select count(*) from MailTrackingTask mt where md.[mailId] = mt.[trackingMailId] and mt.[childMailId] is null and mt.endDate > @dateTimeNow ) as notEndedAndNotOverdueTasksCount,  (select count(*) from MailTrackingTask mt where md.[mailId] = mt.[trackingMailId] and mt.[childMailId] is null and mt.endDate < @dateTimeNow ) as notEndedAndOverdueTasksCount,  IFNULL(parentMailsCounter.parentMailsCount,0) as parentMailsCount  FROM MailData md  LEFT JOIN MailFTS mf ON md.[rowid]=mf.[rowid]  LEFT JOIN  (  SELECT mt.[childMailId],COUNT(mt.[childMailId]) as parentMailsCount  FROM MailTrackingTask mt  JOIN MailData md ON md.[mailId] = mt.[trackingMailId]  WHERE mt.[childMailId] is not null and md.[mailTrackingStatus] <> 0  GROUP BY mt.[childMailId]  ) parentMailsCounter  ON md.[mailId] = parentMailsCounter.childMailId  where md.groupGuid = @mailGroupGuid and md.inRecycle = 0 {readStatus} {searchTrackingStatus}  {orderBy} ";
                command.CommandText = text;
                command.Parameters.Add(new SQLiteParameter("@mailGroupGuid", DbType.String) { Value = mailGroupGuid });
                // One timestamp is bound once, so all three subqueries compare against the same
                // instant.
                command.Parameters.Add(new SQLiteParameter("@dateTimeNow", DbType.DateTime) { Value = DateTime.Now });
                // @receivedTime exists only when the fragment above references it. The two
                // conditions must stay in step.
                if (mailReceivedTimeLimit.HasValue)
                {
                    command.Parameters.Add(new SQLiteParameter("@receivedTime", DbType.DateTime) { Value = mailReceivedTimeLimit });
                }

                connection.Open();
                using (var sqlReader = command.ExecuteReader())
                {

                    // DataTable.Load reads every row before the connection closes.
                    // ParseMailDataTable also materializes, so the result does not depend on the
                    // reader.
                    var mailsDt = new DataTable();
                    mailsDt.Load(sqlReader);


                    mailModels = ParseMailDataTable(mailsDt);

                    connection.Close();
                }
            }

            return mailModels;
        }

        /// <summary>
        /// Returns one page of mails for an area, joined through MailGroupData so that the area is
        /// taken from the group, not the mail. For example, startIndex 40 and count 20 return rows
        /// 41 to 60 of the ordered set.
        /// </summary>
        public IEnumerable<MailModel> GetMails(string areaGuid, int startIndex, int count, MailOrderByField orderByField, ReadStatus readMailStatus, TrackingCondition trackingStatus)
        {
            string searchTrackingStatus = null;
            if (trackingStatus == TrackingCondition.ReplyExpired)
            {
                searchTrackingStatus = $" and ( notEndedAndOverdueTasksCount > 0 ) ";
            }
            else if (trackingStatus == TrackingCondition.ReplyReceived)
            {
                searchTrackingStatus = $" and ( endedTasksCount > 0 ) ";
            }
            else if (trackingStatus == TrackingCondition.Tracking)
            {
                searchTrackingStatus = $" and ( notEndedAndNotOverdueTasksCount > 0 or endedTasksCount > 0 or  notEndedAndOverdueTasksCount > 0 or parentMailsCount > 0 ) ";
            }


            IEnumerable<MailModel> mailModels;
            using (var connection = _dbConnection.CreateConnection())
            using (var command = connection.CreateCommand())
            {
                var readStatus = readMailStatus == ReadStatus.None ? "" : $"and md.unread = {(int)readMailStatus}";
                // Always yields a sort clause or throws, so ORDER BY is never empty and paging is
                // deterministic for the supported field.
                var orderBy = ConvertMailOrByFlToString(orderByField);
                var text = $@" SELECT md.[mailId],md.[entryId],md.[mailGuid],md.[inRecycle],md.[groupGuid],md.[areaGuid],mf.senderAddress as senderAddress,md.[receivedTime],mf.[senderName],md.isIncoming,  mf.[subject],md.[unread],md.[mailItemType],md.parsedSubject as displayingSubject,mf.[senderAddress],  md.[mailstatus],md.[mailTrackingStatus], (select count(*) from MailTrackingTask mt where md.[mailId] = mt.[trackingMailId] and mt.[childMailId] is not null and md.mailTrackingStatus <> 0 ) as endedTasksCount,  (select count(*) from MailTrackingTask mt where md.[mailId] = mt.[trackingMailId] and mt.[childMailId] is null and mt.endDate > @dateTimeNow ) as notEndedAndNotOverdueTasksCount,  (select count(*) from MailTrackingTask mt where md.[mailId] = mt.[trackingMailId] and mt.[childMailId] is null and mt.endDate < @dateTimeNow ) as notEndedAndOverdueTasksCount, IFNULL(parentMailsCounter.parentMailsCount,0) as parentMailsCount  from MailGroupData mg  join MailData md ON mg.[mailGroupGuid] = md.groupGuid  LEFT JOIN MailFTS mf ON md.[rowid]=mf.[rowid]  LEFT JOIN  (  SELECT mt.[childMailId],COUNT(mt.[childMailId]) as parentMailsCount  FROM MailTrackingTask mt  JOIN MailData md ON md.[mailId] = mt.[trackingMailId]  WHERE mt.[childMailId] is not null and md.[mailTrackingStatus] <> 0  GROUP BY mt.[childMailId]  ) parentMailsCounter  ON md.[mailId] = parentMailsCounter.childMailId  where mg.[areaGuid] = @areaGuid and md.inRecycle = 0 {readStatus} {searchTrackingStatus}  ORDER BY {orderBy}  LIMIT {count} OFFSET {startIndex} ";
                command.CommandText = text;
                command.Parameters.Add(new SQLiteParameter("@areaGuid", DbType.String) { Value = areaGuid });
                command.Parameters.Add(new SQLiteParameter("@dateTimeNow", DbType.DateTime) { Value = DateTime.Now });
                connection.Open();

                using (var sqlReader = command.ExecuteReader())
                {
                    var mailsDt = new DataTable();
                    mailsDt.Load(sqlReader);
                    mailModels = ParseMailDataTable(mailsDt);
                    connection.Close();
                }
            }
            return mailModels;
        }

        /// <summary>
        /// Writes only groupGuid; all other model fields are ignored. Key is used as the mailId.
        /// </summary>
        public void Update(MailModel mailModel)
        {
            if (mailModel == null)
            {
                throw new ArgumentNullException(nameof(mailModel));
            }

            using (var connection = _dbConnection.CreateConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"UPDATE MailData SET groupGuid = @groupGuid  WHERE mailId = @mailId";
                command.Parameters.Add(new SQLiteParameter("@groupGuid", DbType.String) { Value = mailModel.GroupGuid });
                command.Parameters.Add(new SQLiteParameter("@mailId", DbType.Int32) { Value = mailModel.Key });

                connection.Open();
                command.ExecuteNonQuery();
                connection.Close();
            }
        }

        /// <summary>
        /// Exact equality on the stored subject. Unlike the listing methods, recycled mails are not
        /// excluded. parentMailsCount is not selected because ParseMailDataRow does not read it.
        /// </summary>
        public IEnumerable<MailModel> GetMailsBySubject(string subject)
        {
            IEnumerable<MailModel> mailModels;

            using (var connection = _dbConnection.CreateConnection())
            using (var command = connection.CreateCommand())
            {
                string text = @" SELECT md.[mailId],md.[entryId],md.[mailGuid],md.[inRecycle],md.[groupGuid],md.[areaGuid],md.[receivedTime],mf.senderAddress as senderAddress,mf.[senderName],md.isIncoming,mf.[subject],md.[unread],md.[mailItemType],md.parsedSubject as displayingSubject,mf.[senderAddress],  md.[mailstatus],md.[mailTrackingStatus], (select count(*) from MailTrackingTask mt where md.[mailId] = mt.[trackingMailId] and mt.[childMailId] is not null and md.mailTrackingStatus <> 0 ) as endedTasksCount,  (select count(*) from MailTrackingTask mt where md.[mailId] = mt.[trackingMailId] and mt.[childMailId] is null and mt.endDate > @dateTimeNow ) as notEndedAndNotOverdueTasksCount,  (select count(*) from MailTrackingTask mt where md.[mailId] = mt.[trackingMailId] and mt.[childMailId] is null and mt.endDate < @dateTimeNow ) as notEndedAndOverdueTasksCount  from MailGroupData mg  join MailData md ON mg.[mailGroupGuid] = md.groupGuid  LEFT JOIN MailFTS mf ON md.[rowid]=mf.[rowid]  where mf.[subject] = @subject ";
                command.CommandText = text;
                command.Parameters.Add(new SQLiteParameter("@subject", DbType.String) { Value = subject });
                command.Parameters.Add(new SQLiteParameter("@dateTimeNow", DbType.DateTime) { Value = DateTime.Now });
                connection.Open();

                using (SQLiteDataReader sqlReader = command.ExecuteReader())
                {

                    var mailsDt = new DataTable();
                    mailsDt.Load(sqlReader);


                    mailModels = ParseMailDataTable(mailsDt);

                    connection.Close();
                }
            }

            return mailModels;
        }

        /// <summary>
        /// Counts with the same task definitions as the listings, but aggregates tasks once per
        /// tracking mail in a derived table instead of correlated subqueries. Mails without tasks
        /// get NULL counts from the LEFT JOIN. Because NULL &gt; 0 is false, they fail every
        /// tracking filter.
        /// </summary>
        public int GetMailsCount(string areaGuid, ReadStatus readMailStatus, TrackingCondition trackingStatus)
        {
            int mailsCount;

            string searchTrackingStatus = null;

            if (trackingStatus == TrackingCondition.ReplyExpired)
            {
                searchTrackingStatus = $" and ( mt.notEndedAndOverdueTasksCount > 0 ) ";
            }
            else if (trackingStatus == TrackingCondition.ReplyReceived)
            {
                searchTrackingStatus = $" and ( mt.endedTasksCount > 0 ) ";
            }
            else if (trackingStatus == TrackingCondition.Tracking)
            {
                searchTrackingStatus = $" and ( mt.notEndedAndNotOverdueTasksCount > 0 or mt.endedTasksCount > 0 or  mt.notEndedAndOverdueTasksCount > 0 or parentMailsCounter.parentMailsCount > 0 ) ";
            }

            using (var connection = _dbConnection.CreateConnection())
            {
                connection.Open();


                using (var command = new SQLiteCommand(connection))
                {
                    // Any value other than None counts only mails whose unread column matches it.
                    var readStatus = readMailStatus == ReadStatus.None ? "" : $"and md.unread = {(int)readMailStatus}";


                    command.CommandText = $" select COUNT(*) from MailGroupData mg  JOIN MailData md ON mg.[mailGroupGuid] = md.groupGuid  LEFT JOIN (  SELECT trackingMailId, sum(case when mt.childMailId is not null and md.mailTrackingStatus <> 0 then 1 else 0 end) as endedTasksCount, sum(case when (mt.childMailId is null and mt.endDate > @dateTimeNow) then 1 else 0 end) as notEndedAndNotOverdueTasksCount,  sum(case when (mt.childMailId is null and mt.endDate < @dateTimeNow) then 1 else 0 end) as notEndedAndOverdueTasksCount FROM MailTrackingTask mt  JOIN MailData md ON md.mailId = mt.trackingMailId  group by mt.trackingMailId  ) mt ON md.mailId = mt.trackingMailId  LEFT JOIN  (  SELECT mt.[childMailId],COUNT(mt.[childMailId]) as parentMailsCount  FROM MailTrackingTask mt  JOIN MailData md ON md.[mailId] = mt.[trackingMailId]  WHERE mt.[childMailId] is not null and md.[mailTrackingStatus] <> 0  GROUP BY mt.[childMailId]  ) parentMailsCounter  ON md.[mailId] = parentMailsCounter.childMailId  where mg.[areaGuid] = @areaGuid and md.inRecycle = 0 {readStatus} {searchTrackingStatus}";
                    command.Parameters.Add(new SQLiteParameter("@areaGuid", DbType.String) { Value = areaGuid });
                    command.Parameters.Add(new SQLiteParameter("@dateTimeNow", DbType.DateTime) { Value = DateTime.Now });
                    // COUNT(*) comes back as a 64-bit integer; it is parsed through its text into
                    // int.
                    mailsCount = int.Parse(command.ExecuteScalar().ToString());
                    connection.Close();
                }
            }

            return mailsCount;
        }

        /// <summary>
        /// ExecuteScalar returns null when no MailData row has this id, and then ToString throws. A
        /// mail without a matching MailFTS row returns an empty string.
        /// </summary>
        public string GetMailBody(int mailKey)
        {
            string mailBody;

            using (var connection = _dbConnection.CreateConnection())
            {
                connection.Open();


                using (var command = connection.CreateCommand())
                {
                    var text = @"SELECT mf.[body] FROM MailData md LEFT JOIN MailFTS mf on md.[rowid] = mf.[rowid] WHERE md.[mailId] = " + mailKey;

                    command.CommandText = text;
                    mailBody = command.ExecuteScalar().ToString();
                }
            }

            // Bodies are stored escaped and are unescaped on the way out.
            return mailBody.UnEscape();
        }

        public string GetMailBody(string guid)
        {
            string mailBody;

            using (var connection = _dbConnection.CreateConnection())
            {
                connection.Open();


                using (var command = connection.CreateCommand())
                {
                    var text = @"SELECT mf.[body] FROM MailData md LEFT JOIN MailFTS mf on md.[rowid] = mf.[rowid] WHERE md.[mailGuid] = @mailGuid";
                    command.CommandText = text;
                    command.Parameters.Add(new SQLiteParameter("@mailGuid", DbType.String) { Value = guid });
                    mailBody = command.ExecuteScalar().ToString();
                }
            }

            return mailBody.UnEscape();
        }

        /// <summary>
        /// Returns the newest non-recycled mail of a group that passes the filters, or null. The
        /// Tracking filter here omits parentMailsCount because this query does not compute it. Any
        /// readStatus other than None keeps only unread mails, plus those newer than the time
        /// limit.
        /// </summary>
        public MailModel GetMailGroupLastMail(string mailGroupGuid, ReadStatus readStatus, DateTime? mailReceivedTimeLimit, TrackingCondition trackingStatus)
        {
            MailModel mailModel = null;

            string searchTrackingStatus = null;

            if (trackingStatus == TrackingCondition.ReplyExpired)
            {
                searchTrackingStatus = $" and ( notEndedAndOverdueTasksCount > 0 ) ";
            }
            else if (trackingStatus == TrackingCondition.ReplyReceived)
            {
                searchTrackingStatus = $" and ( endedTasksCount > 0 ) ";
            }
            else if (trackingStatus == TrackingCondition.Tracking)
            {
                searchTrackingStatus = $" and ( notEndedAndNotOverdueTasksCount > 0 or endedTasksCount > 0 or  notEndedAndOverdueTasksCount > 0 ) ";
            }


            using (var connection = _dbConnection.CreateConnection())
            {
                // Captured once so the overdue and pending counts share one reference time.
                var currentDateTime = DateTime.Now;
                using (var command = connection.CreateCommand())
                {
                    var readStatusString = readStatus == ReadStatus.None 
                        ? "" 
                        : $@"and ( md.unread = 1 {(mailReceivedTimeLimit.HasValue ? $@"or md.receivedTime > @receivedTime" : @"")} )";

                    var text = $@" SELECT md.[mailId],md.[entryId],md.[mailGuid],md.[inRecycle],md.[groupGuid],md.[areaGuid],mf.senderAddress as senderAddress,md.[receivedTime],mf.[senderName],md.isIncoming,mf.[subject],md.[unread],md.[mailItemType],md.parsedSubject as displayingSubject,mf.[senderAddress],  md.[mailstatus],md.[mailTrackingStatus], (select count(*) from MailTrackingTask mt where md.[mailId] = mt.[trackingMailId] and mt.[childMailId] is not null and md.mailTrackingStatus <> 0 ) as endedTasksCount,  (select count(*) from MailTrackingTask mt where md.[mailId] = mt.[trackingMailId] and mt.[childMailId] is null and mt.endDate > @dateTimeNow ) as notEndedAndNotOverdueTasksCount,  (select count(*) from MailTrackingTask mt where md.[mailId] = mt.[trackingMailId] and mt.[childMailId] is null and mt.endDate < @dateTimeNow ) as notEndedAndOverdueTasksCount  FROM MailData md  LEFT JOIN MailFTS mf ON md.[rowid]=mf.[rowid]  WHERE md.[groupGuid] = @mailGroupGuid AND md.inRecycle = 0 {readStatusString} {searchTrackingStatus}  ORDER BY md.receivedTime desc  LIMIT 1 OFFSET 0 ";

                    command.CommandText = text;
                    command.Parameters.Add(new SQLiteParameter("@mailGroupGuid", DbType.String) { Value = mailGroupGuid });
                    command.Parameters.Add(new SQLiteParameter("@dateTimeNow", DbType.DateTime) { Value = currentDateTime });
                    if (mailReceivedTimeLimit.HasValue)
                    {
                        command.Parameters.Add(new SQLiteParameter("@receivedTime", DbType.DateTime) { Value = mailReceivedTimeLimit });
                    }

                    connection.Open();
                    using (SQLiteDataReader sqlReader = command.ExecuteReader())
                    {
                        var mailsDt = new DataTable();
                        mailsDt.Load(sqlReader);
                        if (mailsDt.Rows.Count > 0)
                        {
                            mailModel = ParseMailDataRow(mailsDt.Rows[0]);
                        }
                        connection.Close();
                    }
                    // An empty result is logged with the executed command to help trace why a
                    // group shows no last mail.
                    if (mailModel == null)
                    {
                        _logger.Warn("Для группы не нашлось последнего письма, mailModel = null.");
                        _logger.Warn(command.CommandToString());
                    }
                }
            }

            return mailModel;
        }

        /// <summary>
        /// Sets the recycle flag by mail guid. Listing and counting methods skip rows where it is
        /// non-zero.
        /// </summary>
        public void UpdateMailInRecycleProperty(string mailGuid, int inRecycle)
        {
            using (var connection = _dbConnection.CreateConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"UPDATE MailData SET inRecycle = @inRecycle WHERE mailGuid = @mailGuid";
                command.Parameters.Add(new SQLiteParameter("@inRecycle", DbType.Int32) { Value = inRecycle });
                command.Parameters.Add(new SQLiteParameter("@mailGuid", DbType.String) { Value = mailGuid });

                connection.Open();
                command.ExecuteNonQuery();
                connection.Close();
            }
        }

        /// <summary>
        /// Changes the passed models in place as well as the database. Only the two received
        /// statuses are toggled; any other MailStatus is written back unchanged. All rows are
        /// updated in one transaction, so a failure commits none. An empty sequence returns without
        /// opening a connection.
        /// </summary>
        public void UpdateMailUnreadStatus(ref IEnumerable<MailModel> mailModels, ReadStatus newReadStatus)
        {
            if (mailModels == null)
            {
                throw new ArgumentNullException(nameof(mailModels));
            }

            if (!mailModels.Any())
            {
                return;
            }

            using (var connection = _dbConnection.CreateConnection())
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    command.CommandText = "UPDATE MailData SET unread = @unread, mailStatus = @mailStatus WHERE mailGuid = @mailGuid";

                    foreach (var mailModel in mailModels)
                    {
                        if (mailModel.MailStatus == MailStatus.MailReceivedRead && newReadStatus == ReadStatus.Unread)
                        {
                            mailModel.MailStatus = MailStatus.MailReceivedUnread;
                        }
                        else if (mailModel.MailStatus == MailStatus.MailReceivedUnread && newReadStatus == ReadStatus.Read)
                        {
                            mailModel.MailStatus = MailStatus.MailReceivedRead;
                        }

                        mailModel.ReadStatus = newReadStatus;
                        command.Parameters.Clear();
                        command.Parameters.Add(new SQLiteParameter("@unread", DbType.Int32) { Value = (int)mailModel.ReadStatus });
                        command.Parameters.Add(new SQLiteParameter("@mailStatus", DbType.Int32) { Value = (int)mailModel.MailStatus });
                        command.Parameters.Add(new SQLiteParameter("@mailGuid", DbType.String) { Value = mailModel.Guid });
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Runs on the caller's connection, which must already be open. Any transaction is the
        /// caller's. Null or empty addresses are skipped silently; a null sequence throws.
        /// </summary>
        public void InsertMailRecipientAdresses(int mailId, IEnumerable<string> recipientAddresses, SQLiteConnection connection)
        {
            if (recipientAddresses == null)
            {
                throw new ArgumentNullException();
            }

            var sqlQuery = "INSERT INTO MailRecipientAddress (mailId,recipientAddress) VALUES (@mailId,@recipientAddress)";

            using (var command = connection.CreateCommand())
            {
                command.CommandText = sqlQuery;

                foreach (var recipient in recipientAddresses)
                {
                    if (!string.IsNullOrEmpty(recipient))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(new SQLiteParameter("@mailId", DbType.Int32) { Value = mailId });
                        command.Parameters.Add(new SQLiteParameter("@recipientAddress", DbType.String) { Value = recipient });
                        ExecuteNonQuery(command);
                    }
                }
            }
        }

        /// <summary>
        /// Opens its own connection for callers that are not part of a larger write.
        /// </summary>
        public void InsertMailRecipientAdresses(int mailId, IEnumerable<string> recipientAddresses)
        {
            using (var connection = DbConnection.CreateConnection())
            {
                connection.Open();
                InsertMailRecipientAdresses(mailId, recipientAddresses, connection);
                connection.Close();
            }
        }

        /// <summary>
        /// Returns a materialized list, empty when the mail has no recipients.
        /// </summary>
        public IEnumerable<string> LoadMailRecipientsAddress(int mailId)
        {
            var sqlQuery = "SELECT recipientAddress FROM MailRecipientAddress WHERE mailId = @mailId";

            DataTable dataTable;
            using (var connection = DbConnection.CreateConnection())
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sqlQuery;
                    command.Parameters.Add(new SQLiteParameter("@mailId", DbType.Int32) { Value = mailId });

                    connection.Open();

                    dataTable = ExecuteReader(command);

                    connection.Close();
                }
            }
            
            return dataTable.Rows.Cast<DataRow>().Select(row => row["recipientAddress"].ToString()).ToList();
        }

        /// <summary>
        /// ToList runs the parsing now, while the DataTable is still in scope.
        /// </summary>
        private IEnumerable<MailModel> ParseMailDataTable(DataTable mailsDt)
        {
            return mailsDt.Rows.Cast<DataRow>().Select(row => ParseMailDataRow(row)).ToList();
        }

        private MailModel ParseMailDataRow(DataRow mailRow)
        {
            // A NULL isIncoming loads as an empty string and maps to Undefined. Otherwise the
            // stored number is cast to the enum.
            MailSendReceiveType sendReceiveType = string.IsNullOrEmpty(mailRow["isIncoming"].ToString())
                ? MailSendReceiveType.Undefined
                : (MailSendReceiveType)int.Parse(mailRow["isIncoming"].ToString());

            // ReceivedTime is parsed from text with the current culture. The text columns that the
            // program stores escaped are unescaped here.
            return new MailModel(sendReceiveType)
            {
                Key = int.Parse(mailRow["mailId"].ToString()),
                Guid = mailRow["mailGuid"].ToString(),
                SenderName = mailRow["senderName"].ToString().UnEscape(),
                ReceivedTime = DateTime.Parse(mailRow["receivedTime"].ToString()),
                ReadStatus = (ReadStatus)int.Parse(mailRow["unread"].ToString()),
                MailStatus = (MailStatus)int.Parse(mailRow["mailstatus"].ToString()),
                Subject = mailRow["subject"].ToString().UnEscape(),
                EntryId = mailRow["entryId"].ToString(),
                DisplayingSubject = mailRow["displayingSubject"].ToString().UnEscape(),
                AreaGuid = mailRow["areaGuid"].ToString(),
                GroupGuid = mailRow["groupGuid"].ToString(),
                InRecycle = int.Parse(mailRow["inRecycle"].ToString()),
                EndedTasksCount = int.Parse(mailRow["endedTasksCount"].ToString()),
                NotEndedAndOverdueTasksCount = int.Parse(mailRow["notEndedAndOverdueTasksCount"].ToString()),
                NotEndedAndNotOverdueTasksCount = int.Parse(mailRow["notEndedAndNotOverdueTasksCount"].ToString()),
                SenderAddress = mailRow["senderAddress"].ToString().UnEscape()
            };
        }

        /// <summary>
        /// The Address and received-time fields are supported; any other field throws. The
        /// direction is written as ASC or DESC.
        /// </summary>
        private string ConvertMailOrByFlToString(MailOrderByField mailGroupOrderByField)
        {
            string orderByField;
            switch (mailGroupOrderByField.MailOrderField)
            {
                case MailsOrderByFields.Address:
                    orderByField = "senderAddress";
                    break;
                case MailsOrderByFields.OrderByReceivedDateField:
                    orderByField = "receivedTime";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mailGroupOrderByField));
            }
            return $" {orderByField} {(mailGroupOrderByField.SortingOrder == SortingOrder.Desc ? "DESC" : "ASC")} ";
        }
    }
}
