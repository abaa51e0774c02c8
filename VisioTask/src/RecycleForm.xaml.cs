using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DataProviders.Enums;

namespace VisioTask
{
	public partial class RecycleForm : Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
	{
		public RecycleManager recycleManager;
		public ObservableCollection<RecycleData> recycleList = new ObservableCollection<RecycleData>();
		private bool handleMouseEnter = true;
		/// <summary>
		/// Both grid lists are rebuilt from the manager by GenerateShowedList; areas go to the
		/// Tasks tab and every other object type goes to the Items tab.
		/// </summary>
		private SortableObservableCollection<RecycleData> showedRecycleAreaList = new SortableObservableCollection<RecycleData>();
		private SortableObservableCollection<RecycleData> showedRecycleDataList = new SortableObservableCollection<RecycleData>();
		Point startPoint;
		private DragDropEffects lastEffect;
		private List<object> dragDataList;
		private object visualInterfaceLock = new object();
		private bool dragDropBreaked;
		/// <summary>
		/// Together with clearSelectionObject, this counts left-button releases on the same row. On
		/// the second release the multi-selection collapses to that row.
		/// </summary>
		private int clearSelectionCounter;
		private object clearSelectionObject;
		/// <summary>
		/// Height before FormToIconState shrank the window. Zero means it was never shrunk, so
		/// FormToNormalState then leaves the height alone.
		/// </summary>
		private double normalHeight;

