#region

using System.ComponentModel;

#endregion

namespace DataViewModels.Interfaces
{
    /// <summary>
    /// A subtask is itself a task view model, with a parent area and a settable progress status.
    /// </summary>
    public interface ISubtaskViewModel : ITaskViewModel, INotifyPropertyChanged
    {
        IAreaViewModel ParentTask { get; }
        int ProgressStatus { get; set; }
    }

}
