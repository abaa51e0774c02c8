using System;

namespace Mimetia.VisioTask.OutlookInterop
{
	/// <summary>
	/// Receives every message that Eh forwards, at four severity levels.
	/// </summary>
	public interface IErrorHandler
	{
		void Report(string strMessage);
		void Warning(string strMessage);
		void Error(string strMessage);
		void Exception(Exception exception);
	}
}
