/*
 * Tree node for one data series, labelled by its Name and shown with a square of its Color,
 * refreshed on any property change of the series. It is kept unselected when the designer
 * selection changes. When the node is selected it allows no moves; otherwise moves are judged for
 * the selected points in its first child node. Create-new defers to the parent only when the node
 * is selected.
 */
namespace Obtanix.ToolKit.Design.ToolTree
{
    using System.Linq;
    using System.Windows.Media;
    using Obtanix.ToolKit.Tool.PlottingData;
    using Obtanix.ToolKit.Tool.XYChart;

    public abstract class XYChartDataSeriesTreeNode : ToolGraphTreeNode
    {
        #region Fields

        private readonly DataSeries _dataSeries;

        #endregion

        #region Constructors

        public XYChartDataSeriesTreeNode(ToolTreeFactory toolTreeFactory, DataSeries dataSeries, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, () => dataSeries.Name.ToString(), dataSeries, null, parent, selectionService, userInteraction)
        {
            _dataSeries = dataSeries;
            // Detached in Dispose before the base cleanup.
            _dataSeries.PropertyChanged += DataSeriesChanged;
        }

        #endregion

        #region Destructor

        public override void Dispose()
        {
            _dataSeries.PropertyChanged -= DataSeriesChanged;

            base.Dispose();
        }

        #endregion

        #region Properties

        public override ImageSource ImageSource
        {
            get
            {
                return ColorSwatch.Square(_dataSeries.Color.WpfColor);
            }
        }

        public override bool IsCreateNewSupported
        {
            get
            {
                // An unselected node gives true; a selected one gives the parent's answer.
                return !IsSelected || Parent.IsCreateNewSupported;
            }
        }

        public override bool IsMoveUpSupported
        {
            get
            {
                if (IsSelected)
                {
                    return false;
                }

                // Reads only ChildNodes[0], so the points collection node must be the first child,
                // and with no children the indexer throws. The move is allowed when the series
                // permits moving up every selected point, including when none is selected.
                return ChildNodes[0].ChildNodes.Where(node => node.IsSelected).ToList().FirstOrDefault(node => !GraphNode.CanMoveChildUp(((ToolGraphTreeNode)node).GraphNode)) == null;
            }
        }

        public override bool IsMoveDownSupported
        {
            get
            {
                if (IsSelected)
                {
                    return false;
                }

                // The downward counterpart, using CanMoveChildDown on the same first child's
                // selected entries.
                return ChildNodes[0].ChildNodes.Where(node => node.IsSelected).ToList().FirstOrDefault(node => !GraphNode.CanMoveChildDown(((ToolGraphTreeNode)node).GraphNode)) == null;
            }
        }

        #endregion

        #region Methods

        public override void UserSelectionInDesignerChanged()
        {
            base.UserSelectionInDesignerChanged();
            IsSelected = false;
        }

        /// <summary>
        /// XYChartDataSeriesChildCollectionTreeNode listens to the series' ChildrenOrderChanged
        /// itself, so nothing is done at this level.
        /// </summary>
        protected override void GraphNodeChildrenOrderChanged()
        {
        }

        private void DataSeriesChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Every property change signals ImageSource again, whether or not Color changed.
            SignalPropertyChanged(() => ImageSource);
        }

        #endregion
    }
}
