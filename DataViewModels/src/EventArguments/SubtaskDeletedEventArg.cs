using System;

namespace DataViewModels.EventArguments
{
    /// <summary>
    /// Names the deleted subtask by its Guid string, the same form DeleteSubtask takes.
    /// </summary>
    public class SubtaskDeletedEventArg : EventArgs
    {
        public string SubtaskGuid { get; private set; }

        public SubtaskDeletedEventArg(string subtaskGuid)
        {
            SubtaskGuid = subtaskGuid;
        }
    }
}
