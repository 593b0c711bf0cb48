/*
 * Draws the value axis of a bar chart onto a caller-supplied Graphics: a title, the minimum and
 * maximum labels, major and minor tick marks with interpolated labels, and optionally the
 * threshold and reference lines. The range, grid counts, title and collections are set through the
 * properties before PaintGridAxis is called. PaintGridAxis stores the text brush in _currentBrush,
 * and every private paint step draws with it, so that brush is chosen before any of them run.
 * Steps that move the origin call ResetTransform when done, which leaves the Graphics with an
 * identity transform. GetGridTitleSize and GetMaxGridValueSize report how much room the title and
 * value labels need.
 */
#region Using Directives

using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Obtanix.ToolKit.ColorRepresentations;

#endregion

namespace Obtanix.ToolKit.Tool.BarChart
{
  internal sealed class GridAxisPaint
  {
    private ObservableCollection<Threshold> _thresholds;
    private ObservableCollection<Threshold> _referenceLines;
    /// <summary>
    /// One dash-dot pen, styled in the constructor, draws every tick mark; Dispose releases it
    /// together with both brushes, so nothing may be painted after Dispose.
    /// </summary>
    private readonly Pen _gridPen = new Pen(SystemColors.ControlText);
    private readonly SolidBrush _textDisabledBrush = new SolidBrush(ControlPaint.ContrastControlDark);
    private readonly SolidBrush _textEnabledBrush = new SolidBrush(SystemColors.ControlText);
    private string _title;
    private float _minimumRange;
    private float _maximumRange;
    /// <summary>
    /// Number of equal sections the axis is split into; interior major ticks are drawn at sections
    /// 1 to MajorGrid-1, and zero or less turns off major ticks, their labels and the minor grid.
    /// </summary>
    private int _majorGrid;
    /// <summary>
    /// Number of subdivisions inside each major section; zero or less turns off minor ticks.
    /// </summary>
    private int _minorGrid;
    private bool _paintThresholds;
    /// <summary>
    /// Reassigned at the start of every PaintGridAxis call, so the private paint methods depend on
    /// that call having run first.
    /// </summary>
    private Brush _currentBrush;
    private SerializableColor _defaultBarColor;

    private const int TextOffset = 10;
    private const int MajorGridMarkLength = 10;
    private const int MinorGridMarkLength = 5;

    public GridAxisPaint(ObservableCollection<Threshold> thresholds, ObservableCollection<Threshold> referenceLines)
    {
      this._gridPen.DashStyle = DashStyle.DashDot;

      Thresholds = thresholds;
      ReferenceLines = referenceLines;
    }

    public void Dispose()
    {
      this._gridPen.Dispose();
      this._textDisabledBrush.Dispose();
      this._textEnabledBrush.Dispose();
    }    

    public SerializableColor DefaultBarColor
    {
      set { this._defaultBarColor = value; }
    }

    public bool DisplayThresholds
    {
      get { return this._paintThresholds; }
      set { this._paintThresholds = value; }
    }

    public int MajorGrid
    {
      get { return this._majorGrid; }
      set { this._majorGrid = value; }
    }

    public int MinorGrid
    {
      get { return this._minorGrid; }
      set { this._minorGrid = value; }
    }

    public ObservableCollection<Threshold> Thresholds
    {
      set { this._thresholds = value; }
    }

    public ObservableCollection<Threshold> ReferenceLines
    {
      set { this._referenceLines = value; }
    }

    public float MinimumRange
    {
      set { this._minimumRange = value; }
    }


    public float MaximumRange
    {
      set { this._maximumRange = value; }
    }

    public string Title
    {
      get { return this._title; }
      set { this._title = value; }
    }
    
