/*
 * Menu strip that, while ClickThrough is set, turns a mouse-activation reply that would swallow
 * the click into a plain activation, so the first click also reaches the menu.
 */
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
	public class MenuStripEx : MenuStrip
	{
		private bool _clickThrough = true;

		public bool ClickThrough
		{
			get { return _clickThrough; }
			set { _clickThrough = value; }
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			const int WM_MOUSEACTIVATE = 0x21;
			const int MA_ACTIVATE = 1;
			const int MA_ACTIVATEANDEAT = 2;
			if (_clickThrough)
			{
				// Runs after base processing so the default reply can be inspected and replaced.
				if (m.Msg == WM_MOUSEACTIVATE && m.Result == (System.IntPtr)MA_ACTIVATEANDEAT)
				{
					m.Result = (System.IntPtr)MA_ACTIVATE;
				}
			}
		}
	}
}
