using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using DataProviders.Enums;
using DataProviders.Interfaces;
using DataProviders.Models;
using System.Data.SQLite;
using Helpers;

namespace DataProviders
{
    /// <summary>
    /// Keeps the reply-tracking tasks in MailTrackingTask. A task is open while its childMailId is
    /// NULL, and closed once it holds the key of the reply mail. Overloads that take a connection
    /// expect it to be open already and leave it open; the others open and close their own.
    /// </summary>
    public class TrackingTasksDataProvider : SQLiteDataProvider, ITrackingTaskDataProvider
    {
        public void Insert(TrackingTaskModel trackingTask)
        {
            if (trackingTask == null)
            {
                throw new ArgumentOutOfRangeException("trackingTask");

            }
            using (SQLiteConnection conn = DbConnection.CreateConnection())
            {
                conn.Open();
                // The connection is closed here only after the insert has run.
                Insert(trackingTask, conn);
                conn.Close();
            }
        }

        public void Insert(IEnumerable<TrackingTaskModel> trackingTasks)
        {
            using (SQLiteConnection conn = DbConnection.CreateConnection())
            {
                conn.Open();
                Insert(trackingTasks, conn);
                conn.Close();
            }
        }

        public void Insert(IEnumerable<TrackingTaskModel> trackingTasks, SQLiteConnection connection)
        {
            if (trackingTasks == null)
            {
                throw new ArgumentOutOfRangeException("trackingTasks");
            }

            // The sequence is turned into an array once so it is not enumerated twice. An empty
            // input inserts nothing.
            TrackingTaskModel[] tasks = trackingTasks as TrackingTaskModel[] ?? trackingTasks.ToArray();
            if (!tasks.Any())
            {
                return;
            }

            foreach (TrackingTaskModel trackingTask in tasks)
            {
                Insert(trackingTask, connection);
            }
        }

        /// <summary>
        /// Метод вставляет отдельный трекинг в полученное соединение. Использовать для вставки перед отправкой почты, чтобы одна транзакция.
        /// </summary>
        /// <param name="trackingTask"></param>
        /// <param name="connection"></param>
        public void Insert(TrackingTaskModel trackingTask, SQLiteConnection connection)
        {
            // A new command is made for each task because the private Insert adds its parameters
            // with Add. Reusing a command would add the same parameter names again.
            using (SQLiteCommand command = connection.CreateCommand())
            {
                Insert(command, trackingTask);
            }
        }

        /// <summary>
        /// Метод вставляет отдельный трекинг в полученное соединение. Использовать для вставки перед отправкой почты, чтобы одна транзакция.
        /// </summary>
        /// <param name="trackingTask"></param>
        /// <param name="command"></param>
        private void Insert(SQLiteCommand command, TrackingTaskModel trackingTask)
        {
            // childMailId is not inserted, so a new task always starts open.
            string commandText =
                "INSERT INTO MailTrackingTask "
                + " (trackingMailId, startDate, endDate, correspondentAddress) "
                + " VALUES (@trackingMailId, @startDate, @endDate, @correspondentAddress)";

            command.CommandText = commandText;
            command.Parameters.Add(new SQLiteParameter("@trackingMailId", DbType.Int32) { Value = trackingTask.TrackingMailId });
            command.Parameters.Add(new SQLiteParameter("@startDate", DbType.DateTime) { Value = trackingTask.StartDate });
            command.Parameters.Add(new SQLiteParameter("@endDate", DbType.DateTime) { Value = trackingTask.EndDate });
            command.Parameters.Add(new SQLiteParameter("@correspondentAddress", DbType.String) { Value = trackingTask.CorespondedAddress });


            ExecuteNonQuery(command);
        }

