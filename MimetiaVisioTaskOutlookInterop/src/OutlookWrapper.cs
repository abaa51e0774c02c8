using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Policy;
using Microsoft.Office.Interop.Outlook;
using NLog;
using Redemption;
using _Attachment = Microsoft.Office.Interop.Outlook.Attachment;


namespace Mimetia.VisioTask.OutlookInterop
{
	public class OutlookWrapper
	{
		private Application m_application;
		private ApplicationEvents_11_AdvancedSearchCompleteEventHandler m_advancedSearchCompleteHandler;

		private object m_syncObj = new object();
		private List<string> m_folderExceptionsIdList;
		private string m_strSearchFolders;
		private Search m_lastSearchResult;

		public bool Initialize(bool bForceCreateObject = false)
		{
			bool bCreated = false;
			Application application = null;

			// Attaches to a running Outlook first. On failure, bForceCreateObject decides whether
			// to create a new instance or give up.
			if (Process.GetProcessesByName("OUTLOOK").Count() > 0)
			{
				Eh.Report("Trying to get an Application object from running instance of Outlook.");

				try
				{
					application = Marshal.GetActiveObject("Outlook.Application") as Application;
					bCreated = true;
				}
				catch (COMException exception)
				{
					// This error code only selects the message. Both branches continue the same
					// way.
					if (exception.ErrorCode == unchecked((int)0x800401E3))
					{
						Eh.Error("Failed to get an Application object from running instance of Outlook. Probably Outlook is hung.");
					}
					else
					{
						Eh.Error("Failed to get an Application object from running instance of Outlook (unknown problem).");
					}

					if (bForceCreateObject == false)
					{
						return false;
					}
				}
			}

			if (bCreated == false)
			{
				Eh.Report("Trying to create new Application object.");
				application = new ApplicationClass();
			}

			// The search event hook moves from the previous Application object to this one.
			RemoveAdvancedSearchCompleteHandler();
			m_application = application;
			SetAdvancedSearchCompleteHandler();

			return true;
		}

		public bool InitializeHard()
		{
			if (Initialize(false))
			{
				return true;
			}

			// The second attempt, made after 5000 ms, forces creation. The worker thread is
			// blocked meanwhile.
			Eh.Report("Failed to initialize Outlook softly. Waiting 5 seconds.");

			System.Threading.Thread.Sleep(5000);
			if (Initialize(true))
			{
				return true;
			}

			return false;
		}

		private void UpdateSearchFolders()
		{
			var specialFolderIds = new List<OlDefaultFolders>
			{
				OlDefaultFolders.olFolderDrafts,
				OlDefaultFolders.olFolderDeletedItems,
				OlDefaultFolders.olFolderOutbox,
				OlDefaultFolders.olFolderSyncIssues,
				OlDefaultFolders.olFolderCalendar,
			};

			// Rebuilt from scratch on every call. Excluded folders are matched by EntryID.
			m_folderExceptionsIdList = new List<string>();

			foreach (var folderId in specialFolderIds)
			{
				Folder folder;

				try
				{
					folder = (Folder)Application.Session.GetDefaultFolder(folderId);
				}
				catch (COMException exception)
				{
					// A lookup that throws leaves that folder out. One error code is skipped
					// without a report.
					if (exception.ErrorCode != unchecked((int)0x8004010F))
					{
						Eh.Error("Failed to get default folder.");
					}

					continue;
				}

				m_folderExceptionsIdList.Add(folder.EntryID);
			}

			m_strSearchFolders = "";

			{
				Folder root;

				root = Application.Session.DefaultStore.GetRootFolder() as Folder;
				// The root itself is not listed. Only folders under the default store's root are
				// walked.
				EnumerateFoldersForSearch(root);
			}
		}

		private void EnumerateFoldersForSearch(Folder folder)
		{
			Folders folders = folder.Folders;

			if (folders.Count <= 0)
			{
				return;
			}

			foreach (Folder subFolder in folders)
			{
				string strEntryId;

				strEntryId = subFolder.EntryID;

				// Skipping here also leaves out every subfolder of the excluded folder.
				if (m_folderExceptionsIdList.Contains(strEntryId))
				{
					continue;
				}

				if (m_strSearchFolders != "")
				{
					m_strSearchFolders += ",";
				}

				// Depth-first, quoted and comma-separated. Folder A with child B gives 'path of
				// A','path of B'.
				m_strSearchFolders += "'" + subFolder.FolderPath.Replace("'", "''") + "'";

				EnumerateFoldersForSearch(subFolder);
			}
		}

		public void DoAdvancedSearch()
		{
			UpdateSearchFolders();

			Eh.Report(string.Format("Starting AdvancedSearch in folders: {0}", SearchFolders));
			// Returns at once. Results arrive through OnAdvancedSearchComplete.
			Application.AdvancedSearch(SearchFolders, "", false, "123");
		}

		private void OnAdvancedSearchComplete(Search search)
		{
			lock (m_syncObj)
			{
				// A newer result replaces one that has not been processed yet.
				m_lastSearchResult = search;
			}

			if (AdvancedSearchCompleteEvent != null)
			{
				AdvancedSearchCompleteEvent(this, new EventArgs());
			}
		}

		public IEnumerable<OutlookItemWrapper> ProcessSearchResults()
		{
			// As an iterator, this takes and clears the stored result on the first MoveNext, not
			// at the call. Enumerate once, after AdvancedSearchCompleteEvent; otherwise search is
			// null.
			Search search;

			lock (m_syncObj)
			{
				search = m_lastSearchResult;
				m_lastSearchResult = null;
			}

			// Sorted ascending by arrival time. Only MailItem entries are returned, each with a
			// new SafeMailItem.
			search.Results.Sort("[ReceivedTime]");

			foreach (object itemObj in search.Results)
			{
				if (itemObj is MailItem)
				{
					SafeMailItem safeMailItem;

					safeMailItem = (SafeMailItem)Application.CreateObject("Redemption.SafeMailItem");

					yield return new MailItemWrapper(itemObj as MailItem, safeMailItem);
				}
			}
		}

		private void RemoveAdvancedSearchCompleteHandler()
		{
			if (m_advancedSearchCompleteHandler != null)
			{
				try
				{
					m_application.AdvancedSearchComplete -= m_advancedSearchCompleteHandler;
				}
				catch (COMException)
				{
					// The previous Outlook is gone, and its hook with it.
				}
				m_advancedSearchCompleteHandler = null;
			}
		}

		private void SetAdvancedSearchCompleteHandler()
		{
			if (m_advancedSearchCompleteHandler == null)
			{
				m_advancedSearchCompleteHandler = new ApplicationEvents_11_AdvancedSearchCompleteEventHandler(OnAdvancedSearchComplete);
				m_application.AdvancedSearchComplete += m_advancedSearchCompleteHandler;
			}
		}

		public Application Application
		{
			get
			{
				return m_application;
			}
		}

		private string SearchFolders
		{
			get
			{
				// Null means the list was never built. DoAdvancedSearch rebuilds it anyway before
				// reading this.
				if (m_strSearchFolders == null)
				{
					UpdateSearchFolders();
				}

				return m_strSearchFolders;
			}
		}

		public event EventHandler AdvancedSearchCompleteEvent;
	}
}
