using System;
using System.Threading;

namespace Mimetia.VisioTask.OutlookInterop
{
	/// <summary>
	/// Event, Completed and Result apply only to Invoke and Initialize tasks, whose callers wait on
	/// Event.
	/// </summary>
	internal class OutlookThreadTask
	{
		public enum TaskType
		{
			Initialize,
			Exit,
			Invoke,
			ExecuteAsync
		}

		private TaskType m_type;
		private OutlookThreadCallbackMethod m_callbackMethod;
		private object m_parameters;
		private AutoResetEvent m_event;
		private bool m_bCompleted;
		private bool m_bResult;
		private object m_syncObj = new object();

		public OutlookThreadTask(TaskType type)
		{
			m_type = type;
		}

		public OutlookThreadTask(TaskType type, OutlookThreadCallbackMethod callbackMethod, object parameters)
		{
			m_type = type;
			m_callbackMethod = callbackMethod;
			m_parameters = parameters;
		}

		public TaskType Type
		{
			get
			{
				return m_type;
			}
		}

		public OutlookThreadCallbackMethod CallbackMethod
		{
			get
			{
				return m_callbackMethod;
			}
		}

		public object Parameters
		{
			get
			{
				return m_parameters;
			}
		}

		public AutoResetEvent Event
		{
			set
			{
				m_event = value;
			}
			get
			{
				return m_event;
			}
		}

		public bool Completed
		{
			get
			{
				bool bCompleted;

				lock (m_syncObj)
				{
					bCompleted = m_bCompleted;
				}

				return bCompleted;
			}
		}

		/// <summary>
		/// Written by the worker before Event.Set. The caller reads it after WaitOne.
		/// </summary>
		public bool Result
		{
			get
			{
				return m_bResult;
			}
			set
			{
				m_bResult = value;
			}
		}

		/// <summary>
		/// A second call throws, so each task instance must be queued only once.
		/// </summary>
		public void SetCompleted()
		{
			lock (m_syncObj)
			{
				if (m_bCompleted)
				{
					throw new InvalidOperationException();
				}
				m_bCompleted = true;
			}
		}
	}
}
