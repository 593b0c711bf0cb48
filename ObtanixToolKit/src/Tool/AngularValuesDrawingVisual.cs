/*
 * Draws the numeric scale labels around a circle once, when the visual is constructed. DrawValues
 * steps through valueCount + 1 evenly spaced values from _minValue to _maxValue and formats each
 * as text. It then asks TextCoordinateAtValue, which uses AngleAtValue, where to place the text.
 * Each label is centered on a point pulled far enough inside _radius that its box stays within
 * that circle. The position always comes from the raw value, while the printed text may be divided
 * by _multiplier.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Obtanix.ToolKit.Tool
{
    internal class AngularValuesDrawingVisual : DrawingVisual
    {
        private readonly double _valueCount;
        private readonly double _minValue;
        private readonly double _maxValue;
        private readonly double _multiplier;
        private readonly NumberFormat _numberFormat;
        private readonly FontFamily _fontFamily;
        private readonly double _radius;
        private readonly double _startAngle;
        private readonly double _degrees;
        private readonly Point _center;
        private readonly Color _color;

        public AngularValuesDrawingVisual(double valueCount, double minValue, double maxValue, double multiplier, NumberFormat numberFormat, FontFamily fontFamily, double radius, Point center, double startAngle, double degrees, Color color)
        {
            _valueCount = valueCount;
            _minValue = minValue;
            _maxValue = maxValue;
            _multiplier = multiplier;
            _numberFormat = numberFormat;
            _fontFamily = fontFamily;
            _radius = radius;
            _center = center;
            _startAngle = startAngle;
            _degrees = degrees;
            _color = color;
            DrawValues();
        }

        private void DrawValues()
        {
            using (DrawingContext drawingContext = RenderOpen())
            {
                // Example: min 0, max 100 and valueCount 10 give 10 per step, so the inclusive
                // loop draws 11 labels, 0, 10, and so on up to 100.
                double valuePerTick = (_maxValue - _minValue) / _valueCount;
                for (int tick = 0; tick <= _valueCount; tick++)
                {
                    double value = tick * valuePerTick + _minValue;

                    double formattedValue = value;
                    // Only a multiplier of exactly 1.0 skips the division. With a multiplier of
                    // 10, the tick at 50 is printed as 5 but is still placed where 50 belongs.
                    if (_multiplier != 1.0)
                    {
                        formattedValue = value / _multiplier;
                    }

                    // The text uses the pattern from _numberFormat.ToString() with the invariant
                    // culture, so separators don't follow the user's locale. The font size is
                    // fixed at 11.
                    var formattedText = new FormattedText(
                        formattedValue.ToString(_numberFormat.ToString()),
                        CultureInfo.InvariantCulture,
                        FlowDirection.LeftToRight,
                        new Typeface(_fontFamily.ToString()),
                        11,
                        new SolidColorBrush(_color));
                    Point textCoordinate = TextCoordinateAtValue(formattedText, value);
                    drawingContext.DrawText(formattedText, textCoordinate);
                }
            }
        }

        /// <summary>
        /// Returns radians in the convention TextCoordinateAtValue expects: 0 places text left of
        /// the center and 90 degrees places it above. _startAngle is subtracted here rather than
        /// added.
        /// </summary>
        private double AngleAtValue(double value)
        {
            double sweepRadians = Math.PI * _degrees / 180;
            double startRadians = Math.PI * _startAngle / 180;
            double range = _maxValue - _minValue;

            return ((value - _minValue) / range) * sweepRadians - startRadians;
        }

        private Point TextCoordinateAtValue(FormattedText formattedText, double value)
        {
            // Radius
            double angle = AngleAtValue(value);
            // Pulls the label inward by half its width to the degree it sits left or right of
            // center, and by half its height to the degree it sits above or below. Example: radius
            // 50 and a 20 by 14 label at angle 0 give an offset radius of 50 - 10 - 0 = 40.
            double width = Math.Abs(Math.Cos(angle) * (formattedText.Width/2));
            double height = Math.Abs(Math.Sin(angle) * (formattedText.Height/2));
            double textOffsetRadius = _radius - width - height;

            // Subtracting half the text size makes the computed point the text's center rather
            // than its top-left corner. Continuing the example, x = center.X - 40 - 10, so the
            // label spans center.X - 50 to center.X - 30. The int cast truncates to whole units.
            var x = (int)(_center.X - (textOffsetRadius * Math.Cos(angle)) - (formattedText.Width / 2));
            var y = (int)(_center.Y - (textOffsetRadius * Math.Sin(angle)) - (formattedText.Height / 2));
            return new Point(x, y);
        }
    }
}
