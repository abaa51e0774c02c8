using System;
using System.Diagnostics;
using Mimetia.VisioTask.OutlookInterop;

namespace VisioTask
{
	/// <summary>
	/// Static forwarder. SetErrorHandler must be called before any other member, because each one
	/// dereferences m_errorHandler directly.
	/// </summary>
	internal static class Eh
	{
		private static IErrorHandler m_errorHandler;

		public static void SetErrorHandler(IErrorHandler errorHandler)
		{
			m_errorHandler = errorHandler;
		}

		public static void Report(string strMessage)
		{
			m_errorHandler.Report(strMessage);
		}

		public static void Warning(string strMessage)
		{
			m_errorHandler.Warning(strMessage);
		}

		public static void Error(string strMessage)
		{
			m_errorHandler.Error(strMessage);
		}

		public static void Exception(Exception exception)
		{
			m_errorHandler.Exception(exception);
		}
	}

	internal class ApplicationErrorHandler : IErrorHandler
	{
		private object m_reportWriterSyncObj = new object();

		public void Open()
		{
		}

		public void Close()
		{
		}

		private void WriteReport(string strMessage)
		{
		}

		private void WriteException(Exception exception)
		{
		}

		/// <summary>
		/// Traced with the prefix "*** ". The other levels use "### " plus the level name:
		/// Warning("x") traces "### WARNING: x" and passes "WARNING: x" on.
		/// </summary>
		public void Report(string strMessage)
		{
			Trace.WriteLine(string.Format("*** {0}", strMessage));
			WriteReport(strMessage);
		}

		public void Warning(string strMessage)
		{
			Trace.WriteLine(string.Format("### WARNING: {0}", strMessage));
			WriteReport(string.Format("WARNING: {0}", strMessage));
		}

		public void Error(string strMessage)
		{
			Trace.WriteLine(string.Format("### ERROR: {0}", strMessage));
			WriteReport(string.Format("ERROR: {0}", strMessage));
		}

		public void Exception(Exception exception)
		{
			// Only the message goes to the trace. The whole exception object is handed to
			// WriteException.
			Trace.WriteLine(string.Format("### EXCEPTION: {0}", exception.Message));
			WriteException(exception);
		}
	}
}
