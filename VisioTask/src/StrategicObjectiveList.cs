using System.Collections.Generic;
using System.Data.SQLite;

namespace VisioTask
{
    /// <summary>
    /// Objectives held in memory. Every change is queued for saving on the DB queue.
    /// </summary>
    public class StrategicObjectiveList
    {
        public List<StrategicObjectiveItem> list = new List<StrategicObjectiveItem>();

        /// <summary>
        /// Exact, case-sensitive match that includes deleted items. Returns the first index, or -1.
        /// </summary>
        int FindStrategicByString(string strategic)
        {
            int i;
            int index = -1;

            for (i = 0; i < list.Count; i++)
            {
                if (list[i].strategic == strategic)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Returns false only when a non-deleted objective with this text already exists. A deleted
        /// match is restored, not duplicated.
        /// </summary>
        public bool AddString(string strategic)
        {
            int ind = FindStrategicByString(strategic);
            if (ind < 0)
            {
                StrategicObjectiveItem newSt = new StrategicObjectiveItem();
                newSt.strategic = strategic;
                list.Add(newSt);
                DBQueryQueue.instance.EnqueueSaveTask(newSt);
                return true;
            }
            StrategicObjectiveItem so = list[ind];
            if (so.deleted == false)
                return false;
            so.deleted = false;
            DBQueryQueue.instance.EnqueueSaveTask(so);
            return true;
        }

        /// <summary>
        /// Deleted items are returned too, so callers must check deleted.
        /// </summary>
        public StrategicObjectiveItem GetStrategicObjectiveByString(string str)
        {
            if (str == "")
            {
                return null;
            }
            int getIndex = FindStrategicByString(str);
            if (getIndex < 0)
            {
                return null;
            }
            return list[getIndex];
        }

        /// <summary>
        /// Soft delete. Deleting an item that is already deleted still saves it and returns true.
        /// </summary>
        public bool DeleteStrategicObjective(string str)
        {
            if (str == "")
            {
                return false;
            }
            int ind = FindStrategicByString(str);
            if (ind < 0)
            {
                return false;
            }
            list[ind].deleted = true;
            DBQueryQueue.instance.EnqueueSaveTask(list[ind]);

            return true;
        }
    }
}
