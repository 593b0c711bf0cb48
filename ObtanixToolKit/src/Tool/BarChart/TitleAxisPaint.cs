/*
 * Paints a bar chart's title and each bar's label along the title axis, using a grey brush unless
 * sampling is on. PaintTitleAxis picks the brush, draws the title and then asks each bar to paint
 * its own label in an equal slice of the rectangle. The slice comes from the rectangle's width for
 * vertical charts and its height otherwise. The two owned brushes are released by Dispose.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.ObjectModel;

namespace Obtanix.ToolKit.Tool.BarChart
{
    internal sealed class TitleAxisPaint
    {
        private readonly SolidBrush _textDisabledBrush = new SolidBrush(ControlPaint.ContrastControlDark);
        private readonly SolidBrush _textEnabledBrush = new SolidBrush(SystemColors.ControlText);
        private string _title;
        private ObservableCollection<Bar> _bars;
        /// <summary>
        /// Reset to one of the two owned brushes on each paint; it is never disposed separately.
        /// </summary>
        private Brush _currentBrush;

        public TitleAxisPaint(ObservableCollection<Bar> bars)
        {
            Bars = bars;
            _currentBrush = _textDisabledBrush;
        }

        /// <summary>
        /// Releases both owned brushes, so no painting may follow.
        /// </summary>
        public void Dispose()
        {
            _textDisabledBrush.Dispose();
            _textEnabledBrush.Dispose();
        }

        public ObservableCollection<Bar> Bars
        {
            set
            {
                _bars = value;
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        public void PaintTitleAxis(Graphics graphics, ChartOrientation orientation, bool isSampling, Rectangle rect)
        {
            _currentBrush = _textDisabledBrush;
            if (isSampling)
            {
                _currentBrush = _textEnabledBrush;
            }

            PaintTitle(graphics, orientation, rect);
            PaintBarTitles(graphics, orientation, rect);
        }

        public int GetTitleSize(Graphics graphics)
        {
            // The title's text height with the default font, rounded to whole pixels.
            return Convert.ToInt32(graphics.MeasureString(_title, SystemFonts.DefaultFont).Height);
        }

        private void PaintBarTitles(Graphics graphics, ChartOrientation orientation, Rectangle rect)
        {
            if (_bars.Count == 0 )
            {
                return;
            }

            if (orientation.Equals(ChartOrientation.Vertical))
            {
                for (int i = 0; i < _bars.Count; i++)
                {
                    // Integer division drops the remainder: a width of 250 over 3 bars gives
                    // slices of 83 pixels.
                    _bars[i].PaintBarLabel(graphics, i, orientation, _currentBrush, rect.Width / _bars.Count, rect, graphics.MeasureString(_title, SystemFonts.DefaultFont).Height);
                }
            }
            else
            {
                for (int i = 0; i < _bars.Count; i++)
                {
                    _bars[i].PaintBarLabel(graphics, i, orientation, _currentBrush, rect.Height / _bars.Count, rect, graphics.MeasureString(_title, SystemFonts.DefaultFont).Height);
                }
            }
        }

        private void PaintTitle(Graphics graphics, ChartOrientation orientation, Rectangle rect)
        {
            SizeF verticalMeasure = graphics.MeasureString(_title, SystemFonts.DefaultFont);
            var previousMeasure = graphics.MeasureString(_title, SystemFonts.DefaultFont);

            if (orientation.Equals(ChartOrientation.Vertical))
            {
                // Centers the title horizontally and places it at the rectangle's bottom edge:
                // with X 10, width 200 and text width 60 it starts at x 80.
                float titleX = rect.Width / 2 - verticalMeasure.Width / 2 + rect.X;
                graphics.DrawString(_title, SystemFonts.DefaultFont, _currentBrush, titleX, rect.Height + rect.Y - previousMeasure.Height);
            }
            else
            {
                // With the -90 degree rotation the text runs upward from its start point, so
                // starting half its length below the vertical center centers it on that center.
                graphics.TranslateTransform(0, rect.Height / 2 + verticalMeasure.Width / 2 + rect.Y);
                graphics.RotateTransform(-90, System.Drawing.Drawing2D.MatrixOrder.Prepend);
                graphics.DrawString(_title, SystemFonts.DefaultFont, _currentBrush, 0, 0);
                graphics.ResetTransform();
            }
        }
    }
}