    public void PaintGridAxis(Graphics graphics, ChartOrientation orientation, bool isSampling, Rectangle rect)
    {
      // Text is drawn with the disabled brush unless the chart is sampling.
      this._currentBrush = this._textDisabledBrush;
      if (isSampling)
      {
        this._currentBrush = this._textEnabledBrush;
      }

      // Order matters: threshold and reference lines come last so they are drawn over the grid,
      // and PaintMajorGrid itself goes on to paint the major labels and the minor grid.
      PaintTitle(graphics, orientation, rect);
      
      PaintMinAndMax(graphics, orientation, rect);
      PaintMajorGrid(graphics, orientation, rect);

      if (this._paintThresholds)
      {
        PaintThresholdsAndReferenceLines(graphics, orientation, this._thresholds, rect);
        PaintThresholdsAndReferenceLines(graphics, orientation, this._referenceLines, rect);
      }
    }

    public int GetGridTitleSize(Graphics graphics)
    {
      // Height of the title in the default font, truncated to whole pixels.
      return (int)graphics.MeasureString(this._title, SystemFonts.DefaultFont).Height;
    }

    /// <summary>
    /// Vertical charts need the width of the wider of the two range labels, horizontal ones the
    /// label height; TextOffset is added in both cases. Example: vertical labels 18 and 24 pixels
    /// wide give 24 + 10 + 10 = 44.
    /// </summary>
    public int GetMaxGridValueSize(Graphics graphics, ChartOrientation orientation)
    {
      int maxSize = 0;
      if (orientation.Equals(ChartOrientation.Vertical))
      {
        SizeF maxStringSize = graphics.MeasureString(this._maximumRange.ToString(), SystemFonts.DefaultFont);
        SizeF minStringSize = graphics.MeasureString(this._minimumRange.ToString(), SystemFonts.DefaultFont);
        maxSize = (int)(System.Math.Max(maxStringSize.Width, minStringSize.Width) + TextOffset);
      }
      else
      {
        maxSize = (int)graphics.MeasureString(this._maximumRange.ToString(), SystemFonts.DefaultFont).Height;
      }

      maxSize += TextOffset;
      return maxSize;
    }

    private SerializableColor FindCurrentLineColor(float value)
    {
      // Starts from the default bar color and lets each in-range threshold, in collection order,
      // replace it; previousThreshold is passed by ref so each check sees the bound left by the
      // one before. The lookup always walks _thresholds, even when reference lines are being
      // drawn.
      SerializableColor colorToUse = _defaultBarColor;
      float previousThreshold = this._minimumRange; // this is set so that if the top threshold is not used, the bar will be
      // set inside the shortest threshold
      foreach (Threshold threshold in this._thresholds)
      {
        if (threshold.Value >= this._minimumRange && threshold.Value <= this._maximumRange)
        {
          colorToUse = threshold.CheckThresholdLineColor(value, ref previousThreshold, colorToUse);
        }
      }

      return colorToUse;
    }
    
    private void PaintTitle(Graphics graphics, ChartOrientation orientation, Rectangle rect)
    {
      SizeF stringSize = graphics.MeasureString(this._title, SystemFonts.DefaultFont);
      if (orientation.Equals(ChartOrientation.Vertical))
      {
        float xStart;
        // A null collection counts as empty, so either collection may be null for a vertical
        // chart.
        if ((this._thresholds != null && this._thresholds.Count > 0) || (this._referenceLines != null && this._referenceLines.Count > 0))
        {
          xStart = rect.X;
        }
        else
        {
          // With no lines to label, the title sits just left of the value labels. Example: X 0,
          // width 100 and label room 44 give 100 - 44 + 0 - 10 = 46.
          xStart = rect.Width - GetMaxGridValueSize(graphics, orientation) + rect.X - TextOffset;
        }

        // After the -90 degree rotation the text runs upward from the origin, so the origin is
        // moved half the text width below the vertical centre. Example: Y 0, height 200 and text
        // 60 wide put the origin at 130, and the text spans 130 up to 70. rect.Height / 2 is
        // integer division.
        graphics.TranslateTransform(xStart, rect.Height / 2 + stringSize.Width / 2 + rect.Y);
        // Prepend applies the rotation before the translation, so the text turns about the
        // translated point and not about the control origin.
        graphics.RotateTransform(-90, MatrixOrder.Prepend);
        graphics.DrawString(this._title, SystemFonts.DefaultFont, this._currentBrush, 0, 0);
        graphics.ResetTransform();
      }
      else
      {
        // Centres the title horizontally; rect.Width / 2 uses integer division before the float
        // arithmetic.
        float xStart = rect.Width / 2 - stringSize.Width / 2 + rect.X;
        float yStart;
        // As in the vertical branch, a null collection counts as empty, so either collection may
        // be null for a horizontal chart.
        if ((this._thresholds != null && this._thresholds.Count > 0) || (this._referenceLines != null && this._referenceLines.Count > 0))
        {
          // With lines present the title goes at the bottom edge; otherwise it sits one title
          // height plus TextOffset below the top, under the range labels.
          yStart = rect.Y + rect.Height - stringSize.Height;
        }
        else
        {
          yStart = rect.Y + stringSize.Height + TextOffset;
        }

        graphics.DrawString(this._title, SystemFonts.DefaultFont, this._currentBrush, xStart, yStart);
      }
    }

