/*
 * Root tree node for a round gauge panel, labelled by the descriptor's Identifier and shown with a
 * gauge icon. Move up and move down follow the parent when the gauge node is selected. Otherwise
 * the descriptor must allow the move for each selected item inside the child collection nodes.
 * Create-new is offered whenever the node is not selected, and otherwise only when the parent
 * offers it.
 */
namespace Obtanix.ToolKit.Design.ToolTree
{
    using System.Collections.Generic;
    using System.Linq;
    using Obtanix.ToolKit.Tool;

    public class RoundGaugeTreeNode : ToolGraphTreeNode
    {
        #region Fields

        private readonly RoundGaugePanelDescriptor _roundGaugePanelDescriptor;

        #endregion

        #region Constructors

        public RoundGaugeTreeNode(ToolTreeFactory toolTreeFactory, RoundGaugePanelDescriptor roundGaugePanelDescriptor, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, GetVisualAttributes(roundGaugePanelDescriptor), roundGaugePanelDescriptor, parent, selectionService, userInteraction)
        {
            _roundGaugePanelDescriptor = roundGaugePanelDescriptor;
        }

        #endregion

        #region Properties

        public override bool IsMoveDownSupported
        {
            get
            {
                if (IsSelected)
                {
                    return Parent.IsMoveDownSupported;
                }

                // True when no selected grandchild is refused by CanMoveChildDown; an empty
                // selection gives true.
                return SelectedChildCollectionTreeNodes.FirstOrDefault(node => !GraphNode.CanMoveChildDown(node.GraphNode)) == null;
            }
        }

        public override bool IsMoveUpSupported
        {
            get
            {
                if (IsSelected)
                {
                    return Parent.IsMoveUpSupported;
                }

                // The upward counterpart of the check above.
                return SelectedChildCollectionTreeNodes.FirstOrDefault(node => !GraphNode.CanMoveChildUp(node.GraphNode)) == null;
            }
        }

        public override bool IsCreateNewSupported
        {
            get
            {
                // Truth table: an unselected node gives true without asking the parent, and a
                // selected node gives the parent's answer.
                return !IsSelected || Parent.IsCreateNewSupported;
            }
        }

        private List<ToolGraphTreeNode> SelectedChildCollectionTreeNodes
        {
            get
            {
                List<ToolGraphTreeNode> selectedNodes = new List<ToolGraphTreeNode>();

                foreach (ToolTreeNode child in ChildNodes)
                {
                    // Every selected grandchild must be a ToolGraphTreeNode, or Cast throws
                    // InvalidCastException when the list is built.
                    selectedNodes.AddRange(child.ChildNodes.Where(node => node.IsSelected).Cast<ToolGraphTreeNode>());
                }

                return selectedNodes;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A reorder of the gauge's graph children causes no action at this level.
        /// </summary>
        protected override void GraphNodeChildrenOrderChanged()
        {
        }

        private static VisualAttributes GetVisualAttributes(RoundGaugePanelDescriptor roundGaugePanelDescriptor)
        {
            // The Identifier is formatted with ToString each time the label is read.
            return new VisualAttributes(() => roundGaugePanelDescriptor.Identifier.ToString(), "/ToolKit;component/Images/Gauge.png");
        }

        #endregion
    }
}
