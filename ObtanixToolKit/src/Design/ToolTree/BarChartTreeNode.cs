/*
 * Root tree node for a bar chart, titled by the chart title, or "[Bar Chart]" when that is blank,
 * with a fixed bar-chart icon. When the node itself is selected, its move and create-new
 * capabilities defer to the parent. Otherwise moves are judged from the selected items inside each
 * child collection node, asking the chart's graph node whether each one can move. Create-new
 * instead depends on which child collection nodes are selected.
 */
namespace Obtanix.ToolKit.Design.ToolTree
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;
    using Obtanix.ToolKit.Tool.BarChart;

    public class BarChartTreeNode : ToolGraphTreeNode
    {
        #region Fields

        private readonly BarChartDescriptor _barChartDescriptor;

        #endregion

        #region Constructors

        public BarChartTreeNode(ToolTreeFactory toolTreeFactory, BarChartDescriptor barChartDescriptor, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, GetVisualAttributes(barChartDescriptor), barChartDescriptor, parent, selectionService, userInteraction)
        {
            _barChartDescriptor = barChartDescriptor;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The bar color, exposed as a WPF color.
        /// </summary>
        public Color Color
        {
            get
            {
                return _barChartDescriptor.BarColor.WpfColor;
            }
        }

        public override bool IsMoveDownSupported
        {
            get
            {
                if (IsSelected)
                {
                    return Parent.IsMoveDownSupported;
                }

                // True when no selected item in any child collection is refused by
                // CanMoveChildDown; with nothing selected the list is empty and the result is
                // true.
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

                // The upward counterpart of the check above, using CanMoveChildUp.
                return SelectedChildCollectionTreeNodes.FirstOrDefault(node => !GraphNode.CanMoveChildUp(node.GraphNode)) == null;
            }
        }

        public override bool IsCreateNewSupported
        {
            get
            {
                if (IsSelected)
                {
                    return Parent.IsCreateNewSupported;
                }

                // Here the selection is taken from the direct child collection nodes, not from
                // their items.
                List<ToolTreeNode> selectedNodes = ChildNodes.Where(node => node.IsSelected).ToList();

                // With no collection selected there is nothing to add to, so creating is off.
                if (selectedNodes.Count == 0)
                {
                    return false;
                }

                // Each child is cast to BarChartChildCollectionTreeNode, and creating is refused
                // if the bar collection is among the selected ones: a selected threshold
                // collection alone allows it, but a threshold collection plus the bar collection
                // does not.
                return (selectedNodes.FirstOrDefault(node => ((BarChartChildCollectionTreeNode)node).ChildNodeType == typeof(BarChartBarTreeNode)) == null);
            }
        }

        /// <summary>
        /// Flattens one level: the selected nodes of every child collection, in child order; the
        /// Cast requires each of them to be a ToolGraphTreeNode.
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
        /// Left empty, so a reorder of the chart's graph children triggers nothing at this level.
        /// </summary>
        protected override void GraphNodeChildrenOrderChanged()
        {
        }

        private static VisualAttributes GetVisualAttributes(BarChartDescriptor barChartDescriptor)
        {
            return new VisualAttributes(() =>
            {
                // The title is trimmed, so a title of only spaces counts as blank and falls back
                // to the placeholder.
                string barChartName = barChartDescriptor.ChartTitle.ToString().Trim();

                if (!string.IsNullOrEmpty(barChartName))
                {
                    return barChartName;
                }

                return "[Bar Chart]";
            },
            "/ToolKit;component/Images/BarChart.png");
        }

        #endregion
    }
}
