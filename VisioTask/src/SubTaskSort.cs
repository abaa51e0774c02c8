using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace VisioTask
{
  /// <summary>
  /// Compares two subtask rows by the grid column's SortMemberPath, in the given direction.
  /// </summary>
  public class SortLogic : IComparer<SubTaskData>
  {
    public delegate int SortDelegate(SubTaskData arg1, SubTaskData arg2);
    private SortLogic.SortDelegate _compare;

    public SortLogic(ListSortDirection direction, System.Windows.Controls.DataGridColumn column)
    {
      try
      {
        // Each comparison result is multiplied by this sign, so descending only flips it: a result
        // of 1 becomes -1, and 0 stays 0.
        int dir = (direction == ListSortDirection.Ascending) ? 1 : -1;
        // Only these member paths set a comparer; "dateOpen" compares CreateDate and "status"
        // compares ProgressStatus, not members of the same name.
        switch (column.SortMemberPath)
        {
          case "intOrder":
            _compare = delegate(SubTaskData x, SubTaskData y) { return x.intOrder.CompareTo(y.intOrder) * dir; };
            break;
          case "eventName":
            _compare = delegate(SubTaskData x, SubTaskData y) { return x.eventName.CompareTo(y.eventName) * dir; };
            break;
          case "dateOpen":
            _compare = delegate(SubTaskData x, SubTaskData y) { return x.CreateDate.CompareTo(y.CreateDate) * dir; };
            break;
          case "taskText":
            _compare = delegate(SubTaskData x, SubTaskData y) { return x.taskText.CompareTo(y.taskText) * dir; };
            break;
          case "who":
            _compare = delegate(SubTaskData x, SubTaskData y) { return x.who.CompareTo(y.who) * dir; };
            break;
          case "dueDate":
            _compare = delegate(SubTaskData x, SubTaskData y) { return x.dueDate.CompareTo(y.dueDate) * dir; };
            break;
          case "status":
            _compare = delegate(SubTaskData x, SubTaskData y) { return x.ProgressStatus.CompareTo(y.ProgressStatus) * dir; };
            break;
          case "comment":
            _compare = delegate(SubTaskData x, SubTaskData y) { return x.comment.CompareTo(y.comment) * dir; };
            break;
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, "SortLogic", true);
      }
    }

    int IComparer<SubTaskData>.Compare(SubTaskData X, SubTaskData Y)
    {
      return _compare(X, Y);
    }
  }

  /// <summary>
  /// Non-generic comparer over the stored sortOrder; both arguments must be SubTaskData, or the
  /// cast throws InvalidCastException.
  /// </summary>
  public class SortBySortOrderLogic : IComparer
  {
    public delegate int SortDelegate(SubTaskData arg1, SubTaskData arg2);
    private SortBySortOrderLogic.SortDelegate _compare;

    public SortBySortOrderLogic(ListSortDirection direction)
    {
      int dir = (direction == ListSortDirection.Ascending) ? 1 : -1;
      _compare = delegate(SubTaskData x, SubTaskData y) { return x.sortOrder.CompareTo(y.sortOrder) * dir; };
    }

    int IComparer.Compare(object X, object Y)
    {
      return _compare((SubTaskData)X, (SubTaskData)Y);
    }
    
  }
}
