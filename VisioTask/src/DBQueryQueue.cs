using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DataProviders.Enums;
using VtExtensions;
using VtWpfLibrary;

namespace VisioTask
{
	/// <summary>
	/// One worker thread runs every queued item, one at a time. Searches go to the front, loads go
	/// after any waiting searches, and saves go to the back. A null item stops the worker.
	/// </summary>
	public class DBQueryQueue : IDisposable
	{
		Thread worker; 
		object locker = new object();
		List<object> queueSave = new List<object>();

		/// <summary>
		/// If this is true SQLite callback is called when commiting data.
		/// </summary>
		public bool callCallback = true;

		private const bool m_bEnqueueStackTrace = false;
		private const bool m_bDbTaskTrace = true;
		private bool processingTransaction;
		
		private DBQueryQueue()
		{
			try
			{
				// The worker starts at once and sleeps on locker until an item is queued.
				Instance = this;
				worker = new Thread(Consume);
				worker.Start();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "DBQueryQueue", true);
			}
		}
		public static void Init()
		{
			if (Instance != null)
				Instance.Dispose();
			Instance = new DBQueryQueue();
		}
		public void Dispose()
		{
			try
			{
				// The stop signal is placed at the back, so saves already waiting are processed
				// before the thread ends.
				EnqueueSaveTask(null); // Signal the consumer to exit.
				worker.Join(); // Wait for the consumer's thread to finish.
				worker = null; // Release the Thread object.
				// From here on, every enqueue method drops its task without queuing it.
				queueSave = null;
				Instance = null;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "Dispose", true);
			}		
		}
		
		private static DBQueryQueue Instance = new DBQueryQueue();
		
		public static DBQueryQueue instance
		{
			get
			{
				return Instance;
			}
		}

		/// <summary>
		/// Inserting at index 0 makes the newest search run next, ahead of all waiting loads and
		/// saves. Several pending searches run newest first.
		/// </summary>
		public void EnqueueSearchTask(object task)
		{
			// task must not be null, because it is used before the try block.
			DebugTrace("EnqueueSearchTask() " + task.ToString());
			try
			{
				lock (locker)
				{
					if (queueSave != null)
					{
						queueSave.Insert(0, task);
						// Wakes the consumer waiting in Consume.
						Monitor.PulseAll(locker);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "EnqueueSearchTask", true);
			}
		}
		/// <summary>
		/// Accepts null, which the consumer treats as the signal to stop.
		/// </summary>
		public void EnqueueSaveTask(object task)
		{
			if (task != null)
				DebugTrace("EnqueueSaveTask() " + task.ToString());
			else
				DebugTrace("EnqueueSaveTask() (null)");
			try
			{
				lock (locker)
				{
					if (queueSave != null)
					{
						queueSave.Add(task);
						Monitor.PulseAll(locker);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "EnqueSaveTask", true);
			}
		}

		/// <summary>
		/// Call this method from user thread. It will pop from queue and start the data load in DbQueue thread. After the data is loaded the wait handle is set by DbQueue thread, and your user thred can continue execution.
		/// </summary>
		/// <param name="manager">Data that needs to be loaded.</param>
		public void EnqueLoadObject(object manager)
		{
			try
			{
				DBLoadQueryItem dbLoadQueryItem = new DBLoadQueryItem();
				dbLoadQueryItem.loadObject = manager;
				dbLoadQueryItem.endLoadEvent = new ManualResetEvent(false);
				DBQueryQueue.instance.EnqueueLoadTask(dbLoadQueryItem);

				dbLoadQueryItem.endLoadEvent.WaitOne(); // finishing after queue in the DB 
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "", true);
			}
		}

		/// <summary>
		/// Inserts the task after the searches at the front of the queue. For example, [S1, S2, L1,
		/// Save1] becomes [S1, S2, L2, L1, Save1], so the newest load runs first among loads.
		/// </summary>
		public void EnqueueLoadTask(object task)
		{
			DebugTrace("EnqueueLoadTask() " + task.ToString());
			try
			{
				lock (locker)
				{
					if (queueSave != null)
					{
						int searchTasks = 0;
						for (int i = 0; i < queueSave.Count; i++)
						{
							if (!(queueSave[i] is SearchObject))
								break;
							searchTasks++;
						}

						queueSave.Insert(searchTasks, task);
						Monitor.PulseAll(locker);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "EnqueueSearchTask", true);
			}
		}

		/// <summary>
		/// This method will stack a few requests into one SQLite transaction.
		/// Nothing is saved until the whole transaction is committed.
		/// </summary>
		/// <param name="itemsToSave"></param>
		public void TransactionSave(List<object> itemsToSave, ManualResetEvent endSaveEvent, DBQueryQueueCallback callback, object callbackParams)
		{
			try
			{
				TransactionSaveItem task = new TransactionSaveItem();
				task.itemsToSave.AddRange(itemsToSave);
				task.endSaveEvent = endSaveEvent;
				task.callback = callback;
				task.callbackParams = callbackParams;
				this.EnqueueSaveTask(task);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "TransactionSave", true);
			}
		}

		/// <summary>
		/// Chooses the handler by runtime type, and the first matching branch wins. An object of
		/// any other type is skipped without error.
		/// </summary>
		private void ProcessQueryItem(object saveItem)
		{
			try
			{
				DebugTrace("ProcessQueryItem() >> starting to process " + saveItem.ToString());

				

				if (saveItem is TransactionSaveItem)
				{
					Helpers.Log.Write("Begin TransactionSave");

					TransactionSaveItem tsi = saveItem as TransactionSaveItem;

					DateTime startTime = DateTime.Now;
					
					DebugTrace(string.Format("Processing transaction of {0} items.", tsi.itemsToSave.Count));

					// Nested items are processed recursively while the transaction is open. Coders
					// that check isTransactionOpen use this connection instead of opening their
					// own.
					SQLiteCoder.OpenConnection();
					SQLiteCoder.BeginTransaction();
					try
					{
						processingTransaction = true;
						for (int i = 0; i < tsi.itemsToSave.Count; i++)
						{
							ProcessQueryItem(tsi.itemsToSave[i]);
						}
						processingTransaction = false;
						SQLiteCoder.CommitTransaction();
					}
					catch (Exception ex)
					{
						processingTransaction = false;
						Helpers.Log.WriteError(ex.Message, true);
						SQLiteCoder.RollbackTransaction();
					}
					SQLiteCoder.CloseConnection();
					Helpers.Log.WriteTime("Write " + tsi.itemsToSave.Count.ToString() + " items to SQLite", startTime, DateTime.Now);
					// Runs after the connection is closed. It is skipped while callCallback is
					// false.
					if (tsi.callback != null && callCallback)
					{
						DebugTrace("Executing database transaction callback: " + tsi.callback.Method.ToString());
						tsi.callback(tsi.callbackParams);
					}
					// Set after the callback has run, so a waiting thread sees the callback's
					// effects.
					if (tsi.endSaveEvent != null)
					{
						tsi.endSaveEvent.Set();
					}
					Helpers.Log.Write("End TransactionSave");
				}
                else if (saveItem is MailData)
                {
					MailDataSQLiteCoder.Save((MailData)saveItem);
                }
                else if (saveItem is MailGroupData) {
					MailGroupSQLiteCoder.Save((MailGroupData)saveItem);
                }
                else if (saveItem is MailManagerSettings) 
                {
                    MailManagerSettingsSQLiteCoder.Save((MailManagerSettings)saveItem);

                }
				else if (saveItem is MailStatusFlagsSaveParams) 
				{
					DateTime startTime = DateTime.Now;

					MailStatusFlagsSaveParamsSQLiteCoder.Save((MailStatusFlagsSaveParams)saveItem);

				}
                else if (saveItem is CallbackSaveItem)
                {
					// Inside a transaction, a raw callback runs on the transaction's open
					// connection.
					CallbackSaveItem item = (CallbackSaveItem)saveItem;
					DebugTrace("Executing database transaction callback (2): " + item.callback.Method.ToString());
					item.callback(item.callbackParam);
                }
                else if (saveItem is ICallbackItem)
                {
                    // A failing ICallbackItem is logged here, and processing of the remaining
                    // items continues.
                    try
                    {
                        var item = (ICallbackItem)saveItem;
                        item.Execute();
				
                    }
                    catch (Exception ex)
                    {
                        Helpers.Log.WriteError(ex.ToString(), true);
                    }
                }
                else if (saveItem is UserSettings)
                {
                    UserSettingsSQLiteCoder.Save((UserSettings)saveItem);
                }
                else if (saveItem is FileInfoData)
                {
                    FileInfoDataSQLiteCoder.Save((FileInfoData)saveItem);
                }
                else if (saveItem is FileLinkData)
                {
					FileLinkDataSQLiteCoder.Save((FileLinkData)saveItem);
                }
                else if (saveItem is AreaInfoData)
                {
                    AreaInfoSQLiteCoder.Save((AreaInfoData)saveItem); 
                }
                else if (saveItem is SubTaskData)
                {
                    SubtaskDataSQLiteCoder.Save((SubTaskData)saveItem);
                }
                else if (saveItem is MailListFormSettings) 
                {
                    MailListFormSettingsSQLiteCoder.Save((MailListFormSettings)saveItem);

                }
                else if (saveItem is AccountableItem)
                {
                    AccountableItemSQLiteCoder.Save((AccountableItem)saveItem);
				}
                else if (saveItem is StrategicObjectiveItem)
                {
                    StrategicObjectiveItemSQLiteCoder.Save((StrategicObjectiveItem)saveItem);
                }

               
                else if (saveItem is AreaFormSettings)
                {
                    AreaFormSettingsSQLiteCoder.Save((AreaFormSettings)saveItem);
                }

                else if (saveItem is RecycleData)
                {
                    RecycleDataSQLiteCoder.Save((RecycleData)saveItem);
                }

                else if (saveItem is SystemManagementSaveItem)
                {
                    SystemManagementSQLiteCoder.Save((SystemManagementSaveItem)saveItem);
                }


                #region Search

                else if (saveItem is SearchObject)
                {
					SearchObject so = (SearchObject)saveItem;

                    if (so.objectType == ObjectType.area)
                    {
						AreaInfoSQLiteCoder.Search((SearchObject)saveItem);
                    }
                    else if (so.objectType == ObjectType.subtask)
                    {
						SubtaskDataSQLiteCoder.Search((SearchObject)saveItem);
                    }
                    else if (so.objectType == ObjectType.mail)
                    {
                        MailDataSQLiteCoder.Search((SearchObject)saveItem);
                    }
                    else if (so.objectType == ObjectType.fileInfo)
                    {
						FileInfoDataSQLiteCoder.Search((SearchObject)saveItem);
                    }
					// Releases the thread waiting for the search results.
					if (so.endEvent != null)
					{
						so.endEvent.Set();
					}
                }

                #endregion

                #region Load 

                else if (saveItem is DBLoadQueryItem)
                {
					DBLoadQueryItem loadQueryItem = (DBLoadQueryItem)saveItem;

                    if (loadQueryItem.loadObject is AreaInfoData)
                    {
						AreaInfoSQLiteCoder.Load((AreaInfoData)loadQueryItem.loadObject);
                    }
                    else if (loadQueryItem.loadObject is SubTaskData)
                    {
						SubtaskDataSQLiteCoder.Load((SubTaskData)loadQueryItem.loadObject);
                    }
					else if (loadQueryItem.loadObject is FileLinkData)
					{
						FileLinkDataSQLiteCoder.Load((FileLinkData)loadQueryItem.loadObject);
					}
                    else if (loadQueryItem.loadObject is MailListFormSettings)
                    {
						MailListFormSettingsSQLiteCoder.Load((MailListFormSettings)loadQueryItem.loadObject);
                    }
                    else if (loadQueryItem.loadObject is AreaFormSettings)
                    {
						AreaFormSettingsSQLiteCoder.Load((AreaFormSettings)loadQueryItem.loadObject); ;
                    }
                    else if (loadQueryItem.loadObject is SystemManagementLoadItem)
                    {
                        SystemManagementLoadItem systemManagementLoadItem = (SystemManagementLoadItem)loadQueryItem.loadObject;
                        systemManagementLoadItem.value = SystemManagementSQLiteCoder.Load(systemManagementLoadItem.name);
                    }
					else if (loadQueryItem.loadObject is AreasManager)
					{
						AreasManagerSQLiteCoder.LoadAllData((AreasManager)loadQueryItem.loadObject);
					}
					else if (loadQueryItem.loadObject is MailManager)
					{
						MailManagerSQLiteCoder.LoadAllData((MailManager)loadQueryItem.loadObject);
					}
					else if (loadQueryItem.loadObject is FileManager)
					{
						FileManagerSQLiteCoder.LoadAllData((FileManager)loadQueryItem.loadObject);
					}
					else if (loadQueryItem.loadObject is RecycleManager)
					{
						RecycleManagerSQLiteCoder.LoadAllData((RecycleManager)loadQueryItem.loadObject);
					}
                    else if (loadQueryItem.loadObject is MailManagerSettings)
                    {
                        MailManagerSettingsSQLiteCoder.Load((MailManagerSettings)loadQueryItem.loadObject);
                    }
					else if (loadQueryItem.loadObject is AccountableList)
					{
						AccountableListSQLiteCoder.LoadAllData((AccountableList)loadQueryItem.loadObject);
					}
					else if (loadQueryItem.loadObject is UserSettings)
					{
						UserSettingsSQLiteCoder.Load((UserSettings)loadQueryItem.loadObject);
					}
					else if (loadQueryItem.loadObject is StrategicObjectiveList)
					{
						StrategicObjectiveListSQLiteCoder.LoadAllData((StrategicObjectiveList)loadQueryItem.loadObject);
					}

					else if (loadQueryItem.loadObject is MailListFormSettingsCache)
					{
						MailListFormSettingsSQLiteCoder.LoadCache((MailListFormSettingsCache)loadQueryItem.loadObject);
					}

					
					// Set even when loadObject matches no branch, so a waiting caller is still
					// released.
					if (loadQueryItem.endLoadEvent != null)
					{
						loadQueryItem.endLoadEvent.Set();
					}
                }
                #endregion
				DebugTrace("ProcessQueryItem() << finished processing " + saveItem.ToString());
			}
			catch (Exception ex)
			{
				SignalEndEvent(saveItem);
				if (processingTransaction)
					throw;
				ExceptionHandler.HandleException(ex, "SaveQueueService.SaveItem", true);
			}
		}

		/// <summary>
		/// The item is processed outside the lock, so other threads can keep queuing work during
		/// long database operations.
		/// </summary>
		void Consume()
		{
			while (true)   // Keep consuming until
			{              // told otherwise..
				object item = null;
				lock (locker)
				{
					// The loop, rather than a single check, sends the thread back to waiting
					// whenever it wakes and the queue is still empty.
					while (queueSave.Count == 0)
					{
						Monitor.Wait(locker);
					}
					item = queueSave[0];
					queueSave.RemoveAt(0);
				}

				if (item == null)
					return;
				try
				{
					ProcessQueryItem(item);
				}
				catch (Exception ex)
				{
					Helpers.Log.WriteError("SaveQueueService.Consume :: " + ex.ToString(), true);
				}

			}
		}
		public static void FinalizeQueue()
		{
			if (Instance != null)
				Instance.Dispose();
		}
		private static void SignalEndEvent(object item)
		{
			if (item is TransactionSaveItem && ((TransactionSaveItem)item).endSaveEvent != null)
				((TransactionSaveItem)item).endSaveEvent.Set();
			else if (item is SearchObject && ((SearchObject)item).endEvent != null)
				((SearchObject)item).endEvent.Set();
			else if (item is DBLoadQueryItem && ((DBLoadQueryItem)item).endLoadEvent != null)
				((DBLoadQueryItem)item).endLoadEvent.Set();
		}
		private void DebugTrace(string strMessage)
		{
		}
    }

	/// <summary>
	/// The items run in list order inside one SQLite transaction.
	/// </summary>
	public class TransactionSaveItem
	{
		public ManualResetEvent endSaveEvent;
		public DBQueryQueueCallback callback;
		public object callbackParams;
		
		public List<object> itemsToSave = new List<object>();
	}
	public class DBLoadQueryItem
	{
		public object loadObject;
		public DBQueryQueueCallback callback;
		public object callbackParams;
		public ManualResetEvent endLoadEvent;

		/// <summary>
		/// loadObject must be set, since tracing on enqueue calls this method.
		/// </summary>
		public override string ToString()
		{
			return base.ToString() + ": " + loadObject.ToString();
		}
	}



	/// <summary>
	/// Use this wrapper class for single SQLite operations executed as a raw callback.
    /// Only for raw callbacks – use CallbackItem<T> instead whenever possible
	/// </summary>
	public class CallbackSaveItem
	{
		public DBQueryQueueCallback callback;
		public object callbackParam;

		public CallbackSaveItem(DBQueryQueueCallback _callback, object _callbackParam)
		{
			this.callbackParam = _callbackParam;
			this.callback = _callback;
		}
	}

    #region CallbackItems

    /// <summary>
    /// This wrapper class is to be used for general purpose SQLite callback handling.
	/// T is parameter type of the callback function.
	/// Callback should be invoked from the far side of the service.
    /// </summary>
	/// <typeparam name="T"></typeparam>
	public class CallbackItem<T> : ICallbackItem
	{
		public DbQueryCallback<T> Callback { get; set; }
		public T CallbackParam { get; set; }

		public CallbackItem(DbQueryCallback<T> callback, T callbackParam)
		{
			// A null callback is rejected here, so Execute can call the callback without checking
			// it.
			if (callback == null)
				throw new NullReferenceException("callback");
			this.Callback = callback;
			this.CallbackParam = callbackParam;
		}

		public void Execute()
		{
			Callback(this.CallbackParam);
		}

	}
    #endregion
}
