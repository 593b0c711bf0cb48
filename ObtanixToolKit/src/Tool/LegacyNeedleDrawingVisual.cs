/*
 * Draws a gauge pointer once, when the visual is constructed. It first draws a small filled dot at
 * _center. Then, only when a usable value is given, it draws a line from the center out to _radius
 * at the angle that value maps to. The value is clamped into the min–max range first. Angles use
 * fraction * degrees + startAngle with the downward-zero, clockwise convention of the tick marks,
 * so the needle lines up with the ticks for the same startAngle and degrees.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Obtanix.ToolKit.Tool
{
    internal class LegacyNeedleDrawingVisual : DrawingVisual
    {
        private const double LineThickness = 2.0;
        /// <summary>
        /// This value serves as both ellipse radii, so the center dot is a circle of radius 4, plus
        /// half of the 2-unit pen on its edge.
        /// </summary>
        private const double NeedleCenterThickness = 4.0;

        private readonly double _radius;
        private readonly double _value;
        private readonly double _degrees;
        private readonly double _startAngle;
        private readonly double _maxValue;
        private readonly double _minValue;
        private readonly Point _center;
        private readonly Color _color;
        private readonly bool _isValued;

        public LegacyNeedleDrawingVisual(double radius, Point center, Color color, double value, double degress,
            double startAngle, double maxValue, double minValue, bool isValued)
        {
            _radius = radius;
            _center = center;
            _color = color;
            _value = value;
            _degrees = degress;
            _startAngle = startAngle;
            _maxValue = maxValue;
            _minValue = minValue;
            _isValued = isValued;
            DrawNeedle();
        }

        private void DrawNeedle()
        {
            using (DrawingContext drawingContext = RenderOpen())
            {
                var brush = new SolidColorBrush(_color);
                var spokePen = new Pen(brush, LineThickness);

                // Draw center of needle (point)
                drawingContext.DrawEllipse(brush, spokePen, _center, NeedleCenterThickness, NeedleCenterThickness);

                // Draw needle (line)
                double range = _maxValue - _minValue;

                Point endPoint = _center;
                // Without a value, or with NaN or infinity, only the center dot is drawn.
                // Returning inside the using block still closes the context, so the dot is kept.
                if (!_isValued || double.IsNaN(_value) || double.IsInfinity(_value))
                {
                    return;
                }
                double value = _value;
                // Out-of-range values pin the needle at the nearest end instead of sweeping past
                // it. For example, with a range of 0 to 10, a value of 15 is drawn at 10.
                if (_value < _minValue) value = _minValue;
                else if (_value > _maxValue) value = _maxValue;
                // Example: min 0, max 10, degrees 270, startAngle 45 and value 5 give 0.5 * 270 +
                // 45 = 180 degrees. GetArcPoint turns 180 + 90 into a needle pointing straight up.
                endPoint = GetArcPoint((value - _minValue) / range * _degrees + _startAngle);
                drawingContext.DrawLine(spokePen, _center, endPoint);
            }
        }

        private Point GetArcPoint(double angle)
        {
            var angleInRadians = (angle + 90) * Math.PI / 180;
            return new Point(
                _center.X + _radius * Math.Cos(angleInRadians),
                _center.Y + _radius * Math.Sin(angleInRadians));
        }
    }
}
