/*
 * Supplies a Windows Forms IWin32Window to serve as a parent window.
 */
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
	public interface IWin32WindowService
	{
		IWin32Window GetParentWindow();
	}
}
