/*
 * Grouping node under an event status control that lists some of its children and keeps their tree
 * order in line with the descriptor. It hooks the descriptor's ChildrenOrderChanged in the
 * constructor and unhooks it in Dispose. On each event it walks the descriptor's Children in order
 * and moves the matching tree entries to the front positions. Creating and deleting through this
 * node are both switched off.
 */
namespace Obtanix.ToolKit.Design.ToolTree
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Obtanix.ToolKit.Tool.EventStatusControl;
    using Obtanix.ToolKit.ToolGraph;

    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Design code")]
    public abstract class EventStatusChildCollectionTreeNode : ToolGraphNodeChildCollectionTreeNode
    {
        #region Fields

        private readonly EventStatusControlDescriptor _eventStatusDescriptor;

        private readonly Type _childNodeType;

        #endregion

        #region Constructors

        public EventStatusChildCollectionTreeNode(EventStatusControlDescriptor eventStatusDescriptor, ToolTreeNode parent, string nodeName, Type childNodeType)
            : base(eventStatusDescriptor, parent, nodeName, childNodeType)
        {
            _eventStatusDescriptor = eventStatusDescriptor;
            _childNodeType = childNodeType;
            // Must be paired with the unhook in Dispose, or the descriptor's event keeps this node
            // reachable.
            _eventStatusDescriptor.ChildrenOrderChanged += EventStatusDescriptorChildrenOrderChanged;
        }

        #endregion

        #region Destructor

        public override void Dispose()
        {
            base.Dispose();
            _eventStatusDescriptor.ChildrenOrderChanged -= EventStatusDescriptorChildrenOrderChanged;
        }

        #endregion

        #region Properties

        public override bool IsCreateNewSupported
        {
            get
            {
                // Neither create nor delete is offered on this grouping node.
                return (false);
            }
        }

        public override bool IsDeleteSupported
        {
            get
            {
                return (false);
            }
        }

        #endregion

        #region Methods

        private void EventStatusDescriptorChildrenOrderChanged()
        {
            // Next target position; it advances only for graph children that have a tree entry
            // here, since this collection may hold just some of the descriptor's children.
            int index = 0;

            foreach (Node graphNode in _eventStatusDescriptor.Children)
            {
                ToolGraphTreeNode childTreeNode = (ToolGraphTreeNode)ChildNodes.FirstOrDefault(treeNode => ((ToolGraphTreeNode)treeNode).GraphNode == graphNode);

                if (childTreeNode != null)
                {
                    // Example: descriptor order A, B, C with tree entries C, A moves A to 0, then
                    // C to 1; B has no entry and is skipped. Entries with no matching graph child
                    // end up after the matched ones.
                    ChildNodes.Move(ChildNodes.IndexOf(childTreeNode), index);
                    index++;
                }
            }
        }

        #endregion
    }
}
