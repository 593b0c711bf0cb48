/*
 * Root tree node for an event status control, labelled by the display name of its parameter and
 * shown with a bell icon. When the node itself is selected, move up and move down defer to the
 * parent. Otherwise a move is allowed only if the descriptor accepts it for every selected item
 * found inside the child collection nodes. Create-new is not overridden here.
 */
namespace Obtanix.ToolKit.Design.ToolTree
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Obtanix.ToolKit.Tool.EventStatusControl;

    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Design time code")]
    public class EventStatusTreeNode : ToolGraphTreeNode
    {
        #region Fields

        private readonly EventStatusControlDescriptor _eventStatusDescriptor;

        #endregion

        #region Constructors

        public EventStatusTreeNode(ToolTreeFactory toolTreeFactory, EventStatusControlDescriptor eventStatusDescriptor, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, GetVisualAttributes(eventStatusDescriptor), eventStatusDescriptor, parent, selectionService, userInteraction)
        {
            _eventStatusDescriptor = eventStatusDescriptor;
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

                // FirstOrDefault finds the first selected item that the graph node refuses to move
                // down; finding none gives true, which includes the case of no selection at all.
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

                // The same check as above for upward moves, using CanMoveChildUp.
                return SelectedChildCollectionTreeNodes.FirstOrDefault(node => !GraphNode.CanMoveChildUp(node.GraphNode)) == null;
            }
        }

        /// <summary>
        /// Items two levels down: for each child collection node, its selected children cast to
        /// ToolGraphTreeNode, built anew on every get.
        /// </summary>
        private List<ToolGraphTreeNode> SelectedChildCollectionTreeNodes
        {
            get
            {
                List<ToolGraphTreeNode> selectedNodes = new List<ToolGraphTreeNode>();

                foreach (ToolTreeNode child in ChildNodes)
                {
                    selectedNodes.AddRange(child.ChildNodes.Where(node => node.IsSelected).Cast<ToolGraphTreeNode>());
                }

                return selectedNodes;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// EventStatusChildCollectionTreeNode reorders its own entries on the descriptor's
        /// ChildrenOrderChanged, so nothing is done at this level.
        /// </summary>
        protected override void GraphNodeChildrenOrderChanged()
        {
        }

        private static VisualAttributes GetVisualAttributes(EventStatusControlDescriptor eventStatusDescriptor)
        {
            // The label is read through the lambda from ParameterName.DisplayName each time it is
            // invoked.
            return new VisualAttributes(() => eventStatusDescriptor.ParameterName.DisplayName, "/ToolKit;component/Images/Bell.png");
        }

        #endregion
    }
}
