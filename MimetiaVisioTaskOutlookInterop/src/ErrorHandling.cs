using System;

namespace Mimetia.VisioTask.OutlookInterop
{
	/// <summary>
	/// Entry point for hosts. Call Initialize before anything in this assembly reports a message.
	/// </summary>
	public static class MimetiaVisioTaskOutlookInteropErrorHandling
	{
		public static void Initialize(IErrorHandler errorHandler)
		{
			Eh.SetErrorHandler(errorHandler);
		}
	}

	/// <summary>
	/// Until a handler is set, every method here throws NullReferenceException.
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
}
