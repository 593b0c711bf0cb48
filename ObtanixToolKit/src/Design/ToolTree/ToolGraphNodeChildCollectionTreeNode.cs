/*
 * Base for folder-like tree nodes that group a graph node's children under a fixed name. The
 * folder has no graph node of its own, so delete, move and designer selection calls go to Parent,
 * which must implement IDesignerSelection. Creating is offered only while the folder itself is
 * selected, and deleting and moving only while it is not. Selecting the folder makes the parent
 * navigate the designer with an empty stack; deselecting it makes the parent clear the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Design.ToolTree
{
    public abstract class ToolGraphNodeChildCollectionTreeNode : ToolTreeNode, IDesignerSelection
    {
        private readonly Node _parentGraphNode;
        private readonly Type _childNodeType;

        public ToolGraphNodeChildCollectionTreeNode(Node parentGraphNode, ToolTreeNode parent, string nodeName,
                                                    Type childNodeType) :
            base(() => nodeName, null, parent)
        {
            _parentGraphNode = parentGraphNode;
            _childNodeType = childNodeType;
        }

        public Type ChildNodeType => _childNodeType;

        public override System.Windows.Media.ImageSource ImageSource
        {
            get
            {
                // Shows an open or closed folder depending on IsExpanded, building a new bitmap on
                // each read.
                return IsExpanded ? new System.Windows.Media.Imaging.BitmapImage(new Uri("/ToolKit;component/Images/OpenFolder.png", UriKind.Relative)) :
                    new System.Windows.Media.Imaging.BitmapImage(new Uri("/ToolKit;component/Images/ClosedFolder.png", UriKind.Relative));
            }
        }

        #region Delete

        public override bool IsDeleteSupported
        {
            get
            {
                // The folder itself can never be deleted.
                if (IsSelected)
                {
                    return false;
                }
                // Only selected children that are ToolGraphTreeNode count. The parent graph node
                // decides whether they can be removed, including when there are none, in which
                // case it gets an empty array.
                List<ToolTreeNode> selectedChildren = ChildNodes.Where(node => node.IsSelected && node is ToolGraphTreeNode).ToList();
                return _parentGraphNode.CanRemoveChildren(selectedChildren.ConvertAll(treeNode => ((ToolGraphTreeNode)treeNode).GraphNode).ToArray());
            }
        }

        public override void Delete(ToolTreeNode node)
        {
            // Parent does the actual delete, so Parent must not be null.
            Parent.Delete(node);
        }

        #endregion Delete

        #region Create

        /// <summary>
        /// Offered only while the folder is selected, and then only if the parent supports it.
        /// </summary>
        public override bool IsCreateNewSupported => IsSelected ? Parent.IsCreateNewSupported : false;

        #endregion Create

        #region Move Children

        /// <summary>
        /// Moving follows the parent's answer only while the folder is not selected; when it is
        /// selected, moving is refused.
        /// </summary>
        public override bool IsMoveUpSupported => IsSelected ? false : Parent.IsMoveUpSupported;

        public override void MoveUp(ToolTreeNode node)
        {
            Parent.MoveUp(node);
        }

        public override bool IsMoveDownSupported => IsSelected ? false : Parent.IsMoveDownSupported;

        public override void MoveDown(ToolTreeNode node)
        {
            Parent.MoveDown(node);
        }

        #endregion Move Children

        #region Selection Service

        public override void UserSelectionInDesignerChanged()
        {
            base.UserSelectionInDesignerChanged();
            // The folder deselects itself whenever the designer's selection changes, so a folder
            // selection does not persist.
            IsSelected = false;
        }

        protected override void OnSelectionChanged()
        {
            if (IsSelected)
            {
                // A new empty stack is passed, so navigation starts at the parent rather than at a
                // child.
                NavigateTo(new Stack<Node>());
            }
            else
            {
                ClearSelection(new Stack<Node>());
            }
        }

        /// <summary>
        /// These four methods cast Parent to IDesignerSelection, so a parent without it throws
        /// InvalidCastException.
        /// </summary>
        public void NavigateTo(Stack<Node> navigationStack)
        {
            ((IDesignerSelection)Parent).NavigateTo(navigationStack);
        }

        public void ClearSelection(Stack<Node> navigationStack)
        {
            ((IDesignerSelection)Parent).ClearSelection(navigationStack);
        }

        public bool SynchronizeSelection(Stack<Node> selectionStack)
        {
            return ((IDesignerSelection)Parent).SynchronizeSelection(selectionStack);
        }

        public bool Deselect(Stack<Node> selectionStack)
        {
            return ((IDesignerSelection)Parent).Deselect(selectionStack);
        }

        public bool RemoveGraphNodeChild(Node childNode)
        {
            // Finds the first child tree node that wraps the given graph node. It removes that
            // node from ChildNodes and disposes it, which for the node types shown here detaches
            // their event handlers, then returns whether a node was found.
            var childToRemove = ChildNodes.FirstOrDefault(childTreeNode => childTreeNode is ToolGraphTreeNode && ((ToolGraphTreeNode)childTreeNode).GraphNode == childNode);
            if (childToRemove != null)
            {
                ChildNodes.Remove(childToRemove);
                childToRemove.Dispose();
            }
            return childToRemove != null;
        }

        #endregion Selection Service
    }
}
