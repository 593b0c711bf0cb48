/*
 * A LinkLabel that shows a hand cursor and uses the active link color while the mouse is pressed
 * and the visited color after release. If hover underlining is configured, it switches to
 * permanent underlining while the mouse is inside and back to hover underlining when it leaves.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
	public class ImageLinkLabel : LinkLabel
	{
		/// <summary>
		/// Set only when OnMouseEnter changed HoverUnderline to AlwaysUnderline, so OnMouseLeave
		/// restores the behavior only in that case and leaves other settings alone.
		/// </summary>
		bool _isLinkHovered;

		public ImageLinkLabel()
		{
			this.Cursor = Cursors.Hand;
		}

		[Browsable(false)]
		public override Cursor Cursor
		{
			get
			{
				return base.Cursor;
			}
			set
			{
				base.Cursor = value;
			}
		}

		protected override void OnMouseHover(EventArgs e)
		{
			base.OnMouseHover(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			this.LinkColor = this.ActiveLinkColor;
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			this.LinkColor = this.VisitedLinkColor;
			base.OnMouseUp(e);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			if (this.LinkBehavior == LinkBehavior.HoverUnderline)
			{
				this.LinkBehavior = LinkBehavior.AlwaysUnderline;
				_isLinkHovered = true;
			}
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			if (_isLinkHovered)
			{
				this.LinkBehavior = LinkBehavior.HoverUnderline;
				_isLinkHovered = false;
			}

			base.OnMouseLeave(e);
		}
	}
}
