using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DataProviders.SettingsDataProviders
{
    /// <summary>
    /// Базовый класс для провайдеров настроек
    /// </summary>
    public abstract class BaseSettingsDataProvider : SQLiteDataProvider
    {
        /// <summary>
        /// The table name is written into the SQL text unquoted, so it must be a plain table name.
        /// </summary>
        protected abstract string TableName { get; }

        /// <summary>
        /// Функция загрузки настроек из таблицы
        /// </summary>
        /// <param name="tableName">Имя таблицы для загрузки данных</param>
        private DataTable Load(string tableName)
        {
            // An empty name would produce a query with no table, so it is rejected up front.
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentOutOfRangeException("tableName");
            }

            const string query = " SELECT name, value FROM {0} ";
            string formattedQuery = string.Format(query, tableName);
            
            DataTable dataTable = ExecuteReader(formattedQuery);
            
            return dataTable;
        }

        /// <summary>
        /// Загрузить настрйоки
        /// </summary>
        /// <returns>Словарь пар имя - значение для настроек</returns>
        protected Dictionary<string, string> Load()
        {
            // ToDictionary throws on a repeated name, so each setting must appear once in the
            // table.
            return
                Load(TableName).Rows.Cast<DataRow>().
                    ToDictionary(row => row["name"].ToString(), row => row["value"].ToString());
        }

        /// <summary>
        /// Построить запрос обновления значения настройки
        /// </summary>
        /// <param name="propertyName">Имя настройки</param>
        /// <param name="propertyValue">Значение настройки</param>
        /// <returns>Построенный запрос</returns>
        protected string CreateUpdatePropertyQuery(string propertyName, string propertyValue)
        {
            // Quotes are doubled to keep values inside the SQL literals. Each statement ends with
            // a semicolon so several can run as one batch. Only existing rows change; a missing
            // name row is not created. A null value is written as empty text.
            return string.Format(" UPDATE {2} SET " +
                                 " value = '{1}'" +
                                 " WHERE name = '{0}';",
                                 propertyName.Replace("'", "''"),
                                 propertyValue == null ? null : propertyValue.Replace("'", "''"),
                                 TableName);
        }     
    }
}
