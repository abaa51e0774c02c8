namespace DataProviders.Interfaces
{
    /// <summary>
    /// Интерфейс для провайдеров, обеспечивающих доступ к настройкам в хранилище
    /// </summary>
    /// <typeparam name="T">Тип класса, описывающий настройки</typeparam>
    public interface ISettingsDataProvider<T>
    {
        /// <summary>
        /// Метод, который обеспечивает получение настроек из хранилища.
        /// </summary>
        /// <returns>Настройки из хранилища</returns>
        T LoadSettings();

        /// <summary>
        /// Метод, который обеспечивает сохранение настроек в хранилище.
        /// </summary>
        void Save(T settings);
    }
}
