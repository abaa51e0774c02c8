using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using DataProviders.Interfaces;
using DataProviders.Models.Task;

namespace DataProviders
{
    public class TaskCategoriesDataProvider : SQLiteDataProvider, ITaskCategoriesDataProvider
    {

        //Реализация в последствии может быть изменена, по-этому не следует полагаться на единственность "непотерянного" значения.
        public const string DefaultCategoryName = "Unsorted";
        /// <summary>
        /// GetDefaultCategoryKey returns this without reading the table, so a stored category with
        /// this id must exist for it to be meaningful.
        /// </summary>
        public const int DefaultCategoryId = 1;

        /// <summary>
        /// Загружает все категории из базы и возвращает список
        /// </summary>
        /// <returns>Модели категорий</returns>
        public IEnumerable<TaskCategoryModel> LoadAll()
        {
            DataTable dt = null;
            using (SQLiteConnection connection = DbConnection.CreateConnection())
            {
                using (SQLiteCommand sqLiteCommand = connection.CreateCommand())
                {
                    // There is no ORDER BY, so categories come back in whatever order SQLite
                    // returns them.
                    const string query = @" SELECT id,name FROM TaskCategories ";
                    sqLiteCommand.CommandText = query;
                    connection.Open();
                    dt = ExecuteReader(sqLiteCommand);
                    connection.Close();
                }
            }

            return ParseTable(dt);
        }

        /// <summary>
        /// Загружает категорию из базы по имени и возвращает ее модель.
        /// Если категория не будет найдена, вернет null.
        /// ВНИМАНИЕ!
        /// Используйте только в крайних редких случаях (или если уверены в том что будет загруженна только одна категория)
        /// </summary>
        /// <param name="name">Название категории (регистронезависимый поиск)</param>
        /// <returns>Модель категории</returns>
        public TaskCategoryModel Load(string name)
        {
            DataTable dt = null;
            using (SQLiteConnection connection = DbConnection.CreateConnection())
            {
                using (SQLiteCommand sqLiteCommand = connection.CreateCommand())
                {
                    // SQLite's built-in UPPER folds ASCII letters only, so the match ignores case
                    // for those letters alone. With no ORDER BY, which of several matching rows
                    // comes first is not fixed.
                    const string query = @" SELECT id,name FROM TaskCategories WHERE UPPER(name) = UPPER(@name) ";
                    sqLiteCommand.CommandText = query;
                    sqLiteCommand.Parameters.Add(new SQLiteParameter("@name", DbType.String) { Value = name });
                    connection.Open();
                    dt = ExecuteReader(sqLiteCommand);
                    connection.Close();
                }
            }

            return ParseTable(dt).FirstOrDefault();
        }

        public int GetDefaultCategoryKey()
        {
            return DefaultCategoryId;
        }

        #region Private

        private TaskCategoryModel ParseRow(DataRow dr)
        {
            var id = int.Parse(dr["id"].ToString());
            var name = dr["name"].ToString();
            return new TaskCategoryModel(id, name);        
        }

        private IEnumerable<TaskCategoryModel> ParseTable(DataTable dt)
        {
            var collection = dt.Rows.Cast<DataRow>().Select(dr => ParseRow(dr));
            // ToList parses every row now, so the DataTable is not read again when the result is
            // enumerated.
            return collection.ToList();
        }

        #endregion
    }
}
