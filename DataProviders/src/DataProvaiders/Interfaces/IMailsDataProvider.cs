using System;
using System.Collections.Generic;
using System.Data.SQLite;
using DataProvaiders.Helpers;
using DataProviders.Enums;
using DataProviders.Models;

namespace DataProvaiders.Interfaces
{
    /// <summary>
    /// Mail storage access. Mails are addressed by an int key in some methods and by a string guid
    /// in others.
    /// </summary>
    public interface IMailsDataProvider
    {
        /// <summary>
        /// Методы вставляет в сервисные таблицы адреса получателей для принятых и отправленных писем.
        /// Второй метод перегружен для вставки в транзакции тела и адресов одновременно.
        /// </summary>
        /// <param name="mailId"></param>
        /// <param name="recipientAddresses"></param>
        void InsertMailRecipientAdresses(int mailId, IEnumerable<string> recipientAddresses, SQLiteConnection connection);
        /// <summary>
        /// This overload takes no connection; the one above takes an open connection so it can join
        /// a caller's transaction.
        /// </summary>
        void InsertMailRecipientAdresses(int mailId, IEnumerable<string> recipientAddresses);

        /// <summary>
        /// Получение почтовых адресов получателей. 
        /// </summary>
        /// <param name="mailId">ключ письма MailModel.Key</param>
        /// <returns></returns>
        IEnumerable<string> LoadMailRecipientsAddress(int mailId);

        /// <summary>
        /// Метод получает список писем в группе писем с указанным сообщением. readTime в MailModel заполняет только если запрос идет о определенной группе сообщений а не о множестве.
        /// </summary>
        /// <param name="mailGroupGuid"></param>
        /// <param name="orderByField"></param>
        IEnumerable<MailModel> GetMails(string mailGroupGuid,
                                        OrderByField orderByField = null,
                                        ReadStatus readMailStatus = ReadStatus.None,
                                        DateTime? mailReceivedTimeLimit = null,
                                        TrackingCondition trackingStatus = TrackingCondition.Non);
        /// <summary>
        /// This overload selects by area with paging (startIndex, count) instead of by mail group,
        /// and all its filters are required.
        /// </summary>
        IEnumerable<MailModel> GetMails(string areaGuid,
                                int startIndex,
                                int count,
                                MailOrderByField orderByField,
                                ReadStatus readStatus,
                                TrackingCondition trackingStatus);

        /// <summary>
        /// Обновляет признак нахождения письма в корзине. Метод используется для перемещения письма в корзину, Входящие.
        /// </summary>
        /// <param name="mailGuid"></param>
        /// <param name="inRecycle"></param>
        void UpdateMailInRecycleProperty(string mailGuid, int inRecycle);

        /// <summary>
        /// Получает тело письма по ключу
        /// </summary>
        /// <param name="mailKey"></param>
        string GetMailBody(int mailKey);
        /// <summary>
        /// Same lookup as above, but by the mail's string guid instead of its int key.
        /// </summary>
        string GetMailBody(string mailGuid);

        /// <summary>
        /// Возвращает количество писем в указанном разделе
        /// </summary>
        /// <param name="areaGuid"></param>
        /// <param name="readStatus"></param>
        /// <param name="trackingStatus"></param>
        /// <returns></returns>
        int GetMailsCount(string areaGuid, ReadStatus readStatus, TrackingCondition trackingStatus);

        /// <summary>
        /// Метод обновляет статус прочитанности письма.
        /// </summary>
        /// <param name="mailModels"></param>
        /// <param name="newReadStatus"></param>
        void UpdateMailUnreadStatus(ref IEnumerable<MailModel> mailModels, ReadStatus newReadStatus);

        /// <summary>
        /// Обновляет свойства письма в БД. Обновляются поля mailStatus, isIncoming, receivedDate, entryId (у писем которые уже есть в агенте, все равно передается entryId для прихода по авторизации), isUnread, priority
        /// </summary>
        /// <param name="mailModel"></param>
        void Update(MailModel mailModel);


        /// <summary>
        /// Получает все письма по заданной теме
        /// </summary>
        IEnumerable<MailModel> GetMailsBySubject(string subject);

        /// <summary>
        /// Takes the same filters as GetMails by group and returns a single mail.
        /// </summary>
        MailModel GetMailGroupLastMail(string mailGroupGuid, ReadStatus readStatus, DateTime? mailReceivedTimeLimit, TrackingCondition trackingStatus);
    }
}