    private void PaintThresholdsAndReferenceLines(Graphics graphics, ChartOrientation orientation, ObservableCollection<Threshold> dataCollection, Rectangle rect)
    {
      if (dataCollection == null)
      {
          return;
      }
      
      // Skips painting while both range ends are zero, because the scale divisor below would then
      // be zero.
      if (this._maximumRange == 0 && this._minimumRange == 0)
      {
          return;
      }

      SizeF titleSize = graphics.MeasureString(this._title, SystemFonts.DefaultFont);
      float parallelAxisMargin;
      float parallelAxis;
      float scale;
      int maxLineLength;
      if (orientation.Equals(ChartOrientation.Vertical))
      {
        // Pixels per value unit. Example: height 200 and range 0 to 100 give 2, a margin of X plus
        // the title height (the title column on the left), and an axis position of Y + 200.
        scale = rect.Height / (_maximumRange - this._minimumRange);
        parallelAxisMargin = rect.X + titleSize.Height;
        parallelAxis = rect.Y + this._maximumRange * scale;
        maxLineLength = rect.Width;
      }
      else
      {
        scale = rect.Width / (this._maximumRange - this._minimumRange);
        // Example: X 0, width 300 and range 0 to 100 give a scale of 3 and a margin of 300 + 0 -
        // 300 = 0; the axis position is the bottom edge minus the title height, where the title is
        // drawn in this case.
        parallelAxisMargin = rect.Width + rect.X - (this._maximumRange * scale);
        parallelAxis = rect.Y + rect.Height - titleSize.Height;
        maxLineLength = rect.Height;
      }

      foreach (Threshold setting in dataCollection)
      {
        // No point in periodically looping to see if this line should be drawn when we know it is not in range.
        if (setting.Value > this._maximumRange || setting.Value < this._minimumRange)
        {
            continue;
        }

        // A line set to AboveColor gets its fixed color; any other line gets the
        // FindCurrentLineColor delegate to choose its color.
        if (setting.LineColor.Equals(Threshold.ThresholdLineColor.AboveColor))
        {
          setting.DrawThresholdText(graphics, orientation, setting.AboveColor, scale, parallelAxisMargin, parallelAxis, maxLineLength);
        }
        else
        {
          setting.DrawThresholdText(graphics, orientation, new Threshold.FindCurrentLineColorDelegate(FindCurrentLineColor), scale, parallelAxisMargin, parallelAxis, maxLineLength);
        }
      }
    }

    private void PaintMinAndMax(Graphics graphics, ChartOrientation orientation, Rectangle rect)
    {
      PaintMinimumGridValue(graphics, orientation, rect);
      PaintMaximumGridValue(graphics, orientation, rect);
    }