        /// <summary>
        /// Метод возвращает список трекингов для почты
        /// </summary>
        /// <param name="trackingMailIds">Ключи писем для которых нужно сделать выборку, по "массовой" почте придется делать вставку в трекинг для каждого письма кому оно пришло</param>
        public IEnumerable<TrackingTaskModel> GetTrackingTasks(IEnumerable<int> trackingMailIds, bool onlyNotEnded = true)
        {
            if(trackingMailIds == null)
            {
                throw new ArgumentNullException("trackingMailIds");
            }

            // The ids are read into an array once, because the loop below indexes them.
            int[] mailIds = trackingMailIds as int[] ?? trackingMailIds.ToArray();

            if(!mailIds.Any())
            {
                return new List<TrackingTaskModel>();
            }

            // формируем строку (x1, x2, x3)
            StringBuilder mailIdsCommadSeparatedStr = new StringBuilder();
            // The ids are int values written inline, so only digits, minus signs and commas reach
            // the SQL. For example, ids {5, 9} give "(5,9)".
            mailIdsCommadSeparatedStr.Append("(");
            int count = mailIds.Count();
            for (int i = 0; i < count; i++)
            {
                mailIdsCommadSeparatedStr.Append(mailIds[i]);
                if (i != count - 1)
                {
                    mailIdsCommadSeparatedStr.Append(",");
                }
                
            }
            mailIdsCommadSeparatedStr.Append(")");

            // With onlyNotEnded false, closed tasks are returned as well.
            string whereOnlyNotEndedCondition = onlyNotEnded ? " and childMailId is null " : "";

            string commandText =
                " SELECT mt.[id],mt.[trackingMailId],mt.[startDate],mt.[endDate],mt.[childMailId],mt.[correspondentAddress]  FROM MailTrackingTask mt "
                + " WHERE mt.[trackingMailId] IN " + mailIdsCommadSeparatedStr + whereOnlyNotEndedCondition;

            IEnumerable<TrackingTaskModel> result;

            using (SQLiteConnection conn = DbConnection.CreateConnection())
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = commandText;
                    conn.Open();
                    // ExecuteReader yields a DataTable, so the rows are already loaded when the
                    // connection is closed and parsing runs afterwards.
                    DataTable queryResult = ExecuteReader(cmd);
                    conn.Close();

                    result = ParseTrackingTable(queryResult);


                }
            }

