/*
 * Draws tick marks along one edge of a rectangle into a DrawingVisual, once, when it is
 * constructed. Horizontal ticks hang down from the top edge, and vertical ticks extend left from
 * the right edge. Two end caps are always drawn. The interior ticks are spaced by the interval,
 * which is converted to drawing units by passing it through the supplied transform.
 */
namespace Obtanix.ToolKit.Tool.XYChart
{
    using System;
    using System.Windows;
    using System.Windows.Media;
   
    /// <summary>
    /// All fields are readonly and are drawn in the constructor, so a change needs a new instance
    /// rather than a redraw.
    /// </summary>
    class TickMarksDrawingVisual : DrawingVisual
    {
        private readonly Rect _bounds;
        private readonly Color _color;
        private readonly double _lineThickness;
        private readonly double _interval;
        private readonly double _intervalOffset;
        private readonly double _length;
        private readonly AxisOrientation _orientation;
        private readonly Transform _transform;

        public TickMarksDrawingVisual(Rect bounds, Color color, double lineThickness, double interval, double intervalOffset, double length,  AxisOrientation orientation, Transform transform)
        {
            this._bounds = bounds;
            this._color = color;
            this._lineThickness = lineThickness;
            this._interval = interval;
            this._intervalOffset = intervalOffset;
            this._length = length;
            this._orientation = orientation;
            this._transform = transform;

            // RenderOpen replaces any earlier content of this visual, so DrawTicks produces the
            // full drawing in one pass.
            this.DrawTicks();            
        }

        private void DrawTicks()
        {
            using (DrawingContext drawingContext = this.RenderOpen())
            {
                Pen pen = new Pen(new SolidColorBrush(this._color), this._lineThickness);

                // Transform the interval points so that they fit into the current rendering units:
                Point transformedIntervalPoint = _transform.Transform(new Point(_interval, _interval));
                // Interval and offset are transformed as points, so any translation in _transform
                // is added to these distances as well as its scale.
                Point transformedIntervalOffset = _transform.Transform(new Point(_intervalOffset, _intervalOffset));

                if (this._orientation == AxisOrientation.Horizontal)
                {
                    DrawHorizontalTicks(drawingContext, pen, transformedIntervalPoint, transformedIntervalOffset);
                }
                else
                {
                    DrawVerticalTicks(drawingContext, pen, transformedIntervalPoint, transformedIntervalOffset);
                }
            }
        }

        private void DrawHorizontalTicks(DrawingContext drawingContext, Pen pen, Point transformedIntervalPoint, Point transformedIntervalOffset )
        {
            // Always draw the two end caps only on the top and bottom
            drawingContext.DrawLine(
                pen,
                this._bounds.TopLeft,
                new Point(this._bounds.Left, this._bounds.Top + this._length));

            drawingContext.DrawLine(
                pen,
                this._bounds.TopRight,
                new Point(this._bounds.Right, this._bounds.Top + this._length));

            // A zero interval returns here, before the division in the count below.
            if (this._interval == 0)
                return;

            // Draw the rest of the ticks;
            int count = (int)(Math.Ceiling(this._bounds.Width / transformedIntervalPoint.X));
            // Example: with a width of 200 and a transformed interval of 40, count is ceil(5) = 5
            // and i runs from 1 to 4, giving ticks 40, 80, 120 and 160 from Left, plus the end
            // caps at 0 and 200. A width of 210 gives count 6 and adds a tick at 200.
            double xPos = 0.0;
            for (int i = 1; i < count; i++)
            {
                // Starting at i = 1 leaves the left end cap position to the cap drawn above; the
                // offset shifts every interior tick by the same amount.
                xPos = this._bounds.Left + transformedIntervalPoint.X * i + transformedIntervalOffset.X;
                drawingContext.DrawLine(
                    pen,
                    new Point(xPos, this._bounds.Top),
                    new Point(xPos, this._bounds.Top + this._length));
            }

        }

        private void DrawVerticalTicks(DrawingContext drawingContext, Pen pen, Point transformedIntervalPoint, Point transformedIntervalOffset)
        {
            // Always draw the two end caps only on the top and bottom
            drawingContext.DrawLine(
                pen,
                this._bounds.BottomRight,
                new Point(this._bounds.Right - this._length , this._bounds.Bottom));

            drawingContext.DrawLine(
                pen,
                this._bounds.TopRight,
                new Point(this._bounds.Right - this._length , this._bounds.Top ));

            // Draw the number of interior lines depending upon the interval.  If interval is 0, only the end caps are drawn.
            if (this._interval == 0)
                return;

            // Draw the rest of the ticks;
            int count = (int)(Math.Ceiling(this._bounds.Height / transformedIntervalPoint.Y));
            double yPos = 0.0;
            for (int i = 1; i < count; i++)
            {
                // Ticks are counted upward from the bottom edge, so positions are subtracted from
                // Bottom. A count of 1 or less draws only the two end caps.
                yPos = this._bounds.Bottom - transformedIntervalPoint.Y * i - transformedIntervalOffset.Y;
                drawingContext.DrawLine(
                    pen,
                    new Point(this._bounds.Right, yPos),
                    new Point(this._bounds.Right - this._length, yPos));
            }

        }

    }
}
