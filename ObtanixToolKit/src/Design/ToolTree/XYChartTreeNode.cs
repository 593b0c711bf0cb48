/*
 * Root tree node for an XY chart, titled by the chart's Title, or "[XY Chart]" when that is blank,
 * and shown with an XY chart icon. The chart node itself never moves up or down. Create-new is
 * offered when the node is unselected and otherwise follows the parent. Reordering of series
 * entries is done by XYChartChildCollectionTreeNode, and this node's order-changed override does
 * nothing.
 */
namespace Obtanix.ToolKit.Design.ToolTree
{
    using Obtanix.ToolKit.Tool.XYChart;

    public class XYChartTreeNode : ToolGraphTreeNode
    {
        #region Fields

        private readonly XYChartViewDescriptor _xYChartDescriptor;

        #endregion

        #region Constructors

        public XYChartTreeNode(ToolTreeFactory toolTreeFactory, XYChartViewDescriptor xYChartDescriptor, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, GetVisualAttributes(xYChartDescriptor), xYChartDescriptor, parent, selectionService, userInteraction)
        {
            _xYChartDescriptor = xYChartDescriptor;
        }

        #endregion

        #region Properties

        public override bool IsMoveDownSupported
        {
            get
            {
                return false;
            }
        }

        public override bool IsMoveUpSupported
        {
            get
            {
                return false;
            }
        }

        public override bool IsCreateNewSupported
        {
            get
            {
                // An unselected node gives true; a selected one defers to the parent's answer.
                return !IsSelected || Parent.IsCreateNewSupported;
            }
        }

        #endregion

        #region Methods

        protected override void GraphNodeChildrenOrderChanged()
        {
        }

        private static VisualAttributes GetVisualAttributes(XYChartViewDescriptor xYChartDescriptor)
        {
            return new VisualAttributes(() =>
            {
                // Trim makes a whitespace-only title fall back to the placeholder; for example, "
                // Sales " displays as "Sales".
                string xYChartName = xYChartDescriptor.Title.ToString().Trim();

                if (!string.IsNullOrEmpty(xYChartName))
                {
                    return xYChartName;
                }

                return "[XY Chart]";
            },
            "/ToolKit;component/Images/XYChart.png");
        }

        #endregion
    }
}
