using Microsoft.Office.Interop.Outlook;

namespace Mimetia.VisioTask.OutlookInterop
{
	/// <summary>
	/// Owns one wrapper and the worker thread that drives it. Call Start before queuing work. Stop
	/// blocks until tasks queued ahead of it finish.
	/// </summary>
	public class OutlookManager
	{
		private OutlookWrapper m_wrapper;
		private OutlookThread m_outlookThread;

		public OutlookManager()
		{
			m_wrapper = new OutlookWrapper();
			m_outlookThread = new OutlookThread(m_wrapper);
		}

		public void Start()
		{
			m_outlookThread.Start();
		}

		public void Stop()
		{
			m_outlookThread.Stop();
		}

		public void ExecuteAsync(OutlookThreadCallbackMethod callbackMethod, object parameters = null)
		{
			m_outlookThread.ExecuteAsync(callbackMethod, parameters);
		}

		public bool InitializeOutlook()
		{
			return m_outlookThread.InitializeOutlook();
		}

		private void DoAdvancedSearch(object parameters)
		{
			m_wrapper.DoAdvancedSearch();
		}

		/// <summary>
		/// Only queues the search. Results arrive later through
		/// Wrapper.AdvancedSearchCompleteEvent.
		/// </summary>
		public void StartAdvancedSearch()
		{
			m_outlookThread.ExecuteAsync(DoAdvancedSearch, null);
		}

		public OutlookWrapper Wrapper
		{
			get
			{
				return m_wrapper;
			}
		}
	}
}
