using System;
using System.Collections.Generic;
using DataProvaiders.Helpers;
using DataProviders.Enums;
using DataProviders.Models;

namespace DataProvaiders.Interfaces
{
    /// <summary>
    /// Queries and updates mail groups, which are identified by a string guid.
    /// </summary>
    public interface IMailGroupsDataProvaider
    {
        /// <summary>
        /// Получить кол-во групп писем в заданном разделе. В разделе Входящие отображаются непросмотренные группы
        /// </summary>
        /// <param name="areaGuid"> Смотреть Constants.xlsx InboxAreaTitle, TrashAreaTitle</param>
        /// <param name="readStatus">Статус просмотренности письма</param>
        /// <param name="mailReceivedTimeLimit">Минимальная дата получения письма в группе писем. </param>
        /// <param name="trackingStatus">Статус трекинга в письме</param>
        /// <returns></returns>
        int GetMaiGroupsCount(string areaGuid, ReadStatus readStatus, DateTime? mailReceivedTimeLimit, TrackingCondition trackingStatus);

        /// <summary>
        /// Получить головные группы писем в заданном разделе. В разделе Входящие отображаются все в том числе и прочитанные
        /// </summary>
        /// <param name="areaGuid">Смотреть Constants.xlsx InboxAreaTitle, TrashAreaTitle</param>
        /// <param name="startIndex">Положение записи в выборке для первой записи</param>
        /// <param name="count">Кол-во записей</param>
        /// <param name="mailGroupOrderBy">Сортировка группы писем</param>
        /// <param name="readStatus">Статус просмотренности письма</param>
        /// <param name="mailReceivedTimeLimit">Минимальная дата получения письма в группе писем. </param>
        /// <param name="trackingStatus">Статус трекинга в письме</param>
        /// <returns>Список групп писем </returns>
        IEnumerable<MailGroupModel> GetMailGroups(string areaGuid,
                                                  int startIndex,
                                                  int count,
                                                  MailGroupOrderByField mailGroupOrderBy,
                                                  ReadStatus readStatus,
                                                  DateTime? mailReceivedTimeLimit,
                                                  TrackingCondition trackingStatus);

        /// <summary>
        /// Метод для обновления поля areaGuid, используется для перемещения группы писем из одного раздела почты в другой
        /// </summary>
        /// <param name="mailGroupGuids"></param>
        /// <param name="newAreaGuid"></param>
        void UpdateAreaGuidField(IEnumerable<string> mailGroupGuids, string newAreaGuid);

        /// <summary>
        /// Удаляет группы писем
        /// </summary>
        /// <param name="mailGroupGuids"></param>
        void DeleteMailGroups(IEnumerable<string> mailGroupGuids);

        void Insert(MailGroupModel mailGroupModel);


        /// <summary>
        /// The counts come back through out parameters. The filter here is a MailTrackingStatus,
        /// while the query methods above take a TrackingCondition, whose numbering differs.
        /// </summary>
        void LoadTasksCount(string groupGuid, out int endedTasksCount, out int notEndedAndNotOverdueTasksCount, out int notEndedAndOverdueTasksCount, MailTrackingStatus trackingStatus);
    }
}
