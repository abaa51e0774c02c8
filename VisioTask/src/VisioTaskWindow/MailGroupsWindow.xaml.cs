using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataProviders.Enums;
using DataProviders.Models;
using DataViewModels;
using Helpers;
using ListSortDirection = System.ComponentModel.ListSortDirection;
using System.ComponentModel;
using MessageBox = System.Windows.MessageBox;

namespace VisioTask.VisioTaskWindow
{
	/// <summary>
	/// MailGroupsWindow.xaml
	/// </summary>
	public partial class MailGroupsWindow : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Raises PropertyChanged so bindings in the window's XAML see IsToolTipsEnabled changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copying the handler to a local keeps a subscriber removed between the null check and
			// the call from causing a null invocation.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Bound to the Escape key in XAML. CanExecute is always true, so Escape can always close
		/// the window.
		/// </summary>
		public static RoutedUICommand CloseWindowCommand = new RoutedUICommand();

		readonly AreaCtrl _areaCtrl;
		readonly MailListFormSettings _formSettings = new MailListFormSettings();
		double _lastWindowHeight;
		double _lastWindowWidth;
		WindowState _lastWindState;

		/// <summary>
		/// Tooltips stay on until RestoreUserSettings copies in the user's application-wide
		/// setting.
		/// </summary>
		bool _isToolTipsEnabled = true;

