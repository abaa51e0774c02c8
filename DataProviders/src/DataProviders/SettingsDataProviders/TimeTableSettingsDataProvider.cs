using System.Collections.Generic;
using DataProviders.Interfaces;
using DataProviders.Models;
using VtExtensions;

namespace DataProviders.SettingsDataProviders
{
    public class TimeTableSettingsDataProvider : BaseSettingsDataProvider,  ISettingsDataProvider<TimeTableControlSettingsData>
    {
        /// <summary>
        /// Height and width share names with the main window settings but live in their own table,
        /// TimeTableSettings.
        /// </summary>
        public const string HeightPropertyName = "height";
        public const string WidthPropertyName = "width";
        public const string OpenCategoryIdPropertyName = "openCategoryId";
		public const string ActiveFiltersIdPropertyName = "activeFiltersId";

        protected override string TableName
        {
            get
            {
                return "TimeTableSettings";
            }
        }
        /// <summary>
        /// Загрузить настройки
        /// </summary>
        /// <returns>Модель настроек</returns>
        public TimeTableControlSettingsData LoadSettings()
        {
            return ParseDataTable(Load());
        }

        /// <summary>
        /// Сохранить настройки в локальном хранилище
        /// </summary>
        /// <param name="timeTableControlSettings">Модель с настройками</param>
        public void Save(TimeTableControlSettingsData timeTableControlSettings)
        {
            // The id lists are saved in their parted-string form and read back with
            // AddRangeFromPartedString, so the two helpers must use the same format. All four
            // updates run as one batch.
            string query = CreateUpdatePropertyQuery(HeightPropertyName, timeTableControlSettings.Height.ToString()) +
                CreateUpdatePropertyQuery(WidthPropertyName, timeTableControlSettings.Width.ToString()) +
                CreateUpdatePropertyQuery(OpenCategoryIdPropertyName, timeTableControlSettings.OpenCategoryIdString) +
                CreateUpdatePropertyQuery(ActiveFiltersIdPropertyName, timeTableControlSettings.ActiveFiltersIdString);

            ExecuteNonQuery(query);
        }

        #region PrivateMethods

        private TimeTableControlSettingsData ParseDataTable(Dictionary<string, string> settingsDictionary)
        {
            // Starts from the model defaults of 700 by 900 and empty id lists. Keys absent from
            // the table leave those in place.
            var settings = new TimeTableControlSettingsData();

            if (settingsDictionary.ContainsKey(HeightPropertyName))
            {
                settings.Height = int.Parse(settingsDictionary[HeightPropertyName]);
            }

            if (settingsDictionary.ContainsKey(WidthPropertyName))
            {
                settings.Width = int.Parse(settingsDictionary[WidthPropertyName]);
            }


            if (settingsDictionary.ContainsKey(OpenCategoryIdPropertyName))
            {
                string val = settingsDictionary[OpenCategoryIdPropertyName];
                // Appends to the list created on first access, so the model's fresh empty list
                // receives the stored ids.
                settings.OpenCategoryId.AddRangeFromPartedString(val);
            }
			if (settingsDictionary.ContainsKey(ActiveFiltersIdPropertyName))
            {
                string  val = settingsDictionary[ActiveFiltersIdPropertyName];
                settings.ActiveFiltersId.AddRangeFromPartedString(val);
            }
            
            return settings;
        }

        #endregion
    }
}
