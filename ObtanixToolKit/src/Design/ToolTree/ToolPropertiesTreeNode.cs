/*
 * Abstract tree node with the fixed label "Tool Properties" and a properties image. It allows
 * deletion but not creation or moving up or down.
 */
namespace Obtanix.ToolKit.Design.ToolTree
{
	public abstract class ToolPropertiesTreeNode : ToolTreeNode
	{
		public ToolPropertiesTreeNode():
         base(() => "Tool Properties", "/ToolKit;component/Images/Properties.png", null)
		{
		}

		public override bool IsCreateNewSupported { get { return false; } }

		public override bool IsDeleteSupported { get { return true; } }

		public override bool IsMoveUpSupported { get { return false; } }

		public override bool IsMoveDownSupported { get { return false; } }
	}
}
