/*
 * Turns a sequence of reference lines into colored ring bands that overlay the gauge's sweep.
 * ArcDrawingVisuals maps each line's Value to an angle through AngleInDegrees and AngleAtValue,
 * using the same fraction * sweep + start rule as the needle. It then builds an
 * ArcSegmentDrawingVisual running from that angle to the end of the sweep. Each read of the
 * property builds a new array of new visuals.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Obtanix.ToolKit.Tool
{
    internal class ReferenceLinesVisualFactory : DrawingVisual
    {
        private readonly IEnumerable<ReferenceLineViewModel> _referenceLines;
        private readonly double _radius;
        private readonly double _width;
        private readonly double _sweepStartAngle;
        private readonly double _rotation;
        private readonly Point _center;
        private readonly double _maxValue;
        private readonly double _minValue;

        public ReferenceLinesVisualFactory(IEnumerable<ReferenceLineViewModel> referenceLines, double radius, double width,
            Point center, double sweepStartAngle, double rotation, double maxValue, double minValue)
        {
            _referenceLines = referenceLines;
            _radius = radius;
            _width = width;
            _center = center;
            _sweepStartAngle = sweepStartAngle;
            _rotation = rotation;
            _maxValue = maxValue;
            _minValue = minValue;
        }

        public DrawingVisual[] ArcDrawingVisuals
        {
            get
            {
                List<DrawingVisual> drawingVisuals = new List<DrawingVisual>();
                foreach (ReferenceLineViewModel referenceLine in _referenceLines)
                {
                    // Example: start 45, _rotation 270 and a range of 0 to 10 map a line at 8 to
                    // 0.8 * 270 + 45 = 261 degrees.
                    double angleInDegrees = AngleInDegrees(referenceLine.Value);
                    // The band's sweep is the gauge's end angle minus the line's angle, so each
                    // band runs from its value up to the maximum; in the example, 270 + 45 - 261 =
                    // 54 degrees. When the bands are added in array order, later lines paint over
                    // earlier ones where they overlap.
                    drawingVisuals.Add(new ArcSegmentDrawingVisual(_radius, _width, _center, angleInDegrees,
                        _rotation + _sweepStartAngle - angleInDegrees, referenceLine.Color.WpfColor));
                }
                return drawingVisuals.ToArray();
            }
        }

        /// <summary>
        /// Converting back from radians makes the net result fraction * _rotation +
        /// _sweepStartAngle, in degrees.
        /// </summary>
        private double AngleInDegrees(double value)
        {
            return 180.0 / System.Math.PI * AngleAtValue(value);
        }

        private double AngleAtValue(double value)
        {
            double sweepRadians = System.Math.PI * _rotation / 180;
            double startRadians = System.Math.PI * _sweepStartAngle / 180;
            double range = _maxValue - _minValue;

            // Here _sweepStartAngle is added, matching the needle and tick marks.
            return ((value - _minValue) / range) * sweepRadians + startRadians;
        }
    }
}
