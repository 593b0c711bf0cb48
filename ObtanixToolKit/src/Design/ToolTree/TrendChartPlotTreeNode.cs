/*
 * Tree node for one trend-chart Plot, labelled by its Label and shown with a square swatch of its
 * Color. It subscribes to the plot's PropertyChanged while alive, and every property change, not
 * only Color, signals ImageSource again. Dispose detaches the handler before the base cleanup.
 */
namespace Obtanix.ToolKit.Design.ToolTree
{
    using Obtanix.ToolKit.Tool.Trending;
    using System.Windows.Media;

    public abstract class TrendChartPlotTreeNode : ToolGraphTreeNode
    {
        #region Fields

        private readonly Plot _plot;

        #endregion

        #region Constructors

        public TrendChartPlotTreeNode(ToolTreeFactory toolTreeFactory, Plot plot, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, () => plot.Label.ToString(), plot, null, parent, selectionService, userInteraction)
        {
            _plot = plot;
            _plot.PropertyChanged += PlotChanged;
        }

        #endregion

        #region Destructor

        public override void Dispose()
        {
            _plot.PropertyChanged -= PlotChanged;

            base.Dispose();
        }

        #endregion

        #region Properties

        public override ImageSource ImageSource
        {
            get
            {
                // The swatch is rebuilt from the current Color on each read.
                return ColorSwatch.Square(_plot.Color.WpfColor);
            }
        }

        #endregion

        #region Methods

        public override void UserSelectionInDesignerChanged()
        {
            base.UserSelectionInDesignerChanged();
            // The node is kept unselected whatever the designer selection becomes.
            IsSelected = false;
        }

        private void PlotChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // There is no filter on e.PropertyName, so a Label change also refreshes the icon.
            SignalPropertyChanged(() => ImageSource);
        }

        #endregion
    }
}
