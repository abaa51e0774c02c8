using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VisioTask.Annotations;
using Redemption;
using Helpers;
using DataProviders.Enums;

namespace VisioTask.Controls
{
	/// <summary>
	/// Interaction logic for MailViewControl.xaml
	/// </summary>
	public partial class MailViewControl : IDisposable, INotifyPropertyChanged
	{
		/// <summary>
		/// Identifies the mail on screen. ShowMail skips a mail with the same guid, and Clear
		/// resets it to null so that mail can be shown again.
		/// </summary>
		private string _currentMailGuid;
		private Attachments _selectedMailRedemptionAttachments;
		private AreaCtrl _currentMailAreCntr;
		private MailData _currentMail;

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Bound in XAML to switch the From and Subject tooltips on and off. Setting the same value
		/// raises no notification.
		/// </summary>
		public bool IsToolTipsEnabled
		{
			get { return _isToolTipsEnabled; }
			set
			{
				if (_isToolTipsEnabled == value)
				{
					return;
				}
				_isToolTipsEnabled = value;
				OnPropertyChanged("IsToolTipsEnabled");
			}
		}

		/// <summary>
		/// Bound in XAML to the CanExecute and Executed handlers below.
		/// </summary>
		public static RoutedUICommand SaveAttachmentsToAreaCommand = new RoutedUICommand();

		private bool _isToolTipsEnabled = true;
		public MailViewControl()
		{
			InitializeComponent();
		}

		public void ShowMail(MailData mailData, AreaCtrl areaCtrl)
		{
			if (mailData == null)
			{
				return;
			}

			try
			{
				// Selecting the same mail again does not reload it. The guid is recorded before
				// the body is fetched, so if fetching throws, showing that mail again does nothing
				// until Clear runs or another mail is shown.
				if(_currentMailGuid == mailData.mailGuid)
				{
					return;
				}

				_currentMail = mailData;
				// Cleared before the fetch so that a failed fetch leaves the save command disabled
				// instead of using the previous mail's attachments.
				_selectedMailRedemptionAttachments = null;

				_currentMailAreCntr = areaCtrl;

				_currentMailGuid = mailData.mailGuid;
				FromTextBlock.Text = mailData.senderName;
				SubjectTextBlock.Text = mailData.subject;
				DateTextBlock.Text = mailData.formattedReceivedTime;

				string bodyHtml;
				List<FileListVisualItem> attachmentList = new List<FileListVisualItem>();
				OutlookHelper.GetMailPreviewData(mailData, out bodyHtml, out _selectedMailRedemptionAttachments, attachmentList);
				SetAttacments(attachmentList);
				// The prefix declares a UTF-8 charset so the browser control decodes the body with
				// it.
				string utf8String = @"<HEAD><meta http-equiv='Content-Type' content='text/plain;charset=UTF-8'></HEAD><BODY>";
			   
				string endString = "</body>";
				bodyHtml = utf8String + bodyHtml + endString;
				mailData.body = null;
				CustomWebBr.SetMailBody(bodyHtml);
			}
			catch (Exception exception)
			{
				Log.WriteError(exception.ToString(), true);
			}
		}

		public void Clear()
		{
			_currentMailGuid = null;
			FromTextBlock.Text = null;
			SubjectTextBlock.Text = null;
			DateTextBlock.Text = null;
			CustomWebBr.SetMailBody("");
			SetAttacments(null);
		}

		/// <summary>
		/// A null or empty list hides the attachment panel.
		/// </summary>
		private void SetAttacments(List<FileListVisualItem> attachmentList)
		{
			if (attachmentList == null || attachmentList.Count == 0)
			{
				AttachmentsBorder.Visibility = Visibility.Collapsed;
				return;
			}

			AttachmentsBorder.Visibility = Visibility.Visible;
			AttachmentsListView.ItemsSource = attachmentList;
		}

		public void InitWebBrowser()
		{
			try
			{
				CustomWebBr.InitWebBrowser();
			}
			catch (Exception e)
			{
				Log.WriteError(e.ToString(), true);
			}
		}

		public void HideWebBr()
		{
			try
			{
				CustomWebBr.Hide();
			}
			catch (Exception e)
			{
				Log.WriteError(e.ToString(), true);
			}
		}

		public void ShowWebBr()
		{
			try
			{
				CustomWebBr.Show();
			}
			catch (Exception e)
			{
				Log.WriteError(e.ToString(), true);
			}
		}

