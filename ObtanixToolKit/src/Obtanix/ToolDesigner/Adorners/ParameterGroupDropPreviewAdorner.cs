/*
 * Draws a horizontal drop line over a parameter group view while an item is dragged across it, and
 * records the row index where the drop would insert. The drag handler calls UpdateDropPoint on
 * each drag event. That method walks the group's child elements against the mouse position, stores
 * the line end points and DropIndex, and requests a redraw only when the index changes. OnRender
 * then strokes the stored line with a pen built from a color and thickness looked up as resources
 * at construction. An automation peer gives the adorner a fixed automation id.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.ParameterGroup;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace Obtanix.ToolDesigner.Adorners
{
    /// <summary>
    /// Adorner displayed when dragging an item over a Parameter Group
    /// </summary>
    public class ParameterGroupDropPreviewAdorner : Adorner
    {
        private const string ThicknessResourceKey = "ParameterGroupDropPreviewAdornerThickness";
        private const string ColorResourceKey = "ParameterGroupDropPreviewAdornerColor";

        /// <summary>
        /// Both end points are overwritten by every UpdateDropPoint call, and OnRender draws
        /// whatever they hold at that moment.
        /// </summary>
        private Point _droplineStart = new Point(0, 0);
        private Point _droplineEnd = new Point(0, 0);

        private readonly ParameterGroupView _parameterGroupView;
        private Color _color;
        private double _thickness;
        private readonly ParameterGroupDescriptor _parameterGroupDescriptor;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="adornedElement">the parameter group view on which to draw the adorner</param>
        public ParameterGroupDropPreviewAdorner(ParameterGroupView adornedElement)
            : base(adornedElement)
        {
            _parameterGroupView = adornedElement;
            _parameterGroupDescriptor = (ParameterGroupDescriptor)adornedElement.Tag;
            // Keeps the adorner out of hit testing, so drag and mouse events pass through to the
            // group view beneath it.
            IsHitTestVisible = false;
            // FindResource throws if either key cannot be resolved, and the casts require the
            // resources to be a Color and a double.
            _color = (Color)FindResource(ColorResourceKey);
            _thickness = (double)FindResource(ThicknessResourceKey);
            // -1 differs from every index UpdateDropPoint can compute, so the first update always
            // invalidates and draws.
            DropIndex = -1;
        }

        /// <summary>
        /// Drop Index point.
        /// </summary>
        public int DropIndex { get; private set; }

        /// <summary>
        /// Updates the drop line location from the mouse position.
        /// </summary>
        /// <param name="e">Contains the drag event data</param>
        public void UpdateDropPoint(DragEventArgs e)
        {
            // Fallback when the group has no children: the line spans the top edge of the rows
            // grid and DropIndex stays 0.
            _droplineStart = _parameterGroupView._rowsGrid.TranslatePoint(new Point(0, 0), this);
            _droplineEnd = _parameterGroupView._rowsGrid.TranslatePoint(new Point(_parameterGroupView._rowsGrid.ActualWidth, 0), this);

            var mousePoint = e.GetPosition(_parameterGroupView);

            var prevDropIndex = DropIndex;
            DropIndex = 0;

            foreach (FrameworkElement childElement in _parameterGroupView.ChildElements)
            {
                var elementLocation = childElement.TranslatePoint(new Point(0, 0), _parameterGroupView);

                // The first child whose top is at or below the mouse ends the scan, and the line
                // goes 3 units above it. Example: two children at Y 0 and 20, each 20 high, with
                // the mouse at Y 15. The first child is passed (index 1, line at 23). The second
                // has top 20 ≥ 15, so the line moves to 17 and DropIndex stays 1.
                if (elementLocation.Y >= mousePoint.Y)
                {
                    _droplineStart = elementLocation;
                    _droplineStart.Offset(0, -3);
                    _droplineEnd = new Point(_droplineStart.X + childElement.RenderSize.Width, _droplineStart.Y);
                    break;
                }

                // Unless a later child stops the scan, the line sits 3 units under this child's
                // bottom, so a mouse below all children leaves DropIndex equal to the child count.
                _droplineStart = new Point(elementLocation.X, elementLocation.Y + childElement.RenderSize.Height);
                _droplineStart.Offset(0, 3);
                _droplineEnd = new Point(_droplineStart.X + childElement.RenderSize.Width, _droplineStart.Y);

                DropIndex += 1;
            }

            if (prevDropIndex != DropIndex)
            {
                // Redraws only when the insertion slot changes.
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Override of OnCreateAutomationPeer
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ParameterGroupDropPreviewAdornerAutomationPeer(this);
        }

        /// <summary>
        /// OnRender override.
        /// </summary>
        /// <param name="drawingContext">Drawing Context used to draw the drop line</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var dropLinePen = new Pen(new SolidColorBrush(_color), _thickness);

            // The guideline positions are offset by half the pen thickness, and the set is pushed
            // only around DrawLine and popped before the base render.
            var penOffset = dropLinePen.Thickness / 2;

            var guidelines = new GuidelineSet();

            guidelines.GuidelinesX.Add(10 + penOffset);
            guidelines.GuidelinesY.Add(10 + penOffset);

            drawingContext.PushGuidelineSet(guidelines);

            drawingContext.DrawLine(dropLinePen,
                                    _droplineStart,
                                    _droplineEnd);
            drawingContext.Pop();
            base.OnRender(drawingContext);
        }
    }

    class ParameterGroupDropPreviewAdornerAutomationPeer : FrameworkElementAutomationPeer
    {
        private const string AutomationId = "ParameterGroupDropPreviewAdorner";

        public ParameterGroupDropPreviewAdornerAutomationPeer(ParameterGroupDropPreviewAdorner owner)
            : base(owner)
        {
            // Sets the id on the adorner itself when the peer is created.
            AutomationProperties.SetAutomationId(owner, AutomationId);
        }
    }
}
