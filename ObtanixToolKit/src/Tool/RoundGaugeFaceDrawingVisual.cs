/*
 * Renders a round gauge face once, at construction: a circle filled with the face brush and
 * outlined by a pen made from the bezel brush and bezel width, kept as this visual's drawing
 * content.
 */
using System.Windows;
using System.Windows.Media;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Provides a drawing visual for a the face of a gauge.
    /// </summary>
    internal class RoundGaugeFaceDrawingVisual : DrawingVisual
    {
        readonly double _radius;
        readonly double _bezelWidth;
        readonly Point _center;
        readonly Brush _bezelBrush;
        readonly Brush _faceBrush;

        public RoundGaugeFaceDrawingVisual(double radius, Point center, Brush bezelBrush, Brush faceBrush, double bezelWidth)
        {
            this._radius = radius;
            this._center = center;
            this._bezelBrush = bezelBrush;
            this._faceBrush = faceBrush;
            this._bezelWidth = bezelWidth;

            // DrawFace reads every field, so it must run after they are assigned; nothing redraws
            // later, so a different look needs a new instance.
            DrawFace();
        }

        private void DrawFace()
        {
            using (var drawingContext = this.RenderOpen())
            {
                var pen = new Pen(_bezelBrush, _bezelWidth);
                drawingContext.DrawEllipse(_faceBrush, pen, _center, _radius, _radius);
            }
        }
    }
}
