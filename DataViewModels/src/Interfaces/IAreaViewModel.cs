using System.Collections.Generic;

namespace DataViewModels.Interfaces
{
    /// <summary>
    /// A task (area) with its subtasks, as the time table and the subtask view models see it.
    /// </summary>
    public interface IAreaViewModel : ITaskViewModel
    {
        IList<ISubtaskViewModel> Subtasks { get; }

        IAreasManager AreaManager { get; }

        void CalculateProgress(bool syncDataAndControl = false);

        /// <summary>
        /// Opens the task's edit window with the given subtask selected.
        /// </summary>
        void OpenEditWindow(string subtaskGuid);

        void DeleteSubtask(string subtaskGuid);

        /// <summary>
        /// Drops the visuals the time table made for this task.
        /// </summary>
        void ClearTimeTableVisualList();
    }
}
