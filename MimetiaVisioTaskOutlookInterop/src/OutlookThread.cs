using System;
using System.Threading;

namespace Mimetia.VisioTask.OutlookInterop
{
	public delegate void OutlookThreadCallbackMethod(object parameters);

	/// <summary>
	/// A single worker runs all queued Outlook calls in order. It is a foreground thread, so the
	/// process waits for it until Stop.
	/// </summary>
	public class OutlookThread
	{
		private OutlookThreadTaskQueue m_taskQueue;
		private AutoResetEvent m_newTaskEvent = new AutoResetEvent(false);
		private Thread m_thread;
		private OutlookWrapper m_outlookWrapper;

		/// <summary>
		/// One event per calling thread, reused across calls. Reuse works because a caller waits
		/// for its task before it can queue another.
		/// </summary>
		[ThreadStatic]
		private static AutoResetEvent invokeCompletedEvent;

		public OutlookThread(OutlookWrapper outlookWrapper)
		{
			m_outlookWrapper = outlookWrapper;
			m_taskQueue = new OutlookThreadTaskQueue();
			m_thread = new Thread(ThreadBody);
			m_thread.Name = "Outlook Thread";
		}

		private void AddTask(OutlookThreadTask task)
		{
			m_taskQueue.AddTask(task);
			m_newTaskEvent.Set();
		}

		public void Start()
		{
			m_thread.Start();
		}

		public void Stop()
		{
			// Exit is queued behind pending tasks, so they run first. Join then waits for the
			// thread to end.
			AddTask(new OutlookThreadTask(OutlookThreadTask.TaskType.Exit));
			m_thread.Join();
		}

		public void ExecuteAsync(OutlookThreadCallbackMethod callbackMethod, object parameters = null)
		{
			AddTask(new OutlookThreadTask(OutlookThreadTask.TaskType.ExecuteAsync, callbackMethod, parameters));
		}

		private AutoResetEvent GetInvokeCompletedEvent()
		{
			if (invokeCompletedEvent == null)
			{
				invokeCompletedEvent = new AutoResetEvent(false);
			}
			return invokeCompletedEvent;
		}

		private void Invoke(OutlookThreadTask task)
		{
			// Running directly on the worker avoids it waiting for a task only it could run.
			if (Thread.CurrentThread == m_thread)
			{
				task.CallbackMethod(task.Parameters);
				return;
			}

			task.Event = GetInvokeCompletedEvent();
			AddTask(task);

			task.Event.WaitOne();

			// The worker always marks the task completed before signalling, so this throws only if
			// that order breaks.
			if (!task.Completed)
			{
				throw new InvalidOperationException();
			}
		}

		public void Invoke(OutlookThreadCallbackMethod callbackMethod, object parameters = null)
		{
			Invoke(new OutlookThreadTask(OutlookThreadTask.TaskType.Invoke, callbackMethod, parameters));
		}

		private bool InitializeOutlookBody()
		{
			return m_outlookWrapper.InitializeHard();
		}

		public bool InitializeOutlook()
		{
			if (Thread.CurrentThread == m_thread)
			{
				return InitializeOutlookBody();
			}

			var task = new OutlookThreadTask(OutlookThreadTask.TaskType.Initialize);
			Invoke(task);

			return task.Result;
		}

		private void ThreadBody()
		{
			Eh.Report("Outlook Thread started");

			while (true)
			{
				OutlookThreadTask task;

				try
				{
					// AutoResetEvent folds several Sets into one signal, so the queue is drained
					// before waiting again.
					if (m_taskQueue.IsEmpty)
					{
						m_newTaskEvent.WaitOne();
					}
					task = m_taskQueue.PopTask();
				}
				catch (Exception exception)
				{
					Eh.Exception(exception);
					Eh.Error("An exception occured while processing task queue of background thread. Thread is terminated.");
					break;
				}

				try
				{
					if (task != null)
					{
						switch (task.Type)
						{
							case OutlookThreadTask.TaskType.Exit:
								Eh.Report("Outlook Thread stopped");
								return;
							case OutlookThreadTask.TaskType.ExecuteAsync:
								task.CallbackMethod(task.Parameters);
								break;
							case OutlookThreadTask.TaskType.Invoke:
								try
								{
									task.CallbackMethod(task.Parameters);
								}
								finally
								{
									task.SetCompleted();
									task.Event.Set();
								}
								break;
							case OutlookThreadTask.TaskType.Initialize:
								task.Result = InitializeOutlookBody();
								task.SetCompleted();
								task.Event.Set();
								break;
						}
					}
				}
				catch (Exception exception)
				{
					// A failing task is reported and the loop continues. Only a queue failure ends
					// the thread.
					Eh.Exception(exception);
				}
			}
		}
	}
}
