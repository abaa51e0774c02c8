using System;
using System.Data;
using System.Data.SQLite;
using DataProvaiders;
using DataProvaiders.Interfaces;
using DataProviders.Models;

namespace DataProviders.SettingsDataProviders
{
    public sealed class SettingsDataProvider : ISettingsDataProvider
    {
        private readonly DbConnectionBuilder _dbConnection;

        public SettingsDataProvider()
        {
            _dbConnection = new DbConnectionBuilder();
        }

        /// <summary>
        /// Метод получения текущей версии базы данных
        /// </summary>
        /// <returns>версия базы данных</returns>
        public Int32 GetDataBaseVersion()
        {
            Int32 ver = 0;
            // Each call opens its own connection and disposes it on exit.
            using (SQLiteConnection connection = _dbConnection.CreateConnection())
            {
                var sQuery = @"SELECT st.value FROM Settings st WHERE st.name = 'BaseVersion'";

                using (SQLiteCommand command = new SQLiteCommand(sQuery, connection))
                {
                    connection.Open();
                    // A missing BaseVersion row makes ExecuteScalar return null, so ToString
                    // throws. A value that is not an integer throws FormatException.
                    ver = Int32.Parse(command.ExecuteScalar().ToString());
                    connection.Close();
                }
            }

            return ver;
        }

        /// <summary>
        /// Метод изменения версии базы данных
        /// </summary>
        /// <param name="version">версия базы данных</param>
        /// <returns>версия базы данных</returns>
        public Int32 SetDataBaseVersion(Int32 version)
        {
            using (SQLiteConnection connection = _dbConnection.CreateConnection())
            {
                // This only updates the row. If the BaseVersion row is missing, nothing is
                // written, yet the method still returns the requested version.
                var sQuery = @"UPDATE Settings SET value = @version WHERE Settings.name = 'BaseVersion'";

                using (SQLiteCommand command = new SQLiteCommand(sQuery, connection))
                {
                    connection.Open();
                    command.Parameters.Add(new SQLiteParameter("@version", DbType.Int32));
                    command.Parameters["@version"].Value = version;
                    command.ExecuteNonQuery();
                    connection.Close();
                }
            }

            return version;
        }
    }
}