    private void PaintMinimumGridValue(Graphics graphics, ChartOrientation orientation, Rectangle rect)
    {
      SizeF stringSize = graphics.MeasureString(this._minimumRange.ToString(), SystemFonts.DefaultFont);

      float xStart, yStart;
      if (orientation.Equals(ChartOrientation.Vertical))
      {
        // The label is right-aligned TextOffset left of rect.Width and vertically centred on the
        // bottom edge, which is the minimum end of a vertical axis.
        xStart = rect.Width - stringSize.Width - TextOffset;
        yStart = rect.Height + rect.Y - stringSize.Height / 2;

        //draw the lines on the axis
        graphics.DrawLine(this._gridPen, rect.Width - MajorGridMarkLength, rect.Height + rect.Y, rect.Width, rect.Height + rect.Y);
      }
      else
      {
        // The label is centred horizontally on the left edge and placed TextOffset below the top.
        xStart = rect.X - stringSize.Width / 2;
        yStart = rect.Y + TextOffset;

        //draw the lines on the axis
        graphics.DrawLine(this._gridPen, rect.Width + rect.X, rect.Y, rect.Width + rect.X, rect.Y + MajorGridMarkLength);
      }

      graphics.DrawString(this._minimumRange.ToString(), SystemFonts.DefaultFont, this._currentBrush, xStart, yStart);
    }

    private void PaintMaximumGridValue(Graphics graphics, ChartOrientation orientation, Rectangle rect)
    {
      SizeF stringSize = graphics.MeasureString(this._maximumRange.ToString(), SystemFonts.DefaultFont);

      float xStart, yStart;
      if (orientation.Equals(ChartOrientation.Vertical))
      {
        // The label is vertically centred on the top edge, which is the maximum end of a vertical
        // axis.
        xStart = rect.Width - stringSize.Width - TextOffset;
        yStart = rect.Y - stringSize.Height / 2f;

        //draw the lines on the axis
        graphics.DrawLine(this._gridPen, rect.Width - MajorGridMarkLength, rect.Y, rect.Width, rect.Y);
      }
      else
      {
        // The label is centred horizontally on the right edge of the horizontal axis.
        xStart = rect.Width + rect.X - stringSize.Width / 2;
        yStart = rect.Y + TextOffset;

        //draw the lines on the axis
        graphics.DrawLine(this._gridPen, rect.X, rect.Y, rect.X, rect.Y + MajorGridMarkLength);
      }

      graphics.DrawString(this._maximumRange.ToString(), SystemFonts.DefaultFont, this._currentBrush, xStart, yStart);
    }

    private void PaintMajorGrid(Graphics graphics, ChartOrientation orientation, Rectangle rect)
    {
      if (this._majorGrid <= 0)
      {
          return;
      }

      if (this._maximumRange == 0 && this._minimumRange == 0)
      {
          return;
      }
      if (orientation.Equals(ChartOrientation.Vertical))
      {
        // Section height. Example: height 200 and MajorGrid 4 give 50, with ticks at 50, 100 and
        // 150; both ends are skipped because the min and max ticks are already there.
        float scale = (float)rect.Height / (float)this._majorGrid;
        // Moves the origin so ticks from 0 to MajorGridMarkLength end exactly at rect.Width.
        graphics.TranslateTransform(rect.Width - MajorGridMarkLength, rect.Y, MatrixOrder.Prepend);

        for (int i = 1; i < this._majorGrid; i++)
        {
          graphics.DrawLine(this._gridPen, 0, scale * i, MajorGridMarkLength, scale * i);
        }
      }
      else
      {
        float scale = (float)rect.Width / (float)this._majorGrid;
        graphics.TranslateTransform(rect.X, rect.Y, MatrixOrder.Prepend);

        for (int i = 1; i < this._majorGrid; i++)
        {
          graphics.DrawLine(this._gridPen, scale * i, 0, scale * i, MajorGridMarkLength);
        }
      }

      // The labels and the minor grid each set their own translation, so the transform is cleared
      // before calling them.
      graphics.ResetTransform();
      PaintMajorScaleValues(graphics, orientation, rect);

      PaintMinorGrid(graphics, orientation, rect);
    }

