/*
 * Root tree node for a trend chart, with the fixed label "[Trend Chart]" and a trend icon. Moving
 * up, moving down and creating new items are all turned off outright, whatever is selected, and
 * nothing happens when the chart's graph children are reordered.
 */
namespace Obtanix.ToolKit.Design.ToolTree
{
    using Obtanix.ToolKit.Tool.Trending;
    using Obtanix.ToolKit.ToolGraph;

    public class TrendChartTreeNode : ToolGraphTreeNode
    {
        #region Fields

        private readonly ITrendChartDescriptor _trendChartDescriptor;

        #endregion

        #region Constructors

        /// <summary>
        /// The descriptor is cast to Node for the base, so the ITrendChartDescriptor implementation
        /// must also derive from Node or construction throws.
        /// </summary>
        public TrendChartTreeNode(ToolTreeFactory toolTreeFactory, ITrendChartDescriptor trendChartDescriptor, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, GetVisualAttributes(trendChartDescriptor), (Node)trendChartDescriptor, parent, selectionService, userInteraction)
        {
            _trendChartDescriptor = trendChartDescriptor;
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
                return false;
            }
        }

        #endregion

        #region Methods

        protected override void GraphNodeChildrenOrderChanged()
        {
        }

        private static VisualAttributes GetVisualAttributes(ITrendChartDescriptor trendChartDescriptor)
        {
            // The descriptor is not read, so every trend chart shows the same text.
            return new VisualAttributes(() => "[Trend Chart]", "/ToolKit;component/Images/Trend.png");
        }

        #endregion
    }
}
