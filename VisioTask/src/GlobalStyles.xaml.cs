using DataProviders.Enums;
using DataViewModels;
using Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using VisioTask.Controls;
using RentaTix;
using GridLength = System.Windows.GridLength;

namespace VisioTask
{
	public class AreaVisual
	{
		public AreaConcept9Control areaContainer;
		private AreaCtrl ParentCtrl;
		private double Width;
		private double Height;
		private ColorConst Color;
		private bool Collapsed;
		public AreaCtrl areaCtrl
		{
			get =>
				ParentCtrl;
			set =>
				ParentCtrl = value;
		}
		public Thickness margin
		{
			get =>
				Margin;
			set =>
				Margin = value;
		}
		private Thickness Margin = new Thickness(0.0);
		public double width
		{
			get =>
				Width;
			set =>
				Width = value;
		}
		public double height
		{
			get =>
				Height;
			set =>
				Height = value;
		}
		public ColorConst color
		{
			get =>
				Color;
			set =>
				Color = value;
		}
		public bool collapsed
		{
			get =>
				Collapsed;
			set =>
				Collapsed = value;
		}
		private Point startPoint =
			new Point(-100.0, -100.0);
		public Panel ControlContainer;
		private DragDropEffects lastEffect;

		public void OnRequestDeleteArea(AreaVisual areaVisual)
		{
			DeleteArea();
		}
		public void DeleteArea()
		{
			try
			{
				// The confirmation is asked only when the user setting is enabled. Answering No
				// keeps the card.
				if (UserSettings.userSettings.deleteAreaRequestEnabled)
				{
					string message = String.Format("Do you really want to delete the Task or Project \"{0}\"?", areaCtrl.areaInfo.task);
					if (System.Windows.MessageBox.Show(message, "", MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
					{
						Publisher.publisher.DeleteAreaEvent(areaCtrl);
					}
				}
				else
				{
					Publisher.publisher.DeleteAreaEvent(areaCtrl);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnRequestDeleteArea", true);
			}
		}
		public AreaVisual(AreaCtrl areaControl, Panel parentControl)
		{
			try
			{
				ControlContainer = parentControl;
				this.areaCtrl = areaControl;
				Random random = new Random();
				AreaConcept9Control areaConcept9Control = 
				new AreaConcept9Control(this);
				// The GUID suffix keeps the name unique in the container's name scope, which
				// RegisterName requires.
				areaConcept9Control.Name = "AreaGrid" + GuidGenerator.NewGuid();
				areaContainer = areaConcept9Control;
				// The card stays collapsed until it is made visible elsewhere.
				areaConcept9Control.Visibility = System.Windows.Visibility.Collapsed;
				// Must run after areaContainer is assigned, because it writes the caption into
				// that control.
				SynchronizeDataAndControl();
				areaConcept9Control.Tag = this;
				areaConcept9Control.MouseDoubleClick += new MouseButtonEventHandler(MainWindow.mainWnd.areasManager.OnEditAreaEvent);
				areaConcept9Control.Margin = new Thickness(0, 6, 0, 5);
				areaConcept9Control.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(OnPreviewMouseLeftButtonDown);
				areaConcept9Control.MouseMove += new MouseEventHandler(OnMouseMove);
				areaConcept9Control.MouseLeave += new MouseEventHandler(OnMouseLeave);
				areaConcept9Control.QueryContinueDrag += new QueryContinueDragEventHandler(OnQueryContinueDrag);
				areaConcept9Control.GiveFeedback += new GiveFeedbackEventHandler(OnGiveFeedback);
				areaConcept9Control.DragEnter += new System.Windows.DragEventHandler(OnDragEnter);
				areaConcept9Control.DragOver += new System.Windows.DragEventHandler(OnDragEnter);
				areaConcept9Control.Drop += new System.Windows.DragEventHandler(OnDropDataItem);
				areaConcept9Control.mailItemsSource = this.areaCtrl.areaInfo.mailDataList;
				areaConcept9Control.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
				areaConcept9Control.RequestDeleteArea += OnRequestDeleteArea;
				parentControl.Children.Add(areaConcept9Control);
				parentControl.RegisterName(areaConcept9Control.Name, areaConcept9Control);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "AreaVisual", true);
			}
		}

		public void DisposeControl()
		{
			try
			{
				// The name is unregistered together with removal, so that a later card can
				// register the same name without a conflict.
				ControlContainer.UnregisterName(areaContainer.Name);
				ControlContainer.Children.Remove(areaContainer);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "DisposeControl", true);
			}
		}
		/// <summary>
		/// Returns null if the animation cannot be built, so callers must check for null.
		/// </summary>
		public Storyboard GetAnimationForPositionChange(Position pos)
		{
			try
			{
				AreaConcept9Control area = areaContainer;
				return area.GetAnimationForPositionChange(pos);
			} catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "GetAnimationForPositionChange", true);
			}
			return null;
		}
		public Storyboard GetFocusAreaAnimation()
		{                                                            
			try
			{
				AreaConcept9Control area = areaContainer;
				return area.GetFocusAreaAnimation();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "GetFocusAreaAnimation", true);
			}
			return null;
		}
		/// <summary>
		/// Returns a zero Thickness on failure, which would move the card to the container's
		/// origin.
		/// </summary>
		public Thickness GetAfterAnimationPosition(Position pos)
		{
			try
			{
				AreaConcept9Control area = areaContainer;
				return area.GetAfterAnimationPosition(pos);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "GetAfterAnimationPosition", true);
			}
			return new Thickness(0.0);
		}
		public void SynchronizeDataAndControl()
		{
			try
			{
				// "d" is the short date pattern of the current culture.
				string shortDateString = areaCtrl.areaInfo.when.ToString("d");
				areaContainer.SetCaption(
					areaCtrl.areaInfo.task,
					shortDateString,
					(int)areaCtrl.areaInfo.status,
					areaCtrl.areaInfo.priority,
					areaCtrl.areaInfo.unreadMessageCount,
					areaCtrl.areaInfo.newMessageCount
				);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "SynchronizeDataAndControl", true);
			}
		}
		/// <summary>
		/// Bakes the end position of the animation into Margin and replaces every
		/// TranslateTransform with a zero one, so the offset is not applied twice.
		/// </summary>
		public void SynchronizeRenderAndControl(Position pos)
		{
			try
			{
				int posIndex;
				Thickness afterAnimationPosition = GetAfterAnimationPosition(pos);
				areaContainer.Margin = afterAnimationPosition;
				if (areaContainer.RenderTransform is TransformGroup)
				{
					TransformGroup transformGroup = (TransformGroup)areaContainer.RenderTransform;
					for (posIndex = 0; posIndex < transformGroup.Children.Count; posIndex = posIndex + 1)
					{
						if (transformGroup.Children[posIndex] is TranslateTransform)
						{
							transformGroup.Children[posIndex] = new TranslateTransform(0.0, 0.0);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "SynchronizeRenderAndControl", true);
			}
		}

		/// <summary>
		/// startPoint (-1, -1) means "no drag start". A press on an Image never records a start
		/// point.
		/// </summary>
		public void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (!(e.OriginalSource is System.Windows.Controls.Image))
				{
					startPoint = e.GetPosition(null);
				}
				else
				{
					startPoint = new Point(-1.0, -1.0);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnPreviewMouseLeftButtonDown", true);
			}
		}

		private void OnMouseLeave(object sender, MouseEventArgs e)
		{
			try
			{
				if (startPoint.X >= 0.0)
				{
					startPoint = new Point(-1.0, -1.0);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnMouseLeave", true);
			}
		}
		/// <summary>
		/// Starts dragging the card, as "areaFormat", once the pressed pointer has moved past the
		/// system drag thresholds. Only the recycle bin takes it. The unsorted box is never
		/// dragged, as it can't be deleted.
		/// </summary>
		public void OnMouseMove(object sender, MouseEventArgs e)
		{
			try
			{
				if (e.LeftButton != MouseButtonState.Pressed || startPoint.X < 0.0 || areaCtrl.areaInfo.priority == PriorityConst.NotSorted)
				{
					return;
				}
				Vector diff = startPoint - e.GetPosition(null);
				if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
				{
					startPoint = new Point(-1.0, -1.0);
					DataObject dataObject = new DataObject("areaFormat", areaCtrl);
					DragDrop.DoDragDrop(areaContainer, dataObject, DragDropEffects.Move);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnMouseMove", true);
			}
		}

		/// <summary>
		/// Remembers the effect the current drop target reports, so that OnQueryContinueDrag can
		/// use it once the button is released.
		/// </summary>
		public void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			try
			{
				lastEffect = e.Effects;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnGiveFeedback", true);
			}
		}
		public void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			try
			{
				// The left button has been released, so the drag has ended and lastEffect holds
				// the target's final answer.
				if ((e.KeyStates & DragDropKeyStates.LeftMouseButton) == DragDropKeyStates.None)
				{
					OnEndDrag(lastEffect);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnQueryContinueDrag", true);
			}
		}
		public void OnEndDrag(DragDropEffects _lastEffect)
		{
			try
			{
				// Any accepted effect (Copy or Move) hands this card to OnEndDragAreaToRecycle.
				// None leaves the card unchanged.
				if (_lastEffect != DragDropEffects.None)
				{
					MainWindow.mainWnd.areasManager.OnEndDragAreaToRecycle(areaCtrl);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnEndDrag", true);
			}
		}
		public void OnDragEnter(object sender, System.Windows.DragEventArgs e)
		{
			DragDropEffects dragDropEffect = DragDropEffects.None;
			try
			{
				// A card with Recycle priority accepts no drop of any kind.
				if (areaCtrl.areaInfo.priority == PriorityConst.Recycle)
				{
					e.Effects = DragDropEffects.None;
				}
				else if (e.Data.GetDataPresent("fileFormat") || e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
				{
					// Dropped files are copied while Ctrl is held and moved otherwise.
					DragDropKeyStates keyStates = e.KeyStates & DragDropKeyStates.ControlKey;
					if (keyStates == DragDropKeyStates.ControlKey)
					{
						dragDropEffect = DragDropEffects.Copy;
					}
					else
					{
						dragDropEffect = DragDropEffects.Move;
					}
				}
				else if (!e.Data.GetDataPresent("mailFormat"))
				{
					if (!e.Data.GetDataPresent("recycleFormat"))
					{
						e.Effects = DragDropEffects.None;
					}
					else
					{
						DragDropObject data = (DragDropObject)e.Data.GetData("recycleFormat");
						// Recycle data is accepted only when the first entry is a
						// RecycleDragDropData whose areaRecycleDataList is empty.
						if (data.dragdropList.Count > 0 && data.dragdropList[0] is RecycleDragDropData)
						{
							RecycleDragDropData dragDropData = (RecycleDragDropData)data.dragdropList[0];
							if (dragDropData.areaRecycleDataList.Count == 0)
							{
								dragDropEffect = DragDropEffects.Move;
							}
						}
					}
				}
				else
				{
					DragDropObject dragDropData = (DragDropObject)e.Data.GetData("mailFormat");
					if (dragDropData == null)
					{
						e.Effects = DragDropEffects.None;
					}
					else if (dragDropData.source is MailGroupsListControl)
					{
						// Mails dragged from this card's own list are refused. From another card's
						// list, Move is offered only if at least one MailData belongs to a
						// different areaGuid.
						if (((MailGroupsListControl)dragDropData.source).AreaCtrl.areaInfo.areaGuid !=
							ParentCtrl.areaInfo.areaGuid)
						{
							bool hasForeignMail = false;
							for (int dragDropIndex = 0; dragDropIndex < dragDropData.dragdropList.Count; dragDropIndex++)
							{
								if (dragDropData.dragdropList[dragDropIndex] is MailData &&
									(dragDropData.dragdropList[dragDropIndex] as MailData).areaGuid != 
									areaCtrl.areaInfo.areaGuid)
								{
									hasForeignMail = true;
								}
							}
							if (hasForeignMail)
							{
								dragDropEffect = DragDropEffects.Move;
							}
							else
							{
								dragDropEffect = DragDropEffects.None;
							}
						}
					}
					else
					{
						// Mail data from any other source is accepted as a move.
						dragDropEffect = DragDropEffects.Move;
					}
				}
				e.Effects = dragDropEffect;
				e.Handled = true;
			}
			catch (Exception ex)
			{
				e.Effects = DragDropEffects.None;
				ExceptionHandler.HandleException(ex, "AreaVisual.OnDragEnter", true);
			}
		}
		public void OnDropDataItem(object sender, System.Windows.DragEventArgs e)
		{
			try
			{
				areaCtrl.OnDropDataItem(sender, e);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnDropDataItem", true);
			}
		}
	}
}
