using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Data.SQLite;
using VtExtensions;
using VtWpfLibrary;

namespace VisioTask
{
	/// <summary>
	/// Static drag and drop entry points for the recycle target. Drops are ignored until
	/// recycleManager is assigned.
	/// </summary>
	public class RecycleVisual
	{
		public static RecycleManager recycleManager;

		#region drag and drop methods

		public static void OnDragEnter(object sender, DragEventArgs e)
		{
			try
			{
				// A move is offered only when the data carries an area, mail or file format.
				if ((!e.Data.GetDataPresent("areaFormat")) && (!e.Data.GetDataPresent("mailFormat")) && (!e.Data.GetDataPresent("fileFormat")))
					e.Effects = DragDropEffects.None;
				else
					e.Effects = DragDropEffects.Move;
				
				e.Handled = true;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnDragEnter", true);
			}
		}

		public static void OnDropDataItem(object sender, DragEventArgs e)
		{
			try
			{
				if (recycleManager != null)
				{
					recycleManager.OnDropDataItem(sender, e);
				}

			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, "OnDropDataItem", true);
			}

		}

		#endregion
	}
	
}
