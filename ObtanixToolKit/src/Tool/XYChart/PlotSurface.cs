/*
 * Renders an XY chart as a stack of DrawingVisual children on a FrameworkElement: a background
 * with a border, vertical and horizontal grid lines, and one visual for each data series. Each
 * styling, scale and data property is a dependency property. Its change callback calls
 * PopulateDrawingVisuals, which throws away every existing visual and rebuilds all of them from
 * the current property values and ActualWidth/ActualHeight. Resizes and changes to the Data
 * collection take the same path. The _drawingVisuals list is the only store the visual-tree
 * overrides read, so it must always match the children added to the tree. The file also has a type
 * converter that formats double properties carrying a RangeAttribute as strings through
 * ProportionToPercentConverter.
 */
namespace Obtanix.ToolKit.Tool.XYChart
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Collections.ObjectModel;

    using System.Windows;
    using System.Windows.Media;
    using Obtanix.ToolKit.Tool.PlottingData;
 
    /// <summary>
    /// There is no OnRender override here; everything visible comes from the DrawingVisuals exposed
    /// through VisualChildrenCount and GetVisualChild.
    /// </summary>
    class PlotSurface : FrameworkElement
    {
        // The DrawingVisual for each series is pushed here, so we can manage and render them. 
        private List<DrawingVisual> _drawingVisuals = new List<DrawingVisual>();

        public PlotSurface()
        {
            // Round things to nearest pixel for maximum sharpness
            this.UseLayoutRounding = true;
            // Every resize rebuilds all visuals, because the background, grid and series are sized
            // from ActualWidth and ActualHeight when they are built and are not rescaled
            // afterwards.
            this.SizeChanged += new SizeChangedEventHandler(this.PlotSurface_SizeChanged);
        }

        // **************************************************************
        // Plot Surface Backgroundish Properties
        // **************************************************************

        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register(
            "Background",
            typeof(Brush),
            typeof(PlotSurface),
            new UIPropertyMetadata(Brushes.Black, new PropertyChangedCallback(OnBackgroundChanged)));
        
        /// <summary>
        /// One colour is shared by both the vertical and the horizontal grid visuals.
        /// </summary>
        public static readonly DependencyProperty GridLineColorProperty = DependencyProperty.Register(
            "GridLineColor", 
            typeof(Color),
            typeof(PlotSurface),
            new UIPropertyMetadata(Colors.WhiteSmoke, new PropertyChangedCallback(OnGridLineColorChanged)));

        /// <summary>
        /// Passed with BorderStyle and BorderWidth to the background visual, which is sized to the
        /// whole control.
        /// </summary>
        public static readonly DependencyProperty BorderColorProperty = DependencyProperty.Register(
            "BorderColor",
            typeof(Color),
            typeof(PlotSurface),
            new UIPropertyMetadata(Colors.WhiteSmoke, new PropertyChangedCallback(OnBorderColorChanged)));

        // **************************************************************
        // Vertical and Horizontal Line Grid Properties
        // **************************************************************
        public static readonly DependencyProperty VerticalLineWidthProperty = DependencyProperty.Register(
            "VerticalLineWidth",
            typeof(double),
            typeof(PlotSurface),
            new UIPropertyMetadata(1.0, new PropertyChangedCallback(OnVerticalLineWidthChanged)));

        public static readonly DependencyProperty VerticalLineStyleProperty = DependencyProperty.Register(
            "VerticalLineStyle",
            typeof(DashStyle),
            typeof(PlotSurface),
            new UIPropertyMetadata(DashStyles.Dash, new PropertyChangedCallback(OnVerticalLineStyleChanged)));

        /// <summary>
        /// No default is given, so the interval starts at 0.0; it is handed unchanged to the
        /// vertical GridLineDrawingVisual.
        /// </summary>
        public static readonly DependencyProperty VerticalLineIntervalProperty = DependencyProperty.Register(
            "VerticalLineInterval",
            typeof(double),
            typeof(PlotSurface),
            new UIPropertyMetadata(new PropertyChangedCallback(OnVerticalLineIntervalChanged)));

        public static readonly DependencyProperty HorizontalLineWidthProperty = DependencyProperty.Register(
            "HorizontalLineWidth",
            typeof(double),
            typeof(PlotSurface),
            new UIPropertyMetadata(1.0, new PropertyChangedCallback(OnHorizontalLineWidthChanged)));

        public static readonly DependencyProperty HorizontalLineStyleProperty = DependencyProperty.Register(
            "HorizontalLineStyle",
            typeof(DashStyle),
            typeof(PlotSurface),
            new UIPropertyMetadata(DashStyles.Dash, new PropertyChangedCallback(OnHorizontalLineStyleChanged)));

        /// <summary>
        /// Like VerticalLineInterval, this starts at 0.0 and goes unchanged to the horizontal
        /// GridLineDrawingVisual.
        /// </summary>
        public static readonly DependencyProperty HorizontalLineIntervalProperty = DependencyProperty.Register(
            "HorizontalLineInterval",
            typeof(double),
            typeof(PlotSurface),
            new UIPropertyMetadata(new PropertyChangedCallback(OnHorizontalLineIntervalChanged)));

        public static readonly DependencyProperty BorderStyleProperty = DependencyProperty.Register(
            "BorderStyle", 
            typeof(DashStyle),
            typeof(PlotSurface),
            new UIPropertyMetadata(DashStyles.Solid, new PropertyChangedCallback(OnBorderStyleChanged)));

        /// <summary>
        /// BorderWidth is used twice: it shrinks the plotting rectangle by this amount on every
        /// side, and it is the final offset in GetDrawingTransform, which keeps the series aligned
        /// with the grid.
        /// </summary>
        public static readonly DependencyProperty BorderWidthProperty = DependencyProperty.Register(
            "BorderWidth",
            typeof(double),
            typeof(PlotSurface),
            new UIPropertyMetadata(1.0, new PropertyChangedCallback(OnBorderWidthChanged)));


        // ***************************************************************
        // Data Series Property
        // ***************************************************************
        public ObservableCollection<DataSeries> Data
        {
            get
            {
                // Returns null until a collection is assigned, because the metadata below gives no
                // default.
                return (ObservableCollection<DataSeries>)GetValue(DataProperty);
            }
            set
            {
                this.SetValue(DataProperty, value);
            }
        }

        /// <summary>
        /// With no default value, OnDataChanged runs only when a collection is assigned or
        /// replaced, and it moves the CollectionChanged subscription from the old collection to the
        /// new one.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
            "Data",
            typeof(ObservableCollection<DataSeries>),
            typeof(PlotSurface),
            new UIPropertyMetadata(new PropertyChangedCallback(OnDataChanged)));

        /// <summary>
        /// Called only from OnDataChanged, after the old collection has been detached. It still
        /// rebuilds when Data is null, so setting Data to null removes the plotted series while the
        /// background and grid stay.
        /// </summary>
        private void InitializeDataSeries()
        {
            // Once we have data, add an observer to watch for changes in the collection.  If a change is detected,
            // this welly simply call PopulateDrawingVisuals to re-plot the data.
            if (this.Data != null)
            {
                this.Data.CollectionChanged += this.DataSeriesCollectionChanged;
            }
            this.PopulateDrawingVisuals();
        }

        // **************************************************************
        // X and Y Scale Properties
        // **************************************************************
        public static readonly DependencyProperty XScaleHighProperty = DependencyProperty.Register(
            "XScaleHigh",
            typeof(double),
            typeof(PlotSurface),
            new UIPropertyMetadata(new PropertyChangedCallback(OnScaleChanged)));

        /// <summary>
        /// All four scale properties default to 0.0 and share OnScaleChanged. While either span is
        /// zero, PopulateDrawingVisuals skips the grid lines.
        /// </summary>
        public static readonly DependencyProperty XScaleLowProperty = DependencyProperty.Register(
            "XScaleLow",
            typeof(double),
            typeof(PlotSurface),
            new UIPropertyMetadata(new PropertyChangedCallback(OnScaleChanged)));

        public static readonly DependencyProperty YScaleHighProperty = DependencyProperty.Register(
            "YScaleHigh",
            typeof(double),
            typeof(PlotSurface),
            new UIPropertyMetadata(new PropertyChangedCallback(OnScaleChanged)));

        public static readonly DependencyProperty YScaleLowProperty = DependencyProperty.Register(
            "YScaleLow",
            typeof(double),
            typeof(PlotSurface),
            new UIPropertyMetadata(new PropertyChangedCallback(OnScaleChanged)));


        // Manage the above dependency property changed callback functions
        static private void OnBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because these properties are registered with PlotSurface as their
            // owner type.
            PlotSurface plotSurface = (PlotSurface)d;
            // A change to any single styling property rebuilds every visual, not only the one that
            // uses it.
            plotSurface.PopulateDrawingVisuals();
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { this.SetValue(BackgroundProperty, value); }
        }

        static private void OnGridLineColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotSurface plotSurface = (PlotSurface)d;
            plotSurface.PopulateDrawingVisuals();
        }

        public Color GridLineColor
        {
            get { return (Color)GetValue(GridLineColorProperty); }
            set { this.SetValue(GridLineColorProperty, value); }
        }

        static private void OnBorderColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotSurface plotSurface = (PlotSurface)d;
            plotSurface.PopulateDrawingVisuals();
        }

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { this.SetValue(BorderColorProperty, value); }
        }

        static private void OnVerticalLineWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotSurface plotSurface = (PlotSurface)d;
            plotSurface.PopulateDrawingVisuals();
        }

        public double VerticalLineWidth
        {
            get { return (double)GetValue(VerticalLineWidthProperty); }
            set { this.SetValue(VerticalLineWidthProperty, value); }
        }

        static private void OnVerticalLineStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotSurface plotSurface = (PlotSurface)d;
            plotSurface.PopulateDrawingVisuals();
        }

        public DashStyle VerticalLineStyle
        {
            get { return (DashStyle)GetValue(VerticalLineStyleProperty); }
            set { this.SetValue(VerticalLineStyleProperty, value); }
        }

        static private void OnVerticalLineIntervalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotSurface plotSurface = (PlotSurface)d;
            plotSurface.PopulateDrawingVisuals();
        }

        public double VerticalLineInterval
        {
            get { return (double)GetValue(VerticalLineIntervalProperty); }
            set { this.SetValue(VerticalLineIntervalProperty, value); }
        }

        static private void OnHorizontalLineWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotSurface plotSurface = (PlotSurface)d;
            plotSurface.PopulateDrawingVisuals();
        }

        public double HorizontalLineWidth
        {
            get { return (double)GetValue(HorizontalLineWidthProperty); }
            set { this.SetValue(HorizontalLineWidthProperty, value); }
        }

        static private void OnHorizontalLineStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotSurface plotSurface = (PlotSurface)d;
            plotSurface.PopulateDrawingVisuals();
        }

        public DashStyle HorizontalLineStyle
        {
            get { return (DashStyle)GetValue(HorizontalLineStyleProperty); }
            set { this.SetValue(HorizontalLineStyleProperty, value); }
        }

        static private void OnHorizontalLineIntervalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotSurface plotSurface = (PlotSurface)d;
            plotSurface.PopulateDrawingVisuals();
        }

        public double HorizontalLineInterval
        {
            get { return (double)GetValue(HorizontalLineIntervalProperty); }
            set { this.SetValue(HorizontalLineIntervalProperty, value); }
        }

        static private void OnBorderStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotSurface plotSurface = (PlotSurface)d;
            plotSurface.PopulateDrawingVisuals();
        }

        public DashStyle BorderStyle
        {
            get { return (DashStyle)GetValue(BorderStyleProperty); }
            set { this.SetValue(BorderStyleProperty, value); }
        }

        static private void OnBorderWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotSurface plotSurface = (PlotSurface)d;
            plotSurface.PopulateDrawingVisuals();
        }

        public double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { this.SetValue(BorderWidthProperty, value); }
        }

        static private void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotSurface plotSurface = (PlotSurface)d;
            // The as cast gives null on the first assignment, when the old value is the unset
            // default, so no handler is removed.
            ObservableCollection<DataSeries> oldData = e.OldValue as ObservableCollection<DataSeries>;
            if (oldData != null)
            {
                // Detaching first stops a replaced collection from still triggering rebuilds, and
                // stops it from keeping this surface referenced through the handler.
                oldData.CollectionChanged -= plotSurface.DataSeriesCollectionChanged;
            }
            plotSurface.InitializeDataSeries();
        }

        static private void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlotSurface plotSurface = (PlotSurface)d;
            plotSurface.PopulateDrawingVisuals();
        }

        public double XScaleHigh
        {
            get { return (double)GetValue(XScaleHighProperty); }
            set { this.SetValue(XScaleHighProperty, value); }
        }

        public double XScaleLow
        {
            get { return (double)GetValue(XScaleLowProperty); }
            set { this.SetValue(XScaleLowProperty, value); }
        }

        public double YScaleHigh
        {
            get { return (double)GetValue(YScaleHighProperty); }
            set { this.SetValue(YScaleHighProperty, value); }
        }

        public double YScaleLow
        {
            get { return (double)GetValue(YScaleLowProperty); }
            set { this.SetValue(YScaleLowProperty, value); }
        }

        // Re-plot whenever the data series collection changes
        private void DataSeriesCollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Adding, removing, replacing, moving or resetting series rebuilds everything; edits
            // inside an existing DataSeries do not raise this event, so they are not redrawn here.
            this.PopulateDrawingVisuals();
        }

        /// <summary>
        /// Example: XScaleLow 0, XScaleHigh 10, YScaleLow 0, YScaleHigh 5, bounds 198x98 and
        /// BorderWidth 1. The data point (5, 2.5) becomes (5, -2.5) after the translate, then (99,
        /// 49) after scaling by 19.8 and -19.6, then (100, 50) after the border offset. A zero span
        /// divides by zero, which in double arithmetic gives an infinite or NaN factor rather than
        /// an exception.
        /// </summary>
        private Transform GetDrawingTransform(Rect bounds)
        {
            // From the plot surface coordinates, create a composite transformation that maps 
            // to local coordinates:
            //  1. Translate XScaleLow and YScaleHigh to the origin.
            //  2. Scale and flip the data onto the plot surface.
            //  3. Offset by the border width.
            
            TransformCollection transforms = new TransformCollection();
            // Moves XScaleLow to x = 0 and YScaleHigh to y = 0, so the top of the data range lands
            // on the top edge.
            transforms.Add(
                new TranslateTransform(
                    -this.XScaleLow,
                    -this.YScaleHigh));

            // The negative Y factor flips the axis, so larger data values move up the screen even
            // though WPF's Y grows downward.
            transforms.Add(
                new ScaleTransform(
                    bounds.Width / (this.XScaleHigh - this.XScaleLow),
                    -bounds.Height / (this.YScaleHigh - this.YScaleLow)));


            // The bounds passed in are already inset by the border, so this offset puts data
            // coordinates inside that inset rectangle.
            transforms.Add(new TranslateTransform(this.BorderWidth, this.BorderWidth));

            // A TransformGroup applies its children in collection order, so the translate, scale,
            // offset sequence above must not be reordered.
            return new TransformGroup() { Children = transforms };

        }

        /// <summary>
        /// Rebuilds the whole chart. It removes the old children, adds a background sized to the
        /// full control, shrinks the bounds by the border, adds two grid visuals when both scale
        /// spans are non-zero, adds one visual per series, and then registers every new visual as a
        /// child.
        /// </summary>
        private void PopulateDrawingVisuals()
        {
            // 1. Remove the existing DrawingVisuals
            foreach (DrawingVisual drawingVisual in _drawingVisuals)
            {
                // Each old visual is detached while the list still holds it; clearing the list
                // first would leave children in the tree that VisualChildrenCount no longer
                // counts.
                this.RemoveVisualChild(drawingVisual);
                this.RemoveLogicalChild(drawingVisual);
            }
            _drawingVisuals.Clear();

            // Abs lets a reversed scale (low greater than high) still pass the span check below;
            // only the sizes of this rectangle are read.
            Rect plotArea = new Rect(0, 0, System.Math.Abs(this.XScaleHigh - this.XScaleLow), System.Math.Abs(this.YScaleHigh - this.YScaleLow));
            // Before the first layout pass ActualWidth and ActualHeight are 0, and the SizeChanged
            // handler rebuilds once real sizes exist.
            Rect localBounds = new Rect(0, 0, this.ActualWidth, this.ActualHeight);

            // Set the data plotting rectangle and border area accordingly            
            _drawingVisuals.Add(
                new BackgroundDrawingVisual(
                    new Rect (0,0,this.ActualWidth, this.ActualHeight),
                    this.Background,
                    this.BorderColor,
                    this.BorderStyle,
                    this.BorderWidth ));

            // Now that the background has been created, through out the border surface to give
            // us the rectangle to plot the data. 
            localBounds.Inflate(-this.BorderWidth, -this.BorderWidth);

            // 2. Draw grid lines.  Only draw if the XScale and YScale are defined.  This also gives
            //    us time to wait until the Width and Height properties are set for the clients 
            //    rectangle area
            if (plotArea.Width > 0 && plotArea.Height > 0)
            {
                // Unlike GetDrawingTransform, this scales both axes positively and does not
                // translate. Example: a 198-wide area with XScaleLow 0 and XScaleHigh 10 gives
                // 19.8 units per data unit on X.
                Transform transform = new ScaleTransform(
                   localBounds.Width / (this.XScaleHigh - this.XScaleLow),
                   localBounds.Height / (this.YScaleHigh - this.YScaleLow));

                // The 0 passed after the interval is an offset of zero for both grid orientations.
                _drawingVisuals.Add(
                    new GridLineDrawingVisual(
                        localBounds,
                        this.GridLineColor,
                        this.VerticalLineStyle,
                        this.VerticalLineWidth,
                        this.VerticalLineInterval,
                        0,
                        GridLineOrientation.Vertical,
                        transform));

                _drawingVisuals.Add(
                    new GridLineDrawingVisual(
                        localBounds, 
                        this.GridLineColor,
                        this.HorizontalLineStyle,
                        this.HorizontalLineWidth,
                        this.HorizontalLineInterval,
                        0,
                        GridLineOrientation.Horizontal,
                        transform));
            }

            
            // 3. Draw the data points now that they are cached within the local list.
            if (this.Data != null)
            {
                // Each series gets a new transform from GetDrawingTransform for the same bounds,
                // so series share no transform instance.
                foreach (DataSeries dataSeries in this.Data)
                {
                    _drawingVisuals.Add(
                        new DataSeriesDrawingVisual(
                            localBounds,
                            dataSeries,
                            this.GetDrawingTransform(localBounds) ));
                }
            }

            // 4. Add the DrawingVisuals as visual and logical children so they get rendered.
            foreach (DrawingVisual drawingVisual in _drawingVisuals)
            {
                // Children are added in list order, so the background (index 0) is drawn beneath
                // the grid, and the grid beneath the series.
                this.AddVisualChild(drawingVisual);
                this.AddLogicalChild(drawingVisual);
            }
        }

        // Properties Overridden from the abstract class Visual
        protected override int VisualChildrenCount
        {
            // The list is the single source for the child count, so it must change only together
            // with the AddVisualChild and RemoveVisualChild calls in PopulateDrawingVisuals.
            get { return _drawingVisuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            // An index outside 0 to Count-1 throws instead of returning null.
            if (index < 0 || index >= _drawingVisuals.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return _drawingVisuals[index];
        }

        // Manage the FrameworkElement size changed events
        private void PlotSurface_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Rebuilding here is what makes the chart appear once layout first gives the control a
            // non-zero size.
            this.PopulateDrawingVisuals();
        }

    }

    // Manage current type conversion for displaying
    //
    public class PortionControlTypeConverter : TypeConverter
    {
        /// <summary>
        /// Always returns false, whatever sourceType is, so this converter reports that it cannot
        /// parse values from any type.
        /// </summary>
        public override System.Boolean CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Type sourceType)
        {
            // For now do not allow conversion back from string to double
            return false;
        }

        /// <summary>
        /// Always returns false, even though ConvertTo below is overridden and callers may invoke
        /// it directly.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // For now do not allow conversion back from double to string
            return false;
        }

        /// <summary>
        /// Reads RangeAttribute from the property being converted, which requires context and its
        /// PropertyDescriptor to be present. When no range is found, range is null and the default
        /// conversion is used.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, System.Type destinationType)
        {
            // Extract the range specified on the property when ToolKit.g.prop was constructed.
            RangeAttribute range = (RangeAttribute)context.PropertyDescriptor.Attributes[typeof(RangeAttribute)];
            
            // The custom path is used only when all three hold: the target is string, the value is
            // a double, and a range exists. Anything else goes to the base conversion.
            if (destinationType == typeof(string) && value is double && range != null)
            {
                // If this is a string and it is able to convert, get the ranges and set up as percentage
                // before sending to GUI.
                try
                {
                    // A new converter is built from this property's range on every call, so
                    // properties with different ranges do not share one.
                    Obtanix.ToolKit.WpfUtility.ProportionToPercentConverter conv = 
                        new Obtanix.ToolKit.WpfUtility.ProportionToPercentConverter(range);

                    // Only the value, the destination type and the culture are passed on; the
                    // converter parameter is null.
                    return conv.Convert(value, destinationType, null, culture );
                }
                catch
                {
                    // On any error fall back to the default conversion
                    return base.ConvertTo(context, culture, value, destinationType);
                }
            }

            // Default processing
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }


}
