/*
 * Draws one line of text centered on a given point, at font size 11 in the given color with
 * invariant culture, once at construction.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Obtanix.ToolKit.Tool
{
    internal class TextDrawingVisual : DrawingVisual
    {
        readonly Point _centerPosition;
        readonly Color _color;
        readonly FontFamily _fontFamily;
        readonly string _text;

        public TextDrawingVisual(Point centerPosition, Color color, FontFamily fontFamily, string text)
        {
            this._centerPosition = centerPosition;
            this._color = color;
            this._fontFamily = fontFamily;
            this._text = text;

            this.DrawText();
        }

        void DrawText()
        {
            // Null, empty or whitespace text returns before RenderOpen, so the visual has no
            // drawing content.
            if (string.IsNullOrWhiteSpace(_text))
            {
                return;
            }

            using (var drawingContext = this.RenderOpen())
            {
                var ft = new FormattedText(_text, CultureInfo.InvariantCulture,
                    FlowDirection.LeftToRight, new Typeface(_fontFamily.ToString()), 11,
                    new SolidColorBrush(_color));

                // Subtracts half the measured width and height: text 30 wide and 14 high centered
                // at (100, 50) starts at (85, 43).
                var location = new Point(_centerPosition.X - ft.Width / 2,
                    _centerPosition.Y - ft.Height / 2);

                drawingContext.DrawText(ft, location);
            }
        }
    }
}