		// -----------------------------------------------------------------------------
		// GenerateShowedList() - Generates the main RecycleForm DataGrid elements lists. Only used at form activation
		// -----------------------------------------------------------------------------
		private void GenerateShowedList()
		{
			try
			{
				// Both lists are emptied and refilled in manager order, so entries the manager no
				// longer holds disappear from the grids.
				showedRecycleAreaList.Clear();
				showedRecycleDataList.Clear();
				for (int i = 0; i < recycleManager.recycleList.Count; i++)
				{
					RecycleData rdata = recycleManager.recycleList[i];
					if (rdata.objectType == ObjectType.area)
					{
						showedRecycleAreaList.Add(rdata);
					}
					else
					{
						if (rdata.objectType != ObjectType.area)
						{
							showedRecycleDataList.Add(rdata);
							if (rdata.objectType == ObjectType.fileLink)
							{
								// Pointers are resolved once and kept on the RecycleData. File
								// links are loaded by id and connected to FileManager. Mails are
								// looked up among recycled mails. OnMouseMove later casts a mail's
								// objectPointer to MailData.
								if (rdata.objectPointer == null)
								{
									FileLinkData fileLinkData = new FileLinkData();
									fileLinkData.Load(rdata.objectId);
									FileManager.instance.ConnectLink(fileLinkData);
									rdata.objectPointer = fileLinkData;
								}
							}
							if (rdata.objectType == ObjectType.mail)
							{
								if (rdata.objectPointer == null)
								{
									rdata.objectPointer = MailManager.mailManager.recycledMailList.GetItemById(rdata.objectId);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "GenerateShowedList", true);
			}
		}

		// -----------------------------------------------------------------------------
		// RecycleForm() - Main constructor
		// -----------------------------------------------------------------------------
		public RecycleForm(RecycleManager _recycleManager)
		{
			try
			{
				InitializeComponent();

				// As an owned window it stays above the main window.
				Owner = MainWindow.mainWnd;
				recycleManager = _recycleManager;

				GenerateShowedList();

				datagridRecycleAreas.ItemsSource = showedRecycleAreaList;
				datagridRecycleData.ItemsSource = showedRecycleDataList;

				datagridRecycleAreas.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(OnPreviewMouseLeftButtonDown);
				datagridRecycleAreas.MouseMove += new MouseEventHandler(OnMouseMove);
				datagridRecycleAreas.QueryContinueDrag += new QueryContinueDragEventHandler(OnQueryContinueDrag);
				datagridRecycleAreas.GiveFeedback += new GiveFeedbackEventHandler(OnGiveFeedback);

				datagridRecycleData.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(OnPreviewMouseLeftButtonDown);
				datagridRecycleData.MouseMove += new MouseEventHandler(OnMouseMove);
				datagridRecycleData.QueryContinueDrag += new QueryContinueDragEventHandler(OnQueryContinueDrag);
				datagridRecycleData.GiveFeedback += new GiveFeedbackEventHandler(OnGiveFeedback);

				// These subscriptions are removed in RecycleWindow_Closing. Otherwise the
				// manager's event lists would keep this closed form referenced and its handlers
				// running.
				RecycleManager.instance.recycleList.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(RecycleListChanged);
				RecycleManager.instance.RecycleComplete += new OnRecycleCompleteCallback(OnRecycleRestoreComplete);
				RecycleManager.instance.RestoreComplete += new OnRecycleCompleteCallback(OnRecycleRestoreComplete);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "RecycleForm", true);
			}
		}

		// -----------------------------------------------------------------------------
		// OnRecycleRestoreComplete() - Recycle or Restore operation execution callback. Refreshes the listings up to data
		// -----------------------------------------------------------------------------
		void OnRecycleRestoreComplete(List<object> recycled)
		{
			try
			{
				int prevAreaCnt = 0;
				int prevDataCnt = 0;
				int nowAreaCnt = 0;
				int nowDataCnt = 0;

				if (showedRecycleAreaList != null)
				{
					// Counts are taken before the rebuild so the tab logic below can tell which
					// list grew.
					prevAreaCnt = showedRecycleAreaList.Count; // store old item counts
				}
				if (showedRecycleDataList != null)
				{
					prevDataCnt = showedRecycleDataList.Count;
				}

				GenerateShowedList(); // generate new lists based on manager data

				// The same collection instances are assigned again. Assigning an equal value would
				// not count as a change, so null is set first to force the grids to rebind.
				datagridRecycleAreas.ItemsSource = null;
				datagridRecycleData.ItemsSource = null;

				datagridRecycleAreas.ItemsSource = showedRecycleAreaList;
				datagridRecycleData.ItemsSource = showedRecycleDataList;

				if (showedRecycleAreaList != null)
				{
					nowAreaCnt = showedRecycleAreaList.Count;
				}
				if (showedRecycleDataList != null)
				{
					nowDataCnt = showedRecycleDataList.Count;
				}

				// select visible datagrid tab based on added item type
				if (nowAreaCnt > prevAreaCnt)
				{
					tabControl1.SelectedItem = tabItem1;
					datagridRecycleAreas.ScrollIntoView(showedRecycleAreaList[showedRecycleAreaList.Count - 1]);
				}
				else
				{
					if (nowDataCnt > prevDataCnt)
					{
						tabControl1.SelectedItem = tabItemData;
						datagridRecycleData.ScrollIntoView(showedRecycleDataList[showedRecycleDataList.Count - 1]);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "RecycleComplete", true);
			}
		}

		// -----------------------------------------------------------------------------
		// RecycleListChanged() - Manager recycleList was changed
		// -----------------------------------------------------------------------------
		void RecycleListChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
		}

		// -----------------------------------------------------------------------------
		// RecycleWindow_MouseLeftButtonDown() - Moves RecircleForm by mouse
		// -----------------------------------------------------------------------------
		private void RecycleWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}

		// -----------------------------------------------------------------------------
		// window close
		// -----------------------------------------------------------------------------
		private void buttonClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		// -----------------------------------------------------------------------------
		// buttonDrain_Click() - Empties the recycle bin for good after the user confirms it
		// -----------------------------------------------------------------------------
		private void buttonDrain_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (MessageBox.Show("Delete everything in the recycle bin for good? Deleted emails stay in Outlook, files go to the Windows recycle bin.",
					"VisioTask", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
				{
					return;
				}
				recycleManager.Drain();
				OnRecycleRestoreComplete(new List<object>());
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "buttonDrain_Click", true);
			}
		}

		// -----------------------------------------------------------------------------
		// Current_Deactivated() - Disabling MouseEnter handling while application is deactivated
		// -----------------------------------------------------------------------------
		private void Current_Deactivated(object sender, EventArgs e)
		{
			try
			{
				handleMouseEnter = false;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "Current_Deactivated", true);
			}
		}

		// -----------------------------------------------------------------------------
		// Current_Activated() - Enabling MouseEnter handling while application is activated
		// -----------------------------------------------------------------------------
		private void Current_Activated(object sender, EventArgs e)
		{
			try
			{
				handleMouseEnter = true;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "Current_Activated", true);
			}
		}

