using System;
using System.Collections.Generic;
using System.Data.SQLite;
using DataProviders.Models;

namespace DataProviders.Interfaces
{ 
    /// <summary>
    /// Overloads that take an SQLiteConnection need it open and let several steps share one
    /// connection. The others open and close their own.
    /// </summary>
    public interface ITrackingTaskDataProvider
    {
        /// <summary>
        /// Методы вставляет в сервисные таблицу трекинга почты
        /// </summary>
        void Insert(TrackingTaskModel trackingTask);
        void Insert(IEnumerable<TrackingTaskModel> trackingTask);
        void Insert(IEnumerable<TrackingTaskModel> trackingTask, SQLiteConnection connection);
        void Insert(TrackingTaskModel trackingTask, SQLiteConnection connection);

        /// <summary>
        /// Метод возвращает список трекингов для почты
        /// </summary>
        /// <param name="trackingMailIds">Ключи писем для которых нужно сделать выборку, по "массовой" почте придется делать вставку в трекинг для каждого письма кому оно пришло</param>
        /// 
        IEnumerable<TrackingTaskModel> GetTrackingTasks(IEnumerable<int> trackingMailIds, bool onlyNotEnded = true);

        /// <summary>
        /// Метод возвращает список трекингов для определенной почты.
        /// </summary>
        /// <param name="mailId"></param>
        /// <returns></returns>
        IEnumerable<TrackingTaskModel> GetTrackingTasks(int mailId, bool onlyNotEnded = true);

        /// <summary>
        /// Старт трекинга для созданного или отправленного письма.
        /// Но лучше использовать перегрузку с подключением, для экономии по времени на создании подключения при массовой рассылке.
        /// </summary>
        void BeginMailTracking(MailModel mailModel, DateTime startDt, DateTime endTrackingdt);

        /// <summary>
        /// Старт трекинга для созданного или отправленного письма
        /// </summary>
        void BeginMailTracking(MailModel mailModel, DateTime startDt, DateTime endTrackingdt, SQLiteConnection connection);

        /// <summary>
        /// Deletes the mail's open tasks, keeps the closed ones and sets the mail to NoTracking.
        /// </summary>
        void CompliteMailTracking(int mailId);

        /// <summary>
        /// Закрывает все подходящие таски трекинга для пришедшего ответом письма
        /// </summary>
        void CompliteTasksForChildMail(MailModel mailModel, SQLiteConnection connection);
        /// <summary>
        /// This overload opens and closes its own connection.
        /// </summary>
        void CompliteTasksForChildMail(MailModel mailModel);

        /// <summary>
        /// По умолчанию меняет дату конца трекингов только у открытых.
        /// </summary>
        /// <param name="mailId"></param>
        /// <param name="newTrackingTime"></param>
        /// <param name="onlyForOpenedTasks"></param>
        void UpdateEndTrackingTime(int mailId, DateTime newTrackingTime, bool onlyForOpenedTasks = true);

        /// <summary>
        /// Получает кол-во задач по трекингу по соответствующим условиям
        /// </summary>
        /// <param name="mailId"></param>
        /// <param name="endedTasksCount"></param>
        /// <param name="notEndedAndNotOverdueTasksCount"></param>
        /// <param name="notEndedAndOverdueTasksCount"></param>
        void LoadMailTasksCount(int mailId, out int endedTasksCount, out int notEndedAndNotOverdueTasksCount, out int notEndedAndOverdueTasksCount);

    }
}
