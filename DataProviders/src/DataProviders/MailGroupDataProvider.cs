using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using DataProvaiders.Helpers;
using DataProvaiders.Interfaces;
using DataProviders.Enums;
using DataProviders.Models;
using RentaTix;
using VtExtensions;

namespace DataProviders
{
    /// <summary>
    /// Реализует интерфейс IMailGroupsDataProvaider, предоставляя доступ к данным о группах сообщений, сохраненных 
    /// в локальном хранилище
    /// </summary>
    public class MailGroupDataProvider : SQLiteDataProvider, IMailGroupsDataProvaider
    {
        /// <summary>
        /// Получить количество групп писем по заданым видимой области и условиям отбора
        /// </summary>
        /// <param name="areaGuid">Guid видимой области</param>
        /// <param name="mailGrReadStatus">Статус прочтения групп писем</param>
        /// <param name="mailReceivedTimeLimit">Минимальный порог для отбора групп по времени получения писем</param>
        /// <param name="trackingCnd">Условия отбора по слежению</param>
        /// <returns>Количество групп</returns>
        public int GetMaiGroupsCount(string areaGuid, ReadStatus mailGrReadStatus, DateTime? mailReceivedTimeLimit, TrackingCondition trackingCnd)
        {
            // Counts groups in the area that have at least one mail outside the recycle bin, with
            // a non-empty group guid, that passes the read and tracking filters.
            int result;
            using (var connection = DbConnection.CreateConnection())
            {
                connection.Open();
                using (var command = new SQLiteCommand(connection))
                {
                    // The parentheses keep the received-time alternative inside the AND chain.
                    // Without them, the OR would let any recent mail through regardless of area or
                    // recycle state. The clause uses @receivedTime only when a limit is given,
                    // which matches the parameter added below.
                    var readStatusCondition = mailGrReadStatus == ReadStatus.None
                        ? ""
                        : string.Format(" and ( md.unread = 1 {0} )", mailReceivedTimeLimit.HasValue
                            ? string.Format(" or md.receivedTime > @receivedTime ")
                            : "");
                    // Stays null for any other condition. string.Format writes null as nothing, so
                    // no tracking filter applies.
                    string trackingCondition = null;
                    if (trackingCnd == TrackingCondition.ReplyExpired)
                    {
                        trackingCondition = " and ( mt.notEndedAndOverdueTasksCount > 0 ) ";
                    }
                    else if (trackingCnd == TrackingCondition.ReplyReceived)
                    {
                        trackingCondition = " and ( mt.endedTasksCount > 0 ) ";
                    }
                    else if (trackingCnd == TrackingCondition.Tracking)
                    {
                        trackingCondition =
                            " and ( mt.notEndedAndNotOverdueTasksCount > 0 or mt.endedTasksCount > 0 or  mt.notEndedAndOverdueTasksCount > 0 ) ";
                    }

                    // The subquery gives each tracking mail three task counts: answered tasks (a
                    // child mail exists and the tracking mail's status is non-zero), open tasks
                    // not yet due, and open overdue tasks. A task whose endDate equals the current
                    // time falls in neither open count.
                    command.CommandText =
                        string.Format(
                            " select count(*) as mailCount from MailGroupData where mailGroupGuid in " +
                            " (select distinct groupGuid from MailData md " +
                            " LEFT JOIN " +
                            " (" +
                            "  SELECT trackingMailId, sum(case when mt.childMailId is not null and md.mailTrackingStatus <> 0 then 1 else 0 end) as endedTasksCount, sum(case when (mt.childMailId is null and mt.endDate > @dateTimeNow) then 1 else 0 end) as notEndedAndNotOverdueTasksCount, " +
                            " sum(case when (mt.childMailId is null and mt.endDate < @dateTimeNow) then 1 else 0 end) as notEndedAndOverdueTasksCount " +
                            " FROM MailTrackingTask mt " +
                            " JOIN MailData md ON md.mailId = mt.trackingMailId " +
                            " group by mt.trackingMailId " +
                            " ) mt " +
                            "ON mt.trackingMailId = md.mailId " +
                            " where " +
                            " md.groupGuid is not null " +
                            " and md.groupGuid != '' and md.inRecycle = 0 and areaGuid = @areaGuid " +
                            " {0} " +
                            " {1} )",
                            readStatusCondition, trackingCondition);
                    command.Parameters.Add(new SQLiteParameter("@areaGuid", DbType.String){Value = areaGuid});
                    // Local current time is the cut-off between overdue and not-yet-due tasks.
                    command.Parameters.Add(new SQLiteParameter("@dateTimeNow", DbType.DateTime){Value = DateTime.Now});

                    if (mailReceivedTimeLimit.HasValue)
                    {
                        command.Parameters.Add(new SQLiteParameter("@receivedTime", DbType.DateTime)
                        {
                            Value = mailReceivedTimeLimit
                        });
                    }

                    result = int.Parse(command.ExecuteScalar().ToString());
                    connection.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Выгрузить группы писем. 
        /// </summary>
        /// <param name="areaGuid">Guid видимой области</param>
        /// <param name="startIndex">Начиная с данного порядкового номера по дате добавления</param>
        /// <param name="count">Максимальное количество выгружаемых групп писем</param>
        /// <param name="mailGroupOrderBy">Поле сортировки групп писем</param>
        /// <param name="readStatus">Статус прочтения группы писем</param>
        /// <param name="mailReceivedTimeLimit">Минимальный порог для отбора групп по времени получения писем</param>
        /// <param name="trackingStatus">Условия отбора по слежению</param>
        /// <returns></returns>
        public IEnumerable<MailGroupModel> GetMailGroups(string areaGuid, int startIndex, int count, 
            MailGroupOrderByField mailGroupOrderBy, ReadStatus readStatus, DateTime? mailReceivedTimeLimit, 
            TrackingCondition trackingStatus)
        {
            // Builds a paged list in three layers. First come per-group totals. Next is the
            // group's latest mail, found by matching its received time to the group maximum. Last,
            // that mail's rowid is joined to MailFTS for the sender name. A group whose latest
            // mail has no MailFTS row is left out.
            string unreadMailsCountfilterClause = readStatus == ReadStatus.None ? "" : string.Format("WHERE m.UnreadMailsCount > 0 and md.unread = 1 {0}", mailReceivedTimeLimit.HasValue ? string.Format(" or m.LastMailDateTime > @receivedTime ") : "");
            string unreadFilterClause = readStatus == ReadStatus.None ? "" : string.Format(" and ( unread = 1 {0} )", mailReceivedTimeLimit.HasValue ? string.Format(" or receivedTime > @receivedTime ") : "");
            // The sort direction is written into the SQL as ASC or DESC.
            string orderByClause = mailGroupOrderBy.MailGroupOrderField == MailGroupOrderByFields.CreateDate
                ? string.Format(" ORDER BY groupedMails.receivedTime {0} ", (mailGroupOrderBy.SortingOrder == SortingOrder.Desc ? "DESC" : "ASC"))
                : string.Format(" ORDER BY mg.subject {0} ", (mailGroupOrderBy.SortingOrder == SortingOrder.Desc ? "DESC" : "ASC"));
            // The inner ORDER BY decides which groups fall in the page before LIMIT is applied.
            // This outer one restores that order after the join to MailFTS, which does not keep
            // it.
            string orderBySecondClause = mailGroupOrderBy.MailGroupOrderField == MailGroupOrderByFields.CreateDate
                ? string.Format(" ORDER BY groups.receivedTime {0} ", (mailGroupOrderBy.SortingOrder == SortingOrder.Desc ? "DESC" : "ASC"))
                : string.Format(" ORDER BY groups.subject {0} ", (mailGroupOrderBy.SortingOrder == SortingOrder.Desc ? "DESC" : "ASC"));
            string trackingFilterClause = null;
            if (trackingStatus == TrackingCondition.ReplyExpired)
            {
                trackingFilterClause = " and ( notEndedAndOverdueTasksCount > 0 ) ";
            }
            else if (trackingStatus == TrackingCondition.ReplyReceived)
            {
                trackingFilterClause = " and ( endedTasksCount > 0 ) ";
            }
            else if (trackingStatus == TrackingCondition.Tracking)
            {
                // Unlike the count query, Tracking here also accepts groups that contain a mail
                // answering a tracked mail whose status is non-zero.
                trackingFilterClause = " and ( notEndedAndNotOverdueTasksCount > 0 or endedTasksCount > 0 or  notEndedAndOverdueTasksCount > 0 or IFNULL(parentMailsCounter.parentMailsCount,0) > 0 ) ";
            }
            // count and startIndex are ints, so formatting them into LIMIT and OFFSET puts only
            // digits into the query. Placeholders {5} and {6} filter single mails before grouping;
            // {2} filters the rows matched to each group's latest mail. When several mails share
            // the latest time, max(rowid) picks one of them for the sender lookup.
            var selectQuery =
            string.Format(" SELECT mf.[senderName] ,groups.groupGuid,groups.displayingSubject, groups.lastMailStatus,groups.subject, groups.receivedTime as LastMailDateTime, groups.MessagesCount, groups.UnreadMailsCount,groups.subject, groups.areaGuid, groups.groupId, groups.endedTasksCount, groups.notEndedAndNotOverdueTasksCount, groups.notEndedAndOverdueTasksCount " +
                    " FROM MailFTS mf " +
                    "  INNER JOIN " +
                    " ( SELECT mg.[mailGroupGuid] as groupGuid, mg.areaGuid,  " +
                    " mg.groupId,mg.subject,groupedMails.lastMailStatus,groupedMails.displayingSubject,groupedMails.receivedTime,groupedMails.rowid,groupedMails.MessagesCount, " +
                    " groupedMails.UnreadMailsCount, groupedMails.endedTasksCount, groupedMails.notEndedAndNotOverdueTasksCount, groupedMails.notEndedAndOverdueTasksCount  " +
                    " FROM MailGroupData mg " +
                    " INNER JOIN(SELECT md.groupGuid,max(md.[parsedSubject]) as displayingSubject, max(md.[mailstatus]) as lastMailStatus, max(md.receivedTime) as receivedTime, max(md.rowid) as rowid,  " +
                    "  max(m.MessagesCount) as MessagesCount, max(m.UnreadMailsCount) as UnreadMailsCount, max(m.endedTasksCount) as endedTasksCount,max(m.notEndedAndNotOverdueTasksCount) as notEndedAndNotOverdueTasksCount, max(m.notEndedAndOverdueTasksCount) as notEndedAndOverdueTasksCount  " +
                    " from MailData md " +
                    " inner join ( " +
                    " SELECT groupGuid as groupGuid, MAX(receivedTime) as LastMailDateTime, COUNT(groupGuid) as MessagesCount, SUM(unread) as UnreadMailsCount, SUM(mt.endedTasksCount) as endedTasksCount, SUM(mt.notEndedAndNotOverdueTasksCount ) as notEndedAndNotOverdueTasksCount, SUM(mt.notEndedAndOverdueTasksCount) as notEndedAndOverdueTasksCount " +
                    " from MailData md " +
                    " LEFT JOIN " +
                    " (" +
                    "  SELECT trackingMailId, sum(case when childMailId is not null and md.mailTrackingStatus <> 0 " +
                    "  then 1 else 0 end) as endedTasksCount, sum(case when (childMailId is null and endDate > @dateTimeNow) then 1 else 0 end) as notEndedAndNotOverdueTasksCount, " +
                    "  sum(case when (childMailId is null and endDate < @dateTimeNow) then 1 else 0 end) as notEndedAndOverdueTasksCount " +
                    " FROM MailTrackingTask mt " +
                    " JOIN MailData md ON mt.trackingMailId = md.mailId " +
                    " group by trackingMailId " +
                    " ) mt " +
                    "on md.mailId = mt.trackingMailId " +
                    " LEFT JOIN "+
                    "( "+
                    " SELECT mt.[childMailId],COUNT(mt.[childMailId]) as parentMailsCount "+
                    " FROM MailTrackingTask mt "+
                    " JOIN MailData md ON md.[mailId] = mt.[trackingMailId] "+
                    " WHERE mt.[childMailId] is not null and md.[mailTrackingStatus] <> 0 "+
                    " GROUP BY mt.[childMailId] "+
                    " ) parentMailsCounter "+
                    " ON md.[mailId] = parentMailsCounter.childMailId"+
                    " where inRecycle = 0 and areaGuid = @areaGuid and groupGuid is not null " +
                    " and groupGuid != '' {5} {6} GROUP BY groupGuid " +
                    " ) m on m.groupGuid = md.groupGuid and m.LastMailDateTime = md.receivedTime " +
                    " {2} " +
                    "	group by md.groupGuid " +
                    "  ) groupedMails " +
                    "ON mg.[mailGroupGuid] = groupedMails.groupGuid " +
                    " {3} " +

                    " LIMIT {0} OFFSET {1} " +
                    " ) groups on mf.[rowid] = groups.rowid " +
                    " {4} ", count, startIndex, unreadMailsCountfilterClause, orderByClause, orderBySecondClause, unreadFilterClause, trackingFilterClause);
            IList<MailGroupModel> mailGroups = new List<MailGroupModel>();
            using (var connection = DbConnection.CreateConnection())
            {
                using (var command = new SQLiteCommand(connection))
                {
                    command.CommandText = selectQuery;
                    command.Parameters.Add(new SQLiteParameter("@areaGuid", DbType.String){Value = areaGuid});
                    command.Parameters.Add(new SQLiteParameter("@dateTimeNow", DbType.DateTime){Value = DateTime.Now});

                    if (mailReceivedTimeLimit.HasValue)
                    {
                        command.Parameters.Add(new SQLiteParameter("@receivedTime", DbType.DateTime)
                        {
                            Value = mailReceivedTimeLimit
                        });
                    }

                    connection.Open();

                    using (var reader = command.ExecuteReader())
                    {
                        var dataTable = new DataTable();
                        dataTable.Load(reader);

                        // DataTable.Load has already read every row, so the connection can close
                        // before the rows are parsed.
                        connection.Close();

                        for (var i = 0; i < dataTable.Rows.Count; i++)
                        {
                            var mailGroupModel = ParseMailGroupFromDataRow(dataTable.Rows[i]);
                            mailGroups.Add(mailGroupModel);
                        }
                    }
                }
            }
            return mailGroups;
        }

        /// <summary>
        /// Удалить группы писем
        /// </summary>
        /// <param name="mailGroupGuids">Guid идентификаторы групп писем</param>
        public void DeleteMailGroups(IEnumerable<string> mailGroupGuids)
        {
            // Each delete runs on its own with no transaction, so a failure part way through keeps
            // the earlier deletes. Only MailGroupData rows are removed; MailData rows keep their
            // groupGuid. An empty sequence runs no statement.
            using (var connection = DbConnection.CreateConnection())
            {
                using (var command = new SQLiteCommand(connection))
                {
                    connection.Open();
                    foreach (string mailGroupGuid in mailGroupGuids)
                    {
                        var query = "DELETE FROM MailGroupData WHERE [mailGroupGuid]=@mailGroupGuid";
                        command.CommandText = query;
                        // Parameters are cleared on each pass so the command carries only the
                        // current guid.
                        command.Parameters.Clear();
                        command.Parameters.Add(new SQLiteParameter("@mailGroupGuid", DbType.String) { Value = mailGroupGuid });
                        command.ExecuteNonQuery();
                    }
                    connection.Close();                    
                }
            }
        }

        /// <summary>
        /// Обновить поле areaGuid для групп писем
        /// </summary>
        /// <param name="mailGroupGuids">Guid идентификаторы групп писем</param>
        /// <param name="newAreaGuid">Новый areaGuid</param>
        public void UpdateAreaGuidField(IEnumerable<string> mailGroupGuids, string newAreaGuid)
        {
            // Both tables move together inside one transaction. If anything throws before Commit,
            // disposing the transaction rolls every group back.
            using (var connection = DbConnection.CreateConnection())
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    using (var command = new SQLiteCommand(connection))
                    {
                        command.Transaction = transaction;

                        foreach (string mailGroupGuid in mailGroupGuids)
                        {
                            // Both statements below share these two parameters, so they are set
                            // once per group before either one runs.
                            command.Parameters.Clear();
                            command.Parameters.Add(new SQLiteParameter("@newAreaGuid", DbType.String) { Value = newAreaGuid });
                            command.Parameters.Add(new SQLiteParameter("@mailGroupGuid", DbType.String) { Value = mailGroupGuid });
                            command.CommandText =
                                "UPDATE MailData SET [areaGuid]=@newAreaGuid WHERE [groupGuid]=@mailGroupGuid";
                            command.ExecuteNonQuery();
                            command.CommandText =
                                "UPDATE MailGroupData SET [areaGuid]=@newAreaGuid where [mailGroupGuid] = @mailGroupGuid ";
                            command.ExecuteNonQuery();
                        }
                        transaction.Commit();
                        connection.Close();
                    }
                }

            }
        }

        /// <summary>
        /// Добавить группу писем
        /// </summary>
        /// <param name="mailGroupModel">Модель группы писем</param>
        public void Insert(MailGroupModel mailGroupModel)
        {
            if (mailGroupModel == null)
            {
                throw new ArgumentNullException("mailGroupModel");
            }

            // A missing guid is generated and written back to the model, so the caller sees the
            // stored key afterwards.
            if (string.IsNullOrEmpty(mailGroupModel.Guid))
            {
                mailGroupModel.Guid = GuidGenerator.NewGuid();
            }

            using (var connection = DbConnection.CreateConnection())
            {
                using (var command = new SQLiteCommand(connection))
                {
                    command.CommandText = "INSERT INTO MailGroupData (mailGroupGuid,areaGuid,subject,inRecycle) " +
                                          "values (@mailGroupGuid,@areaGuid,@subject,@inRecycle)";
                    command.Parameters.Add(new SQLiteParameter("@mailGroupGuid", DbType.String)
                    {
                        Value = mailGroupModel.Guid
                    });
                    command.Parameters.Add(new SQLiteParameter("@areaGuid", DbType.String)
                    {
                        Value = mailGroupModel.AreaGuid
                    });
                    command.Parameters.Add(new SQLiteParameter("@subject", DbType.String)
                    {
                        Value = mailGroupModel.Subject
                    });
                    command.Parameters.Add(new SQLiteParameter("@inRecycle", DbType.Int32)
                    {
                        Value = mailGroupModel.InRecycle
                    });
                    connection.Open();
                    command.ExecuteNonQuery();
                    connection.Close();
                }
            }
        }

		public void LoadTasksCount(string groupGuid,
                                    out int endedTasksCount,
                                    out int notEndedAndNotOverdueTasksCount,
                                    out int notEndedAndOverdueTasksCount, MailTrackingStatus trackingStatus)
        {
            // The outputs stay zero when the group has no mail with tracking tasks, because the
            // inner JOIN then yields no row.
            endedTasksCount = 0;
            notEndedAndNotOverdueTasksCount = 0;
            notEndedAndOverdueTasksCount = 0;

			// Stays null for other statuses, which adds no filter. Each condition tests a single
			// mail's counts, so it chooses which mails are summed rather than filtering the group
			// total.
			string trackingCondition = null;
			if (trackingStatus == MailTrackingStatus.ReplyExpired )
			{
				trackingCondition = "and  ( notEndedAndOverdueTasksCount > 0 ) ";
			}

			if (trackingStatus == MailTrackingStatus.ReplyReceived)
			{
				trackingCondition = "and  ( endedTasksCount > 0 ) ";
			}

		    if (trackingStatus == MailTrackingStatus.WaitReply)
		    {
				trackingCondition =
                 "and  ( notEndedAndNotOverdueTasksCount > 0 or endedTasksCount > 0 or  notEndedAndOverdueTasksCount > 0 ) ";
		    }
			    // Here the inner ended count includes every task with a child mail. The outer SUM
			    // keeps it only for mails whose mailTrackingStatus is non-zero. For example, a
			    // mail with two answered tasks and status 0 adds 0 ended tasks.
			    var query = " SELECT SUM(case when md.mailTrackingStatus <> 0 then mt.endedTasksCount else 0 end) as endedTasksCount, " +
                        " SUM(mt.notEndedAndNotOverdueTasksCount ) as notEndedAndNotOverdueTasksCount, " +
                        " SUM(mt.notEndedAndOverdueTasksCount) as notEndedAndOverdueTasksCount " +
                        " from MailData md " +
                        " JOIN " +
                        " (" +
                        "  SELECT trackingMailId, sum(case when mt.childMailId is not null then 1 else 0 end) as endedTasksCount, sum(case when (mt.childMailId is null and mt.endDate > @dateTimeNow) then 1 else 0 end) as notEndedAndNotOverdueTasksCount, " +
                        "  sum(case when (mt.childMailId is null and mt.endDate < @dateTimeNow) then 1 else 0 end) as notEndedAndOverdueTasksCount " +
                        " FROM MailTrackingTask mt " +
                        " group by trackingMailId " +
                        " ) mt " +
                        "on md.mailId = mt.trackingMailId " +
                        " WHERE md.groupGuid = @groupGuid " +
                        trackingCondition +
                        " GROUP BY md.groupGuid ";
            DataTable tasksCountDataTable;

            using (var connection = DbConnection.CreateConnection())
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = query;
                    command.Parameters.Add(new SQLiteParameter("@groupGuid", DbType.String) { Value = groupGuid });
                    command.Parameters.Add(new SQLiteParameter("@dateTimeNow", DbType.DateTime) { Value = DateTime.Now });
                    connection.Open();
                    tasksCountDataTable = ExecuteReader(command);
                    connection.Close();
                }
            }

