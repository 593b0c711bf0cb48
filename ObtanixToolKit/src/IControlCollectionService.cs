/*
 * Brings a Windows Forms control to the front or sends it to the back.
 */
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
	public interface IControlCollectionService
	{
		void BringToFront(Control selection);
		void SendToBack(Control selection);
	}
}
