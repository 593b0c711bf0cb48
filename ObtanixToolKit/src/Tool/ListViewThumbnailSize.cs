/*
 * Three thumbnail sizes for a list view.
 */
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
	public enum ListViewThumbnailSize
	{
		Small,
		Medium,
		Large
	}
}