    private void PaintMajorScaleValues(Graphics graphics, ChartOrientation orientation, Rectangle rect)
    {
      graphics.TranslateTransform(rect.X, rect.Y, MatrixOrder.Prepend);

      if (orientation.Equals(ChartOrientation.Vertical))
      {
        float scale = (float)rect.Height / (float)this._majorGrid;
        // Value step per section. Vertical labels count down from the maximum because the top is
        // the maximum. Example: range 0 to 100 and 4 sections give 75, 50 and 25 at y 50, 100 and
        // 150.
        float gaugeScale = (this._maximumRange - this._minimumRange) / _majorGrid;

        for (int i = 1; i < this._majorGrid; i++)
        {
          // The cast truncates toward zero, so 12.5 shows as 12 and -37.5 as -37.
          int currentValue = (int)(this._maximumRange - gaugeScale * i);
          SizeF stringSize = graphics.MeasureString(currentValue.ToString(), SystemFonts.DefaultFont);

          float xStart = rect.Width - stringSize.Width - TextOffset;

          graphics.DrawString(currentValue.ToString(), SystemFonts.DefaultFont, this._currentBrush, xStart, (i * scale) - stringSize.Height / 2);
        }
      }
      else
      {
        float scale = rect.Width / (float)this._majorGrid;
        float gaugeScale = (this._maximumRange - this._minimumRange) / this._majorGrid;

        for (int i = 1; i < this._majorGrid; i++)
        {
          // Horizontal labels count up from the minimum, left to right, matching the min label on
          // the left and the max label on the right.
          int currentValue = (int)(this._minimumRange + gaugeScale * i);
          SizeF stringSize = graphics.MeasureString(currentValue.ToString(), SystemFonts.DefaultFont);
          float xStart = i * scale - stringSize.Width / 2;

          graphics.DrawString(currentValue.ToString(), SystemFonts.DefaultFont, this._currentBrush, xStart, TextOffset);
        }
      }
      graphics.ResetTransform();
    }

    private void PaintMinorGrid(Graphics graphics, ChartOrientation orientation, Rectangle rect)
    {
      // If none of the settings for the grid are set don't do anything.
      if (this._majorGrid <= 0 || this._minorGrid <= 0)
      {
          return;
      }

      if (this._maximumRange == 0 && this._minimumRange == 0)
      {
          return;
      }

      if (orientation.Equals(ChartOrientation.Vertical))
      {
        float scaleMajor = (float)rect.Height / (float)this._majorGrid;
        // Example: height 200, MajorGrid 4 and MinorGrid 5 give sections of 50 and steps of 10.
        // Each section gets ticks at 10, 20, 30 and 40 past its start; j starts at 1 so no tick
        // lands on a major tick. i includes section 0, the one touching the top edge.
        float scale = scaleMajor / this._minorGrid;
        // The shorter minor ticks are also moved to end flush at rect.Width.
        graphics.TranslateTransform(rect.Width - MinorGridMarkLength, rect.Y, MatrixOrder.Prepend);

        for (int i = 0; i < this._majorGrid; i++)
        {
          for (int j = 1; j < this._minorGrid; j++)
          {
            float offset = i * scaleMajor + j * scale;
            graphics.DrawLine(this._gridPen, 0, offset, MinorGridMarkLength, offset);
          }
        }
      }
      else
      {
        float scaleMajor = (float)rect.Width / (float)this._majorGrid;
        float scale = scaleMajor / this._minorGrid;
        graphics.TranslateTransform(rect.X, rect.Y, MatrixOrder.Prepend);
        for (int i = 0; i < this._majorGrid; i++)
        {
          for (int j = 1; j < this._minorGrid; j++)
          {
            float offset = i * scaleMajor + j * scale;
            graphics.DrawLine(this._gridPen, offset, 0, offset, MinorGridMarkLength);
          }
        }
      }

      graphics.ResetTransform();
    }
  }
}
