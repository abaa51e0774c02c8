using System.Collections.Generic;
using DataProviders.Interfaces;
using DataProviders.Models;

namespace DataProviders.SettingsDataProviders
{
    public class MainWindowSettingsDataProvider : BaseSettingsDataProvider, ISettingsDataProvider<MainWindowSettingsData>
    {

        #region SettingsPropertyNames
        /// <summary>
        /// These must match the name column of existing MainWindowSettings rows, since Save only
        /// updates rows.
        /// </summary>
        public const string HeightPropertyName = "height";
        public const string WidthPropertyName = "width";
        public const string IsFullScreenProperyName = "isFullScreen";
        #endregion

        protected override string TableName
        {
            get
            {
                return "MainWindowSettings";
            }
        }

        /// <summary>
        /// Загрузить настройки
        /// </summary>
        /// <returns>Модель настроек</returns>
        public MainWindowSettingsData LoadSettings()
        {
            return ParseDataTable(Load());
        }

        /// <summary>
        /// Сохранить настройки в локальном хранилище
        /// </summary>
        /// <param name="settings">Модель с настройками</param>
        public void Save(MainWindowSettingsData settings)
        {
            // All three updates go in one ExecuteNonQuery call as a single batch. bool.ToString
            // writes True or False, which bool.Parse reads back on load.
            string query = CreateUpdatePropertyQuery(HeightPropertyName, settings.Height.ToString()) +
               CreateUpdatePropertyQuery(WidthPropertyName, settings.Width.ToString()) +
               CreateUpdatePropertyQuery(IsFullScreenProperyName, settings.IsFullScreen.ToString());

            ExecuteNonQuery(query);
        }

        #region PrivateMethods

        /// <summary>
        /// Построить модель настроек окна из словаря
        /// </summary>
        /// <param name="settingsDictionary">Словарь настроек</param>
        /// <returns>Модель окна</returns>
        private MainWindowSettingsData ParseDataTable(Dictionary<string, string> settingsDictionary)
        {
            // A missing key leaves the model's default in place. A stored value that does not
            // parse throws instead of falling back.
            var settings = new MainWindowSettingsData();

            if (settingsDictionary.ContainsKey(HeightPropertyName))
            {
                settings.Height = int.Parse(settingsDictionary[HeightPropertyName]);
            }

            if (settingsDictionary.ContainsKey(WidthPropertyName))
            {
                settings.Width = int.Parse(settingsDictionary[WidthPropertyName]);
            }

            if (settingsDictionary.ContainsKey(IsFullScreenProperyName))
            {
                var arg = bool.Parse(settingsDictionary[IsFullScreenProperyName]);
                settings.IsFullScreen = arg;
            }

            return settings;
        }

        #endregion

    }
}
