/*
 * Fills one band of a ring once, when the visual is constructed. The band is the region between
 * _radius and _radius - _width, from _startAngle across _degrees. It uses the same angle
 * convention as the tick marks: 0 points down and angles grow clockwise. DrawArc has DrawGeometry
 * trace the outline into a StreamGeometry, freezes the result and paints it with a single color as
 * both fill and a 1-unit outline.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Obtanix.ToolKit.Tool
{
    internal class ArcSegmentDrawingVisual : DrawingVisual
    {
        private readonly double _radius;
        private readonly double _width;
        private readonly double _startAngle;
        private readonly double _degrees;
        private readonly Point _center;
        private readonly Color _color;

        public ArcSegmentDrawingVisual(double radius, double width, Point center, double startAngle, double degrees, Color color)
        {
            _radius = radius;
            _width = width;
            _center = center;
            _startAngle = startAngle;
            _degrees = degrees;
            _color = color;

            DrawArc();
        }

        private void DrawArc()
        {
            using (DrawingContext drawingContext = RenderOpen())
            {
                StreamGeometry streamGeometry = new StreamGeometry();
                streamGeometry.FillRule = FillRule.EvenOdd;
                using (StreamGeometryContext context = streamGeometry.Open())
                {
                    DrawGeometry(context);
                }
                // The figure is committed when the using block closes the context, so freezing
                // must come after it. A frozen geometry is read-only and needs no change tracking.
                streamGeometry.Freeze();
                var brush = new SolidColorBrush(_color);
                // The outline uses the fill brush, so the pen widens the band by about half a unit
                // on each edge without showing a separate border.
                var pen = new Pen(brush, 1.0);
                drawingContext.DrawGeometry(brush, pen, streamGeometry);
            }
        }

        private void DrawGeometry(StreamGeometryContext context)
        {
            double innerRadius = _radius - _width;
            // A width larger than the radius leaves the geometry empty, so DrawArc paints nothing
            // and raises no exception.
            if (innerRadius < 0) return; // Error

            Point startInner = GetArcPoint(_startAngle, innerRadius);
            Point endInner = GetArcPoint(_startAngle + _degrees, innerRadius);
            Point startOuter = GetArcPoint(_startAngle, _radius);
            Point endOuter = GetArcPoint(_startAngle + _degrees, _radius);
            Size sizeOuter = new Size(_radius, _radius);
            Size sizeInner = new Size(innerRadius, innerRadius);

            // The figure traces the band's outline: out along the start edge, clockwise around the
            // outer arc, in along the end edge, then counterclockwise back along the inner arc.
            // The closed flag joins the last point to the first.
            context.BeginFigure(startInner, true /* is filled */, true /* is closed */);
            context.LineTo(startOuter, true /* is stroked */, true /* is smooth join */ );
            // isLargeArc tells WPF which of the two arcs joining the end points to take. For
            // example, a 270-degree sweep needs the long way round and a 90-degree sweep the short
            // one.
            context.ArcTo(endOuter, sizeOuter, 0, _degrees >= 180, SweepDirection.Clockwise, true, true);
            context.LineTo(endInner, true /* is stroked */, true /* is smooth join */ );
            context.ArcTo(startInner, sizeInner, 0, _degrees >= 180, SweepDirection.Counterclockwise, true, true);
        }

        private Point GetArcPoint(double angle, double radius)
        {
            // Uses the same mapping as AngularTickMarksDrawingVisual: 0 degrees points straight
            // down from the center and growing angles turn clockwise on screen.
            var angleInRadians = (angle + 90)*Math.PI/180;
            return new Point(
                _center.X + (radius*Math.Cos(angleInRadians)), 
                _center.Y + (radius*Math.Sin(angleInRadians)));
        }
    }
}
