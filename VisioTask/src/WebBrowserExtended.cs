using System;
using System.Windows.Forms;
using System.Security.Permissions;

namespace VisioTask
{
	/// <summary>
	/// These overrides only forward to the base control and add no behaviour of their own.
	/// </summary>
	public class WebBrowserExtended : WebBrowser
	{
		protected override void OnMouseHover(EventArgs e)
		{
			base.OnMouseHover(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
		}

		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);
		}
	}
}
