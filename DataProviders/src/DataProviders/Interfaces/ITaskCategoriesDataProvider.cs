using System.Collections.Generic;
using DataProviders.Models.Task;

namespace DataProviders.Interfaces
{
    /// <summary>
    /// Load takes a category name, and the default category is exposed only by its int key.
    /// </summary>
    public interface ITaskCategoriesDataProvider
    {
        IEnumerable<TaskCategoryModel> LoadAll();
        TaskCategoryModel Load(string name);
        int GetDefaultCategoryKey();
    }
}