            if (tasksCountDataTable.Rows.Count < 1)
            {
                return;
                }

            var tasksCountRow = tasksCountDataTable.Rows[0];
            // A SUM over no matching values gives NULL, which reads as an empty string and is
            // taken as zero.
            endedTasksCount = string.IsNullOrEmpty(tasksCountRow["endedTasksCount"].ToString())
                ? 0
                : int.Parse(tasksCountRow["endedTasksCount"].ToString());
            notEndedAndNotOverdueTasksCount =
                string.IsNullOrEmpty(tasksCountRow["notEndedAndNotOverdueTasksCount"].ToString())
                    ? 0
                    : int.Parse(tasksCountRow["notEndedAndNotOverdueTasksCount"].ToString());
            notEndedAndOverdueTasksCount =
                string.IsNullOrEmpty(tasksCountRow["notEndedAndOverdueTasksCount"].ToString())
                    ? 0
                    : int.Parse(tasksCountRow["notEndedAndOverdueTasksCount"].ToString());
        }

        /// <summary>
        /// DataTable column lookup falls back to case-insensitive matching, so GroupGuid finds the
        /// groupGuid column. Task counts are NULL for groups without tracking tasks and become
        /// zero. The other columns must hold parseable values, or an exception follows.
        /// </summary>
        private MailGroupModel ParseMailGroupFromDataRow(DataRow mailGroupRow)
        {
            return new MailGroupModel
                       {
                           Subject = mailGroupRow["subject"].ToString().UnEscape(),
                           MailsCount = int.Parse(mailGroupRow["MessagesCount"].ToString()),
                           LastMailReceivedTime = DateTime.Parse(mailGroupRow["LastMailDateTime"].ToString()),
                           Guid = mailGroupRow["GroupGuid"].ToString(),
                           AreaGuid = mailGroupRow["areaGuid"].ToString(),
                           Key = int.Parse(mailGroupRow["groupId"].ToString()),
                           UnreadMailsCount = int.Parse(mailGroupRow["UnreadMailsCount"].ToString()),
                           LastMailSender = mailGroupRow["senderName"].ToString().UnEscape(),
                           LastMailStatus = (MailStatus) int.Parse(mailGroupRow["lastMailStatus"].ToString()),
                           DisplayingSubject = mailGroupRow["displayingSubject"].ToString().UnEscape(),
                           EndedTasksCount =
                               string.IsNullOrEmpty(mailGroupRow["endedTasksCount"].ToString())
                                   ? 0
                                   : int.Parse(mailGroupRow["endedTasksCount"].ToString()),
                           NotEndedAndNotOverdueTasksCount =
                               string.IsNullOrEmpty(mailGroupRow["notEndedAndNotOverdueTasksCount"].ToString())
                                   ? 0
                                   : int.Parse(mailGroupRow["notEndedAndNotOverdueTasksCount"].ToString()),
                           NotEndedAndOverdueTasksCount =
                               string.IsNullOrEmpty(mailGroupRow["notEndedAndOverdueTasksCount"].ToString())
                                   ? 0
                                   : int.Parse(mailGroupRow["notEndedAndOverdueTasksCount"].ToString())
                       };
        }
    }
}
