/*
 * Draws the parts of an XY chart in WPF. An Axis element rebuilds its tick marks, optional axis
 * line and numeric labels whenever its size or any of its dependency properties changes.
 * Standalone DrawingVisuals draw the background, grid lines and data series, and a converter sets
 * legend swatch visibility. Each visual renders in its constructor from the bounds, colors and
 * Transform it receives; only the data-series visual redraws afterwards, when its series or points
 * report changes. The axis, grid and label code share one convention: a data-unit interval becomes
 * a pixel distance by transforming the point (interval, interval).
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool.PlottingData;


namespace Obtanix.ToolKit.Tool.XYChart
{
    /// <summary>
    /// Element with no template or children of its own: it owns a list of DrawingVisuals, registers
    /// them as visual and logical children, and discards and rebuilds the whole list on every
    /// relevant change.
    /// </summary>
    internal class Axis : FrameworkElement
    {
        #region Construction & Intialization
        public Axis()
        {
            // Layout size is only known after arrangement, so the visuals are first built when the
            // element gets a size, and rebuilt on every later resize.
            this.SizeChanged += new SizeChangedEventHandler(Axis_SizeChanged);
        }
        #endregion
        #region Dependency Properties
        /// <summary>
        /// Distance between tick marks and labels, in data units. It has no explicit default, so it
        /// is 0 until set; the label visual treats an interval of 0 or less as "first and last
        /// labels only".
        /// </summary>
        public static readonly DependencyProperty IntervalProperty =
            DependencyProperty.Register(
                "Interval", typeof(double), typeof(Axis),
                new UIPropertyMetadata(OnIntervalChanged));


        public double Interval
        {
            get { return (double)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }


        private static void OnIntervalChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Axis axis = (Axis)d;
            axis.PopulateDrawingVisuals();
        }








        /// <summary>
        /// ScaleHigh and ScaleLow share OnScaleChanged. Their difference is the data range that
        /// PopulateDrawingVisuals divides the padded width and height by to build the scale.
        /// </summary>
        public static readonly DependencyProperty ScaleHighProperty =
            DependencyProperty.Register(
                "ScaleHigh", typeof(double), typeof(Axis),
                new UIPropertyMetadata(OnScaleChanged));


        public double ScaleHigh
        {
            get { return (double)GetValue(ScaleHighProperty); }
            set { SetValue(ScaleHighProperty, value); }
        }


        private static void OnScaleChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Axis axis = (Axis)d;
            axis.PopulateDrawingVisuals();
        }








        public static readonly DependencyProperty ScaleLowProperty =
            DependencyProperty.Register(
                "ScaleLow", typeof(double), typeof(Axis),
                new UIPropertyMetadata(OnScaleChanged));


        public double ScaleLow
        {
            get { return (double)GetValue(ScaleLowProperty); }
            set { SetValue(ScaleLowProperty, value); }
        }








        /// <summary>
        /// Pixels removed from both ends of the axis along its orientation before the scale is
        /// computed, so the first and last tick and label sit inside the element instead of on its
        /// edge.
        /// </summary>
        public static readonly DependencyProperty ScalePaddingProperty =
            DependencyProperty.Register(
                "ScalePadding", typeof(double), typeof(Axis),
                new UIPropertyMetadata(OnScalePaddingChanged));


        public double ScalePadding
        {
            get { return (double)GetValue(ScalePaddingProperty); }
            set { SetValue(ScalePaddingProperty, value); }
        }


        private static void OnScalePaddingChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Axis axis = (Axis)d;
            axis.PopulateDrawingVisuals();
        }








        /// <summary>
        /// Used for the axis line, tick marks and label text alike; defaults to white.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register(
                "Color", typeof(Color), typeof(Axis),
                new UIPropertyMetadata(Colors.White, OnColorChanged));


        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }


        private static void OnColorChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Axis axis = (Axis)d;
            axis.PopulateDrawingVisuals();
        }








        /// <summary>
        /// Tick length in pixels (default 7). AddMarkerLabels also uses it to shift the label area
        /// past the ticks.
        /// </summary>
        public static readonly DependencyProperty MarkerLengthProperty =
            DependencyProperty.Register(
                "MarkerLength", typeof(double), typeof(Axis),
                new UIPropertyMetadata(7d, OnMarkerLengthChanged));


        public double MarkerLength
        {
            get { return (double)GetValue(MarkerLengthProperty); }
            set { SetValue(MarkerLengthProperty, value); }
        }


        private static void OnMarkerLengthChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Axis axis = (Axis)d;
            axis.PopulateDrawingVisuals();
        }








        /// <summary>
        /// Chooses whether padding, the axis line, ticks and labels run along the X or the Y
        /// direction; defaults to horizontal.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(
                "Orientation", typeof(AxisOrientation), typeof(Axis),
                new UIPropertyMetadata(AxisOrientation.Horizontal, OnOrientationChanged));


        public AxisOrientation Orientation
        {
            get { return (AxisOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }


        private static void OnOrientationChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Axis axis = (Axis)d;
            axis.PopulateDrawingVisuals();
        }








        public static readonly DependencyProperty MarkerThicknessProperty =
            DependencyProperty.Register(
                "MarkerThickness", typeof(double), typeof(Axis),
                new UIPropertyMetadata(1d, OnMarkerThicknessChanged));


        public double MarkerThickness
        {
            get { return (double)GetValue(MarkerThicknessProperty); }
            set { SetValue(MarkerThicknessProperty, value); }
        }


        private static void OnMarkerThicknessChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Axis axis = (Axis)d;
            axis.PopulateDrawingVisuals();
        }








        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register(
                "FontSize", typeof(double), typeof(Axis),
                new UIPropertyMetadata(10.0, OnFontSizeChanged));


        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }


        private static void OnFontSizeChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Axis axis = (Axis)d;
            axis.PopulateDrawingVisuals();
        }








        /// <summary>
        /// The default NumberFormat instance in the metadata is a single object shared by every
        /// Axis that doesn't set its own.
        /// </summary>
        public static readonly DependencyProperty NumberFormatProperty =
            DependencyProperty.Register(
                "NumberFormat", typeof(NumberFormat), typeof(Axis),
                new UIPropertyMetadata(new NumberFormat(), OnNumberFormatChanged));


        public NumberFormat NumberFormat
        {
            get { return (NumberFormat)GetValue(NumberFormatProperty); }
            set { SetValue(NumberFormatProperty, value); }
        }


        private static void OnNumberFormatChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Axis axis = (Axis)d;
            axis.PopulateDrawingVisuals();
        }








        /// <summary>
        /// Off by default; when on, a 2-pixel line is drawn along the unpadded bounds before the
        /// ticks.
        /// </summary>
        public static readonly DependencyProperty ShowAxisLineProperty =
            DependencyProperty.Register(
                "ShowAxisLine", typeof(bool), typeof(Axis),
                new UIPropertyMetadata(false, OnShowAxisLineChanged));


        public bool ShowAxisLine
        {
            get { return (bool)GetValue(ShowAxisLineProperty); }
            set { SetValue(ShowAxisLineProperty, value); }
        }


        private static void OnShowAxisLineChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Axis axis = (Axis)d;
            axis.PopulateDrawingVisuals();
        }

        #endregion
        #region Layout & Rendering

        /// <summary>
        /// Builds a new Typeface on each read, using a default-constructed FontFamily with normal
        /// style, weight and stretch.
        /// </summary>
        private Typeface Typeface
        {
            get
            {
                return new Typeface(new FontFamily(), FontStyles.Normal,
                    FontWeights.Normal, FontStretches.Normal);
            }
        }


        /// <summary>
        /// The only children of this element; VisualChildrenCount and GetVisualChild expose exactly
        /// this list to WPF.
        /// </summary>
        private List<DrawingVisual> _drawingVisuals = new List<DrawingVisual>();


        protected override int VisualChildrenCount
        {
            get { return _drawingVisuals.Count; }
        }


        /// <summary>
        /// Rebuilds everything from the current property values. Old visuals are removed first, so
        /// a zero-sized element ends up blank instead of showing stale ticks. Example for a
        /// horizontal axis 420 px wide with ScalePadding 10, ScaleLow 0 and ScaleHigh 100: the
        /// padded bounds are 400 px wide, the X scale is 400 / 100 = 4 px per unit, and an Interval
        /// of 10 places ticks 40 px apart.
        /// </summary>
        private void PopulateDrawingVisuals()
        {
            ClearExistingVisuals();

            Rect bounds = new Rect(0, 0, this.ActualWidth, this.ActualHeight);
            if (bounds.IsEmpty || bounds.Width == 0 || bounds.Height == 0)
            {
                return;
            }

            // The axis line uses the bounds before padding is removed, so it spans the full
            // element.
            if (ShowAxisLine)
            {
                _drawingVisuals.Add(
                    new AxisLineDrawingVisual(
                        bounds, this.Color, this.Orientation));
            }

            if (this.Orientation == AxisOrientation.Horizontal)
            {
                // Inflate with a negative amount shrinks each side, so the width drops by twice
                // ScalePadding and the left edge moves right by ScalePadding.
                bounds.Inflate(-ScalePadding, 0);
            }
            else
            {
                bounds.Inflate(0, -ScalePadding);
            }

            // Only a scale, with no translation, so it turns interval lengths into pixel
            // distances; both axes use the same data range, so only the component matching
            // Orientation matters to the tick and label visuals.
            Transform scaleTransform = new ScaleTransform(bounds.Width / (this.ScaleHigh - this.ScaleLow), bounds.Height / (this.ScaleHigh - this.ScaleLow));

            _drawingVisuals.Add(
              new TickMarksDrawingVisual(
                  bounds, 
                  this.Color, 
                  this.MarkerThickness, 
                  this.Interval, 
                  0,
                  this.MarkerLength, 
                  this.Orientation,
                  scaleTransform));

            // Labels must be added after the tick marks because they go into the same list, and
            // the list order is the drawing order.
            AddMarkerLabels(bounds, scaleTransform);

            // The loop runs only after the list is complete, so every visual built above is
            // attached in a single pass.
            foreach (DrawingVisual drawingVisual in _drawingVisuals)
            {
                base.AddVisualChild(drawingVisual);
                base.AddLogicalChild(drawingVisual);
            }
        }


        /// <summary>
        /// Narrows the padded bounds to the strip beside the tick marks and adds the label visual
        /// for that strip.
        /// </summary>
        private void AddMarkerLabels(Rect bounds, Transform scaleTransform)
        {
            const int LabelPadding = 3;

            if (bounds.IsEmpty)
            {
                return;
            }

            // For a horizontal axis the height is reduced by MarkerLength + 3 in total and the
            // rect then moves down by half of that, so only the top edge moves down. With
            // MarkerLength 7 and a height of 30, the label strip starts 10 px down and is 20 px
            // tall.
            if (this.Orientation == AxisOrientation.Horizontal)
            {
                bounds.Inflate(0, -(this.MarkerLength + LabelPadding) / 2);
                // Inflate turns a rect that would get a negative size into Rect.Empty, and Offset
                // on an empty rect throws, so the check must come between the two calls.
                if (bounds.IsEmpty) { return; }
                bounds.Offset(0, (this.MarkerLength + LabelPadding) / 2);
            }
            else
            {
                // Same idea across the width: the strip loses MarkerLength + 3 from its right side
                // only, leaving room for the ticks, and the right-aligned labels end at the new
                // right edge.
                bounds.Inflate(-(this.MarkerLength + LabelPadding) / 2, 0);
                if (bounds.IsEmpty) { return; }
                bounds.Offset(-(this.MarkerLength + LabelPadding) / 2, 0);
            }

            MarkerLabelsDrawingVisual labelsDV =
                new MarkerLabelsDrawingVisual(
                    bounds,
                    this.Color,
                    this.Typeface,
                    this.FontSize,
                    this.Interval,
                    0,
                    this.ScaleLow,
                    this.ScaleHigh,
                    this.NumberFormat,
                    this.Orientation,
                    scaleTransform);

            _drawingVisuals.Add(labelsDV);
        }


        /// <summary>
        /// Detaches each visual from both the visual and the logical tree before clearing the list,
        /// so the element never keeps references to visuals it no longer reports as children.
        /// </summary>
        private void ClearExistingVisuals()
        {
            foreach (DrawingVisual drawingVisual in this._drawingVisuals)
            {
                RemoveVisualChild(drawingVisual);
                RemoveLogicalChild(drawingVisual);
            }

            this._drawingVisuals.Clear();
        }


        /// <summary>
        /// WPF walks children by index between 0 and VisualChildrenCount - 1; any other index is
        /// rejected.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= this._drawingVisuals.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return _drawingVisuals[index];
        }

        #endregion

        #region Event Handlers
        private void Axis_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            PopulateDrawingVisuals();
        }
        #endregion
    }


    /// <summary>
    /// One straight line of fixed thickness drawn once at construction: along the top edge for a
    /// horizontal axis, or the right edge for a vertical one.
    /// </summary>
    internal class AxisLineDrawingVisual : DrawingVisual
    {
        private Rect _bounds;
        private Color _color;
        private const double LineThickness = 2.0;
        private AxisOrientation _orientation;

        public AxisLineDrawingVisual(
          Rect bounds, Color color, AxisOrientation orientation)
        {
            this._bounds = bounds;
            this._color = color;
            this._orientation = orientation;

            DrawAxisLine();
        }


        private void DrawAxisLine()
        {
            using (DrawingContext drawingContext = RenderOpen())
            {
                // The brush is created from the stored color each time the line is drawn; nothing
                // else shares it.
                Pen pen =
                    new Pen(new SolidColorBrush(this._color), LineThickness);

                if (this._orientation == AxisOrientation.Horizontal)
                {
                    drawingContext.DrawLine(
                        pen,
                        new Point(this._bounds.Left, this._bounds.Top),
                        new Point(this._bounds.Right, this._bounds.Top));
                }
                else
                {
                    drawingContext.DrawLine(
                        pen,
                        new Point(this._bounds.Right, this._bounds.Top),
                        new Point(this._bounds.Right, this._bounds.Bottom));
                }
            }
        }
    }


    /// <summary>
    /// Filled, optionally dashed rectangle drawn once at construction.
    /// </summary>
    public class BackgroundDrawingVisual : DrawingVisual
    {
        private Rect _bounds;
        private Brush _fillBrush;
        private double _borderWidth;
        private Color _borderColor;
        private DashStyle _borderStyle;

        public BackgroundDrawingVisual(
            Rect bounds, Brush fillBrush, Color borderColor, DashStyle borderStyle, double borderWidth)
        {
            this._bounds = bounds;
            this._fillBrush = fillBrush;
            this._borderColor = borderColor;
            this._borderStyle = borderStyle;
            this._borderWidth = borderWidth;

            DrawBackground();
        }


        private void DrawBackground()
        {
            Pen borderPen = new Pen(new SolidColorBrush(this._borderColor), this._borderWidth);
            borderPen.DashStyle = this._borderStyle;

            using (DrawingContext drawingContext = this.RenderOpen())
            {
                // A pen stroke is centred on the rectangle outline, so shrinking each side by half
                // the border width keeps the whole stroke inside the given bounds. With a border
                // width of 2, the rect moves in 1 px on every side. This changes the stored field,
                // which is fine because DrawBackground is called only from the constructor.
                _bounds.Inflate(_borderWidth / -2, _borderWidth / -2);
                drawingContext.DrawRectangle(this._fillBrush, borderPen, _bounds);
            }
        }
    }
    

    /// <summary>
    /// Draws one DataSeries as a polyline with optional point markers, and stays subscribed to the
    /// series, its point collection and every point so that any change redraws it.
    /// </summary>
    internal class DataSeriesDrawingVisual : DrawingVisual
    {
        private readonly Rect _bounds;
        private readonly DataSeries _dataSeries;
        private readonly Transform _transform;

        public DataSeriesDrawingVisual(
            Rect bounds, DataSeries dataSeries, Transform transform)
        {
            this._bounds = bounds;
            this._dataSeries = dataSeries;
            this._transform = transform;

            // ValueChanged is wired straight to DrawDataSeries; the other events go through
            // handlers whose signatures match their event types.
            this._dataSeries.ValueChanged += DrawDataSeries;
            this._dataSeries.PropertyChanged += DataSeriesPropertyChanged;
            this._dataSeries.DataPoints.CollectionChanged +=
                DataPointsCollectionChanged;
            // Points already in the collection are subscribed here; points added later are
            // subscribed by DataPointsCollectionChanged.
            foreach (DataPoint dataPoint in this._dataSeries.DataPoints)
            {
                dataPoint.PropertyChanged += DataPointPropertyChanged;
            }

            // Clips drawing to the plot bounds, so transformed points that fall outside the
            // visible range are cut off instead of painting over neighbouring parts of the chart.
            this.VisualClip = new RectangleGeometry(bounds);

            DrawDataSeries();
        }


        private void DataPointPropertyChanged(
            object sender, PropertyChangedEventArgs e)
        {
            DrawDataSeries();
        }


        /// <summary>
        /// Keeps per-point subscriptions in step with the collection: removed points stop
        /// triggering redraws, and added points start. It then redraws for the new set of points.
        /// </summary>
        private void DataPointsCollectionChanged(
            object sender, NotifyCollectionChangedEventArgs e)
        {
            if(e.OldItems != null)
            {
                foreach(DataPoint dataPoint in e.OldItems)
                {
                    dataPoint.PropertyChanged -= DataPointPropertyChanged;
                }
            }

            if(e.NewItems != null)
            {
                foreach(DataPoint dataPoint in e.NewItems)
                {
                    dataPoint.PropertyChanged += DataPointPropertyChanged;
                }
            }

            DrawDataSeries();
        }


        private void DataSeriesPropertyChanged(
            object sender, PropertyChangedEventArgs e)
        {
            DrawDataSeries();
        }


        /// <summary>
        /// RenderOpen replaces the previous content even if nothing is drawn, so a series that is
        /// not valued ends up showing nothing rather than its last drawing.
        /// </summary>
        private void DrawDataSeries()
        {
            using (DrawingContext drawingContext = 
                this.RenderOpen())
            {
                if (!this._dataSeries.IsValued)
                {
                    return;
                }

                Color startColor = this._dataSeries.Color.WpfColor;
                // The gradient runs from the series color to the color returned by
                // MultiplyRgb(0.5f).
                Color endColor = this._dataSeries.Color.MultiplyRgb(0.5f);
                // An angle of 90 degrees runs the gradient from top to bottom. Freezing the brush
                // makes it unmodifiable, and WPF can then render it without tracking changes.
                LinearGradientBrush lineBrush = new LinearGradientBrush(
                    startColor, endColor, 90);
                lineBrush.Freeze();

                DrawConnectingLines(drawingContext, lineBrush);

                RadialGradientBrush datapointsBrush =
                    new RadialGradientBrush(startColor, endColor);
                // Moving the gradient origin to the upper left puts the light spot there, so point
                // markers look lit from that side.
                datapointsBrush.GradientOrigin = new Point(0.1, 0.1);
                datapointsBrush.Freeze();

                double dataPointSize = this._dataSeries.DataPointSize;
                // A single point has no line segment to show, so it is drawn as a stroked ellipse
                // whose pen width equals the point size.
                if(this._dataSeries.DataPoints.Count == 1)
                {
                    DrawDataPoints(
                        drawingContext,
                        new Pen(datapointsBrush, dataPointSize),
                        null,
                        new Size(dataPointSize, dataPointSize));
                }

                if (this._dataSeries.ShowDataPoints)
                {
                    DrawDataPoints(
                        drawingContext,
                        null,
                        datapointsBrush,
                        new Size(dataPointSize, dataPointSize));
                }
            }
        }

        /// <summary>
        /// Builds one figure starting at the first point, with a single stroked segment through the
        /// rest. IsClosed adds the edge back to the start. The transform is set on the geometry, so
        /// the coordinates are mapped but the pen thickness stays in pixels.
        /// </summary>
        private void DrawConnectingLines(DrawingContext drawingContext, Brush brush)
        {
            PointCollection points = new PointCollection();
            PathGeometry polyline = new PathGeometry();
            PathFigure pathFigure = new PathFigure();
            pathFigure.IsClosed = this._dataSeries.IsClosed;
            pathFigure.StartPoint = CreatePoint(this._dataSeries.DataPoints[0]);
            for(int i = 1; i < this._dataSeries.DataPoints.Count; i++)
            {
                points.Add(CreatePoint(this._dataSeries.DataPoints[i]));
            }
            pathFigure.Segments.Add(
                new PolyLineSegment(points, true));
            polyline.Figures.Add(pathFigure);

            polyline.Transform = this._transform;

            drawingContext.DrawGeometry(
                null,
                new Pen(brush, this._dataSeries.LineThickness),
                polyline);
        }


        /// <summary>
        /// Each point is mapped to pixels before drawing, so the marker size stays fixed instead of
        /// being stretched by the transform. DrawEllipse takes radii, so the size values are radii
        /// rather than diameters.
        /// </summary>
        private void DrawDataPoints(
            DrawingContext drawingContext, Pen pen, Brush brush, Size size)
        {
            foreach(DataPoint dataPoint in this._dataSeries.DataPoints)
            {
                Point point =
                    this._transform.Transform(this.CreatePoint(dataPoint));
                drawingContext.DrawEllipse(
                    brush, pen, point, size.Width, size.Height);
            }
        }


        private Point CreatePoint(DataPoint dataPoint)
        {
            return new Point(dataPoint.X, dataPoint.Y);
        }
    }

    
    /// <summary>
    /// Parallel dashed grid lines at a fixed data interval, drawn once at construction and clipped
    /// to their bounds.
    /// </summary>
    public class GridLineDrawingVisual : DrawingVisual
    {
        private readonly Rect _bounds;
        private readonly GridLineOrientation _orientation;
        private readonly Transform _transform;
        private readonly double _lineThickness;
        private readonly double _interval;
        private readonly double _intervalOffset;
        /// <summary>
        /// These initial values are always replaced by the constructor's arguments.
        /// </summary>
        private readonly Color _lineColor = Colors.Green;
        private readonly DashStyle _lineStyle = DashStyles.Dot;

        public GridLineDrawingVisual(
            Rect bounds,
            Color lineColor,
            DashStyle lineStyle,
            double lineThickness,
            double interval,
            double intervalOffset,
            GridLineOrientation orientation,
            Transform transform)
        {
            this._bounds = bounds;
            this._orientation = orientation;
            this._transform = transform;

            this._lineColor = lineColor;
            this._lineStyle = lineStyle;
            this._lineThickness = lineThickness;
            this._interval = interval;
            this._intervalOffset = intervalOffset;
            
            this.VisualClip = new RectangleGeometry(this._bounds);

            DrawGridLines();
        }


        private void DrawGridLines()
        {
            using (DrawingContext drawingContext = RenderOpen())
            {
                Pen pen = new Pen(
                    new SolidColorBrush(this._lineColor), this._lineThickness);
                pen.DashStyle = this._lineStyle;

                // Transforming (interval, interval) gives the pixel spacing between lines in both
                // directions; the orientation decides which component is used.
                Point divisionInterval = this._transform.Transform(
                    new Point(this._interval, this._interval));
                Point divisionOffset = this._transform.Transform(
                    new Point(this._intervalOffset, this._intervalOffset));

                if (this._orientation == GridLineOrientation.Vertical)
                {
                    DrawVerticalLines(
                        drawingContext, pen, divisionInterval, divisionOffset);
                }
                else
                {
                    DrawHorizontalLines(
                        drawingContext, pen, divisionInterval, divisionOffset);
                }
            }
        }


        /// <summary>
        /// The count is the number of spacings that fit in the width, rounded up. With a width of
        /// 400 and a spacing of 40 it is 10, giving lines at 40 through 360 px from the left edge.
        /// Index 0 is skipped when there is no offset, because that line would sit on the left edge
        /// itself. A final line on the right edge is then added whenever the interval is positive.
        /// </summary>
        private void DrawVerticalLines(DrawingContext drawingContext, Pen pen, Point divisionInterval, Point divisionOffset)
        {
            int verticalLinesCount = (int)Math.Ceiling(_bounds.Width / divisionInterval.X);

            double x = 0;
            for (int count = 0; count < verticalLinesCount; count++)
            {
                if(count==0 && divisionOffset.X == 0)
                {
                    continue;
                }

                x = this._bounds.Left + divisionInterval.X * count + divisionOffset.X;

                drawingContext.DrawLine(
                    pen,
                    new Point(x, _bounds.Bottom),
                    new Point(x, this._bounds.Top));
            }

            if(this._interval > 0)
            {
                drawingContext.DrawLine(
                    pen, 
                    this._bounds.BottomRight, 
                    this._bounds.TopRight);
            }
        }


        /// <summary>
        /// Mirror of DrawVerticalLines measured upward from the bottom edge: with no offset, the
        /// line on the bottom edge is skipped, and a closing line along the top edge is added when
        /// the interval is positive.
        /// </summary>
        private void DrawHorizontalLines(DrawingContext drawingContext, Pen pen, Point divisionInterval, Point divisionOffset)
        {
            int horizontalLinesCount = (int)Math.Ceiling(_bounds.Height / divisionInterval.Y);

            double y = 0;
            for (int count = 0; count < horizontalLinesCount; count++)
            {
                if(count==0 && divisionOffset.Y == 0)
                {
                    continue;
                }

                y = this._bounds.Bottom - divisionInterval.Y * count - divisionOffset.Y;

                drawingContext.DrawLine(
                    pen,
                    new Point(this._bounds.Left, y),
                    new Point(this._bounds.Right, y));
            }

            if (this._interval > 0)
            {
                drawingContext.DrawLine(
                    pen, 
                    this._bounds.TopLeft, 
                    this._bounds.TopRight);
            }
        }
    }
    

    /// <summary>
    /// Draws the numeric labels for an axis. It measures all the values to find the widest, fits a
    /// single font size to one interval's space, then draws the low and high values at the ends and
    /// the intermediate values at each interval.
    /// </summary>
    internal class MarkerLabelsDrawingVisual : DrawingVisual
    {
        private readonly Rect _bounds;
        private readonly Color _color;
        private readonly Typeface _typeface;
        /// <summary>
        /// Not readonly because the value is replaced twice during drawing: by the measuring size
        /// in GetWidestScaleValue, and then by the fitted size.
        /// </summary>
        private double _fontSize = 12.0;
        private readonly double _interval;
        private readonly double _intervalOffset;
        private readonly double _scaleLow;
        private readonly double _scaleHigh;
        private readonly NumberFormat _numberFormat;
        private readonly AxisOrientation _orientation;
        private readonly Transform _transform;
        /// <summary>
        /// Extra width added on each side of the measured text, in measuring-font units, so that
        /// neighbouring labels keep a gap after fitting.
        /// </summary>
        private const int LabelPadding = 50;
        private const float SmallestFontSize = 1.0f;
        private const float LargestFontSize = 2000.0f;


        public MarkerLabelsDrawingVisual(
            Rect bounds,
            Color color,
            Typeface typeFace,
            double fontSize,
            double interval,
            double intervalOffset,
            double scaleLow,
            double scaleHigh,
            NumberFormat numberFormat,
            AxisOrientation orientation,
            Transform transform)            
        {
            this._bounds = bounds;
            this._color = color;
            this._typeface = typeFace;
            this._fontSize = fontSize;
            this._interval = interval;
            this._intervalOffset = intervalOffset;
            this._scaleLow = scaleLow;
            this._scaleHigh = scaleHigh;
            this._numberFormat = numberFormat;
            this._orientation = orientation;
            this._transform = transform;

            DrawLabels();
        }


        /// <summary>
        /// The NumberFormat's string form is used as the .NET numeric format string, and the text
        /// is formatted in the current culture.
        /// </summary>
        internal static FormattedText GetFormattedText(
            double value,
            NumberFormat numberFormat,
            Typeface typeface,
            double fontSize,
            Color color)
        {

            return new FormattedText(
                value.ToString(numberFormat.ToString()),
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                fontSize,
                new SolidColorBrush(color));
        }


        private FormattedText GetFormattedText(double value)
        {
            FormattedText formattedText =
                GetFormattedText(value, this._numberFormat, this._typeface, this._fontSize, this._color);

            // With no maximum text width set, Center alignment centres the text on the x of the
            // drawing origin and Right alignment ends it there. Horizontal labels therefore centre
            // on their ticks, and vertical labels end at the bounds' right edge.
            if (this._orientation == AxisOrientation.Horizontal)
            {
                formattedText.TextAlignment = TextAlignment.Center;
            }
            else
            {
                formattedText.TextAlignment = TextAlignment.Right;
            }

            return formattedText;
        }


        private void DrawLabels()
        {
            using (DrawingContext drawingContext = this.RenderOpen())
            {
                Point transformedIntervalPoint =
                    this._transform.Transform(
                        new Point(this._interval, this._interval));
                Point transformedIntervalOffset = this._transform.Transform(
                    new Point(this._intervalOffset, this._intervalOffset));

                if (this._orientation == AxisOrientation.Horizontal)
                {
                    DrawHorizontalLabels(
                        drawingContext, transformedIntervalPoint,
                        transformedIntervalOffset);
                }
                else
                {
                    DrawVerticalLabels(
                        drawingContext, transformedIntervalPoint,
                        transformedIntervalOffset);
                }
            }
        }


        /// <summary>
        /// Returns the scale value whose text is widest: the high value, the low value, or any
        /// intermediate value low + interval × index. Width depends on the digits and the format,
        /// not on magnitude alone. As a side effect it sets _fontSize to 400, and
        /// GetAppropriateFontSize relies on that as the measuring size, so this method must run
        /// first.
        /// </summary>
        private double GetWidestScaleValue(int divisionsCount)
        {
            double widestValue = this._scaleHigh;
            this._fontSize = 400; // Need arbitrary large font size to allow buffer between labels
            double widestWidth = this.GetFormattedText(this._scaleHigh).Width;

            double lowValueWidth = this.GetFormattedText(this._scaleLow).Width;
            if (lowValueWidth > widestWidth)
            {
                widestValue = this._scaleLow;
                widestWidth = lowValueWidth;
            }

            for (int index = 1; index < divisionsCount; index++)
            {
                double currentValue = this._interval * index + this._scaleLow;
                double currentValueWidth = this.GetFormattedText(currentValue).Width;
                if (currentValueWidth > widestWidth)
                {
                    widestValue = currentValue;
                    widestWidth = currentValueWidth;
                }
            }

            return widestValue;
        }


        /// <summary>
        /// Scales the measuring font size by whichever fit is tighter: the layout height over the
        /// text height, or the layout width over the text width plus twice LabelPadding. For
        /// example, text 700 wide and 500 tall at size 400 in a 40 × 20 slot gives factors of 40 /
        /// 900 ≈ 0.044 and 20 / 500 = 0.04, so the font size is 400 × 0.04 = 16. The result is
        /// clamped to the min and max, and if the max is not above the min, the min is returned.
        /// </summary>
        private double GetAppropriateFontSize(float minFontSize, float maxFontSize, Size layoutSize,
            double value)
        {
            if (maxFontSize <= minFontSize)
            {
                return minFontSize;
            }

            FormattedText text = GetFormattedText(value);
            double heightSize = layoutSize.Height / text.Height;
            double widthSize = layoutSize.Width / (text.Width + LabelPadding * 2);
            double scaleFactor = Math.Min(heightSize, widthSize);

            double fontSize = _fontSize * scaleFactor;
            if (fontSize < minFontSize)
            {
                fontSize = minFontSize;
            }
            else if (fontSize > maxFontSize)
            {
                fontSize = maxFontSize;
            }
            
            return fontSize;
        }


        /// <summary>
        /// The slot for each label is one interval wide and the full strip tall. The end labels are
        /// drawn before the interval check, so an axis with no interval still shows its range.
        /// </summary>
        private void DrawHorizontalLabels(DrawingContext drawingContext, Point transformedIntervalPoint, Point transformedIntervalOffset)
        {
            int horizontalLinesCount =
                (int)Math.Ceiling(this._bounds.Width / transformedIntervalPoint.X);

            double widestValue =
                GetWidestScaleValue(horizontalLinesCount);
            this._fontSize = this.GetAppropriateFontSize(SmallestFontSize, LargestFontSize,
                new Size(transformedIntervalPoint.X, this._bounds.Height), widestValue);
            // A NaN size from the fitting step leaves the axis with no labels at all, including
            // the end values.
            if (double.IsNaN(this._fontSize))
            {
                return;
            }

            drawingContext.DrawText(this.GetFormattedText(this._scaleLow),
                this._bounds.TopLeft);
            FormattedText scaleHighText = this.GetFormattedText(this._scaleHigh);
            drawingContext.DrawText(scaleHighText, this._bounds.TopRight);

            if(this._interval <= 0)
            {
                return;
            }

            double x = 0;
            for (int count = 1; count < horizontalLinesCount; count++)
            {
                x = this._bounds.Left + transformedIntervalPoint.X * count + transformedIntervalOffset.X;
                double value = this._interval * count + this._scaleLow;
                FormattedText text =
                    this.GetFormattedText(value);

                // An intermediate label is dropped only if it lies within one interval of the
                // right edge and its right half would reach into the left half of the high label,
                // so it never overprints the end value.
                if (this._bounds.Right - x < transformedIntervalPoint.X) // if overlap with last label 
                    if (x + text.Width / 2 > this._bounds.Right - scaleHighText.Width / 2) // if too close
                        continue;

                drawingContext.DrawText(text, new Point(x, this._bounds.Top));
            }
        }


        /// <summary>
        /// Vertical counterpart: the slot for each label is the strip's width by one interval's
        /// height, and labels are positioned upward from the bottom edge.
        /// </summary>
        private void DrawVerticalLabels(DrawingContext drawingContext, Point transformedIntervalPoint, Point transformedIntervalOffset)
        {
            int verticalLinesCount =
                (int)Math.Ceiling(this._bounds.Height / transformedIntervalPoint.Y);

            double widestValue = GetWidestScaleValue(verticalLinesCount);
            this._fontSize = GetAppropriateFontSize(SmallestFontSize, LargestFontSize,
                new Size(this._bounds.Width, transformedIntervalPoint.Y), widestValue);
            if (double.IsNaN(this._fontSize))
            {
                return;
            }

            FormattedText scaleLowFormattedText = this.GetFormattedText(this._scaleLow);
            // Subtracting half the text height centres the low label vertically on the bottom
            // edge, where the lowest tick is.
            drawingContext.DrawText(scaleLowFormattedText,
                new Point(this._bounds.Right,
                          this._bounds.Bottom - scaleLowFormattedText.Height / 2));

            FormattedText scaleHighFormattedText =
                this.GetFormattedText(this._scaleHigh);
            // The high label is lifted by half the low label's text height, which is the same
            // amount for single-line labels at one font size.
            drawingContext.DrawText(scaleHighFormattedText,
                new Point(this._bounds.Right,
                          this._bounds.Top - scaleLowFormattedText.Height / 2));

            if (this._interval <= 0)
            {
                return;
            }

            double y = 0;
            for (int count = 1; count < verticalLinesCount; count++)
            {
                y = this._bounds.Bottom - transformedIntervalPoint.Y * count - transformedIntervalOffset.Y;
                double value = this._interval * count + this._scaleLow;
                // The variable is reused for each intermediate label; the high label's text is
                // kept separately for the overlap test below.
                scaleLowFormattedText = this.GetFormattedText(value);

                // As on the horizontal axis, a label is skipped only when both tests hold, which
                // keeps it from running into the high label at the top.
                if (this._bounds.Top + y < transformedIntervalPoint.Y) // if overlap with last label 
                    if (y - scaleLowFormattedText.Height / 2 < this._bounds.Top + scaleHighFormattedText.Height / 2) // if too close
                        continue;
                
                // Moves the label's top up by half its height so the text centres on its tick.
                y -= scaleLowFormattedText.Height / 2;
                drawingContext.DrawText(scaleLowFormattedText,
                    new Point(this._bounds.Right, y));
            }
        }
    }

    /// <summary>
    /// Shows a legend swatch only for parameters whose status is OK; every other status collapses
    /// it, so it takes no layout space.
    /// </summary>
    public class ParameterStatusToLegendSwatchVisibilityConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // The value is unboxed directly, so the binding source must supply a ParameterStatus.
            ParameterStatus status = (ParameterStatus)value;

            if (status == ParameterStatus.OK)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }


        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Gives back no value, so the conversion works in one direction only.
            return null;
        }
    }
}
