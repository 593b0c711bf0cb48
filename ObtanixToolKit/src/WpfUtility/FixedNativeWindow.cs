using System.Windows.Forms;

namespace Obtanix.ToolKit.WpfUtility
{
	/// <summary>
	/// Listens to the window that parents a FixedWindowsFormsHost and lets it go when that window is destroyed.
	/// </summary>
	internal class FixedNativeWindow : NativeWindow
	{
		private const int WM_NCDESTROY = 0x0082;
		private readonly FixedWindowsFormsHost _host;

		public FixedNativeWindow(FixedWindowsFormsHost host)
		{
			_host = host;
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			if (m.Msg == WM_NCDESTROY)
				ReleaseHandle();
		}
	}
}
