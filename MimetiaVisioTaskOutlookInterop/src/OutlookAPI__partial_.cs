using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using NLog;
using Microsoft.Office.Interop.Outlook;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;
using Task = System.Threading.Tasks.Task;


namespace Mimetia.VisioTask.OutlookInterop
{
	public class OutlookAPI
	{
		private static Logger Logger = LogManager.GetLogger("Mimetia.VisioTask.OutlookInterop.OutlookAPI");
        public const string CustomHeaderFieldsGUID = "{00020386-0000-0000-C000-000000000046}";

		/// <summary>
		/// lockObject guards lazy initialization through both properties below. The static fields
		/// are shared by every caller.
		/// </summary>
		protected static object lockObject = new object();
		protected static NameSpace OutlookNameSpace;
		protected static Application OutlookApplication;
		protected static Inspector keepAliveInspector = null;
		protected static MailItem keepAliveMailItem = null;
		protected static Folder inboxFolder = null;
		protected static Folder sentFolder = null;
		protected static Folder deletedFolder = null;


		protected static ApplicationEvents_11_AdvancedSearchCompleteEventHandler advancedSearchCompleteHandler;
		protected static ApplicationEvents_11_ItemSendEventHandler itemSendHandler;

		public static NameSpace outlookNameSpace		//объект outlook.namespace
		{
			get
			{
				NameSpace result;
				lock (lockObject)
				{
					// May start Outlook. The instance returned can be non-null even when
					// initialization stopped partway.
					InitOutlook();
					result = OutlookNameSpace;
				}

				return result;
			}
		}

		public static Application outlookApplication	//объект application
		{
			get
			{
				Application result;
				lock (lockObject)
				{
					InitOutlook();
					result = OutlookApplication;
				}

				return result;
			}
		}

		//инициализация аутлука
		public static bool InitOutlook()
		{
			try
			{
				var startTime = DateTime.Now;
				if (!IsOutlookAlive())
				{
					Logger.Info("Начинаем инициализацию outlook");
					Logger.Debug("Outlook не активен, поэтому загружаем его");
					
					// A new instance is about to be created, so objects tied to the previous one
					// are dropped first.
					OutlookApplication = null;
					OutlookNameSpace = null;
					keepAliveInspector = null;
					keepAliveMailItem  = null;
					advancedSearchCompleteHandler	= null;
					itemSendHandler					= null;

					try
					{


						OutlookApplication = new ApplicationClass();

					}
					catch (COMException COMEx)
					{
						Helpers.Log.WriteError("OutlookHelper.InitOutlook COMException : " + COMEx, true);
					}

					if (OutlookApplication == null)
					{
						Helpers.Log.WriteError("OutlookHelper.InitOutlook : Экземпляр Outlook не найден", true);
						return false;
					}

					try
					{
						OutlookNameSpace = OutlookApplication.GetNamespace("mapi");
					}
					catch (COMException COMEx)
					{
						Helpers.Log.WriteError("OutlookHelper.InitOutlook COMException : " + COMEx, true);
					}

					if (OutlookNameSpace == null)
					{
						Helpers.Log.WriteError("OutlookHelper.InitOutlook : Outlook MAPI не найдена", true);
						return false;
					}

					// The outlookApplication and outlookNameSpace properties used here re-enter
					// InitOutlook. Monitor locks are reentrant, and the instance is already alive
					// at this point, so they return at once.
					try
					{
						//делаем какое-то воображаемое письмо дабы аутлук не смел выгрузиться
						keepAliveMailItem = (MailItem)outlookApplication.CreateItem(OlItemType.olMailItem);
						keepAliveInspector = keepAliveMailItem.GetInspector;
					}
					catch (Exception ex)
					{
						Helpers.Log.WriteError("OutlookHelper.InitOutlook : Не удалось создать keepAlive объекты " + ex, true);
						return false;
					}

					try
					{
						inboxFolder		= (Folder)outlookNameSpace.GetDefaultFolder(OlDefaultFolders.olFolderInbox);	
						sentFolder		= (Folder)outlookNameSpace.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);	
						deletedFolder	= (Folder)outlookNameSpace.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);	
					}
					catch (Exception ex)
					{
						// Missing default folders are only logged, and initialization still counts
						// as successful.
						Logger.Error(ex);
					}

					var endTime = DateTime.Now;

					Helpers.Log.WriteTime("OutlookHelper.InitOutlook()", startTime, endTime);
					
				}
				return true;
			}
			catch (Exception error)
			{
				Helpers.Log.WriteError(error.ToString(), true);
				return false;
			}
		}

		public static bool isOutlookInstalled()
		{
			try
			{
				// Reading the property starts Outlook if needed. True as soon as an Application
				// object exists.
				if (outlookApplication != null)
				{
					return true;
				}
			}
			catch (Exception exception)
			{
				Helpers.Log.WriteError(exception.ToString(), true);
			}

			return false;
		}

		public static bool IsOutlookAlive()
		{
			if (OutlookApplication == null)
			{
				return false;
			}

			// Any failing COM call here counts as not alive.
			try
			{
				if ((OutlookApplication.Name != "") && (OutlookNameSpace != null))
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}

			return false;
		}

		public static MailItem LoadMailItemFromOutlook(string mailItemEntryId)
		{
			if (string.IsNullOrEmpty(mailItemEntryId))
			{
				throw new ArgumentOutOfRangeException("mailItemEntryId");
			}

			// Items that aren't a MailItem give null through the cast.
			var item = outlookNameSpace.GetItemFromID(mailItemEntryId) as MailItem;
			return item;
		}

		public static IEnumerable<string> GetMailRecipientAddresses(string mailEntryId)
		{
			var lst = new List<string>();
			if (string.IsNullOrEmpty(mailEntryId))
			{
				throw new ArgumentOutOfRangeException("mailEntryId");
			}

			var item = LoadMailItemFromOutlook(mailEntryId);
			if (item == null)
			{
				// An item of another type yields an empty list rather than an error.
				return lst;
			}
			// Recipients is 1-based, hence i + 1.
			for (var i = 0; i < item.Recipients.Count; i++)
			{
				var rec = item.Recipients[i + 1];
				lst.Add(rec.Address);
			}

			return lst;
		}
	}
}
