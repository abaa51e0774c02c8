using System.Collections.Generic;

namespace VisioTask
{
    /// <summary>
    /// The readonly lists keep the same instances for the object's lifetime, so callers fill them
    /// in place.
    /// </summary>
    public class RecycleDragDropData
    {
        public OnSaveRestoredCallback saveRestoredCallback = null;
        public OnRestoreCompleteCallback restoreCompleteCallback = null;
        public readonly List<RecycleData> areaRecycleDataList = new List<RecycleData>();
        public readonly List<RecycleData> subtaskRecycleDataList = new List<RecycleData>();
        public readonly List<RecycleData> mailRecycleDataList = new List<RecycleData>();
        public readonly List<RecycleData> fileRecycleDataList = new List<RecycleData>();
        public readonly List<RecycleData> acceptedList = new List<RecycleData>();
    }
}
