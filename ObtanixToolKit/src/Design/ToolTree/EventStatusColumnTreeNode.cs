/*
 * Leaf tree node for one event status column, labelled by its header text and shown with the bell
 * icon. Its only behaviour is to return to the unselected state whenever the designer selection
 * changes, after the base class has handled that change.
 */
namespace Obtanix.ToolKit.Design.ToolTree
{
    using System.Diagnostics.CodeAnalysis;
    using Obtanix.ToolKit.Tool.EventStatusControl;

    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Design time code")]
    public abstract class EventStatusColumnTreeNode : ToolGraphTreeNode
    {
        #region Fields

        private readonly EventStatusColumn _eventStatusColumn;

        #endregion

        #region Constructors

        /// <summary>
        /// The label is passed as a delegate rather than a string, so the current HeaderText is
        /// read each time it is invoked.
        /// </summary>
        public EventStatusColumnTreeNode(ToolTreeFactory toolTreeFactory, EventStatusColumn eventStatusColumn, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, () => eventStatusColumn.HeaderText.ToString(), eventStatusColumn, "/ToolKit;component/Images/Bell.png", parent, selectionService, userInteraction)
        {
            _eventStatusColumn = eventStatusColumn;
        }

        #endregion

        #region Methods

        public override void UserSelectionInDesignerChanged()
        {
            base.UserSelectionInDesignerChanged();
            IsSelected = false;
        }

        #endregion
    }
}