		// -----------------------------------------------------------------------------
		// RecycleWindow_Loaded() - Event handler to be called when RecycleForm is loaded
		// -----------------------------------------------------------------------------
		private void RecycleWindow_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Hooked here and unhooked in Closing. The -= with a new delegate still removes
				// the handler, because delegates compare equal by target and method.
				Application.Current.Activated += new EventHandler(Current_Activated);
				Application.Current.Deactivated += new EventHandler(Current_Deactivated);

				MainWindow.mainWnd.AddOpenedForm(this);
				Publisher.publisher.RaiseResortRecycleEvent += new EventHandler<NamedEventArgs>(OnResortRecycle);
				SetApplicationToolTipsEnabled();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "RecycleWindow_Loaded", true);
			}
		}

		// -----------------------------------------------------------------------------
		// RecycleWindow_Closing() - Event handler to be called when RecycleForm is closed
		// -----------------------------------------------------------------------------
		private void RecycleWindow_Closing(object sender, CancelEventArgs e)
		{
			try
			{
				Application.Current.Activated -= new EventHandler(Current_Activated);
				Application.Current.Deactivated -= new EventHandler(Current_Deactivated);

				MainWindow.mainWnd.RemoveOpenedForm(this);
				Publisher.publisher.RaiseResortRecycleEvent -= new EventHandler<NamedEventArgs>(OnResortRecycle);
				recycleManager.recycleList.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(RecycleListChanged);
				RecycleManager.instance.RecycleComplete -= new OnRecycleCompleteCallback(OnRecycleRestoreComplete);
				RecycleManager.instance.RestoreComplete -= new OnRecycleCompleteCallback(OnRecycleRestoreComplete);
				if (MainWindow.mainWnd != null)
				{
					MainWindow.mainWnd.Activate();
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "RecycleWindow_Closing", true);
			}
		}

		// -----------------------------------------------------------------------------
		// OnPreviewMouseLeftButtonDown() - Starts drag-drop operations on datagrid
		// -----------------------------------------------------------------------------
		public void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Stored in window coordinates (GetPosition(null)); OnMouseMove measures the drag
				// distance from this point.
				this.startPoint = e.GetPosition(null);

				// Row item drag
				DependencyObject dep = (DependencyObject)e.OriginalSource;
				// Walks up from the clicked element. It stops at the grid itself, so clicks on
				// headers or empty space are not treated as cells.
				while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGrid))
				{
					dep = VisualTreeHelper.GetParent(dep);
				}
				if (dep == null)
				{
					return;
				}
				if (dep is DataGridCell)
				{
					DataGridCell cell = dep as DataGridCell;
					if (cell != null)
					{
						if (cell.IsSelected == true)
						{
							// Swallowing the press on an already selected row keeps the grid from
							// collapsing a multi-selection, so the drag can carry every selected
							// row. OnPreviewMouseLeftButtonUp handles collapsing for plain clicks.
							e.Handled = true;
						}
					}
				}
				// Each new press re-arms dragging after a resize or scroll has blocked it.
				dragDropBreaked = false;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnPreviewMouseLeftButtonDown", true);
			}
		}

		// -----------------------------------------------------------------------------
		// OnMouseMove() - Proposes drag-n-drop starting by mouse move
		// -----------------------------------------------------------------------------
		public void OnMouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				if (dragDropBreaked)
				{
					return;
				}

				Point mousePos = e.GetPosition(null);
				Vector diff = this.startPoint - mousePos;
				DataGrid dgList = null;

				if (e.LeftButton == MouseButtonState.Pressed)
				{
					// The drag only starts once the pointer moves past the system drag thresholds
					// from startPoint.
					if
						(
							(System.Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance)
							||
							(System.Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
						)
					{
						lock (visualInterfaceLock)
						{
							if (sender is DataGrid)
							{
								dgList = (DataGrid)sender;
							}
							if (dgList == null)
							{
								return;
							}

							// Restore outcomes are reported through these callbacks to
							// RecycleManager.instance.
							RecycleDragDropData dragSourceItem = new RecycleDragDropData();
							dragSourceItem.saveRestoredCallback += RecycleManager.instance.OnSaveRestored;
							dragSourceItem.restoreCompleteCallback += RecycleManager.instance.OnRestoreComplete;

							int itemCount = 0;
							for (int i = 0; i < dgList.SelectedItems.Count; i++)
							{
								if (dgList.SelectedItems[i] is RecycleData)
								{
									RecycleData recycleData = (RecycleData)dgList.SelectedItems[i];
									// An area also takes along shown items whose parent is that
									// area and whose deleteSessionId matches. Items deleted from
									// the area in a different session stay behind.
									if (recycleData.objectType == ObjectType.area)
									{
										dragSourceItem.areaRecycleDataList.Add(recycleData);
										itemCount++;

										for (int k = 0; k < showedRecycleDataList.Count; k++)
										{
											if
												((showedRecycleDataList[k].objectParentId == recycleData.objectId)
												&&
												(showedRecycleDataList[k].deleteSessionId == recycleData.deleteSessionId))
											{
												if (showedRecycleDataList[k].objectType == ObjectType.subtask)
												{
													dragSourceItem.subtaskRecycleDataList.Add(showedRecycleDataList[k]);
													itemCount++;
												}
												if (showedRecycleDataList[k].objectType == ObjectType.mail)
												{
													dragSourceItem.mailRecycleDataList.Add(showedRecycleDataList[k]);
													itemCount++;
												}
												if (showedRecycleDataList[k].objectType == ObjectType.fileLink)
												{
													dragSourceItem.fileRecycleDataList.Add(showedRecycleDataList[k]);
													itemCount++;
												}
											}
										}
									}
									else
									{
										if (recycleData.objectType == ObjectType.subtask)
										{
											dragSourceItem.subtaskRecycleDataList.Add(recycleData);
											itemCount++;
										}
										else
										{
											if (recycleData.objectType == ObjectType.fileLink)
											{
												dragSourceItem.fileRecycleDataList.Add(recycleData);
												itemCount++;
											}
											else
											{
												if (recycleData.objectType == ObjectType.mail)
												{
													// A mail with a non-empty groupGuid brings every
													// shown mail of the same group. The IndexOf check
													// stops a group from being added twice when several
													// of its mails are selected.
													string groupGuid = "";

													if (recycleData.objectPointer!=null)
													{
														MailData md
															= (MailData)recycleData.objectPointer;

														groupGuid = md.groupGuid;
													}
													if (groupGuid!="")
													{
														for
															(
															int k = 0;
															k < showedRecycleDataList.Count; k++)
														{
															if (showedRecycleDataList[k].objectType == ObjectType.mail)
															{
																MailData md
																	= (MailData)showedRecycleDataList[k].objectPointer;

																if (md!=null)
																{
																	if (md.groupGuid == groupGuid)
																	{
																		if (dragSourceItem.mailRecycleDataList.IndexOf(showedRecycleDataList[k]) < 0)
																		{
																			dragSourceItem.mailRecycleDataList.Add(showedRecycleDataList[k]);
																			itemCount++;
																		}
																	}
																}
															}
														}
													}
													else
													{
														dragSourceItem.mailRecycleDataList.Add(recycleData);
														itemCount++;
													}

												}
											}
										}
									}
								}
							}

							if (dragDataList != null)
							{
								dragDataList.Clear();
							}
							else
							{
								dragDataList = new List<object>();
							}

							// A selection with no row of a known type gives zero items, and then
							// no drag starts.
							if (itemCount > 0)
							{
								DragDropObject dragSource = new DragDropObject();
								dragSource.source = this;
								dragSource.dragdropList.Add(dragSourceItem);
								// The data is offered as "recycleFormat". OnDragEnter accepts only
								// area, mail and file formats, so dropping back onto this window
								// shows no effect.
								DataObject dataObject = new DataObject("recycleFormat", dragSource);
								if (MainWindow.mainWnd != null)
								{
									// DoDragDrop blocks until the drop ends, so the opened forms
									// are shrunk before it. OnEndDrag restores them.
									MainWindow.mainWnd.DelayedOpenedFormsToIconState();
								}
								DragDrop.DoDragDrop(dgList, dataObject, DragDropEffects.Move);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnMouseMove", true);
			}
		}

		// -----------------------------------------------------------------------------
		// OnGiveFeedback() - Updates graphical drag-drop interface
		// -----------------------------------------------------------------------------
		public void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			try
			{
				// Kept because the QueryContinueDrag arguments do not carry the current effect.
				this.lastEffect = e.Effects;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnGiveFeedback", true);
			}
		}

		// -----------------------------------------------------------------------------
		// OnQueryContinueDrag() - Queries can drag-drop be continued which triggers also the drag-drop operation end
		// -----------------------------------------------------------------------------
		public void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			try
			{
				// Releasing the left button ends the drag, so the opened forms are put back to
				// normal here.
				if ((e.KeyStates & DragDropKeyStates.LeftMouseButton) == 0)
				{
					lock (visualInterfaceLock)
					{
						this.OnEndDrag(lastEffect);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnQueryContinueDrag", true);
			}
		}

		public void OnEndDragDataItem(List<object> _dragDataList)
		{
		}

		// -----------------------------------------------------------------------------
		// OnEndDrag() - Sets application to the state stored before drag-drop operation
		// -----------------------------------------------------------------------------
		public void OnEndDrag(DragDropEffects _lastEffect)
		{
			try
			{
				if (MainWindow.mainWnd != null)
				{
					MainWindow.mainWnd.DelayedOpenedFormsToNormalState();
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnEndDrag", true);
			}
		}

		// -----------------------------------------------------------------------------
		// OnPreviewMouseLeftButtonUp() - Called for left button release on datagrid
		// -----------------------------------------------------------------------------
		private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				DependencyObject dep = (DependencyObject)e.OriginalSource;
				DataGrid dgList = (DataGrid)sender;
				while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGrid))
				{
					dep = VisualTreeHelper.GetParent(dep);
				}
				if (dep == null)
				{
					return;
				}
				if (dep is DataGridCell)
				{
					DataGridCell cell = dep as DataGridCell;
					if (cell != null)
					{
						DataGridCellInfo dgc
							= new DataGridCellInfo(cell.DataContext, cell.Column);
						dgList.CurrentCell = dgc;
						// A release on the tracked row counts up. At two, the selection collapses
						// to that row and the count restarts at one. A release on any other row
						// only starts tracking that row.
						if (clearSelectionObject == cell.DataContext)
						{
							clearSelectionCounter++;
							if (clearSelectionCounter > 1)
							{
								dgList.SelectedItems.Clear();
								dgList.SelectedItem = cell.DataContext;
								clearSelectionCounter = 1;
							}
						}
						else
						{
							clearSelectionObject = cell.DataContext;
							clearSelectionCounter = 1;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnPreviewMouseLeftButtonUp", true);
			}
		}

		// -----------------------------------------------------------------------------
		// DataGridSelectionChanged() - EventHandler for datagrid selection events
		// -----------------------------------------------------------------------------
		private void DataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				DataGrid dgList = (DataGrid)sender;
				// Any selection change restarts tracking at the primary selected item, so the next
				// release on it collapses the selection.
				clearSelectionObject = dgList.SelectedItem;
				clearSelectionCounter = 1;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "DataGridSelectionChanged", true);
			}
		}

		// -----------------------------------------------------------------------------
		// RecycleWindow_SizeChanged() - Stops Drag-n-Drop when window is resizing
		// -----------------------------------------------------------------------------
		private void RecycleWindow_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			try
			{
				// Resizing with the grip moves the mouse with the button held. Without this flag,
				// OnMouseMove could start a drag; the next press in a grid clears it.
				dragDropBreaked = true;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "RecycleWindow_SizeChanged", true);
			}
		}

		// -----------------------------------------------------------------------------
		// DG_ScrollViewer_ScrollChanged() - Stops Drag-n-Drop when datagrid is scrolling
		// -----------------------------------------------------------------------------
		private void DG_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			try
			{
				// Dragging the scroll bar would otherwise be taken for a row drag.
				dragDropBreaked = true;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "DG_ScrollViewer_ScrollChanged", true);
			}
		}

		// -----------------------------------------------------------------------------
		// DataGridPreviewKeyDown() - EventHandler for datagrid PreviewKeyDown events
		// -----------------------------------------------------------------------------
		private void DataGridPreviewKeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.Key == Key.Delete)
				{
					// Rows leave the bin only by being dragged out.
					e.Handled = true; // Disableing DataGrid delete functionality
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "DataGridPreviewKeyDown", true);
			}
		}

		// -----------------------------------------------------------------------------
		// RecycleWindow_KeyUp() - EventHandler for window KeyUp events
		// -----------------------------------------------------------------------------
		private void RecycleWindow_KeyUp(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.Key == Key.Escape)
				{
					Close();
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "RecycleWindow_KeyUp", true);
			}
		}

		// --------------------------------------------------------
		// Resorting methods
		// --------------------------------------------------------
		private void ResortDataGrid(DataGrid dg)
		{
			try
			{
				if (dg.Items.SortDescriptions.Count == 0) // default sort by delete date
				{
					SortDescription sdc = new SortDescription("deleteDate", ListSortDirection.Ascending);
					dg.Items.SortDescriptions.Add(sdc);
				}
				else // for some reasons resorting doesn't automatically happen so we need to do it by ourselves
				{
					// The descriptions are copied before Clear, because clearing empties the
					// collection being read. Re-adding them makes the view sort again.
					List<SortDescription> sdclist = new List<SortDescription>();
					for (int i = 0; i < dg.Items.SortDescriptions.Count; i++)
					{
						SortDescription sdc = new SortDescription(dg.Items.SortDescriptions[i].PropertyName, dg.Items.SortDescriptions[i].Direction);
						sdclist.Add(sdc);
					}
					dg.Items.SortDescriptions.Clear();
					for (int i = 0; i < sdclist.Count; i++)
					{
						dg.Items.SortDescriptions.Add(sdclist[i]);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "ResortDataGrid", true);
			}
		}

		void Resort()
		{
			try
			{
				// DataGrid must be changed in the dispatcher thread
				if (Thread.CurrentThread == Dispatcher.Thread)
				{
					ResortDataGrid(datagridRecycleAreas);
					ResortDataGrid(datagridRecycleData);
				}
				else
				{
					Dispatcher.BeginInvoke(
						(SimpleDelegate)delegate
						{
							ResortDataGrid(datagridRecycleAreas);
							ResortDataGrid(datagridRecycleData);
						}
						, null);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "Resort", true);
			}
		}

		private void OnResortRecycle(object sender, NamedEventArgs e)
		{
			try
			{
				this.Resort();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnResortRecycle", true);
			}
		}

		// -----------------------------------------------------------------------------------
		// SetApplicationToolTipsEnabled() - Sets application tooltips on and off as user likes
		// -----------------------------------------------------------------------------------
		public void SetApplicationToolTipsEnabled()
		{
			try
			{
				bool toolTipEnabled = UserSettings.userSettings.applicationTooltipsEnabled;

				// Only the title tooltip is set; the drain and close buttons follow the same
				// setting through ToolTipBehavior.
				if (toolTipEnabled)
				{
					gridTitle.ToolTip = "Yep, here all the deleted Tasks or other items are kept until you delete them completely. You can restore a deleted Task or Project by drag-n-dropping it back to the working desk or dropping any of items to a Task. Your deleted e-mails in VisioTask are still kept in Outlook for safety. After draining, your Files are NOT physically deleted, but rather moved to the Windows trash can. You can restore them from there in case you need them.";
				}
				else{
					gridTitle.ToolTip = null;
					gridRecycleForm.ToolTip = null;
					datagridRecycleAreas.ToolTip = null;
					datagridRecycleData.ToolTip = null;
				}

				buttonDrain.SetValue(ToolTipBehavior.ToolTipEnabledProperty, toolTipEnabled);
				buttonClose.SetValue(ToolTipBehavior.ToolTipEnabledProperty, toolTipEnabled);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "SetApplicationToolTipsEnabled", true);
			}
		}

		// -----------------------------------------------------------------------------
		// OnDragEnter() - Setting drop effects on drag enter
		// -----------------------------------------------------------------------------
		public void OnDragEnter(object sender, DragEventArgs e)
		{
			try
			{
				if (!e.Data.GetDataPresent("areaFormat")
					&& !e.Data.GetDataPresent("mailFormat")
					&& !e.Data.GetDataPresent("fileFormat")
					)
				{
					e.Effects = DragDropEffects.None;
				}
				else
				{
					e.Effects = DragDropEffects.Move;
				}
				e.Handled = true;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnDragEnter", true);
			}
		}

		// -----------------------------------------------------------------------------
		// OnDropDataItem() - Passes the dropped data to the RecycleManager for processing
		// -----------------------------------------------------------------------------
		public void OnDropDataItem(object sender, DragEventArgs e)
		{
			try
			{
				if (recycleManager != null)
				{
					recycleManager.OnDropDataItem(sender, e); // the RecycleManager that initiated this RecycleForm also does the drop processing
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnDropDataItem", true);
			}
		}

		// -----------------------------------------------------------------------------------
		// GetMailDataFromListElement() - Returns MailData is the Border element contains mail
		// -----------------------------------------------------------------------------------
		private MailData GetMailDataFromListElement(object sender)
		{
			try
			{
				Border b = (Border)sender;
				RecycleData rdata = (RecycleData)b.DataContext;
				// Null for rows with no mailData. A DataContext that is not a RecycleData ends in
				// the catch and also returns null.
				if (rdata.mailData != null)
				{
					return rdata.mailData;
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "GetMailDataFromListElement", true);
			}
			return null;
		}

		// -----------------------------------------------------------------------------
		// ElementMouseEnter() - Mouse over event for DataGrid. Used to display mail tooltips if such exists
		// -----------------------------------------------------------------------------
		private void ElementMouseEnter(object sender, MouseEventArgs e)
		{
			try
			{
				// While the application is inactive, hovering shows no mail preview.
				if (!handleMouseEnter)
					return;
				Border b = (Border)sender;

				MailData md = GetMailDataFromListElement(sender);
				if (md == null)
				{
					return;
				}
				Point p = b.PointToScreen(new Point(0, 0));

				// must get the wider hilite rectangle form the actual grid. On first row the border is not extened enough and if items are longer the hilite is too small
				double actualWidth = this.dataGridColumnDate.ActualWidth + this.dataGridColumnName.ActualWidth + this.dataGridColumnType.ActualWidth;
				// The preview rectangle spans the whole Items grid width, starting at the row's
				// left screen edge.
				actualWidth = datagridRecycleData.ActualWidth;
				Rect r = new Rect(p.X, p.Y, actualWidth, b.ActualHeight);
				MailTooltipManager.instance.ShowTooltipForm(this, md, r, null);
				// Reactivating keeps key input, such as Escape in RecycleWindow_KeyUp, going to
				// this window after the preview opens.
				this.Activate();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "ElementMouseEnter", true);
			}
		}

		// -----------------------------------------------------------------------------
		// ElementMouseLeave() - Mouse leaves the DataGrid area
		// -----------------------------------------------------------------------------
		private void ElementMouseLeave(object sender, MouseEventArgs e)
		{
			try
			{
				try
				{
					MailData md = GetMailDataFromListElement(sender);
					if (md != null)
					{
						MailTooltipManager.instance.HideTooltipForm(md);
					}
				}
				catch (Exception ex)
				{
					ExceptionHandler.HandleException(ex, "OnMailElementMouseLeave", true);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "ElementMouseLeave", true);
			}
		}

		// -------------------------------------------------------
		// Public methods for external RecycleManager usage
		// -------------------------------------------------------

		// -----------------------------------------------------------------------------
		// FormToIconState() - Changes form appereance to icon state
		// -----------------------------------------------------------------------------
		public void FormToIconState()
		{
			try
			{
				// MinHeight is lowered first so the 34 px height is allowed. 34 is the title row
				// height, so only the title bar remains visible.
				MinHeight = 34;
				ResizeMode = ResizeMode.NoResize;
				// Read before shrinking so FormToNormalState can return to it.
				normalHeight = ActualHeight;
				Height = 34;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "FormToIconState", true);
			}
		}

		// -----------------------------------------------------------------------------
		// FormToNormalState() - Changes form appereance back to normal state
		// -----------------------------------------------------------------------------
		public void FormToNormalState()
		{
			try
			{
				ResizeMode = ResizeMode.CanResizeWithGrip;
				// If FormToIconState never ran, the height is left as it is.
				if (normalHeight != 0)
				{
					Height = normalHeight;
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "FormToNormalState", true);
			}
		}
	}
}
