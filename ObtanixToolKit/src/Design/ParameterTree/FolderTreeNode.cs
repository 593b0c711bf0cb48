/*
 * Folder branch node whose icon follows IsExpanded. TreeNode signals ImageSource on every expand
 * or collapse, so the bound icon switches between the open and closed images.
 */
namespace Obtanix.ToolKit.Design.ParameterTree
{
    public class FolderTreeNode : TreeNode
    {
        public FolderTreeNode(string name, TreeNode parent): base(name, parent)
        {
        }

        public override string ImageSource
        {
            get
            {
                return IsExpanded ? "/ToolKit;component/Images/OpenFolder.png" : "/ToolKit;component/Images/ClosedFolder.png";
            }
        }
    }
}
