/*
 * Leaf tree node for one data point, labelled "[x][y]" from the point's values and drawn as a
 * circle in the owning series' color. It keeps itself unselected when the designer selection
 * changes and does not listen for color changes itself.
 */
namespace Obtanix.ToolKit.Design.ToolTree
{
    using System.Windows.Media;
    using Obtanix.ToolKit.Tool.PlottingData;

    public abstract class XYChartDataPointTreeNode : ToolGraphTreeNode
    {
        #region Fields

        private readonly DataSeries _dataSeries;

        #endregion

        #region Constructors

        /// <summary>
        /// For example, a point at X 1.5 and Y 3 reads "[1.5][3]", formatted with the current
        /// culture.
        /// </summary>
        public XYChartDataPointTreeNode(ToolTreeFactory toolTreeFactory, DataSeries dataSeries, DataPoint dataPoint, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, () => string.Format("[{0}][{1}]", dataPoint.XValue, dataPoint.YValue), dataPoint, null, parent, selectionService, userInteraction)
        {
            _dataSeries = dataSeries;
        }

        #endregion

        #region Properties

        public override ImageSource ImageSource
        {
            get
            {
                // The color comes from the series passed in, not from the point.
                return ColorSwatch.Circle(_dataSeries.Color.WpfColor);
            }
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