		private void CloseWindowCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
			e.Handled = true;
		}

		private void CloseWindowCommand_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				Close();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "buttonNewMail_Click");
			}
		}

		#region Properties
		public bool IsToolTipsEnabled
		{
			get { return _isToolTipsEnabled; }
			set
			{
				if (_isToolTipsEnabled == value) return;
				_isToolTipsEnabled = value;
				OnPropertyChanged("IsToolTipsEnabled");
			}
		}	
		#endregion
			
		/// <summary>
		/// InitializeComponent must run first so MailGroupsManagerCntr exists. Stored size and
		/// position are applied later, in Loaded.
		/// </summary>
		public MailGroupsWindow(AreaCtrl areaCntr)
        {			
			InitializeComponent();

            if (areaCntr == null)
                throw new NullReferenceException("areaCntr");

            _areaCtrl = areaCntr;
            

            // Needs _areaCtrl already set, because it reads the area guid. It must also run before
            // SetAreaControl, which takes showOnlyUnread and TrackingStatus from the loaded
            // settings.
            LoadUserSettings();

            MailGroupsManagerCntr.SetAreaControl(_areaCtrl, _formSettings.showOnlyUnread, _formSettings.TrackingStatus);
            MailGroupsManagerCntr.ControlSizeChangedEvent += this.MailGroupsManagerCntr_ControlSizeChangedEvent;
            this.MailGroupsManagerCntr.PreviewControlSizeChangedEvent += this.MailGroupsManagerCntr_PreviewControlSizeChangedEvent;

            TextTitle.Text = areaCntr.areaInfo.task + " Mail List";
        }

		/// <summary>
		/// Called from Loaded after the preview browser is initialised. Stored layout applies only
		/// when the settings were loaded; the tooltip setting always applies.
		/// </summary>
		private void RestoreUserSettings()
		{
			try
			{
				if (_formSettings.loaded)
				{
					// A negative left keeps the default placement, and top is only applied
					// together with left.
					if (_formSettings.left >= 0)
					{
						this.Left = _formSettings.left;
						this.Top = _formSettings.top;
					}

					this.Width = _formSettings.width;
					this.Height = _formSettings.height;

                    //Set mail preview size, attachments attachments window size and mail list size
					if (!_formSettings.previewExpanded)
					{
                        this.MailGroupsManagerCntr.MailViewCntrVisible = false;
					}
					else
					{
						this.MailGroupsManagerCntr.MailGrListCntrColum.Width = new GridLength(_formSettings.mailListWidth);
					}

					//Form state
					if (_formSettings.formMaximized)
					{
						this.WindowState = WindowState.Maximized;
					}
					else
					{
						this.WindowState = WindowState.Normal;
					}

					//Sorting
					SortingOrder sortOrder = (_formSettings.sortAscending == true) ? SortingOrder.Ascending : SortingOrder.Descending;
					// Inverse of the mapping in SaveUserSettings. receivedDateField, like any
					// other unmatched value, falls through to modifyDate.
					if (_formSettings.sortField == MailListSortField.subjectField)
					{
                        this.MailGroupsManagerCntr.MailGroupsListCnt.SelectSortingFieldCntr.SetSortingField(MailGroupOrderByFields.subject, null, sortOrder);
					}
					else if (_formSettings.sortField == MailListSortField.addressField)
					{
                        this.MailGroupsManagerCntr.MailGroupsListCnt.SelectSortingFieldCntr.SetSortingField(null, MailsOrderByFields.sender, sortOrder);
					}
					else
					{
                        this.MailGroupsManagerCntr.MailGroupsListCnt.SelectSortingFieldCntr.SetSortingField(MailGroupOrderByFields.modifyDate, null, sortOrder);
					}

                    double atachmentsTreeHeight = _formSettings.MailAttachedFilesHeight;
                    this.MailGroupsManagerCntr.MailViewContr.AttachmentsListRow.Height = new GridLength(atachmentsTreeHeight);
				}

				IsToolTipsEnabled = UserSettings.userSettings.applicationTooltipsEnabled;
				this.MailGroupsManagerCntr.IsToolTipsEnabled = _isToolTipsEnabled;
			}
			catch (Exception ex)
			{
				Log.WriteError(ex.ToString());
			}
		}

		/// <summary>
		/// Writes to the shared cache right away; the database write is only enqueued. Errors are
		/// logged so closing is never blocked.
		/// </summary>
		private void SaveUserSettings()
		{
			try
			{
				//Window size
				if (WindowState == WindowState.Normal)
				{
					// Bounds, area guid and list width are captured only in the Normal state. This
					// keeps a maximized size from replacing the restore size. Casts truncate, e.g.
					// 812.6 becomes 812.
					_formSettings.left = (int)this.Left;
					_formSettings.top = (int)this.Top;
					_formSettings.width = (int)ActualWidth;
					_formSettings.height = (int)ActualHeight;
					_formSettings.areaGuid = _areaCtrl.areaInfo.areaGuid;
                    _formSettings.mailListWidth = (int)MailGroupsManagerCntr.MailGrListCntrColum.ActualWidth;
				}

                //Tracking status
			    _formSettings.TrackingStatus = MailGroupsManagerCntr.MailGroupsListCnt.GetTrackingStatus();

				//maximized
				_formSettings.formMaximized = WindowState == WindowState.Maximized;
				
                //mail preview
                _formSettings.previewExpanded = MailGroupsManagerCntr.MailViewCntrVisible;
				
                //show only unread
			    _formSettings.showOnlyUnread = MailGroupsManagerCntr.MailGroupsListCnt.ShowUnreadMailsRb.IsChecked ??
			                                   false;

				//Sorting
                MailGroupOrderByFields? sortMailGroupField = null;
				MailsOrderByFields? sortMailField;
				SortingOrder sortOrder;
				MailGroupsManagerCntr.MailGroupsListCnt.SelectSortingFieldCntr.GetSortingField(out sortMailGroupField, out sortMailField, out sortOrder);
				_formSettings.sortAscending = (sortOrder == SortingOrder.Ascending) ? true : false;

				// If neither field is set, or the group field is another value, sortField keeps
				// its previous value.
				if (sortMailGroupField.HasValue)
				{
					switch (sortMailGroupField.Value)
					{
						// modifyDate is stored as receivedDateField, and restoring maps it back to
						// modifyDate.
						case MailGroupOrderByFields.modifyDate:
							_formSettings.sortField = MailListSortField.receivedDateField;
							break;
						case MailGroupOrderByFields.subject:
							_formSettings.sortField = MailListSortField.subjectField;
							break;
					}
				}
				else if (sortMailField.HasValue)
				{
					_formSettings.sortField = MailListSortField.addressField;
				}


			    MailListFormSettingsCache.Cache.AttachmentsListRowHeight =
                    (int)MailGroupsManagerCntr.MailViewContr.AttachmentsListRow.ActualHeight;

                _formSettings.MailAttachedFilesHeight =
                    (int)MailGroupsManagerCntr.MailViewContr.AttachmentsListRow.ActualHeight;

                _formSettings.showOnlyUnread = MailGroupsManagerCntr.MailGroupsListCnt.ShowUnreadMailsRb.IsChecked ?? false;

                MailListFormSettingsCache.Cache.Update(_formSettings);

                DBQueryQueue.instance.EnqueueSaveTask(_formSettings);
			}
			catch (Exception ex)
			{
				Log.WriteError(ex.ToString());
			}
		}

		/// <summary>
		/// Shrinks the window to its minimum size and blocks resizing. When it is not Normal, the
		/// size to restore falls back to 1100 x 400, because ActualWidth and ActualHeight would be
		/// the maximized size.
		/// </summary>
		public void FormToIconState()
		{
			_lastWindState = WindowState;

			if (WindowState == WindowState.Normal)
			{
				_lastWindowHeight = ActualHeight;
				_lastWindowWidth = ActualWidth;
			}
			else
			{
				_lastWindowHeight = 400;
				_lastWindowWidth = 1100;
			}

			// Switches to Normal before sizing so Width and Height change the visible window.
			this.WindowState = WindowState.Normal;
			this.ResizeMode = ResizeMode.NoResize;
			this.Width = this.MinWidth;
			this.Height = this.MinHeight;
			this.Height = this.MinHeight;

		    // The preview browser stays hidden until FormToNormalState shows it again.
		    MailGroupsManagerCntr.MailViewContr.HideWebBr();
		}

		/// <summary>
		/// Applies the remembered size in Normal state, then reapplies the remembered state. A
		/// window that was maximized comes back maximized, with a 1100 x 400 restore size.
		/// </summary>
		public void FormToNormalState()
		{
			this.ResizeMode = ResizeMode.CanResizeWithGrip;
			this.WindowState = WindowState.Normal;
			this.Height = _lastWindowHeight;
			this.Width = _lastWindowWidth;
			this.WindowState = _lastWindState;

			MailGroupsManagerCntr.MailViewContr.ShowWebBr();
		}

		/// <summary>
		/// Loads all stored user settings.
		/// </summary>
		private void LoadUserSettings()
		{
			try
			{
				// Set before Read so the cache fills this object for the current area.
				_formSettings.areaGuid = _areaCtrl.areaInfo.areaGuid;

				if (MailListFormSettingsCache.Cache.Loaded)
				{
					MailListFormSettingsCache.Cache.Read(_formSettings);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "Load");
			}
		}	

		private void MailGroupsManagerCntr_PreviewControlSizeChangedEvent(object sender, Controls.SizeChangedArgs e)
		{
			// Only an expanding preview matters here. It drops a maximized window back to Normal.
			if (e.SizeChangedState != Controls.SizeChangedState.Expanded)			
				return;

			if (WindowState == WindowState.Maximized)
			{
				this.WindowState = System.Windows.WindowState.Normal;
			}			
		}

		void MailGroupsManagerCntr_ControlSizeChangedEvent(object sender, Controls.SizeChangedArgs e)
		{
			// WidthChange may be negative. For example, 900 + 350 gives 1250.
			Width = ActualWidth + e.WidthChange;
		}

		//Save user settings
		private void MailGroupsWindow_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Settings are read from the child controls, so this must run before Dispose.
			this.SaveUserSettings();
            
            if (MailGroupsManagerCntr != null)
                MailGroupsManagerCntr.Dispose();
		}

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MinmaxButton_Click(object sender, RoutedEventArgs e)
        {
            this.SizeToContent = System.Windows.SizeToContent.Manual;

            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
            else
            {
                // Maximizing always shows the preview, whatever its earlier state.
                this.MailGroupsManagerCntr.MailViewCntrVisible = true;
                this.WindowState = System.Windows.WindowState.Maximized;
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The window has no chrome, so dragging anywhere moves it. DragMove throws when
                // the left button is not pressed.
                this.DragMove();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Window_MouseLeftButtonDown");
            }
        }

        private void MailGroupsWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Done before RestoreUserSettings, which may hide the preview.
            MailGroupsManagerCntr.MailViewContr.InitWebBrowser();

            gridTitle.ToolTip =
                "Here, you can keep your emails for the Task. To make email read/unread, select an email or email group and press [CTRL]+Q. Double click the crystal bead to expand/collapse the email group or select a group and press [arrow right]/[arrow left]. You may find this useful to work with keys as a fast way to change the email’s status. To move any email(s) to another Task, simply take it and drag it to any other Task box. Please note that all emails in a group are taken to another Task to ensure consistency. You can close this emails list quickly by pressing the [ESC] key. Please see what the buttons here can do for you. Right click to see the context menu options.";

            RestoreUserSettings();
        }

        private void MailGroupsWindow_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if ((bool)e.NewValue)
                {
                    if (MailGroupsManagerCntr == null)
                        return;

                    MailGroupsManagerCntr.MailViewContr.ShowWebBr();
                }
                else
                {
                    if (MailGroupsManagerCntr == null)
                        return;

                    MailGroupsManagerCntr.MailViewContr.HideWebBr();
                }
            }
            catch (Exception ex)
            {                
                Log.WriteError(ex.ToString());
            }
        }

        public void OnDropDataItem(object sender, DragEventArgs e)
        {                        
            try
            {
                _areaCtrl.OnDropDataItem(sender, e);                         
            }
            catch (Exception ex)
            {                
                ExceptionHandler.HandleException(ex, "OnDropDataItem");
            }
        }

        /// <summary>
        /// Also handles DragOver, so it reruns as the mouse moves and as modifiers change; Ctrl
        /// switches Move to Copy. Tasks with History priority accept nothing.
        /// </summary>
        public void OnDragEnter(object sender, DragEventArgs e)
        {
            // Anything not explicitly accepted is refused, because e.Effects is set from dde at
            // the end.
            DragDropEffects dde = DragDropEffects.None;

            try
            {
                if (_areaCtrl.areaInfo.priority == PriorityConst.History)
                {
                    e.Effects = DragDropEffects.None;
                }
                else if (e.Data.GetDataPresent("fileFormat") || e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    DragDropKeyStates k = (e.KeyStates & DragDropKeyStates.ControlKey);
                    if (k == DragDropKeyStates.ControlKey)
                    {
                        dde = DragDropEffects.Copy;
                    }
                    else
                    {
                        dde = DragDropEffects.Move;
                    }
                }
                else if (e.Data.GetDataPresent("mailFormat"))
                {
                    var dragObj = (DragDropObject)e.Data.GetData("mailFormat");
                    if (dragObj == null)
                    {
                        e.Effects = DragDropEffects.None;
                    }
                    else if (dragObj.source is Controls.MailGroupsListControl)
                    {
                        // A drop back onto the same task's list stays refused.
                        if (((Controls.MailGroupsListControl)dragObj.source).AreaCtrl.areaInfo.areaGuid != _areaCtrl.areaInfo.areaGuid)
                        {
                            bool f = false;
                            // One MailData from another area is enough. Items that are not
                            // MailData are ignored.
                            for (int i = 0; i < dragObj.dragdropList.Count; i++)
                            {
                                if (dragObj.dragdropList[i] is MailData)
                                {
                                    if ((dragObj.dragdropList[i] as MailData).areaGuid != _areaCtrl.areaInfo.areaGuid)
                                    {
                                        f = true;
                                    }
                                }
                            }

                            if (f)
                            {
                                dde = DragDropEffects.Move;
                            }
                            else
                            {
                                dde = DragDropEffects.None;
                            }                            
                        }
                    }
                    else
                    {
                        dde = DragDropEffects.Move;
                    }
                }
                else if (e.Data.GetDataPresent("recycleFormat"))
                {
                    var dragObj = (DragDropObject)e.Data.GetData("recycleFormat");

                    // Accepted only when the first item is recycle data with an empty area list.
                    if (dragObj.dragdropList.Count > 0 && dragObj.dragdropList[0] is RecycleDragDropData)
                    {
                        var recycleListData = dragObj.dragdropList[0] as RecycleDragDropData;
                        if (recycleListData.areaRecycleDataList.Count == 0)
                        {
                            dde = DragDropEffects.Move;
                        }
                    }
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }

                e.Effects = dde;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                // Any failure while inspecting the data refuses the drop.
                e.Effects = DragDropEffects.None;
                ExceptionHandler.HandleException(ex, "MailListForm.OnDragEnter");
            }
        }

        void MailGroupsManagerCntr_OnShowWindowEvent(object sender, Controls.ShowDialogWindowEventArg e)
        {
            if (e == null || e.Window == null)
                return;

            // An owned dialog stays above this window, minimizes with it, and closes when it
            // closes.
            e.Window.Owner = this;
        }
	}
}
