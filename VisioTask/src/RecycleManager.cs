using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Drawing;
using System.Windows.Data;
using System.Windows.Media;
using DataProviders.Enums;
using RentaTix;
using VtExtensions;
using VtWpfLibrary;
using DataProviders;
using DataProvaiders.Interfaces;
using VisioTask.Controls;

namespace VisioTask
{
	#region class RecycleTypeToTypeImageConverter
	/// <summary>
	/// Chooses the icon for a recycle bin row. File links get the shell icon for their file
	/// extension, and every other type gets a fixed image from the application's resources.
	/// </summary>
	public class RecycleTypeToTypeImageConverter : IValueConverter
	{
		
		/// <summary>
		/// Returns a resource path relative to the assembly, or "" when the type has no fixed
		/// image. A value that is not a RecycleData fails the cast, is reported, and also yields
		/// "".
		/// </summary>
		static public object  RecycleTypeToTypeImageSource(object value)
		{
			try
			{
				RecycleData recycleData = (RecycleData)value;

				switch (recycleData.objectType)
				{
					case ObjectType.area:
					return "/VisioTask;component/images/search_task.png";

					case ObjectType.mail:
					// A mail record with no loaded mailData falls back to the closed envelope.
					if (recycleData.mailData != null)
					{
						if (recycleData.mailData.mailItemType == MailItemType.meetingItem)
							return "/VisioTask;component/images/search_meeting.png";
						else if (recycleData.mailData.mailItemType == MailItemType.reportItem)
							return "/VisioTask;component/images/search_report.png";
						else
							return recycleData.mailData.IsUnread ? "/VisioTask;component/images/envelop.png" : "/VisioTask;component/images/envelop_open.png";
					}
					else
						return "/VisioTask;component/images/envelop.png";

					case ObjectType.fileLink:
					// File links get no fixed image here because Convert builds one from the file
					// extension instead.
					return "";

					case ObjectType.subtask:
					return "/VisioTask;component/images/search_subtask.png";

					default:
					return "";
				}

			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "MailStatusToTinySourceConverter.MailStatusToTinySource", true);
			}

			return "";
		}

		// executes conversion from viewModel type to View type
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
				RecycleData recycleData = (RecycleData)value;

				if (recycleData.objectType == ObjectType.fileLink)
				{
					// The extension includes its leading dot, for example ".docx". It is "" when
					// the name has none.
					string ext = (Path.GetExtension(recycleData.objectName));

					// The icon only has to match the file type, so looking it up by extension is
					// enough.
					System.Drawing.Icon objectIcon = IconReader.GetFileIcon(ext, IconSize.Small, false);

					if (objectIcon != null)
					{
						//ConstructBitmap
						System.IO.MemoryStream iconStream = new System.IO.MemoryStream();
						// Writes the icon in .ico format so that IconBitmapDecoder can read it
						// back.
						objectIcon.Save(iconStream);
						iconStream.Position = 0;

						IconBitmapDecoder ibd = new IconBitmapDecoder(
						iconStream,
						BitmapCreateOptions.None,
						BitmapCacheOption.Default);
						// Only the first frame is shown.
						return ibd.Frames[0];								
					}
				}

				// Reached for every other type, and for a file link whose icon lookup returned
				// null. That file link gets "" and so no image.
				string imagePathFragment = (string)RecycleTypeToTypeImageSource(value);

				//create an imagesource from our public URI string
				ImageSourceConverter cnv = new ImageSourceConverter();

				System.Windows.Media.ImageSource iSource;

				// An empty path produces a null ImageSource, which leaves the image element blank.
				if (imagePathFragment != "")
				{
					imagePathFragment = "pack://application:,," + imagePathFragment;
					iSource = (ImageSource)cnv.ConvertFromString(imagePathFragment);
				}
				else
					iSource = null;

