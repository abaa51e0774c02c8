using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace VisioTask
{
    public partial class OutlookInspectorList
    {
        List<OutlookInspectorInfo> list;
        object lockObject;
        static OutlookInspectorList Instance;
        
        /// <summary>
        /// Created on first access. Creation happens outside the lock.
        /// </summary>
        public static OutlookInspectorList instance
        {
            get
            {
                if (Instance == null)
                    Instance = new OutlookInspectorList();

                return Instance;
            }
        }

        private OutlookInspectorList()
        {
            lockObject = new Object();
            list = new List<OutlookInspectorInfo>();
        }

        public void AddInspector(Inspector inspector)
        {
            AddInspectorWithCallback(inspector, null, null);
        }

        /// <summary>
        /// Matches on reference equality of the Inspector wrapper and removes only the first match.
        /// </summary>
        public void RemoveInspector(Inspector inspector)
        {
            lock (lockObject)
            {
                try
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i].inspector == inspector)
                        {
                            list.RemoveAt(i);
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleException(e, "RemoveInspector", true);
                }
            }
        }

        /// <summary>
        /// Removes by reference equality of the info object. Removing an entry that is absent does
        /// nothing.
        /// </summary>
        public void RemoveInspectorInfo(OutlookInspectorInfo inspectorInfo)
        {
            lock (lockObject)
            {
                try
                {                    
                    list.Remove(inspectorInfo);                    
                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleException(e, "RemoveInspectorInfo", true);
                }
            }
        }

        /// <summary>
        /// Walks backwards because closing can run OnInspectorClose, which removes entries from
        /// this list; lower indices stay valid while higher ones shrink away. This runs without the
        /// lock. The first exception stops the remaining closes.
        /// </summary>
        public void CloseAllInspectors()
        {
            try
            {
                for (int i = list.Count - 1; i >= 0; i--)
                    ((_Inspector)list[i].inspector).Close(OlInspectorClose.olPromptForSave);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "CloseAllInspectors", true);
            }
        }
    }
}
