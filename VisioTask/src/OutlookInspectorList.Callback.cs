using System;
using Microsoft.Office.Interop.Outlook;

namespace VisioTask
{
    public partial class OutlookInspectorList
    {
        /// <summary>
        /// Tracks the inspector until Outlook closes it. Its Close event then runs
        /// OutlookInspectorInfo.OnInspectorClose, which calls callbackFunction(callbackParam) and
        /// drops the entry. A null callback only tracks the inspector.
        /// </summary>
        public void AddInspectorWithCallback(Inspector inspector, SingleParamCallback callbackFunction, Object callbackParam)
        {
            lock (lockObject)
            {
                try
                {
                    OutlookInspectorInfo inspectorInfo = new OutlookInspectorInfo();
                    inspectorInfo.inspector = inspector;
                    inspectorInfo.callbackFunction = callbackFunction;
                    inspectorInfo.callbackParam = callbackParam;

                    ((InspectorEvents_10_Event)inspector).Close += new InspectorEvents_10_CloseEventHandler(inspectorInfo.OnInspectorClose);

                    list.Add(inspectorInfo);
                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleException(e, "AddInspectorWithCallback", true);
                }
            }
        }
    }
}