				return iSource;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "Convert", true);
			}

			return null;

		}

		// conversion from View type back to viewModel type is not supported
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// This converter only works one way. A call back from the view is reported and yields
			// null.
			ExceptionHandler.HandleException(new NotImplementedException(), "ConvertBack", true);
			return null;

		}
	}
	#endregion


	/// <summary>
	/// Keeps the in-memory list of recycled items. Recycling an object sets its inRecycle flag,
	/// saves the object, and saves a RecycleData record that points back to it.
	/// </summary>
	public class RecycleManager
	{
		private ExtendedObservableCollection<RecycleData> RecycleList = new ExtendedObservableCollection<RecycleData>();
		public OnRecycleCompleteCallback RecycleComplete = null;
		public OnRecycleCompleteCallback RestoreComplete = null;

		public Storyboard recycleAnimation = null;


		private static RecycleManager Instance = null;

		/// <summary>
		/// Created on first access. The constructor subscribes to publisher events, so every
		/// instance that exists handles each recycle event.
		/// </summary>
		public static RecycleManager instance
		{
			get
			{
				if (Instance == null)
				{
					Instance = new RecycleManager();
				}
				return Instance;
			}
		}

		public ExtendedObservableCollection<RecycleData> recycleList
		{ 
			get
			{
				return this.RecycleList; 
			}
		}

		#region drag and drop methods

		public void OnEndDragDataItem()
		{

		}

		/// <summary>
		/// Recycles everything dropped in one gesture, in this order: the area, then the file
		/// links, then the mails. All of them share one delete session id.
		/// </summary>
		public void OnDropDataItem(object sender, DragEventArgs e)
		{
			WaitMessageForm waitMsg = null;

			try
			{
				// The wait message is closed in the finally block, even when recycling throws.
				waitMsg = new WaitMessageForm("I am now deleting emails. Please hold on.");
				waitMsg.Show();

				// GetData returns null for a format that is not in the drop, so each group is
				// optional.
				AreaCtrl area = (AreaCtrl)e.Data.GetData("areaFormat");
				DragDropObject fileGroup = (DragDropObject)e.Data.GetData("fileFormat");
				DragDropObject mailGroup = (DragDropObject)e.Data.GetData("mailFormat");

				List<object> updateRecycleList = new List<object>();

				List<object> fileGroupList = null;
				if (fileGroup != null) fileGroupList = fileGroup.dragdropList;

				string deleteSessionId = GuidGenerator.NewGuid();

				if (area != null)
				{
					Recycle(area, deleteSessionId);

					updateRecycleList.Add(area);
				}

				if (fileGroupList != null)
				{
					for (int i = 0; i < fileGroupList.Count; i++)
					{
						// Accepted files are handed back to the source area so it can take them
						// off its own display.
						fileGroup.dropAcceptedList.Add(fileGroupList[i]);
					
						Recycle(fileGroupList[i], deleteSessionId);

						updateRecycleList.Add(fileGroupList[i]);
					}
					if (fileGroup.source is AreaCtrl)
					{
						((AreaCtrl)fileGroup.source).OnEndDragDataItem(fileGroup.dropAcceptedList);
					}
				}

				if (mailGroup != null)
				{
					// The mail receiver stays paused until the whole batch has been recorded and
					// its move has been queued.
					MailManager.mailManager.PauseReceiver();
					List<MailData> recycleMailList = new List<MailData>();
				
					for (int i = 0; i < mailGroup.dragdropList.Count; i++)
					{
						// Mail groups are skipped. Only single mails are recycled and reported as
						// accepted, so the source keeps any groups.
						if ((mailGroup.dragdropList[i] is MailGroupData) == false)
						{
							recycleMailList.Add((MailData)mailGroup.dragdropList[i]);
							mailGroup.dropAcceptedList.Add(mailGroup.dragdropList[i]);
				
							updateRecycleList.Add(mailGroup.dragdropList[i]);
						}
					}

					RecycleMailList(recycleMailList, deleteSessionId);


					MailManager.mailManager.ContinueReceiver();

					if (mailGroup.source is MailListForm)
						((MailListForm)mailGroup.source).OnEndDragDataItem(mailGroup.dropAcceptedList);
					else if (mailGroup.source is MailGroupsListControl)
						((MailGroupsListControl)mailGroup.source).OnEndDragDataItem(mailGroup.dropAcceptedList);
					
				}

				if (recycleAnimation != null)
				{
					recycleAnimation.Begin(MainWindow.mainWnd);
				}

				if (RecycleComplete != null)
				{
					// Receives the areas, file links and mails actually recycled, never mail
					// groups.
					RecycleComplete(updateRecycleList);
				}
				Publisher.publisher.RedrawAreasEvent("", false);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "RecycleManager.OnDropDataItem", true);
			}
			finally
			{
				if (waitMsg != null)
				{
					waitMsg.Close();
					waitMsg = null;
				}
			}

		}

		#endregion

		public RecycleManager()
		{
			try
			{
				// These subscriptions are what let other parts of the program recycle items, or
				// play the animation, without holding a reference to this manager.
				Publisher.publisher.RaiseRecycleDataItemsEvent += new System.EventHandler<RecycleDataItemsEventArgs>(OnRecycle);
				Publisher.publisher.RaiseAnimateRecycleEvent += new System.EventHandler<AnimateRecycleEventArgs>(OnAnimateRecycle);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "RecycleManager", true);
			}
		}

		private void OnAnimateRecycle(object sender, AnimateRecycleEventArgs e)
		{
			try
			{
				if (recycleAnimation != null)
				{
					recycleAnimation.Begin(MainWindow.mainWnd);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnAnimateRecycle", true);
			}
		}

		/// <summary>
		/// Recycles items named by a publisher event. Mails are held back and recycled together
		/// after all other items, so they produce one mail move command.
		/// </summary>
		public void OnRecycle(object sender, RecycleDataItemsEventArgs e)
		{
			WaitMessageForm waitMsg = null;
			
			try
			{
				waitMsg = new WaitMessageForm("I am now deleting emails. Please hold on.");
				waitMsg.Show();
				
				string deleteSessionId = GuidGenerator.NewGuid();

				List<MailData> recycleMailList = new List<MailData>();
				for (int i = 0; i < e.dataItems.Count; i++)
				{
					if (e.dataItems[i] is MailData)
					{
						recycleMailList.Add((MailData)e.dataItems[i]);
						continue;
					}
					Recycle(e.dataItems[i], deleteSessionId);
				}
				if (recycleMailList.Count > 0)
				{
					RecycleMailList(recycleMailList, deleteSessionId);
				}


				if (RecycleComplete != null)
				{
					// Unlike a drop, this passes the complete event list, mails included.
					RecycleComplete(e.dataItems);
				}
				Publisher.publisher.RedrawAreasEvent("", false);

				// The animation plays only when the event asks for it.
				if (recycleAnimation != null && e.animateRecycle)
				{
					recycleAnimation.Begin(MainWindow.mainWnd);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnRecycle", true);
			}
			finally
			{
				if (waitMsg != null)
				{
					waitMsg.Close();
					waitMsg = null;
				}
			}
		}


		/// <summary>
		/// Recycles mail items in bulk. Sends Outlook command for bulk moving to Deleted Items folder.
		/// </summary>
		/// <param name="recycleMailList"></param>
		private void RecycleMailList(List<MailData> recycleMailList, string deleteSessionId)
		{
			try
			{
				// Every mail is recorded in the recycle bin first. One move command is then queued
				// for the whole list, and an empty list queues nothing.
				for (int i = 0; i < recycleMailList.Count; i++)
				{
					Recycle(recycleMailList[i], deleteSessionId);
				}
				if (recycleMailList.Count > 0)
				{
					MailStatusSynchronizationQueue.instance.EnqueueSyncObject(new SyncMoveMailDataOutlookItem(recycleMailList, false));
				}

			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "RecycleMailList", true);
			}
		}

		/// <summary>
		/// Creates the recycle record for one area, subtask, file link or mail. Any other object
		/// type is ignored and gets no record.
		/// </summary>
		public void Recycle(object recycled, string deleteSessionId)
		{
			try
			{
				RecycleData recycleData = new RecycleData();

				if (recycled is AreaCtrl)
				{
					AreaCtrl area = (AreaCtrl)recycled;
					recycleData.objectId = area.areaInfo.areaGuid;
					recycleData.objectType = ObjectType.area;
					recycleData.objectPointer = recycled;
					// Areas are top level, so they have no parent id and no parent type.
					recycleData.objectParentId = "";
					recycleData.objectParentType = ObjectType.none;
					recycleData.objectParentPointer = null;
					recycleData.deleteDate = DateTime.Now;
					recycleData.objectName = area.areaInfo.task;
					recycleData.deleteSessionId = deleteSessionId;

					// The flag is set before the save below, so the stored row already shows the
					// item as recycled.
					area.areaInfo.inRecycle = true;

					this.recycleList.Add(recycleData);
					AreasManager.instance.SaveArea(area);
					recycleData.Save();
				}
				else if (recycled is SubTaskData)
				{
					SubTaskData subTask = (SubTaskData)recycled;
					recycleData.objectId = subTask.subtaskGuid;
					recycleData.objectType = ObjectType.subtask;
					recycleData.objectPointer = recycled;
					recycleData.objectParentId = subTask.parentAreaInfo.areaGuid;
					recycleData.objectParentType = ObjectType.area;
					recycleData.objectParentPointer = subTask.parentAreaInfo;
					recycleData.deleteDate = DateTime.Now;
					recycleData.objectName = subTask.taskText;
					recycleData.deleteSessionId = deleteSessionId;

					subTask.inRecycle = true;

					this.recycleList.Add(recycleData);
					subTask.Save();
					recycleData.Save();
				}
				else if (recycled is FileLinkData)
				{
					FileLinkData fileLink = (FileLinkData)recycled;
					// Looked up before this link is flagged as recycled.
					FileLinkData fileLinkInOtherArea = FileManager.instance.GetAnotherLinkToFile(fileLink);
					recycleData.objectId = fileLink.fileLinkGuid;
					recycleData.objectType = ObjectType.fileLink;
					recycleData.objectPointer = recycled;
					recycleData.objectParentId = fileLink.areaGuid;
					recycleData.objectParentType = ObjectType.area;
					recycleData.objectParentPointer = AreasManager.instance.areasCtrlList.GetById(fileLink.areaGuid);
					recycleData.deleteDate = DateTime.Now;
					recycleData.objectName = fileLink.fileInfo.onlyFileName;
					recycleData.deleteSessionId = deleteSessionId;

					fileLink.inRecycle = true;

					this.recycleList.Add(recycleData);
					fileLink.Save(null);
					recycleData.Save();
					
					// in case the file is also referenced by a FileLink in another area, the physical file cannot remain in this area, so it is moved into the area of the other link.
					if (fileLinkInOtherArea != null && FileManager.FileInArea(fileLink, fileLink.areaGuid))
					{
						FileInfoData resFileInfoData; 
						FileManager.instance.SimplyMoveFile(fileLink.fileInfo.fileName, fileLinkInOtherArea.areaGuid, out resFileInfoData, null, false);
					}
				} //2014-11-10 if mail then put it into recycle
				else if (recycled is MailData)
				{
					MailData mail = (MailData)recycled;
					recycleData.objectId = mail.mailGuid;
					recycleData.objectType = ObjectType.mail;
					recycleData.objectPointer = recycled;
					recycleData.objectParentId = mail.areaGuid;
					recycleData.objectParentType = ObjectType.area;
					recycleData.objectParentPointer = null;
					recycleData.deleteDate = DateTime.Now;

					string recpStr = "";
					// Keeps only the part before the first " * " and marks the cut. "Ann * Bob *
					// Carl" becomes "Ann,(…)". When " * " is missing or sits at index 0, the whole
					// string is kept.
					int indexOfAll = mail.recipientsString.IndexOf(" * ");
					if (indexOfAll > 0)
						recpStr = mail.recipientsString.Substring(0, indexOfAll) + ",(…)";
					else
						recpStr = mail.recipientsString;
					
					// Produces a display name such as "Subj: Hello From: Ann To: Ann,(…), "
					// followed by the local received time.
					recycleData.objectName = "Subj: " + mail.parsedSubject + " From: " + mail.senderName + " To: " + recpStr + ", " + mail.receivedTimeLocal;
					recycleData.deleteSessionId = deleteSessionId;

					mail.inRecycle = true;

					this.recycleList.Add(recycleData);
					IMailsDataProvider md = new MailsDataProvider();
					// Only the in-recycle column is written, with 1 for recycled. This goes
					// straight through the data provider rather than saving the whole mail.
					md.UpdateMailInRecycleProperty(mail.mailGuid, 1);
					recycleData.Save();

					// The mail moves from the active list to the recycled list, so regular mail
					// views no longer contain it.
					MailManager.mailManager.allMailList.Remove(mail);
					MailManager.mailManager.recycledMailList.Add(mail);
				}

			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "Recycle", true);
			}
		}

		public void Restore()
		{
			
		}

		/// <summary>
		/// Empties the recycle bin for good, in one transaction. Tasks, subtasks and mails leave the
		/// database (the mails stay in Outlook's Deleted Items) and file links are deleted. A file
		/// that no task links any more loses its record too, and goes to the Windows recycle bin
		/// if it is in a VisioTask folder; files elsewhere stay where they are.
		/// </summary>
		public void Drain()
		{
			try
			{
				TransactionSaveItem tsi = new TransactionSaveItem();
				for (int i = 0; i < recycleList.Count; i++)
				{
					RecycleData rd = recycleList[i];
					if (rd.objectType == ObjectType.fileLink)
					{
						FileLinkData fld = rd.objectPointer as FileLinkData;
						if (fld == null)
						{
							fld = new FileLinkData();
							fld.Load(rd.objectId);
							FileManager.instance.ConnectLink(fld);
						}
						DrainFileLink(fld, tsi);
					}
					else
					{
						if (rd.objectType == ObjectType.mail)
						{
							MailData md = rd.objectPointer as MailData ?? MailManager.mailManager.recycledMailList.GetItemById(rd.objectId);
							if (md != null)
							{
								MailManager.mailManager.recycledMailList.Remove(md);
							}
						}
						else if (rd.objectType == ObjectType.area)
						{
							// The task's mails, mail groups (their rows go with the task's in
							// RecycleDrainSQLiteCoder) and file links go with it.
							MailManager.mailManager.allMailList.RemoveRange(MailManager.mailManager.allMailList.Where(t => t.areaGuid == rd.objectId).ToList());
							MailManager.mailManager.allGroupList.RemoveRange(MailManager.mailManager.allGroupList.Where(t => t.areaGuid == rd.objectId).ToList());
							foreach (FileLinkData fld in FileManager.instance.fileLinkList.Where(t => t.areaGuid == rd.objectId).ToList())
							{
								DrainFileLink(fld, tsi);
							}
						}
						tsi.itemsToSave.Add(new CallbackSaveItem(RecycleDrainSQLiteCoder.DeleteObjectCallback, rd));
					}
					tsi.itemsToSave.Add(new CallbackSaveItem(RecycleDataSQLiteCoder.DeleteCallback, rd));
				}
				DBQueryQueue.instance.EnqueueSaveTask(tsi);

				this.recycleList.BeginUpdate();
				this.recycleList.Clear();
				this.recycleList.EndUpdate();
				this.recycleList.RaiseReset();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "Drain", true);
			}
		}

		/// <summary>
		/// Deletes a link for good; a file that no task links any more loses its record too, and
		/// goes to the Windows recycle bin if it is in a VisioTask folder.
		/// </summary>
		void DrainFileLink(FileLinkData fld, TransactionSaveItem tsi)
		{
			fld.Delete(tsi);
			FileManager.instance.fileLinkList.Remove(fld);
			if (fld.fileInfo != null && FileManager.instance.GetAnotherLinkToFile(fld) == null)
			{
				if (FileManager.FileInVisioTaskFolders(fld) && File.Exists(fld.fileInfo.fileName))
				{
					Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(fld.fileInfo.fileName,
						Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
				}
				fld.fileInfo.Delete(tsi);
				FileManager.instance.fileInfoList.Remove(fld.fileInfo);
			}
		}

		/// <summary>
		/// Loads all the recycled items from the database.
		/// The call blocks until the database queue has finished loading the data.
		/// </summary>
		public void LoadAllData()
		{
			// Waits until the database thread has loaded the records. It must not be called from
			// an item the queue is processing, because that same thread would have to do the load.
			try
			{
				DBQueryQueue.instance.EnqueLoadObject(this);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "LoadAllData", true);
			}
		}

		public void ShowRecycleForm()
		{
			try
			{
				// Only one recycle form is kept open. A second request brings the existing form to
				// the front.
				for (int i = 0; i < MainWindow.mainWnd.openedForms.Count; i++)
				{
					if (MainWindow.mainWnd.openedForms[i] is RecycleForm)
					{
						MainWindow.mainWnd.openedForms[i].Activate();
						return;
					}
				}
				RecycleForm recycleForm = new RecycleForm(this);
				recycleForm.Show();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "ShowRecycleForm", true);
			}
		}

		/// <summary>
		/// Adds a delete of each restored item's recycle record to the caller's transaction. The
		/// records are then removed in the same SQLite commit as the restore saves.
		/// </summary>
		public void OnSaveRestored(RecycleDragDropData rddd, TransactionSaveItem tsi)
		{
			try
			{
				for (int i = 0; i < rddd.acceptedList.Count; i++)
				{
					CallbackSaveItem item = new CallbackSaveItem(RecycleDataSQLiteCoder.DeleteCallback, rddd.acceptedList[i]);
					tsi.itemsToSave.Add(item);
				}

			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnSaveRestored", true);
			}
		}

		public void OnRestoreComplete(RecycleDragDropData rddd)
		{
			try
			{
				// The removals are batched, and a single reset then refreshes bound views once
				// instead of once per item.
				this.recycleList.BeginUpdate();

				List<object> tempRemovedList = new List<object>();
				for (int i = 0; i < rddd.acceptedList.Count; i++)
				{
					this.recycleList.Remove(rddd.acceptedList[i]);
					tempRemovedList.Add(rddd.acceptedList[i]);
				}

				this.recycleList.EndUpdate();
                this.recycleList.RaiseReset();

				if (RestoreComplete != null)
				{
					// Receives only the items taken off the recycle list in this call.
					RestoreComplete(tempRemovedList);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnSaveRestored", true);
			}
			
		}

		/// <summary>
		/// Assigns FileLinks in RecycleData to a new FileInfo object (FileVersion). This is needed in the case that SaveNewFileInfoVersion is invoked when a new
		/// version of file is made overwriting the old one. Also needed for the case that AfterCreateArea adjusts FileVersions.
		/// </summary>
		/// <param name="oldFileInfo">That's a version of file that is currently overwritten by a newer FileInfoData</param>
		/// <param name="newFileInfo">That's the new FileInfo created because the user overwritten the file with a new version (the key for keeping proview files)</param>
		public void AssignFileLinksToNewFileInfo(FileInfoData oldFileInfo, FileInfoData newFileInfo, TransactionSaveItem tsi = null)
		{
			// Points recycled file links at a new file version. Entries without an objectPointer
			// are skipped, and a null old version changes nothing.
			try
			{
				if (oldFileInfo == null)
					return;

				for (int i = 0; i < recycleList.Count; i++)
				{
					if (recycleList[i].objectType == ObjectType.fileLink && recycleList[i].objectPointer != null)
					{
						FileLinkData fileLinkData = (FileLinkData)recycleList[i].objectPointer;
						if (fileLinkData.fileInfo == oldFileInfo)
						{
							fileLinkData.fileInfo = newFileInfo;
							fileLinkData.fileInfoGuid = newFileInfo.fileInfoGuid;
							fileLinkData.Save(tsi);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "AssignFileLinksToNewFileInfo", true);
			}
		}
	}

}
