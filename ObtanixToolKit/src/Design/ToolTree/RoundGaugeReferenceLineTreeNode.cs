/*
 * Tree node for one round gauge reference line. It takes its name from the line's label and shows
 * a square swatch of the line's color as its icon. The icon refreshes whenever the line raises
 * ReferenceLineChanged; the handler is attached in the constructor and removed in Dispose.
 */
using System.Linq.Expressions;
using System.Windows.Media;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.ReferenceLine;

namespace Obtanix.ToolKit.Design.ToolTree
{
    public abstract class RoundGaugeReferenceLineTreeNode : ToolGraphTreeNode
    {
        private Tool.ReferenceLine.ReferenceLine _referenceLine;

        public RoundGaugeReferenceLineTreeNode(ToolTreeFactory toolTreeFactory,
                                               Tool.ReferenceLine.ReferenceLine referenceLine, ToolTreeNode parent,
                                               ToolKitSelectionService selectionService,
                                               IUserInteraction userInteraction) :
            base(toolTreeFactory, () => referenceLine.Label.ToString(), referenceLine, null, parent, selectionService,
                 userInteraction)
        {
            _referenceLine = referenceLine;
            _referenceLine.ReferenceLineChanged += ReferenceLineChanged;
        }

        public override void Dispose()
        {
            base.Dispose();
            _referenceLine.ReferenceLineChanged -= ReferenceLineChanged;
        }

        #region Property Changed

        /// <summary>
        /// A new frozen swatch is built from the current color on each read.
        /// </summary>
        public override ImageSource ImageSource => ColorSwatch.Square(_referenceLine.ReferenceLineColor.WpfColor);

        private void ReferenceLineChanged(Tool.ReferenceLine.ReferenceLine obj)
        {
            // Every change to the line raises an ImageSource change, not only a change of color.
            SignalPropertyChanged(() => ImageSource);
        }

        #endregion Property Changed

        #region Selection Service

        public override void UserSelectionInDesignerChanged()
        {
            base.UserSelectionInDesignerChanged();
            // After the base handling, the node always deselects itself when the designer's
            // selection changes.
            IsSelected = false;
        }

        #endregion Selection Service
    }
}
