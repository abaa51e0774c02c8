using System;
using System.Collections.Generic;
using DataProviders;
using System.Runtime.InteropServices;

namespace VisioTask
{
	public static class ExceptionHandler
	{
        public const uint RPC_E_SERVERCALL_RETRYLATER = 0x8001010A;
        public const uint RPC_E_SERVERCALL_REJECTED = 0x8001010B;
        public const uint RPC_E_SERVERCALL_UNAVAILABLE = 0x800706BA;
        /// <summary>
        /// Builds message plus stack trace, appending inner exceptions recursively. recursiveList
        /// is created only by the outermost call.
        /// </summary>
        static string GetExceptionError(System.Exception e, List<Exception> recursiveList)
        {
            bool UninitRecursiveList = false;
            string message="";
            try
            {
                message = e.Message + "\nStack Trace: " + e.StackTrace;
                if (e.InnerException != null)
                {
                    if (recursiveList == null)
                    {
                        recursiveList = new List<Exception>();
                        recursiveList.Add(e);
                        UninitRecursiveList = true;
                    }
                    // An inner exception that is itself or is already listed is not expanded; a
                    // marker is written instead, so a looped chain cannot recurse endlessly.
                    if (e.InnerException != e && !(recursiveList.IndexOf(e.InnerException) >= 0))
                    {
                        recursiveList.Add(e.InnerException);
                        message = message + "\n ----InnerException----: " + GetExceptionError(e.InnerException, recursiveList);
                    }
                    else
                    {
                        message += "\n ----Recursive inner exception loop";
                    }
                    if (UninitRecursiveList)
                    {
                        recursiveList.Clear();
                        recursiveList = null;
                    }

                }
            }
            catch (System.Exception ex) { Helpers.Log.WriteError("exception GetExceptionError ---> " + ex.ToString(), true); }
            return message;
        }

        /// <summary>
        /// Returns true only when the error triggered an Outlook restart. That happens for the
        /// three RPC busy/unavailable COM codes, or for a non-COM exception whose Source is the
        /// Outlook interop assembly.
        /// </summary>
        public static bool HandleException(System.Exception e, String functionName, bool _showErrorPopup = true)
        {
            bool retCode = false;
            try
            {
                if (e is System.Runtime.InteropServices.COMException)
                {
                    System.Runtime.InteropServices.COMException comEx = (System.Runtime.InteropServices.COMException)e;
                    bool showError = _showErrorPopup;
                    // COM errors from these two handlers are logged without a popup.
                    if (functionName == "OpenMailTimerProc" || functionName == "treeViewMail_SelectedItemChanged")
                    {
                        showError = false;
                    }

                    Helpers.Log.WriteError(functionName + "---->\n" + GetExceptionError(e, null), showError);
                    // ErrorCode is a signed HRESULT. The cast to UInt32 lets it match the hex case
                    // labels; the signed values are in the comments beside them.
                    UInt32 err = (UInt32)comEx.ErrorCode;
                    switch (err)
                    {
                        case 0x8001010A: //-2147417846 RPC_E_SERVERCALL_RETRYLATER
                        case 0x8001010B: //-2147417845 RPC_E_SERVERCALL_REJECTED
                        case RPC_E_SERVERCALL_UNAVAILABLE: //-2147023174 RPC_S_SERVER_UNAVAILABLE
                            retCode = true;
                            break;
                        default:
                            break;
                    }
                    if (retCode)
                    {
                        OutlookHelper.RestartOutlook();
                    }
                    return retCode;
                }

                // A ThreadAbortException is neither logged nor restarts Outlook, and the method
                // returns false.
                if (!(e is System.Threading.ThreadAbortException))
                {
                    if (e.Source == "Microsoft.Office.Interop.Outlook")
                    {
                        retCode = true;
                        OutlookHelper.RestartOutlook();
                    }
                    Helpers.Log.WriteError(functionName + "---->\n" + GetExceptionError(e, null), _showErrorPopup);
                }
                return retCode;
            }
            catch (System.Exception ex) { Helpers.Log.WriteError("exception HandleException ---> " + ex.ToString(), true); }
            return retCode;
        }

	}
}
