using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DataProviders;

namespace VisioTask
{
	/// <summary>
	/// Holds one drag-drop operation. The lists are created empty so callers can add to them
	/// without null checks.
	/// </summary>
	public class DragDropObject
	{
        public object source { get; set; }
        public object destination { get; set; }
        public List<object> dragdropList;
        public List<object> dropAcceptedList;
        public List<object> cancelList;

        public DragDropObject()
        {
            dragdropList = new List<object>();
            dropAcceptedList = new List<object>();
            cancelList = new List<object>();
        }
	}
}
