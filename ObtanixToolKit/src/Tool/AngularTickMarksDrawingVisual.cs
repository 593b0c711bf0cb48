/*
 * Draws a ring of radial tick lines once, when the visual is constructed. The constructor stores
 * the geometry and color and calls DrawTicks. DrawTicks spaces tickCount + 1 lines evenly over the
 * sweep and places both ends of each line through GetArcPoint. Changing any input means building a
 * new instance.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Obtanix.ToolKit.Tool
{
    internal class AngularTickMarksDrawingVisual : DrawingVisual
    {
        /// <summary>
        /// This counts intervals, not lines; DrawTicks draws one line more than this so that both
        /// ends of the sweep get a tick.
        /// </summary>
        private readonly double _tickCount;
        private readonly double _radius;
        private readonly double _tickLength;
        private readonly double _tickWidth;
        private readonly double _startAngle;
        private readonly double _degrees;
        private readonly Point _center;
        private readonly Color _color;

        public AngularTickMarksDrawingVisual(double tickCount, double radius, double tickLength, double tickWidth, Point center, double startAngle, double degrees, Color color)
        {
            _tickCount = tickCount;
            _radius = radius;
            _tickLength = tickLength;
            _tickWidth = tickWidth;
            _center = center;
            _startAngle = startAngle;
            _degrees = degrees;
            _color = color;
            // Rendering happens here, so the visual's content is fixed from construction on.
            DrawTicks();
        }

        private void DrawTicks()
        {
            using (DrawingContext drawingContext = RenderOpen())
            {
                Pen thickSpokePen = new Pen(new SolidColorBrush(_color), _tickWidth);

                // Example: degrees 270 and tickCount 10 give 27 degrees per step, and the
                // inclusive loop draws 11 lines at startAngle, startAngle + 27, and so on up to
                // startAngle + 270.
                double anglePerTick = _degrees / _tickCount;
                for (int tick = 0; tick <= _tickCount; tick++)
                {
                    double angle = tick * anglePerTick + _startAngle;

                    // Each tick runs inward from _radius to _radius - _tickLength along the same
                    // angle.
                    Point startPoint = GetArcPoint(angle, _radius);
                    Point endPoint = GetArcPoint(angle, _radius - _tickLength);

                    drawingContext.DrawLine(thickSpokePen, startPoint, endPoint);
                }
            }
        }

        private Point GetArcPoint(double angle, double radius)
        {
            // Adding 90 degrees makes angle 0 point straight down from the center. Screen Y grows
            // downward, so growing angles turn clockwise on screen; for example, 90 lands directly
            // left of the center.
            var angleInRadians = (angle + 90) * Math.PI / 180;
            return new Point(
                _center.X + (radius * Math.Cos(angleInRadians)),
                _center.Y + (radius * Math.Sin(angleInRadians)));
        }
    }
}