            return result;
        }

        /// <summary>
        /// Метод возвращает список трекингов для определенной почты.
        /// </summary>
        public IEnumerable<TrackingTaskModel> GetTrackingTasks(int mailId, bool onlyNotEnded = true)
        {
            // Wraps the single id so it goes through the same IN query. The result is never null
            // here, because the list is never empty.
            IEnumerable<int> mailIds = new List<int>{mailId};
            return GetTrackingTasks(mailIds, onlyNotEnded);
        }

        public void CompliteMailTracking(int mailId)
        {
            using (SQLiteConnection conn = DbConnection.CreateConnection())
            {
                conn.Open();
                // Only open tasks are deleted. Tasks already closed by a reply stay in the table.
                DeleteAllNotClosedTasks(mailId, conn);
                conn.Close();
            }

            // The status is written on a new connection after the delete connection has been
            // closed, so the two changes are not in one transaction.
            SetMailTrackingStatus(mailId, MailTrackingStatus.NoTracking);
        }

        /// <summary>
        /// Метод удаляет все не закрытые задачи по трекингу, для определенного письма.
        /// </summary>
        /// <param name="mailId"></param>
        /// <param name="connection"></param>
        private void DeleteAllNotClosedTasks(int mailId, SQLiteConnection connection)
        {
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                string commandText = "DELETE FROM MailTrackingTask " +
                                     " WHERE trackingMailId = @trackingMailId " +
                                     " and childMailId is null ";
                cmd.CommandText = commandText;
                cmd.Parameters.Add(new SQLiteParameter("@trackingMailId", DbType.Int32) { Value = mailId });
                ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Старт трекинга для созданного или отправленного письма.
        /// Но лучше использовать перегрузку с подключением, для экономии по времени на создании подключения при массовой рассылке.
        /// </summary>
        public void BeginMailTracking(MailModel mailModel, DateTime startDt, DateTime endTrackingdt)
        {
            using (SQLiteConnection conn = DbConnection.CreateConnection())
            {
                conn.Open();
                BeginMailTracking(mailModel, startDt, endTrackingdt, conn);
                conn.Close();
            }
        }

        /// <summary>
        /// Старт трекинга для созданного или отправленного письма
        /// </summary>
        public void BeginMailTracking(MailModel mailModel, DateTime startDt, DateTime endTrackingdt, SQLiteConnection connection)
        {
            if(mailModel == null)
            {
                throw new ArgumentNullException("mailModel");
            }

            // Для определенных типов писем не будем создавать отслеживание.
            if(!mailModel.IsAvailableForTracking)
            {
                return;
            }

            // на всякий случай сначала удалим все предыдущие, если вдруг остались
            DeleteAllNotClosedTasks(mailModel.Key, connection);
            // The open tasks were just deleted, so calling this again for the same mail replaces
            // its open tasks instead of adding to them. Closed tasks remain.
            if (mailModel.MailType == MailSendReceiveType.Sended)
            {
                BeginSendedMailTracking(mailModel, startDt, endTrackingdt, connection);
            }
            else if (mailModel.MailType == MailSendReceiveType.Received)
            {
                BeginReceivedMailTracking(mailModel, startDt, endTrackingdt, connection);
            }

            // SetMailTrackingStatus opens its own connection, so this update is outside any
            // transaction on the connection passed in.
            SetMailTrackingStatus(mailModel.Key, MailTrackingStatus.WaitReply);

        }

        /// <summary>
        /// The enum is stored as its int value. LoadMailTasksCount treats 0 (NoTracking) in this
        /// column as "not ended".
        /// </summary>
        private void SetMailTrackingStatus(int mailId, MailTrackingStatus trackingStatus)
        {
            string commandText =
                    " UPDATE MailData SET mailTrackingStatus = @mailTrackingStatus WHERE mailId = @mailId ";

            using (SQLiteConnection conn = DbConnection.CreateConnection())
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = commandText;
                    cmd.Parameters.Add(new SQLiteParameter("@mailId", DbType.Int32) { Value = mailId });
                    cmd.Parameters.Add(new SQLiteParameter("@mailTrackingStatus", DbType.Int32) { Value = (int)trackingStatus });
                    conn.Open();
                    ExecuteNonQuery(cmd);
                    conn.Close();
                }
            }

        }

        /// <summary>
        /// Закрывает все подходящие таски трекинга для пришедшего ответом письма
        /// </summary>
        public void CompliteTasksForChildMail(MailModel mailModel)
        {
            using (SQLiteConnection conn = DbConnection.CreateConnection())
            {
                conn.Open();

                CompliteTasksForChildMail(mailModel, conn);


                conn.Close();
            }
        }

        /// <summary>
        /// Закрывает все подходящие таски трекинга для пришедшего ответом письма
        /// </summary>
        public void CompliteTasksForChildMail(MailModel mailModel, SQLiteConnection connection)
        {
            // If the mail is not trackable, nothing is closed and the SQL is never built.
            if(!mailModel.IsAvailableForTracking)
            {
                return;
            }
            
            string isIncomingValue = null;
            // если письмо "полученное" то выбираем задачи трекинга, созданные для исходящих писем (isIncoming = 0)
            StringBuilder childAddresses = new StringBuilder();
            List<string> childAddressValues = new List<string>();
            if (mailModel.MailType == MailSendReceiveType.Received)
            {
                // Only "0" or "1" is ever formatted into the SQL text. Addresses always go in as
                // parameters.
                isIncomingValue = 0.ToString();
                childAddresses.Append("UPPER(@childAddress0)");
                childAddressValues.Add(mailModel.SenderAddress);
            }
            // отслеживаем если письмо было отправлено и нашлись письма полученные от пользователей кому отправлено это письмо по трекингу, то закрываем их
            else if (mailModel.MailType == MailSendReceiveType.Sended)
            {
                isIncomingValue = 1.ToString();
                foreach (string recipient in mailModel.RecipientAddresses)
                {
                    // Parameter names are numbered by the current list count, so the names and the
                    // values added below stay aligned. For example, two recipients give
                    // "UPPER(@childAddress0),UPPER(@childAddress1)," before the trailing comma is
                    // removed.
                    childAddresses.Append(string.Format("UPPER(@childAddress{0}),", childAddressValues.Count));
                    childAddressValues.Add(recipient);
                }
                if (childAddresses.Length > 0)
                {
                    // Drops the trailing comma left by the loop.
                    childAddresses.Remove(childAddresses.Length - 1, 1);
                }
            }

            // Поиск сверки идет между корреспондентом в письме-ответе
            // и корреспондентом с письма которое выбрали для трекинга.
            string commandText = string.Format(@" UPDATE MailTrackingTask set childMailId = @childMailId "
                                               + " where childMailId is null and trackingMailId in "
                                               + @" ( SELECT md.mailId FROM MailData md "
                                               + @"  JOIN MailTrackingTask mt on md.mailId = mt.trackingMailId "
                                               + @"  where mt.childMailId is null and UPPER(mt.correspondentAddress) in ({1}) "
                                               + @" and md.isIncoming in ({0}) and md.groupGuid = @groupGuid and md.receivedTime <= @childReceivedTime LIMIT 1 OFFSET 0)",
                                                   isIncomingValue, childAddresses.ToString());

            // The subquery picks one tracking mail (LIMIT 1) from the same mail group, in the
            // opposite direction, with an open task for one of the addresses, received no later
            // than the reply's minute. The outer UPDATE then closes every open task of that mail,
            // not only the task whose address matched. UPPER on both sides makes the match
            // case-insensitive for ASCII letters.
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = commandText;
                cmd.Parameters.Add(new SQLiteParameter("@childMailId", DbType.Int32) { Value = mailModel.Key });
                for (int i = 0; i < childAddressValues.Count; i++)
                {
                    cmd.Parameters.Add(new SQLiteParameter("@childAddress" + i, DbType.String) { Value = childAddressValues[i] });
                }
                cmd.Parameters.Add(new SQLiteParameter("@groupGuid", DbType.String) { Value = Convert.ToString(mailModel.GroupGuid) });
                DateTime recievedDate = mailModel.ReceivedTime;
                // The time is cut to the minute and raised to 59 s 59 ms. For example, a reply at
                // 10:42:17.300 matches tracking mails received up to 10:42:59.059, so a mail saved
                // in the same minute as its reply still qualifies.
                DateTime oneMinuteLaterDate = new DateTime(recievedDate.Year, recievedDate.Month, recievedDate.Day,
                                                           recievedDate.Hour, recievedDate.Minute, 59, 59);
                cmd.Parameters.Add(new SQLiteParameter("@childReceivedTime", DbType.DateTime){Value = oneMinuteLaterDate});
                ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Получает кол-во задач по трекингу по соответствующим условиям
        /// </summary>
        /// <param name="mailId"></param>
        /// <param name="endedTasksCount"></param>
        /// <param name="notEndedAndNotOverdueTasksCount"></param>
        /// <param name="notEndedAndOverdueTasksCount"></param>
        public void LoadMailTasksCount(int mailId, out int endedTasksCount, out int notEndedAndNotOverdueTasksCount, out int notEndedAndOverdueTasksCount)
        {
            // A task counts as ended only if it has a reply and the mail's status is not 0
            // (NoTracking). Open tasks are split by endDate against the local DateTime.Now. Tasks
            // whose mail has no MailData row are not counted.
            string commandText =
                " SELECT trackingMailId, "
                + " sum(case when mt.childMailId is not null and md.mailTrackingStatus <> 0 then 1 else 0 end) as endedTasksCount, "
                + " sum(case when (mt.childMailId is null and mt.endDate > @dateTimeNow) then 1 else 0 end) as notEndedAndNotOverdueTasksCount, "
                + " sum(case when (mt.childMailId is null and mt.endDate < @dateTimeNow) then 1 else 0 end) as notEndedAndOverdueTasksCount "
                + " FROM MailTrackingTask mt "
                + " JOIN MailData md ON md.mailId = mt.trackingMailId "
                + " where mt.trackingMailId = @trackingMailId "
                + " group by mt.trackingMailId ";

            DataTable dt;

            using (SQLiteConnection conn = DbConnection.CreateConnection())
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = commandText;
                    cmd.Parameters.Add(new SQLiteParameter("@dateTimeNow", DbType.DateTime) { Value = DateTime.Now });
                    cmd.Parameters.Add(new SQLiteParameter("@trackingMailId", DbType.Int32) { Value = mailId });
                    conn.Open();
                    dt = ExecuteReader(cmd);
                    conn.Close();
                }
            }
            // The query groups by one mail, so it returns at most one row. A mail with no tasks
            // returns no row and all three counts are zero.
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                endedTasksCount = int.Parse(dr["endedTasksCount"].ToString());
                notEndedAndNotOverdueTasksCount = int.Parse(dr["notEndedAndNotOverdueTasksCount"].ToString());
                notEndedAndOverdueTasksCount = int.Parse(dr["notEndedAndOverdueTasksCount"].ToString());
            }
            else
            {
                endedTasksCount = 0;
                notEndedAndNotOverdueTasksCount = 0;
                notEndedAndOverdueTasksCount = 0;
            }
        }

        private void BeginSendedMailTracking(MailModel mailModel, DateTime startDt, DateTime endTrackingDt, SQLiteConnection connection)
        {
            // вставляем в таблицу трекингов по данному письму таску для трекинга по каждому получателю
            IEnumerable<TrackingTaskModel> trackingTasks = mailModel.RecipientAddresses.Select(recipientAddress => new TrackingTaskModel(mailModel.Key, startDt, endTrackingDt, recipientAddress));
            foreach (TrackingTaskModel task in trackingTasks)
            {
                Insert(task, connection);
            }
        }

        private void BeginReceivedMailTracking(MailModel mailModel, DateTime startDt, DateTime endTrackingDt, SQLiteConnection connection)
        {
            // вставляем в таблицу трекингов по данному письму таску для трекинга по единственному получаетелю - отправителю
            var task = new TrackingTaskModel(mailModel.Key, startDt, endTrackingDt, mailModel.SenderAddress);
            Insert(task, connection);
        }

        /// <summary>
        /// По умолчанию меняет дату конца трекингов только у открытых.
        /// </summary>
        /// <param name="mailId"></param>
        /// <param name="newTrackingTime"></param>
        /// <param name="onlyForOpenedTasks"></param>
        public void UpdateEndTrackingTime(int mailId, DateTime newTrackingTime, bool onlyForOpenedTasks = true)
        {
            // A null condition is appended as nothing, so without onlyForOpenedTasks the end date
            // of closed tasks changes too.
            string whereOpenedTasksCondition = null;
            if (onlyForOpenedTasks)
            {
                whereOpenedTasksCondition = " AND childMailId is null ";
            }

            string commandText = " UPDATE MailTrackingTask SET endDate = @endDate WHERE trackingMailId = @trackingMailId " + whereOpenedTasksCondition;

            using (SQLiteConnection conn = DbConnection.CreateConnection())
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = commandText;
                    cmd.Parameters.Add(new SQLiteParameter("@endDate", DbType.DateTime) { Value = newTrackingTime });
                    cmd.Parameters.Add(new SQLiteParameter("@trackingMailId", DbType.Int32) { Value = mailId });
                    conn.Open();
                    ExecuteNonQuery(cmd);
                    conn.Close();
                }
            }

        }


        private IEnumerable<TrackingTaskModel> ParseTrackingTable(DataTable dt)
        {
            // ToList parses every row once, so enumerating the result again does not re-read the
            // table.
            return dt.Rows.Cast<DataRow>().Select(ParseTrackingRow).ToList();
        }

        private TrackingTaskModel ParseTrackingRow(DataRow dr)
        {
            var taskModel = new TrackingTaskModel();
            taskModel.Id = int.Parse(dr["id"].ToString());
            taskModel.TrackingMailId = int.Parse(dr["trackingMailId"].ToString());
            taskModel.StartDate = DateTime.Parse(dr["startDate"].ToString());
            taskModel.EndDate = DateTime.Parse(dr["endDate"].ToString());
            // A NULL column comes back as DBNull, whose ToString() is empty. That maps to a null
            // ChildMailId, meaning an open task.
            if (String.IsNullOrEmpty(dr["childMailId"].ToString()))
            {
                taskModel.ChildMailId = null;
            }
            else
            {
                taskModel.ChildMailId = int.Parse(dr["childMailId"].ToString());
            }
              
            taskModel.CorespondedAddress = dr["correspondentAddress"].ToString();
            return taskModel;
        }
    }
}
