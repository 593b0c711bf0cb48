/*
 * Builds small frozen 16x16 images that show one color, either as a square or as a circle, for use
 * as tree node icons. Each method stacks a transparent full-size shape under a smaller filled
 * shape with a dark gray outline, so the image always spans 16x16 while the visible swatch sits
 * inset.
 */
using System.Windows;
using System.Windows.Media;

namespace Obtanix.ToolKit.Design.ToolTree
{
    public class ColorSwatch
    {
        public static ImageSource Square(Color color)
        {
            // The transparent 16x16 rectangle sets the drawing's bounds; without it the image
            // would shrink to the inner shape plus its stroke.
            var backgroundDrawing = new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, 16, 16)));
            // The 1-wide pen is centered on the edge at 2.5, so the stroke covers 2.0 to 3.0 and
            // 13.0 to 14.0 and falls on whole pixels.
            var fillDrawing = new GeometryDrawing
                {
                    Pen = new Pen(Brushes.DarkGray, 1),
                    Brush = new SolidColorBrush(color),
                    Geometry = new RectangleGeometry(new Rect(2.5, 2.5, 11, 11)),
                };
            var drawingImage = new DrawingImage(new DrawingGroup
                {
                    Children = { backgroundDrawing, fillDrawing },
                });
            // A frozen image cannot be changed, and WPF can share it without tracking changes.
            drawingImage.Freeze();
            return drawingImage;
        }

        public static ImageSource Circle(Color color)
        {
            var backgroundDrawing = new GeometryDrawing(Brushes.Transparent, null, new EllipseGeometry(new Rect(0, 0, 16, 16)));
            var fillDrawing = new GeometryDrawing
                {
                    Pen = new Pen(Brushes.DarkGray, 0.5),
                    Brush = new SolidColorBrush(color),
                    Geometry = new EllipseGeometry(new Rect(3.5, 3.5, 10, 10)),
                };
            var drawingImage = new DrawingImage(new DrawingGroup
                {
                    Children = { backgroundDrawing, fillDrawing },
                });
            drawingImage.Freeze();
            return drawingImage;
        }
    }
}
