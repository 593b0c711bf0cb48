/*
 * Folder node under a round gauge panel that holds its reference line nodes. It adds new lines and
 * records removals as undo operations through Parent, and it reorders its child nodes to match the
 * panel's ReferenceLines. It subscribes to ChildrenOrderChanged in the constructor and
 * unsubscribes in Dispose, so Dispose must run to detach the handler from the panel.
 */
using System;
using System.Linq;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.ReferenceLine;
using Obtanix.ToolKit.Tool.UndoRedo;

namespace Obtanix.ToolKit.Design.ToolTree
{
    public abstract class RoundGaugeChildCollectionTreeNode : ToolGraphNodeChildCollectionTreeNode
    {
        private readonly RoundGaugePanelDescriptor _roundGaugePanelDescriptor;

        public RoundGaugeChildCollectionTreeNode(RoundGaugePanelDescriptor roundGaugePanelDescriptor,
                                                 ToolTreeNode parent, string nodeName, Type childNodeType) :
            base(roundGaugePanelDescriptor, parent, nodeName, childNodeType)
        {
            _roundGaugePanelDescriptor = roundGaugePanelDescriptor;
            _roundGaugePanelDescriptor.ChildrenOrderChanged += RoundGaugePanelDescriptorChildrenOrderChanged;
        }

        public override void Dispose()
        {
            base.Dispose();
            _roundGaugePanelDescriptor.ChildrenOrderChanged -= RoundGaugePanelDescriptorChildrenOrderChanged;
        }

        #region Create

        public override void CreateNewSubItem()
        {
            // The new line takes the panel's DeviceName.
            var newReferenceLine = new Tool.ReferenceLine.ReferenceLine
                {
                    DeviceName = _roundGaugePanelDescriptor.DeviceName
                };
            // The undo record is made before AddChild, with index 0. When Parent is null, no
            // record is made but the line is still added.
            Parent?.AddChangeOperation(new AddOperation("Add reference line", _roundGaugePanelDescriptor, newReferenceLine, 0));
            _roundGaugePanelDescriptor.AddChild(newReferenceLine);
        }

        #endregion Create

        #region Delete

        public override void Delete(ToolTreeNode node)
        {
            var graphTreeNode = node as ToolGraphTreeNode;
            if (graphTreeNode != null)
            {
                // The index is read before base.Delete removes the node, so undo can restore the
                // line at its old position; this call must stay ahead of base.Delete.
                Parent?.AddChangeOperation(new RemoveOperation("Remove reference line", _roundGaugePanelDescriptor, graphTreeNode.GraphNode, _roundGaugePanelDescriptor.IndexOf(graphTreeNode.GraphNode)));
            }
            base.Delete(node);
        }

        #endregion Delete

        #region Events

        private void RoundGaugePanelDescriptorChildrenOrderChanged()
        {
            int index = 0;
            foreach (Tool.ReferenceLine.ReferenceLine graphNode in _roundGaugePanelDescriptor.ReferenceLines)
            {
                // Each line needs a linear search of the child nodes, and every child is cast to
                // ToolGraphTreeNode.
                ToolGraphTreeNode childTreeNode = (ToolGraphTreeNode)ChildNodes.FirstOrDefault(treeNode => ((ToolGraphTreeNode)treeNode).GraphNode == graphNode);
                if (childTreeNode != null)
                {
                    // Lines without a tree node are skipped and do not advance index. Example:
                    // lines are [B, A] and children are [A, B]. B is found at 1 and moved to 0,
                    // giving [B, A]; then A is found at 1 and moved to 1.
                    ChildNodes.Move(ChildNodes.IndexOf(childTreeNode), index);
                    index++;
                }
            }
        }

        #endregion Events
    }
}
