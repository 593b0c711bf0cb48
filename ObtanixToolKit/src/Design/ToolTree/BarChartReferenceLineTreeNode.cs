/*
 * Tree node for a bar-chart Threshold, labelled by the threshold's Label and shown with a square
 * swatch of its AboveColor. The constructor subscribes to the threshold's PropertyChanged and
 * Dispose unsubscribes, so Dispose must be called to release the handler. When AboveColor changes,
 * the node raises a change notification for ImageSource so the icon is read again.
 */
namespace Obtanix.ToolKit.Design.ToolTree
{
    using Obtanix.ToolKit.Tool.BarChart;
    using System.Windows.Media;

    public abstract class BarChartReferenceLineTreeNode : ToolGraphTreeNode
    {
        #region Fields

        private Threshold _threshold;

        #endregion

        #region Constructors

        public BarChartReferenceLineTreeNode(ToolTreeFactory toolTreeFactory, Threshold threshold, ToolTreeNode parent, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
            : base(toolTreeFactory, () => threshold.Label.ToString(), threshold, null, parent, selectionService, userInteraction)
        {
            _threshold = threshold;
            // This subscription lasts for the node's lifetime and is removed in Dispose after the
            // base cleanup.
            _threshold.PropertyChanged += _threshold_PropertyChanged;
        }

        #endregion

        #region Destructor

        public override void Dispose()
        {
            base.Dispose();
            _threshold.PropertyChanged -= _threshold_PropertyChanged;
        }

        #endregion

        #region Properties

        public override ImageSource ImageSource
        {
            get
            {
                // The swatch is built fresh on every read from the current AboveColor, so a change
                // notification is enough to refresh it.
                return ColorSwatch.Square(_threshold.AboveColor.WpfColor);
            }
        }

        #endregion

        #region Methods

        public override void UserSelectionInDesignerChanged()
        {
            base.UserSelectionInDesignerChanged();
            // Whatever the base does with the new designer selection, this node is set back to
            // unselected.
            IsSelected = false;
        }

        private void _threshold_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only AboveColor feeds the swatch, so changes to any other property are ignored here.
            if (e.PropertyName == "AboveColor")
            {
                SignalPropertyChanged(() => ImageSource);
            }
        }

        #endregion
    }
}
