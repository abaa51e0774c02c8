using DataProviders;
using DataProviders.Enums;
using DataViewModels.Interfaces;
using DataViewModels.ViewModels;
using NLog;
using System;
using System.Windows;
using System.Windows.Input;
using DataViewModels.ICommandImplement;

namespace VisioTask
{
  /// <summary>
  /// Wraps a SubTaskData. Progress is stored as a string and exposed as 0–3.
  /// </summary>
  public class SubtaskViewModel : BaseTaskViewModel, ISubtaskViewModel
  {
    private readonly Logger _logger = LogManager.GetLogger("VisioTask.SubtaskViewModel");
    private ICommand _beginTaskCommand;
    private ICommand _completTaskCommand;
    private ICommand _deleteCommand;

    private SubTaskData _subTaskData;
    private IAreaViewModel _parentArea;

    public string Name
    {
      get
      {
        return _subTaskData.taskText;
      }
    }

    public IAreaViewModel ParentTask
    {
      get
      {
        return _parentArea;
      }
    }

    public int CategoryId
    {
      get { return _subTaskData.CategoryId; }
      set { _subTaskData.CategoryId = value; }
    }

    public DateTime ScheduledDate
    {
      get { return _subTaskData.ScheduledDate; }
      set { _subTaskData.ScheduledDate = value; }
    }

    public int TimeTablePriority
    {
      get { return _subTaskData.TimeTablePriority; }
      set { _subTaskData.TimeTablePriority = value; }
    }
    public string Guid
    {
      get { return _subTaskData.subtaskGuid; }
    }
    public DateTime CreateDate
    {
      get { return _subTaskData.CreateDate; }
    }
    public PriorityConst Priority
    {
      get
      {
        // Taken from the parent area; the subtask has no priority of its own.
        return ParentTask.Priority;
      }

    }
    public DateTime DueDate
    {
      get { return _subTaskData.dueDate; }
    }

    public bool IsComplite
    {
      get
      {
        // Case-insensitive comparison with "V".
        return string.Compare(_subTaskData.ProgressStatus, "V", StringComparison.InvariantCultureIgnoreCase) == 0;
      }

    }
    public int ProgressStatus
    {
      get
      {
        return GetIntProgressStatus(_subTaskData.ProgressStatus);
      }
      set
      {
        // Notifies after the save. IsComplite is notified too because it comes from the same
        // string.
        SetTaskProgress(value);
        OnPropertyChanged("ProgressStatus");
        OnPropertyChanged("IsComplite");
      }
    }

    public ICommand BeginTaskCommand
    {
      get
      {
        return _beginTaskCommand ?? (_beginTaskCommand = new DelegateCommand(state =>
        {
          // Sets 1, stored as "1/3".
          ProgressStatus = 1;
        }));
      }
    }
    public ICommand CompleteTaskCommand
    {
      get
      {
        return _completTaskCommand ?? (_completTaskCommand = new DelegateCommand(state =>
        {
          // Sets 3, stored as "V".
          ProgressStatus = 3;
        }));
      }
    }
    public ICommand DeleteCommand
    {
      get
      {
        return _deleteCommand ?? (_deleteCommand = new DelegateCommand(state =>
        {
          Delete();
        }));
      }
    }

    public bool IsNew
    {
      get { return _subTaskData.IsNew; }
      set { _subTaskData.IsNew = value; }
    }


    /// <summary>
    /// 0→"0", 1→"1/3", 2→"2/3", 3→"V". Other values return with no change and no save. Each valid
    /// value recalculates the parent's progress and saves the area, even if the value is unchanged.
    /// </summary>
    private void SetTaskProgress(int progressStatus)
    {
      switch (progressStatus)
      {
        case 0:
          _subTaskData.ProgressStatus = "0";
          break;
        case 1:
          _subTaskData.ProgressStatus = "1/3";
          break;
        case 2:
          _subTaskData.ProgressStatus = "2/3";
          break;
        case 3:
          _subTaskData.ProgressStatus = "V";
          break;

        default:
          return;
      }
      ParentTask.CalculateProgress(true);
      ParentTask.AreaManager.SaveArea(ParentTask, IsComplite);
    }

    /// <summary>
    /// Unknown strings and null map to 0.
    /// </summary>
    private int GetIntProgressStatus(string status)
    {
      switch (status)
      {
        case "0":
          return 0;
        case "1/3":
          return 1;
        case "2/3":
          return 2;
        case "V":
          return 3;

      }
      return 0;
    }

    public SubtaskViewModel(SubTaskData subTask, IAreaViewModel parentTask)
    {
      _subTaskData = subTask;
      _parentArea = parentTask;



    }

    public void OpenEditWindow()
    {
      _parentArea.OpenEditWindow(_subTaskData.subtaskGuid);
    }

    private void Delete()
    {
      try
      {
        // Errors are logged and not rethrown.
        ParentTask.DeleteSubtask(this.Guid);
      }
      catch (Exception ex)
      {

        _logger.Error(ex);
      }

    }
  }
}
