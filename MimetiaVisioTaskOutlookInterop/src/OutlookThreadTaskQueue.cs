using System.Collections.Generic;

namespace Mimetia.VisioTask.OutlookInterop
{
	/// <summary>
	/// FIFO list behind one lock. PopTask returns null when empty instead of throwing.
	/// </summary>
	internal class OutlookThreadTaskQueue
	{
		private List<OutlookThreadTask> m_taskList;
		private object m_syncObj = new object();

		public OutlookThreadTaskQueue()
		{
			m_taskList = new List<OutlookThreadTask>();
		}

		public void AddTask(OutlookThreadTask task)
		{
			lock (m_syncObj)
			{
				m_taskList.Add(task);
			}
		}

		public OutlookThreadTask PopTask()
		{
			lock (m_syncObj)
			{
				if (m_taskList.Count == 0)
				{
					return null;
				}

				OutlookThreadTask task;
				
				task = m_taskList[0];
				m_taskList.RemoveAt(0);
				return task;
			}
		}

		/// <summary>
		/// A snapshot only. A task may arrive right after this reads true.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				bool empty;

				lock (m_syncObj)
				{
					empty = m_taskList.Count == 0;
				}

				return empty;
			}
		}
	}
}
