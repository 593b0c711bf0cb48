/*
 * Branch factory for DelimitedNameTree that creates plain, non-checkable FolderTreeNode instances
 * with the given name and parent.
 */
namespace Obtanix.ToolKit.Design.ParameterTree
{
    internal class FolderTreeNodeFactory : DelimitedNameTree.IParameterTreeNodeFactory
    {
        public TreeNode Build(string name, TreeNode parent)
        {
            return new FolderTreeNode(name, parent);
        }
    }
}
