using System;
using Microsoft.Office.Interop.Outlook;

namespace VisioTask
{
    public class OutlookInspectorInfo
    {
        public Inspector inspector = null;
        public IntPtr inspectorHandle = IntPtr.Zero;
        public Object callbackParam = null;

        public SingleParamCallback callbackFunction;

        /// <summary>
        /// The callback runs before the entry leaves the shared list. If the callback throws, the
        /// removal is skipped.
        /// </summary>
        public void OnInspectorClose()
        {
            try
            {
                if (callbackFunction != null)
                    callbackFunction(callbackParam);

                OutlookInspectorList.instance.RemoveInspectorInfo(this);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, "OutlookInspectorInfo.OnInspectorClose", true);
            }
        }        
    }
}
