/*
 * Tree node for a switchable panel view. It is named "[Switchable Panel] " plus the parameter's
 * display name. It adds panels with generated names that are not yet in use, and it deletes panel
 * child nodes, showing the user any InvalidOperationException raised by the removal.
 */
using System;
using System.Linq;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.SwitchablePanel;

namespace Obtanix.ToolKit.Design.ToolTree
{
    public class SwitchablePanelViewTreeNode : ToolGraphTreeNode
    {
        private readonly SwitchablePanelViewDescriptor _switchablePanelViewDesc;
        private readonly ToolTreeFactory _toolTreeFactory;

        public SwitchablePanelViewTreeNode(ToolTreeFactory toolTreeFactory,
            SwitchablePanelViewDescriptor switchablePanelViewDesc, ToolGraphTreeNode parent,
            ToolKitSelectionService selectionService, ToolDocument toolDocument, IUserInteraction userInteraction) :
                base(toolTreeFactory,
                     () => string.Concat("[Switchable Panel] ", switchablePanelViewDesc.ParameterName.DisplayName),
                     switchablePanelViewDesc, "/ToolKit;component/Images/Panels.png", parent, selectionService,
                     userInteraction)
        {
            _toolTreeFactory = toolTreeFactory;
            _switchablePanelViewDesc = switchablePanelViewDesc;
        }

        #region Create

        public override string CreateNewCommandToolTip => "Add new panel";
        public override string CreateNewCommandImage => "/ToolKit;component/Images/AddPanel.png";
        public override bool IsCreateNewSupported => true;

        public override void CreateNewSubItem()
        {
            // The panel is added to the graph before the base method runs.
            GraphNode.AddChild(new Tool.SwitchablePanel.SwitchablePanel(GetPanelName()));
            base.CreateNewSubItem();
        }

        #endregion Create

        #region Delete

        public override bool IsDeleteSupported => true;

        public override void Delete(ToolTreeNode node)
        {
            var childNode = node as SwitchablePanelTreeNode;
            // A node that is not a SwitchablePanelTreeNode is ignored without any message.
            if (childNode == null)
            {
                return;
            }

            // The child is deselected before removal and stays deselected if the removal fails.
            childNode.IsSelected = false;
            try
            {
                // If RemoveChild throws InvalidOperationException, the panel stays and its message
                // is shown. The selection changes below run only after a successful removal.
                GraphNode.RemoveChild(childNode.GraphNode);
                foreach (ToolTreeNode child in ChildNodes)
                {
                    child.IsSelected = false;
                }
                // After a removal, every child is deselected and selection moves to this view
                // node.
                IsSelected = true;
            }
            catch (System.InvalidOperationException exception)
            {
                UserInteraction.InformUser(null, exception.Message);
            }
        }

        #endregion Delete

        /// <summary>
        /// Returns the first "Panel N" name, counting up from 0, that no existing panel uses; the
        /// comparison is case-sensitive. With "Panel 0" and "Panel 1" present it returns "Panel 2".
        /// With only "Panel 1" present it returns "Panel 0".
        /// </summary>
        private string GetPanelName()
        {
            int count = 0;
            string name = "Panel " + count;
            while (_switchablePanelViewDesc.Panels.Any(panel => panel.Name.Equals(name)))
            {
                count++;
                name = "Panel " + count;
            }
            return name;
        }
    }
}