		public void Dispose()
		{
			CustomWebBr.Dispose();
		}

		/// <summary>
		/// When false, the event is left unhandled, so it keeps routing to outer command bindings.
		/// </summary>
		private void SaveAttachmentsToAreaCommand_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
		{
			if (SaveAttachmentsToArea_CanExecuted())
			{
				e.CanExecute = true;
				e.Handled = true;
			}
			else
			{
				e.CanExecute = false;
				e.Handled = false;
			}
		}

		private void SaveAttachmentsToAreaCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				FileManager.SaveAllAttachments(_currentMailAreCntr, _currentMail, _selectedMailRedemptionAttachments, true);
			}
			catch (Exception exception)
			{
				Log.WriteError(exception.ToString(), true);
			}
		}

		/// <summary>
		/// Saving needs an area with a non-empty guid, a current mail and at least one attachment.
		/// </summary>
		private bool SaveAttachmentsToArea_CanExecuted()
		{
			if (_currentMailAreCntr == null || string.IsNullOrEmpty(_currentMailAreCntr.areaInfo.areaGuid)
				|| _currentMail == null || _selectedMailRedemptionAttachments == null || _selectedMailRedemptionAttachments.Count == 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Order of checks: a NotSorted area first, then whether the attachment is already saved
		/// and still on disk, then the saved preferences, and only then the question form. Form
		/// answers 0-4 mean: open a temp copy, save this one, save all, always save (preference 1),
		/// always use temp (preference 2).
		/// </summary>
		private void OpenAttachment()
		{
			try
			{
				// With nothing selected, this cast leads to an exception that the catch below
				// handles.
				string selectedAttachmentFileName = ((FileListVisualItem)AttachmentsListView.SelectedItem).fileName;
				Attachment selectedAttachment = null;

				// An empty file name does nothing.
				if (selectedAttachmentFileName != "")
				{
					AttachmentQuestionForm form = new AttachmentQuestionForm();

					//В настройках установлено "не напоминать, что это письмо попало в Не Разобранное"
					if (_currentMailAreCntr.areaInfo.priority == PriorityConst.NotSorted)
					{
						// Looked up before the preference check, because both paths open from the
						// temp folder.
						selectedAttachment = FindAttachmentByFileName(selectedAttachmentFileName);
						if (UserSettings.userSettings.doNotRemindAttachmentNotSorted)
						{
							FileManager.RunFromTempFolder(selectedAttachment);
							return;
						}

						form.SetQuestionNotSorted();
						form.ShowDialog();
						// Any answer other than 0 or 1 falls through to the task-folder logic
						// below.
						switch (form.answer)
						{
							case 0:
								if (selectedAttachment != null)
								{
									FileManager.RunFromTempFolder(selectedAttachment);
									return;
								}
								break;
							case 1:
								if (selectedAttachment != null)
								{
									UserSettings.userSettings.doNotRemindAttachmentNotSorted = true;
									UserSettings.userSettings.Save();
									FileManager.RunFromTempFolder(selectedAttachment);
									return;
								}
								break;
						}
					}

					//Формируем контрол с вопросом или открываем вложение
					FileInfoData selectedAttachmentFileInfoData = _currentMailAreCntr.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(selectedAttachmentFileName, _currentMail.EntryId);
					string taskFolderPath = FileManager.fileRootPath + FileManager.ConvertTaskNameToDirectoryName(_currentMailAreCntr.areaInfo.task) + "\\";

					bool isFileNotFoundInTaskFolder = false;
					if (selectedAttachmentFileInfoData != null)
					{
						// A link whose file was deleted from disk is treated as never saved.
						isFileNotFoundInTaskFolder = !System.IO.File.Exists(selectedAttachmentFileInfoData.fileName);
					}
					//Вложение еще ни разу не сохранялось
					if (selectedAttachmentFileInfoData == null || isFileNotFoundInTaskFolder)
					{
						// A missing file always asks and ignores
						// alwaysSaveAttachmentBeforeOpening, because this branch returns before
						// the preference checks.
						if (isFileNotFoundInTaskFolder)
						{
							// The argument tells the form whether more than one attachment is
							// listed.
							form.SetQuestion1(AttachmentsListView.Items.Count > 1);
							form.ShowDialog();
							switch (form.answer)
							{
								case 0:
									selectedAttachment = FindAttachmentByFileName(selectedAttachmentFileName);
									if (selectedAttachment != null)
									{
										FileManager.RunFromTempFolder(selectedAttachment);
									}
									break;
								case 1:
									selectedAttachment = FindAttachmentByFileName(selectedAttachmentFileName);
									if (selectedAttachment != null)
									{
										FileOperationStatus saveStatus = FileManager.SaveOneAttachment(_currentMailAreCntr, taskFolderPath,
																						   _selectedMailRedemptionAttachments, selectedAttachment);
										if (saveStatus == FileOperationStatus.ok)
										{
											// Looked up again after saving, because the earlier
											// result was null or pointed at the missing file.
											selectedAttachmentFileInfoData =
												_currentMailAreCntr.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(selectedAttachmentFileName,
																														_currentMail.EntryId);
											FileManager.RunFromTaskFolder(selectedAttachmentFileInfoData);
										}
									}
									break;
								case 2:
									FileManager.SaveAllAttachments(_currentMailAreCntr, _currentMail, _selectedMailRedemptionAttachments, false);
									selectedAttachmentFileInfoData =
										_currentMailAreCntr.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(selectedAttachmentFileName,
																												_currentMail.EntryId);
									if (selectedAttachmentFileInfoData != null)
									{
										FileManager.RunFromTaskFolder(selectedAttachmentFileInfoData);
									}
									break;
								case 3:
									UserSettings.userSettings.alwaysSaveAttachmentBeforeOpening = 1;
									UserSettings.userSettings.Save();
									FileManager.SaveAllAttachments(_currentMailAreCntr, _currentMail, _selectedMailRedemptionAttachments, false);
									selectedAttachmentFileInfoData =
										_currentMailAreCntr.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(selectedAttachmentFileName,
																												_currentMail.EntryId);
									if (selectedAttachmentFileInfoData != null)
									{
										FileManager.RunFromTaskFolder(selectedAttachmentFileInfoData);
									}
									break;
								case 4:
									UserSettings.userSettings.alwaysSaveAttachmentBeforeOpening = 2;
									UserSettings.userSettings.Save();
									selectedAttachment = FindAttachmentByFileName(selectedAttachmentFileName);
									if (selectedAttachment != null)
									{
										FileManager.RunFromTempFolder(selectedAttachment);
									}
									break;
							}
							return;
						}

						// Saves every attachment that has no link yet, then opens the selected
						// one. Only the selected attachment's own save result decides whether
						// anything is opened, so a failed save or a name that matches no
						// attachment opens nothing.
						if (UserSettings.userSettings.alwaysSaveAttachmentBeforeOpening == 1)
						{
							FileOperationStatus operationStatus = FileOperationStatus.failed;
							foreach (Attachment att in _selectedMailRedemptionAttachments)
							{
								FileOperationStatus saveStatus = FileOperationStatus.failed;
								FileInfoData fileInfoData =
									_currentMailAreCntr.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(att.FileName,
																											_currentMail.EntryId);
								if (fileInfoData == null)
								{
									saveStatus = FileManager.SaveOneAttachment(_currentMailAreCntr, taskFolderPath, _selectedMailRedemptionAttachments,
																			  att);
								}
								if (att.FileName == selectedAttachmentFileName)
								{
									operationStatus = saveStatus;
								}
							}

							if (operationStatus != FileOperationStatus.ok)
							{
								return;
							}

							selectedAttachmentFileInfoData =
								_currentMailAreCntr.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(selectedAttachmentFileName,
																										_currentMail.EntryId);
							if (selectedAttachmentFileInfoData != null)
							{
								FileManager.RunFromTaskFolder(selectedAttachmentFileInfoData);
							}

							return;
						}

						// Opens a temp copy without saving anything to the task folder.
						if (UserSettings.userSettings.alwaysSaveAttachmentBeforeOpening == 2)
						{
							selectedAttachment = FindAttachmentByFileName(selectedAttachmentFileName);
								if (selectedAttachment != null)
							{
								FileManager.RunFromTempFolder(selectedAttachment);
							}

							return;
						}

						// No saved preference applies, so the user is asked. Answers outside 0-4
						// do nothing.
						form.SetQuestion1(AttachmentsListView.Items.Count > 1);
						form.ShowDialog();
						switch (form.answer)
						{
							case 0:
								selectedAttachment = FindAttachmentByFileName(selectedAttachmentFileName);
								if (selectedAttachment != null)
								{
									FileManager.RunFromTempFolder(selectedAttachment);
								}
								break;
							case 1:
								selectedAttachment = FindAttachmentByFileName(selectedAttachmentFileName);
								if (selectedAttachment != null)
								{
									FileOperationStatus saveStatus = FileManager.SaveOneAttachment(_currentMailAreCntr, taskFolderPath,
																					   _selectedMailRedemptionAttachments, selectedAttachment);
									if (saveStatus == FileOperationStatus.ok)
									{
										selectedAttachmentFileInfoData =
											_currentMailAreCntr.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(selectedAttachmentFileName,
																													_currentMail.EntryId);
										FileManager.RunFromTaskFolder(selectedAttachmentFileInfoData);
									}
								}
								break;
							case 2:
								FileManager.SaveAllAttachments(_currentMailAreCntr, _currentMail, _selectedMailRedemptionAttachments, false);
								selectedAttachmentFileInfoData =
									_currentMailAreCntr.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(selectedAttachmentFileName,
																											_currentMail.EntryId);
								if (selectedAttachmentFileInfoData != null)
								{
									FileManager.RunFromTaskFolder(selectedAttachmentFileInfoData);
								}
								break;
							case 3:
								UserSettings.userSettings.alwaysSaveAttachmentBeforeOpening = 1;
								UserSettings.userSettings.Save();
								FileManager.SaveAllAttachments(_currentMailAreCntr, _currentMail, _selectedMailRedemptionAttachments, false);
								selectedAttachmentFileInfoData =
									_currentMailAreCntr.areaInfo.fileLinkDataList.FindFileInfoByNameAndEntry(selectedAttachmentFileName,
																											_currentMail.EntryId);
								if (selectedAttachmentFileInfoData != null)
								{
									FileManager.RunFromTaskFolder(selectedAttachmentFileInfoData);
								}
								break;
							case 4:
								UserSettings.userSettings.alwaysSaveAttachmentBeforeOpening = 2;
								UserSettings.userSettings.Save();
								selectedAttachment = FindAttachmentByFileName(selectedAttachmentFileName);
								if (selectedAttachment != null)
								{
									FileManager.RunFromTempFolder(selectedAttachment);
								}
								break;
						}
						return;
					}

					//Вложение уже сохранялось. Просто открывем
					if (UserSettings.userSettings.alwaysOpenAttachmentFromTaskFolder)
					{
						selectedAttachment = FindAttachmentByFileName(selectedAttachmentFileName);
						if (selectedAttachment != null)
						{
							FileManager.RunFromTaskFolder(selectedAttachmentFileInfoData);
						}
						return;
					}

					// Answers: 0 opens the task-folder copy, 1 opens a temp copy, 2 also remembers
					// the task-folder choice. Any other answer does nothing.
					form.SetQuestion2();
					form.ShowDialog();
					switch (form.answer)
					{
						case 0:
							FileManager.RunFromTaskFolder(selectedAttachmentFileInfoData);
							break;
						case 1:
							selectedAttachment = FindAttachmentByFileName(selectedAttachmentFileName);
							if (selectedAttachment != null)
							{
								FileManager.RunFromTempFolder(selectedAttachment);
							}
							break;
						case 2:
							UserSettings.userSettings.alwaysOpenAttachmentFromTaskFolder = true;
							UserSettings.userSettings.Save();
							FileManager.RunFromTaskFolder(selectedAttachmentFileInfoData);
							break;
					}
				}
			}
			catch (System.Exception exception)
			{
				ExceptionHandler.HandleException(exception, "OpenAttachment", true);
			}
		}

		/// <summary>
		/// Returns the first attachment whose name matches exactly, using case-sensitive ordinal
		/// comparison, so with duplicate names the first one wins. Returns null when there is no
		/// match or when enumeration throws, for example when there are no attachments.
		/// </summary>
		public Attachment FindAttachmentByFileName(string selectedFileName)
		{
			try
			{
				foreach (Attachment att in _selectedMailRedemptionAttachments)
				{
					if (att.FileName == selectedFileName)
					{
						return att;
					}
				}
			}
			catch (System.Exception exception)
			{
				ExceptionHandler.HandleException(exception, "FindAttachmentByFileName", true);
			}
			return null;
		}

		private void AttachmentsListView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			try
			{
				OpenAttachment();
			}
			catch (Exception exception)
			{
				Log.WriteError(exception.ToString(), true);
			}
		}

		private void WebBrGrid_OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Caps the attachment list at half the grid height. For example, a 600 px grid gives
			// at most 300 px.
			AttachmentsListRow.MaxHeight = WebBrGrid.ActualHeight/2;
		}
	}
}
