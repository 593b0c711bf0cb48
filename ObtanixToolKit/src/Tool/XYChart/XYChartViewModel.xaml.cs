namespace Obtanix.ToolKit.Tool.XYChart
{
    #region Using Directives
    using Gradients;
    using LineStyles;
    using Localize;
    using PlottingData;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Drawing.Design;
    using System.Linq;
    using System.Windows;
    using ToolKit.ColorRepresentations;
    using Obtanix.DataAccess;
    using WpfUtility;
    #endregion

    /// <summary>View model class for the chart control.</summary>
    [Designer(typeof(XYChartViewDesigner))]
    public class XYChartViewModel : ElementHost, INotifyPropertyChanged, IParameterDocumentUser,
                                            IParameterDocumentUserRegistryUser, IServiceProvider
    {
        /// <summary>Serializable color representation of the chart's default fill color: #FF366092.</summary>
        private static readonly SerializableColor BackgroundDefaultColor = new SerializableColor(0xFF366092);

        /// <summary>The default gradient of the chart's plot surface background.</summary>
        public static readonly SerializableGradient BackgroundDefaultFill =
            new SerializableLinearGradient(
                new Point(0.5, 0.0),
                new Point(0.5, 1.0),
                BackgroundDefaultColor,
                BackgroundDefaultColor.DarkVariant);

        /// <summary>The default gradient of the chart's plot surface background border.</summary>
        public static readonly SerializableGradient BorderDefaultFill =
            new SerializableLinearGradient(
                new Point(0.5, 1.0),
                new Point(0.5, 0.0),
                BackgroundDefaultColor,
                BackgroundDefaultColor.DarkVariant);

        /// <summary>The default gradient of the background fill for the legend control.</summary>
        public static readonly SerializableGradient LegendBackgroundDefaultFill =
            new SerializableLinearGradient(
                new Point(1, 1),
                new Point(2, 2),
                SerializableColor.Transparent,
                BackgroundDefaultColor.DarkVariant);

        /// <summary>The default border color for the legend control.</summary>
        public static readonly SerializableColor LegendBorderDefaultColor = new SerializableColor(0xFFFFFFFF);

        /// <summary>The default text color of the Legend Text for the legend control.</summary>
        public static readonly SerializableColor LegendTextDefaultColor = new SerializableColor(0xFF95B3D7);

        /// <summary>The default color of the grid's outer border.</summary>
        public static readonly SerializableColor GridBorderDefaultColor = new SerializableColor(0xFF000000);

        /// <summary>Serializable color representation of the chart grid's default fill color: #FF0F243E.</summary>
        private static readonly SerializableColor GridBackgroundDefaultColor = new SerializableColor(0xFF0F243E);

        /// <summary>The default gradient of the chart's grid background.</summary>
        public static readonly SerializableGradient GridBackgroundDefaultFill =
            new SerializableLinearGradient(
                new Point(0.5, 0.0),
                new Point(0.5, 1.0),
                GridBackgroundDefaultColor,
                GridBackgroundDefaultColor.LightVariant);
        
        /// <summary>The default styling for the grid's outer border.</summary>
        public static readonly SerializableLineStyle GridBorderStyleDefault = new SerializableLineStyle(LineStyle.Solid);

        /// <summary>The default color of the grid in a grid-line color.</summary>
        public static readonly SerializableColor GridLineDefaultColor = new SerializableColor(0xFFFFFFFF);

        /// <summary>The default styling for the grid lines of the chart.</summary>
        public static readonly SerializableLineStyle GridLineStyleDefault = new SerializableLineStyle(LineStyle.Dot);

        /// <summary>The default color of the chart's title color.</summary>
        public static readonly SerializableColor TitleDefaultColor = new SerializableColor(0xFF95B3D7);

        /// <summary>The default color of the horizontal axis.</summary>
        public static readonly SerializableColor HorizontalAxisDefaultColor = new SerializableColor(0xFF90AE74);

        /// <summary>The default number format for the X axis.</summary>
        public static readonly NumberFormat HorizontalAxisDefaultNumberFormat = new NumberFormat();

        /// <summary>The default color of the vertical axis.</summary>
        public static readonly SerializableColor VerticalAxisDefaultColor = new SerializableColor(0xFF92CDDC);

        /// <summary>The default number format for the Y axis.</summary>
        public static readonly NumberFormat VerticalAxisDefaultNumberFormat = new NumberFormat();

        /// <summary>The minimum range end value of the chart's border thickness.</summary>
        private const double BorderMinimumThickness = 0;

        /// <summary>The maximum range end value of the chart's border thickness.</summary>
        private const double BorderMaximumThickness = 20;

        /// <summary>The default thickness, in pixels, of the chart's surface border.</summary>
        public const double BorderDefaultThickness = 10d;

        /// <summary>The column index of the legend when the position is set to bottom.</summary>
        private const int LegendBottomColumn = 0;

        /// <summary>The column index of the legend when the position is set to right.</summary>
        private const int LegendRightColumn = 3;

        /// <summary>The row index of the legend when the position is set to bottom.</summary>
        private const int LegendBottomRow = 4;

        /// <summary>The row index of the legend when the position is set to right.</summary>
        private const int LegendRightRow = 1;

        /// <summary>A default minimum size for the legend.</summary>
        private const double LegendMinimumWidth = 25d;

        /// <summary>The minimum range end value of the legend text.</summary>
        public const double LegendTextMinimumSize = 1;

        /// <summary>The maximum range end value of the legend text.</summary>
        public const double LegendTextMaximumSize = 60;

        /// <summary>The  default text size, in pixels, of the chart's legend.</summary>
        public const double LegendTextDefaultSize = 10;

        /// <summary>The  default position of the chart's legend.</summary>
        public const LegendPosition LegendDefaultPosition = LegendPosition.Right;

        /// <summary>The minimum range end value of the grid border thickness.</summary>
        private const double GridBorderMinimumThickness = 0;

        /// <summary>The maximum range end value of the grid border thickness.</summary>
        private const double GridBorderMaximumThickness = 10;

        /// <summary>The default thickness, in pixels, of the grid surface border.</summary>
        public const double GridBorderDefaultThickness = 0d;

        /// <summary>The minimum range end value of the grid line thickness.</summary>
        private const double GridLineMinimumThickness = 0;

        /// <summary>The maximum range end value of the grid line thickness.</summary>
        private const double GridLineMaximumThickness = 5;

        /// <summary>The default thickness, in pixels, of the chart surface's grid lines.</summary>
        public const double GridLineDefaultThickness = 1d;

        /// <summary>The minimum range end value of the chart title size.</summary>
        private const double TitleMinimumSize = 0;

        /// <summary>The maximum range end value of the chart title size.</summary>
        private const double TitleMaximumSize = 100;

        /// <summary>The default thickness of the chart title.</summary>
        public const double TitleDefaultSize = 25;

        /// <summary>The minimum range end value of the vertical and horizontal axis title size.</summary>
        private const double AxisTitleMinimumSize = 0;

        /// <summary>The maximum range end value of the vertical and horizontal axis title size.</summary>
        private const double AxisTitleMaximumSize = 100;

        /// <summary>The default thickness of the horizontal and vertical title.</summary>
        public const double AxisTitlelDefaultSize = 25;

        /// <summary>The default minimum value of the horizontal axis.</summary>
        public const double HorizontalAxisMinDefault = 0;

        /// <summary>The default maximum value of the horizontal axis.</summary>
        public const double HorizontalAxisMaxDefault = 100;

        /// <summary>The default minimum value of the vertical axis.</summary>
        public const double VerticalAxisMinDefault = 0;

        /// <summary>The default maximum value of the vertical axis.</summary>
        public const double VerticalAxisMaxDefault = 100;

        /// <summary>The default interval divisions of the horizontal axis.</summary>
        public const double HorizontalAxisDivisionsDefault = 10;

        /// <summary>The default interval divisions of the vertical axis.</summary>
        public const double VerticalAxisDivisionsDefault = 10;

        /// <summary>The minimum range end value of the horizontal axis marker length.</summary>
        private const double HorizontalMarkerMinimumLength = 0;

        /// <summary>The maximum range end value of the horizontal axis marker length.</summary>
        private const double HorizontalMarkerMaximumLength = 20;

        /// <summary>The default length of the horizontal axis tick marks.</summary>
        public const double HorizontalMarkerDefaultLength = 7;

        /// <summary>The minimum range end value of the horizontal axis marker thickness.</summary>
        private const double HorizontalMarkerMinimumThickness = 0;

        /// <summary>The maximum range end value of the horizontal axis marker thickness.</summary>
        private const double HorizontalMarkerMaximumThickness = 5;

        /// <summary>The default thickness of the horizontal axis tick marks.</summary>
        public const double HorizontalMarkerDefaultThickness = 1;

        /// <summary>The minimum range end value of the horizontal axis text size.</summary>
        private const double HorizontalTextMinimumSize = 0;

        /// <summary>The maximum range end value of the horizontal axis text size.</summary>
        private const double HorizontalTextMaximumSize = 100;

        /// <summary>The default height of the horizontal axis marker labels.</summary>
        public const double HorizontalTextDefaultSize = 25;

        /// <summary>The default value of whether the horizontal axis line is visisble.</summary>
        public const bool HorizontalLineDefault = true;

        /// <summary>The minimum range end value of the vertical axis marker length.</summary>
        private const double VerticalMarkerMinimumLength = 0;

        /// <summary>The maximum range end value of the vertical axis marker length.</summary>
        private const double VerticalMarkerMaximumLength = 20;

        /// <summary>The default length of the vertical axis tick marks.</summary>
        public const double VerticalMarkerDefaultLength = 7;

        /// <summary>The minimum range end value of the vertical axis marker thickness.</summary>
        private const double VerticalMarkerMinimumThickness = 0;

        /// <summary>The maximum range end value of the vertical axis marker thickness.</summary>
        private const double VerticalMarkerMaximumThickness = 5;

        /// <summary>The default thickness of the vertical axis tick marks.</summary>
        public const double VerticalMarkerDefaultThickness = 1;

        /// <summary>The minimum range end value of the vertical axis text size.</summary>
        private const double VerticalTextMinimumSize = 0;

        /// <summary>The maximum range end value of the vertical axis text size.</summary>
        private const double VerticalTextMaximumSize = 100;

        /// <summary>The default height of the vertical axis marker labels.</summary>
        public const double VerticalTextDefaultSize = 32;

        /// <summary>The default value of whether the vertical axis line is visisble.</summary>
        public const bool VerticalLineDefault = true;

        /// <summary>The collection of data series to plot in the chart.</summary>
        private ObservableCollection<DataSeries> _dataSeriesCollection;

        /// <summary>The service provider implementation to use when fetching live data.</summary>
        private IServiceProvider _serviceProvider;
        #region Property Backing Fields
        /// <summary>Backing field used to hold the value of the title property.</summary>
        private LocalizedString _title;

        /// <summary>Backing field used to hold the value of the horizontal axis title.</summary>
        private LocalizedString _xAxisTitle;

        /// <summary>Backing field used to hold the value of the vertical axis title.</summary>
        private LocalizedString _yAxisTitle;

        /// <summary>Backing value of the title color.</summary>
        private SerializableColor _titleColor = new SerializableColor();

        /// <summary>Backing value for the title size property.</summary>
        private double _titleSize;

        /// <summary>Backing value for the axis title size property.</summary>
        private double _axisTitleSize;

        /// <summary>Backing value of the horizontal axis minimum property.</summary>
        private double _horizontalAxisMin;

        /// <summary>Backing value of the horizontal axis maximum property.</summary>
        private double _horizontalAxisMax;

        /// <summary>Backing value of the horizontal axis interval property.</summary>
        private double _horizontalAxisInterval;

        /// <summary>Backing field for the horizontal axis color.</summary>
        private SerializableColor _horizontalAxisColor;

        /// <summary>Backing value for the horizontal axis marker length.</summary>
        private double _horizontalAxisMarkerLength;

        /// <summary>Backing value for the horizontal axis marker thickness.</summary>
        private double _horizontalAxisMarkerThickness;

        /// <summary>Backing field for the horizontal axis number format.</summary>
        private NumberFormat _horizontalAxisNumberFormat;

        /// <summary>Backing field for the horizintal axis text size.</summary>
        private double _horizontalAxisTextSize;

        /// <summary>Backing field for the show horizontal axis line property.</summary>
        private bool _horizontalAxisShowAxisLine;

        /// <summary>Backing field used to hold the value of the vertical axis minimum property.</summary>
        private double _verticalAxisMin;

        /// <summary>Backing field used to hold the value of the vertical axis maximum property.</summary>
        private double _verticalAxisMax;

        /// <summary>Backing field used to hold the value of the vertical axis interval property.</summary>
        private double _verticalAxisInterval;

        /// <summary>Backing field for the vertical axis color.</summary>
        private SerializableColor _verticalAxisColor;

        /// <summary>Backing field for the vertical axis marker length.</summary>
        private double _verticalAxisMarkerLength;

        /// <summary>Backing field for the vertical axis marker thickness.</summary>
        private double _verticalAxisMarkerThickness;

        /// <summary>Backing field for the vertical axis number format.</summary>
        private NumberFormat _verticalAxisNumberFormat;

        /// <summary>Backing field for the vertical axis text size.</summary>
        private double _verticalAxisTextSize;

        /// <summary>Backing field for the show vertical axis line property.</summary>
        private bool _verticalAxisShowAxisLine;

        /// <summary>Backing field used to hold the back ground fill property.</summary>
        private SerializableGradient _backgroundFill;

        /// <summary>Backing field used to hold the border fill property.</summary>
        private SerializableGradient _borderFill;

        /// <summary>Backing field used to hold the border thickness property.</summary>
        private double _borderThickness;

        /// <summary>Backing field used to hold the grid line thickness property.</summary>
        private double _gridLineThickness;

        /// <summary>Backing field used to hold the grid border thickness property.</summary>
        private double _gridBorderThickness;

        /// <summary>Backing field used to hold the grid border style.</summary>
        private LineStyles.SerializableLineStyle _gridBorderStyle;

        /// <summary>Backing field used to hold the grid line style.</summary>
        private LineStyles.SerializableLineStyle _gridLineStyle;

        /// <summary>Backing field used to hold the grid border fill color.</summary>
        private SerializableColor _gridBorderColor;

        /// <summary>Backing field used to hold the grid back ground fill property.</summary>
        private SerializableGradient _gridBackgroundFill;

        /// <summary>Backing field used to hold the grid line fill color.</summary>
        private SerializableColor _gridLineColor;

        /// <summary>Backing field used to hold the legend text color.</summary>
        private SerializableColor _legendTextColor;

        /// <summary>Backing field used to hold the legend border color.</summary>
        private SerializableColor _legendBorderColor;

        /// <summary>Backing field used to hold the legends' back ground fill property.</summary>
        private SerializableGradient _legendBackgroundFill;

        /// <summary>Backing value for the legend text size.</summary>
        private double _legendTextSize;

        /// <summary>Backing value of the legend visibility.</summary>
        private Visibility _legendVisibility;
        #endregion

        /// <summary>The registry service instance to use when registering live data parameters with the data registry.</summary>
        private ParameterDocumentUserRegistry _parameterDocumentRegistrationService;

        /// <summary>The delegate use when registering live parameters for polling.</summary>
        private ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProviderDelegate;

        /// <summary>The data series currently registered with the registry service.</summary>
        private readonly List<DataSeries> _registeredDataSeries = new List<DataSeries>();

        /// <summary>Initializes a new instance of the <see cref="XYChartViewModel" /> class.</summary>
        public XYChartViewModel()
        {
            // The designer will not size the chart below 150 by 150 pixels.
            MinimumSize = new System.Drawing.Size(150, 150);
            _backgroundFill = BackgroundDefaultFill;
            _borderFill = BorderDefaultFill;
            _gridBackgroundFill = GridBackgroundDefaultFill;
            _legendBackgroundFill = LegendBackgroundDefaultFill;
            LegendPosition = LegendDefaultPosition;
            BorderThickness = BorderDefaultThickness;
            // Assigning through the property rather than the field attaches
            // DataSeriesCollectionChanged, so the first series added shows the legend.
            Data = new ObservableCollection<DataSeries>();
            Name = "XYChart";
        }

        /// <summary>This events fires when when something on the overall control changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>This event is fired when DataSeries in the underlying collection change.</summary>
        public event EventHandler DataChanged;

        /// <summary>This event is fired when the background fill property changes.</summary>
        public event EventHandler BackgroundFillChanged;

        /// <summary>This event fires when the border fill property changes.</summary>
        public event EventHandler BorderFillChanged;

        /// <summary>This event fires when the border color property changes.</summary>
        public event EventHandler BorderThicknessChanged;

        /// <summary>This event fires when a grid border color property changes.</summary>
        public event EventHandler GridBorderColorChanged;

        /// <summary>This event fires when a grid border style property changes.</summary>
        public event EventHandler GridBorderStyleChanged;

        /// <summary>This event fires when a grid border thickness changes.</summary>
        public event EventHandler GridBorderThicknessChanged;

        /// <summary>This event fires when the grid background fill property changes.</summary>
        public event EventHandler GridBackgroundFillChanged;

        /// <summary>This event fires when a grid line color property changes.</summary>
        public event EventHandler GridLineColorChanged;

        /// <summary>This event fires when the grid line thickness changes.</summary>
        public event EventHandler GridLineThicknessChanged;

        /// <summary>This event fires when a grid line style property changes.</summary>
        public event EventHandler GridLineStyleChanged;

        /// <summary>This event fires when the chart title property changes.</summary>
        public event EventHandler TitleChanged;

        /// <summary>This event fires when the title color changes.</summary>
        public event EventHandler TitleColorChanged;

        /// <summary>This event fires when the chart title size changes.</summary>
        public event EventHandler TitleSizeChanged;

        /// <summary>This event fires when the chart vertical and horizontal title size changes.</summary>
        public event EventHandler AxisTitleSizeChanged;

        /// <summary>This event fires when the horizontal axis title property changes.</summary>
        public event EventHandler HorizontalAxisTitleChanged;

        /// <summary>This event fires when the horizontal axis minimum property changes.</summary>
        public event EventHandler HorizontalAxisMinChanged;

        /// <summary>This event fires when the horizontal axis maximum property changes.</summary>
        public event EventHandler HorizontalAxisMaxChanged;

        /// <summary>This event fires when the horizontal axis interval property changes.</summary>
        public event EventHandler HorizontalAxisIntervalChanged;

        /// <summary>This event fires when the horizontal axis color property changes.</summary>
        public event EventHandler HorizontalAxisColorChanged;

        /// <summary>This event fires when the horizontal axis marker length property changes.</summary>
        public event EventHandler HorizontalAxisMarkerLengthChanged;

        /// <summary>This event fires when the horizontal axis marker thickness property changes.</summary>
        public event EventHandler HorizontalAxisMarkerThicknessChanged;

        /// <summary>This event fires when the text size property changes.</summary>
        public event EventHandler HorizontalAxisTextSizeChanged;

        /// <summary>This event fires when the horizontal axis number format changes.</summary>
        public event EventHandler HorizontalAxisNumberFormatChanged;

        /// <summary>This event fires when the show horizontal axis line property changes.</summary>
        public event EventHandler ShowHorizontalAxisLineChanged;

        /// <summary>This event fires when the vertical axis title property changes.</summary>
        public event EventHandler VerticalAxisTitleChanged;

        /// <summary>This event fires when the vertical axis minimum property changes.</summary>
        public event EventHandler VerticalAxisMinChanged;

        /// <summary>This event fires when the vertical axis maximum property changes.</summary>
        public event EventHandler VerticalAxisMaxChanged;

        /// <summary>This event fires when the vertical axis interval property changes.</summary>
        public event EventHandler VerticalAxisIntervalChanged;

        /// <summary>This event fires when the vertical axis color property changes.</summary>
        public event EventHandler VerticalAxisColorChanged;

        /// <summary>This event fires when the vertical axis marker length property changes.</summary>
        public event EventHandler VerticalAxisMarkerLengthChanged;

        /// <summary>This event fires when the vertical axis marker thickness property changes.</summary>
        public event EventHandler VerticalAxisMarkerThicknessChanged;

        /// <summary>This event fires when the text size property changes.</summary>
        public event EventHandler VerticalAxisTextSizeChanged;

        /// <summary>This event fires when the vertical axis number format changes.</summary>
        public event EventHandler VerticalAxisNumberFormatChanged;

        /// <summary>This event fires when the show vertical axis line property changes.</summary>
        public event EventHandler ShowVerticalAxisLineChanged;

        /// <summary>This event fires when the legend position property changes.</summary>
        public event EventHandler LegendPositionChanged;

        /// <summary>This event fires when the legend text color property changes.</summary>
        public event EventHandler LegendTextColorChanged;

        /// <summary>This event fires when the legend border color property changes.</summary>
        public event EventHandler LegendBorderColorChanged;

        /// <summary>This event fires when the legend background fill property changes.</summary>
        public event EventHandler LegendBackgroundFillChanged;

        /// <summary>This event fires when the legend text size property changes.</summary>
        public event EventHandler LegendTextSizeChanged;

        /// <summary>Gets the row in the chart's grid in which the legend resides.</summary>
        public int LegendRow { get; private set; }

        /// <summary>Gets the column in the chart's grid in which the legend resides.</summary>
        public int LegendColumn { get; private set; }

        /// <summary>Gets the orientation of the legend (Horizontal = bottom, Vertical = right).</summary>
        public System.Windows.Controls.Orientation LegendOrientation { get; private set; }

        /// <summary>Gets the visibility property for the legend.</summary>
        public Visibility LegendVisibility
        {
            get
            {
                return _legendVisibility;
            }
    
            private set
            {
                // There is no equality check, so assigning the same visibility still raises
                // PropertyChanged.
                _legendVisibility = value;
                PropertyChanged.Notify(() => LegendVisibility);
            }
        }

        /// <summary>Gets the column width of the legend column when the column is visible.</summary> 
        public GridLength LegendColumnWidth { get; private set; }

        /// <summary>Gets the horizontal alignment of the legend (Center = bottom, Stretch = right).</summary>
        public HorizontalAlignment LegendHorzAlign { get; private set; }

        /// <summary>Gets the vertical alignment of the legend (Stretch = bottom, Center = right).</summary>
        public VerticalAlignment LegendVertAlign { get; private set; }
        #region XYChart View Properties
        #region Legend Position Properties
        /// <summary>Gets or sets the position of the Legend (right or bottom).</summary>
        [Category("Legend")]
        [Description("The position and orientation of the legend.")]
        [DisplayName("Position")]
        [DefaultValue(LegendPosition.Right)]
        public LegendPosition LegendPosition
        {
            get
            {
                // The position is not stored; it is read back from the column. Column 3 or more
                // means Right, anything lower means Bottom. Until the setter has run once,
                // LegendColumn is 0, so this reports Bottom even though DefaultValue says Right.
                if (LegendColumn >= LegendRightColumn)
                {
                    return LegendPosition.Right;
                }

                return LegendPosition.Bottom;
            }

            set
            {
                // Each branch must set all six layout values together, because the getter reads
                // only LegendColumn and the view binds to the other five separately.
                switch (value)
            {
                    case LegendPosition.Right:
                    LegendColumn = LegendRightColumn;
                    LegendRow = LegendRightRow;
                    // An Auto width lets the right-hand column size itself to the vertical legend.
                    LegendColumnWidth = new GridLength(0, GridUnitType.Auto);
                    LegendOrientation = System.Windows.Controls.Orientation.Vertical;
                    LegendHorzAlign = HorizontalAlignment.Stretch;
                    LegendVertAlign = VerticalAlignment.Center;
                    break;

                    case LegendPosition.Bottom:
                    LegendColumn = LegendBottomColumn;
                    LegendRow = LegendBottomRow;
                    // With the legend at the bottom, column 0 gets a fixed width of
                    // LegendMinimumWidth (25 pixels) instead.
                    LegendColumnWidth = new GridLength(LegendMinimumWidth);
                    LegendOrientation = System.Windows.Controls.Orientation.Horizontal;
                    LegendHorzAlign = HorizontalAlignment.Center;
                    LegendVertAlign = VerticalAlignment.Stretch;
                    break;

                    // Only Right and Bottom are valid. Any other value cast to LegendPosition
                    // throws before any layout value changes.
                    default:
                    throw new ArgumentException("Invalid legend position");
            }

                // The custom event is raised before the layout notifications, so its handlers
                // already see the new row, column and alignment values.
                if (LegendPositionChanged != null)
                {
                LegendPositionChanged(this, new EventArgs());
            }

                // The six layout properties have plain auto setters that raise nothing, so every
                // change to them has to be announced here. LegendPosition itself is announced only
                // through LegendPositionChanged, not through PropertyChanged.
                PropertyChanged.Notify(() => LegendRow);
                PropertyChanged.Notify(() => LegendColumn);
                PropertyChanged.Notify(() => LegendOrientation);
                PropertyChanged.Notify(() => LegendColumnWidth);
                PropertyChanged.Notify(() => LegendHorzAlign);
                PropertyChanged.Notify(() => LegendVertAlign);
            }
        }

        /// <summary>Gets or sets the color of the Legend Text.</summary>
        [Category("Legend")]
        [Description("The legend text color.")]
        [DisplayName("Text Color")]
        public SerializableColor LegendTextColor
        {
            get
            {
                return _legendTextColor;
            }

            set
            {
                _legendTextColor = value;
                SignalPropertyChanged(
                    LegendTextColorChanged, () => LegendTextColor);
            }
        }

        /// <summary>Determines whether the legend text color should be made persistent.</summary>
        /// <returns>A value indicating whether the color is different than the default value.</returns>
        private bool ShouldSerializeLegendTextColor()
        {
            // The designer serializer finds ShouldSerialize methods by name through reflection, so
            // they can stay private. Returning false leaves the property out of the saved screen,
            // so a value equal to the static default is never written.
            return !_legendTextColor.Equals(LegendTextDefaultColor);
        }

        /// <summary>Gets or sets the size of the Legend Text.</summary>
        [Category("Legend")]
        [Description("The legend text font size.")]
        [DisplayName("Text Size")]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        [DefaultValue(LegendTextDefaultSize)]
        [Range(LegendTextMinimumSize, LegendTextMaximumSize)]
        public double LegendTextSize
        {
            get
            {
                return _legendTextSize;
            }

            set
            {
                // Nothing here checks the Range of 1 to 60, so zero or negative sizes are stored
                // as given.
                _legendTextSize = value;
                SignalPropertyChanged(
                    LegendTextSizeChanged, () => LegendTextSize);
            }
        }

        /// <summary>Gets or sets the color used for the legend's border.</summary>
        [Category("Legend")]
        [Description("The legend border color.")]
        [DisplayName("Border Color")]
        public SerializableColor LegendBorderColor
        {
            get
            {
                return _legendBorderColor;
            }

            set
            {
                _legendBorderColor = value;
                SignalPropertyChanged(
                    LegendBorderColorChanged, () => LegendBorderColor);
            }
        }

        /// <summary>Determines whether the legend border color should be made persistent.</summary>
        /// <returns>A value indicating whether the color is different than the default value.</returns>
        private bool ShouldSerializeLegendBorderColor()
        {
            return !_legendBorderColor.Equals(LegendBorderDefaultColor);
        }

        /// <summary>Gets or sets the gradient used to fill the legend's background surface.</summary>
        [Category("Legend")]
        [Description("The background fill style of the legend.")]
        [DisplayName("Background Fill")]
        public SerializableGradient LegendBackgroundFill
        {
            get
            {
                return _legendBackgroundFill;
            }

            set
            {
                _legendBackgroundFill = value;
                SignalPropertyChanged(
                    LegendBackgroundFillChanged, () => LegendBackgroundFill);
            }
        }

        /// <summary>Determines whether the background fill should be made persistent.</summary>
        /// <returns>A value indicating whether the fill is different than the default value.</returns>
        private bool ShouldSerializeLegendBackgroundFill()
        {
            // Equality here is decided by SerializableGradient.Equals against the shared default
            // instance.
            return !_legendBackgroundFill.Equals(LegendBackgroundDefaultFill);
        }
        #endregion

        #region General Appearance Properties
        /// <summary>Gets or sets the fill style of the background surface of the overall control.</summary>
        [Category("Appearance")]
        [Description("The background fill style of the overall component.")]
        [DisplayName("Background Fill")]
        public SerializableGradient BackgroundFill
        {
            get
            {
                return _backgroundFill;
            }

            set
            {
                _backgroundFill = value;
                SignalPropertyChanged(
                    BackgroundFillChanged, () => BackgroundFill);
            }
        }

        /// <summary>Determines whether the background fill should be made persistent.</summary>
        /// <returns>A value indicating whether the fill is different than the default value.</returns>
        private bool ShouldSerializeBackgroundFill()
        {
            return !_backgroundFill.Equals(BackgroundDefaultFill);
        }

        /// <summary>Gets or sets the fill style of the surface of the control's border.</summary>
        [Category("Appearance")]
        [Description("The border fill style of the overall component.")]
        [DisplayName("Border Fill")]
        public SerializableGradient BorderFill
        {
            get
            {
                return _borderFill;
            }

            set
            {
                _borderFill = value;
                SignalPropertyChanged(
                    BorderFillChanged, () => BorderFill);
            }
        }

        /// <summary>Determines whether the border fill should be made persistent.</summary>
        /// <returns>A value indicating whether the fill is different than the default value.</returns>
        private bool ShouldSerializeBorderFill()
        {
            return !_borderFill.Equals(BorderDefaultFill);
        }

        /// <summary>Gets or sets the thickness of the control's border.</summary>
        [Category("Appearance")]
        [Description("The thickness of the chart's overall border.")]
        [DefaultValue(BorderDefaultThickness)]
        [DisplayName("Border Thickness")]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Range(BorderMinimumThickness, BorderMaximumThickness)]
        public double BorderThickness
        {
            get
            { 
                return _borderThickness;
            }
            
            set
            {
                // Only values below zero throw. Zero is accepted, NaN passes because NaN < 0 is
                // false, and the upper end of Range is not checked here. The setter never compares
                // with the old value, so assigning the same thickness still raises both events.
                if (value < 0)
                {
                    throw new ArgumentException("Positive number required.");
                }
                
                _borderThickness = value;
                SignalPropertyChanged(
                    BorderThicknessChanged, () => BorderThickness);
            }
        }
        #endregion

        #region Grid Appearance Properties
        /// <summary>Gets or sets the color used for the grid's border.</summary>
        [Category("Grid Appearance")]
        [Description("The color of the chart grid's border.")]
        [DisplayName("Border Color")]
        public SerializableColor GridBorderColor
        {
            get
            {
                return _gridBorderColor;
            }

            set
            {
                _gridBorderColor = value;
                SignalPropertyChanged(
                    GridBorderColorChanged, () => GridBorderColor);
            }
        }

        /// <summary>Determines whether the gridborder color should be made persistent.</summary>
        /// <returns>A value indicating whether the color is different than the default value.</returns>
        private bool ShouldSerializeGridBorderColor()
        {
            return !_gridBorderColor.Equals(GridBorderDefaultColor);
        }

        /// <summary>Gets or sets the thickness of the grid's border.</summary>
        [Category("Grid Appearance")]
        [Description("The thickness of the chart grid's border.")]
        [DefaultValue(GridBorderDefaultThickness)]
        [DisplayName("Border Thickness")]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Range(GridBorderMinimumThickness, GridBorderMaximumThickness)]
        public double GridBorderThickness
        {
            get
            {
                return _gridBorderThickness;
            }

            set
            {
                // The same check as BorderThickness: negatives throw, while zero and values above
                // the Range maximum of 10 are stored.
                if (value < 0)
                {
                    throw new ArgumentException("Positive number required.");
                }

                _gridBorderThickness = value;
                SignalPropertyChanged(
                    GridBorderThicknessChanged, () => GridBorderThickness);
            }
        }

        /// <summary>Gets or sets the line style of the grid's border.</summary>
        [Category("Grid Appearance")]
        [Description("The style of the chart grid's border.")]
        [DisplayName("Border Style")]
        public LineStyles.SerializableLineStyle GridBorderStyle
        {
            get
            {
                return _gridBorderStyle;
            }

            set
            {
                _gridBorderStyle = value;
                SignalPropertyChanged(
                    GridBorderStyleChanged, () => GridBorderStyle);
            }
        }

        /// <summary>Determines whether the border style should be made persistent.</summary>
        /// <returns>A value indicating whether the style is different than the default value.</returns>
        private bool ShouldSerializeGridBorderStyle()
        {
            // Only the WPF dash style decides persistence. Two line styles with the same dash
            // pattern count as the default.
            return !_gridBorderStyle.WpfDashStyle.Equals(GridBorderStyleDefault.WpfDashStyle);
        }

        /// <summary>Gets or sets the gradient used to fill the grid surface.</summary>
        [Category("Grid Appearance")]
        [Description("The background fill style of the chart grid.")]
        [DisplayName("Background Fill")]
        public SerializableGradient GridBackgroundFill
        {
            get
            {
                return _gridBackgroundFill;
            }

            set
            {
                _gridBackgroundFill = value;
                SignalPropertyChanged(
                    GridBackgroundFillChanged, () => GridBackgroundFill);
            }
        }

        /// <summary>Determines whether the background fill should be made persistent.</summary>
        /// <returns>A value indicating whether the fill is different than the default value.</returns>
        private bool ShouldSerializeGridBackgroundFill()
        {
            return !_gridBackgroundFill.Equals(GridBackgroundDefaultFill);
        }

        /// <summary>Gets or sets the color used for the grid.</summary>
        [Category("Grid Appearance")]
        [Description("The color of the chart's grid lines.")]
        [DisplayName("Line Color")]
        public SerializableColor GridLineColor
        {
            get
            {
                return _gridLineColor;
            }

            set
            {
                _gridLineColor = value;
                SignalPropertyChanged(
                    GridLineColorChanged, () => GridLineColor);
            }
        }

        /// <summary>Determines whether the grid color should be made persistent.</summary>
        /// <returns>A value indicating whether the color is different than the default value.</returns>
        private bool ShouldSerializeGridLineColor()
        {
            return !_gridLineColor.Equals(GridLineDefaultColor);
        }

        /// <summary>Gets or sets the thickness of the grid lines.</summary>
        [Category("Grid Appearance")]
        [Description("The thickness of the chart's grid lines.")]
        [DefaultValue(GridLineDefaultThickness)]
        [DisplayName("Line Thickness")]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Range(GridLineMinimumThickness, GridLineMaximumThickness)]
        public double GridLineThickness
        {
            get
            {
                return _gridLineThickness;
            }

            set
            {
                // Negatives throw. Zero and values above the Range maximum of 5 are stored as
                // given.
                if (value < 0)
                {
                    throw new ArgumentException("Positive number required.");
                }

                _gridLineThickness = value;
                SignalPropertyChanged(
                    GridLineThicknessChanged, () => GridLineThickness);
            }
        }

        /// <summary>Gets or sets the line style of the grid.</summary>
        [Category("Grid Appearance")]
        [Description("The style of the chart surface's grid lines.")]
        [DisplayName("Line Style")]
        public LineStyles.SerializableLineStyle GridLineStyle
        {
            get
            {
                return _gridLineStyle;
            }

            set
            {
                _gridLineStyle = value;
                SignalPropertyChanged(
                    GridLineStyleChanged, () => GridLineStyle);
            }
        }

        /// <summary>Determines whether the line style should be made persistent.</summary>
        /// <returns>A value indicating whether the style is different than the default value.</returns>
        private bool ShouldSerializeGridLineStyle()
        {
            // As with the border style, only the dash pattern is compared against the dotted
            // default.
            return !_gridLineStyle.WpfDashStyle.Equals(GridLineStyleDefault.WpfDashStyle);
        }
        #endregion
        #region Title Properties
        /// <summary>Gets or sets the string which describes the chart's title.</summary>
        [Category("Appearance")]
        [Description("The text that describes the chart.")]
        public LocalizedString Title
        {
            get
            {
                return _title;
            }
            
            set
            {
                // A title has neither a DefaultValue nor a ShouldSerialize method, so which titles
                // get saved is left entirely to the serializer's own rules.
                _title = value;
                SignalPropertyChanged(TitleChanged, () => Title);
            }
        }

        /// <summary>Gets or sets the color of the title.</summary>
        [Category("Appearance")]
        [Description("The color of chart title.")]
        [DisplayName("Title Color")]
        public SerializableColor TitleColor
        {
            get
            {
                return _titleColor;
            }

            set
            {
                _titleColor = value;
                SignalPropertyChanged(
                    TitleColorChanged, () => TitleColor);
            }
        }

        /// <summary>Determines whether the title color should be made persistent.</summary>
        /// <returns>A value indicating whether the color is different than the default value.</returns>
        private bool ShouldSerializeTitleColor()
        {
            return !_titleColor.Equals(TitleDefaultColor);
        }

        /// <summary>Gets or sets the size of the chart's title label.</summary>
        [Category("Appearance")]
        [Description("The amount of space that the title uses in the layout of the component.")]
        [DefaultValue(TitleDefaultSize)]
        [DisplayName("Title Size")]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Range(TitleMinimumSize, TitleMaximumSize)]
        public double TitleSize
        {
            get
            {
                return _titleSize;
            }

            set
            {
                // The Range of 0 to 100 is not checked here, and negative sizes are stored as
                // given.
                _titleSize = value;
                SignalPropertyChanged(
                    TitleSizeChanged, () => TitleSize);
            }
        }

        /// <summary>Gets or sets the size of the chart's title label.</summary>
        [Category("Appearance")]
        [Description("The amount of space that the horizontal and vertical title uses in the layout of the component.")]
        [DisplayName("Axis Title Size")]
        [DefaultValue(AxisTitlelDefaultSize)]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Range(AxisTitleMinimumSize, AxisTitleMaximumSize)]
        public double AxisTitleSize
        {
            get
            {
                return _axisTitleSize;
            }

            set
            {
                // No range check, unlike the thickness setters.
                _axisTitleSize = value;
                SignalPropertyChanged(
                    AxisTitleSizeChanged, () => AxisTitleSize);
            }
        }
        #endregion

        #region X-Axis Properties
        /// <summary>Gets or sets the string that describes the horizonal axis.</summary>
        [Category("Horizontal Axis")]
        [Description("The text that describes the horizontal axis.")]
        [DisplayName("Title")]
        public LocalizedString HorizontalAxisTitle
        {
            get
            {
                return _xAxisTitle;
            }
            
            set
            {
                _xAxisTitle = value;
                SignalPropertyChanged(
                    HorizontalAxisTitleChanged, () => HorizontalAxisTitle);
            }
        }

        /// <summary>Gets or sets the minimum value for the horizonatal axis.</summary>
        [Category("Horizontal Axis")]
        [Description("The minimum range of the horizontal axis.")]
        [DisplayName("Minimum")]
        [DefaultValue(HorizontalAxisMinDefault)]
        public double HorizontalAxisMin
        {
            get
            {
                return _horizontalAxisMin;
            }
            
            set
            {
                // Not checked against HorizontalAxisMax. Min may be set above Max and is stored as
                // given, which also changes the default interval used by
                // ShouldSerializeHorizontalAxisInterval.
                _horizontalAxisMin = value;
                SignalPropertyChanged(
                    HorizontalAxisMinChanged, () => HorizontalAxisMin);
            }
        }

        /// <summary>Gets or sets the maximum value for the horizonatal axis.</summary>
        [Category("Horizontal Axis")]
        [Description("The maximum range of the horizontal axis.")]
        [DisplayName("Maximum")]
        [DefaultValue(HorizontalAxisMaxDefault)]
        public double HorizontalAxisMax
        {
            get
            {
                return _horizontalAxisMax;
            }
            
            set
            {
                // Changing Max shifts the default interval of (Max - Min) / 10 but leaves the
                // stored interval as it was.
                _horizontalAxisMax = value;
                SignalPropertyChanged(
                    HorizontalAxisMaxChanged, () => HorizontalAxisMax);
            }
        }

        /// <summary>Gets or sets the interval used to space the labels on the X axis.</summary>
        [Category("Horizontal Axis")]
        [Description("The distance between the horizontal axis grid lines.")]
        [DisplayName("Division Interval")]
        public double HorizontalAxisInterval
        {
            get
            {
                return _horizontalAxisInterval;
            }
            
            set
            {
                // An interval of zero is accepted. Only a negative interval throws.
                if (value < 0)
                {
                    throw new ArgumentException("Positive number required.");
                }

                _horizontalAxisInterval = value;
                SignalPropertyChanged(
                    HorizontalAxisIntervalChanged, () => HorizontalAxisInterval);
            }
        }

        /// <summary>Determines whether the horizontal axis interval should be made persistent.</summary>
        /// <returns>A value indicating whether the interval is different than the default value.</returns>
        private bool ShouldSerializeHorizontalAxisInterval()
        {
            // The default interval is one tenth of the axis range, so it is persisted only when it
            // differs from that. For example, with Min 0 and Max 100, an interval of 10 is not
            // written but 12 is. If Max later becomes 50, the same 10 is written, because the
            // default is then 5. The comparison is exact floating-point equality.
            return !(_horizontalAxisInterval == (_horizontalAxisMax - _horizontalAxisMin) / HorizontalAxisDivisionsDefault);
        }

        /// <summary>Gets or sets the color used for the horizontal axis.</summary>
        [Category("Horizontal Axis")]
        [Description("The color of the horizonal axis tick marks and labels.")]
        [DisplayName("Color")]
        public SerializableColor HorizontalAxisColor
        {
            get
            {
                return _horizontalAxisColor;
            }
            
            set
            {
                _horizontalAxisColor = value;
                SignalPropertyChanged(
                    HorizontalAxisColorChanged, () => HorizontalAxisColor);
            }
        }

        /// <summary>Determines whether the horizontal axis color should be made persistent.</summary>
        /// <returns>A value indicating whether the color is different than the default value.</returns>
        private bool ShouldSerializeHorizontalAxisColor()
        {
            return !_horizontalAxisColor.Equals(HorizontalAxisDefaultColor);
        }

        /// <summary>Gets or sets the length of the markers along the horizontal axis.</summary>
        [Category("Horizontal Axis")]
        [Description("The length of the tick marks along horizonal axis.")]
        [DisplayName("Marker Length")]
        [DefaultValue(HorizontalMarkerDefaultLength)]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Range(HorizontalMarkerMinimumLength, HorizontalMarkerMaximumLength)]
        public double HorizontalAxisMarkerLength
        {
            get
            {
                return _horizontalAxisMarkerLength;
            }

            set
            {
                // Negatives throw. Values above the Range maximum of 20 are not rejected here.
                if (value < 0)
                {
                    throw new ArgumentException("Positive number required.");
                }

                _horizontalAxisMarkerLength = value;
                SignalPropertyChanged(
                    HorizontalAxisMarkerLengthChanged, () => HorizontalAxisMarkerLength);
            }
        }

        /// <summary>Gets or sets the thickness of the markers along the horizontal axis.</summary>
        [Category("Horizontal Axis")]
        [Description("The thickness of the tick marks along horizonal axis.")]
        [DisplayName("Marker Thickness")]
        [DefaultValue(HorizontalMarkerDefaultThickness)]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Range(HorizontalMarkerMinimumThickness, HorizontalMarkerMaximumThickness)]
        public double HorizontalAxisMarkerThickness
        {
            get
            {
                return _horizontalAxisMarkerThickness;
            }

            set
            {
                // Negatives throw. Values above the Range maximum of 5 are not rejected here.
                if (value < 0)
                {
                    throw new ArgumentException("Positive number required.");
                }

                _horizontalAxisMarkerThickness = value;
                SignalPropertyChanged(
                    HorizontalAxisMarkerThicknessChanged, () => HorizontalAxisMarkerThickness);
            }
        }

        /// <summary>Gets or sets the NumberFormat class used to format the measurements in the labels.</summary>
        [Category("Horizontal Axis")]
        [Description("The number format of the horizonal axis labels.")]
        [DisplayName("Number Format")]
        public NumberFormat HorizontalAxisNumberFormat
        {
            get
            {
                return _horizontalAxisNumberFormat;
            }
    
            set
            {
                _horizontalAxisNumberFormat = value;
                SignalPropertyChanged(
                    HorizontalAxisNumberFormatChanged, () => HorizontalAxisNumberFormat);
            }
        }

        /// <summary>Determines whether the horizontal axis number format should be made persistent.</summary>
        /// <returns>A value indicating whether the number format is different than the default value.</returns>
        private bool ShouldSerializeHorizontalAxisNumberFormat()
        {
            // Formats are compared by their text form, so any format whose ToString matches a
            // newly built NumberFormat is treated as the default and not written.
            return !_horizontalAxisNumberFormat.ToString().Equals(HorizontalAxisDefaultNumberFormat.ToString());
        }

        /// <summary>Gets or sets the size of the horizonal axis marker label.</summary>
        [Category("Horizontal Axis")]
        [Description("The amount of space that the horizontal axis labels use in the layout of the component.")]
        [DisplayName("Marker Label Size")]
        [DefaultValue(HorizontalTextDefaultSize)]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Range(HorizontalTextMinimumSize, HorizontalTextMaximumSize)]
        public double HorizontalAxisTextSize
        {
            get
            {
                return _horizontalAxisTextSize;
            }
    
            set
            {
                // No range check here, so values outside 0 to 100 are stored.
                _horizontalAxisTextSize = value;
                SignalPropertyChanged(
                    HorizontalAxisTextSizeChanged, () => HorizontalAxisTextSize);
            }
        }

        /// <summary>Gets or sets whether the horizonal axis has an axis line.</summary>
        [Category("Horizontal Axis")]
        [Description("Controls whether to show the horizonal axis line.")]
        [DisplayName("Show Axis Line")]
        [DefaultValue(HorizontalLineDefault)]
        public bool ShowHorizontalAxisLine
        {
            get
            {
                return _horizontalAxisShowAxisLine;
            }
    
            set
            {
                _horizontalAxisShowAxisLine = value;
                SignalPropertyChanged(
                    ShowHorizontalAxisLineChanged, () => ShowHorizontalAxisLine);
            }
        }
        #endregion

        #region Y-Axis Properties
        /// <summary>Gets or sets the string that describes the Y axis.</summary>
        [Category("Vertical Axis")]
        [Description("The text that describes the vertical axis.")]
        [DisplayName("Title")]
        public LocalizedString VerticalAxisTitle
        {
            get
            {
                return _yAxisTitle;
            }
            
            set
            {
                _yAxisTitle = value;
                SignalPropertyChanged(VerticalAxisTitleChanged, () => VerticalAxisTitle);
            }
        }

        /// <summary>Gets or sets the minimum value for the vertical axis.</summary>
        [Category("Vertical Axis")]
        [Description("The minimum range of the vertical axis.")]
        [DisplayName("Minimum")]
        [DefaultValue(VerticalAxisMinDefault)]
        public double VerticalAxisMin
        {
            get
            {
                return _verticalAxisMin;
            }
            
            set
            {
                // Not checked against VerticalAxisMax. Either order is stored as given.
                _verticalAxisMin = value;
                SignalPropertyChanged(
                    VerticalAxisMinChanged, () => VerticalAxisMin);
            }
        }

        /// <summary>Gets or sets the maximum value for the vertical axis.</summary>
        [Category("Vertical Axis")]
        [Description("The maximum range of the vertical axis.")]
        [DisplayName("Maximum")]
        [DefaultValue(VerticalAxisMaxDefault)]
        public double VerticalAxisMax
        {
            get
            {
                return _verticalAxisMax;
            }
            
            set
            {
                // Changing Max changes which interval counts as default, without changing the
                // interval itself.
                _verticalAxisMax = value;
                SignalPropertyChanged(
                    VerticalAxisMaxChanged, () => VerticalAxisMax);
            }
        }

        /// <summary>Gets or sets the interval used to space the labels on the Y axis.</summary>
        [Category("Vertical Axis")]
        [Description("The distance between the vertical axis grid lines.")]
        [DisplayName("Division Interval")]
        public double VerticalAxisInterval
        {
            get
            {
                return _verticalAxisInterval;
            }
            
            set
            {
                // As on the horizontal axis, zero passes and only negatives throw.
                if (value < 0)
                {
                    throw new ArgumentException("Positive number required.");
                }
                
                _verticalAxisInterval = value;
                SignalPropertyChanged(
                    VerticalAxisIntervalChanged, () => VerticalAxisInterval);
            }
        }

        /// <summary>Determines whether the vertical axis interval should be made persistent.</summary>
        /// <returns>A value indicating whether the interval is different than the default value.</returns>
        private bool ShouldSerializeVerticalAxisInterval()
        {
            // As with the horizontal axis, the default is (Max - Min) / 10. With Min 0 and Max
            // 100, only an interval other than 10 is persisted. Changing Min or Max can change
            // whether an unchanged interval is written.
            return !(_verticalAxisInterval == (_verticalAxisMax - _verticalAxisMin) / VerticalAxisDivisionsDefault);
        }

        /// <summary>Gets or sets the color used for the vertical axis.</summary>
        [Category("Vertical Axis")]
        [Description("The color of the vertical axis tick marks and labels.")]
        [DisplayName("Color")]
        public SerializableColor VerticalAxisColor
        {
            get
            {
                return _verticalAxisColor;
            }
            
            set
            {
                _verticalAxisColor = value;
                SignalPropertyChanged(
                    VerticalAxisColorChanged, () => VerticalAxisColor);
            }
        }

        /// <summary>Determines whether the vertical axis color should be made persistent.</summary>
        /// <returns>A value indicating whether the color is different than the default value.</returns>
        private bool ShouldSerializeVerticalAxisColor()
        {
            return !_verticalAxisColor.Equals(VerticalAxisDefaultColor);
        }

        /// <summary>Gets or sets the length of the markers along the vertical axis.</summary>
        [Category("Vertical Axis")]
        [Description("The length of the tick marks along vertical axis.")]
        [DisplayName("Marker Length")]
        [DefaultValue(VerticalMarkerDefaultLength)]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Range(VerticalMarkerMinimumLength, VerticalMarkerMaximumLength)]
        public double VerticalAxisMarkerLength
        {
            get
            {
                return _verticalAxisMarkerLength;
            }
    
            set
            {
                // Negatives throw, zero hides nothing here, and the Range maximum of 20 is not
                // enforced.
                if (value < 0)
                {
                    throw new ArgumentException("Positive number required.");
                }
    
                _verticalAxisMarkerLength = value;
                SignalPropertyChanged(
                    VerticalAxisMarkerLengthChanged, () => VerticalAxisMarkerLength);
            }
        }

        /// <summary>Gets or sets the thickness of the markers along the vertical axis.</summary>
        [Category("Vertical Axis")]
        [Description("The thickness of the tick marks along vertical axis.")]
        [DisplayName("Marker Thickness")]
        [DefaultValue(VerticalMarkerDefaultThickness)]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Range(VerticalMarkerMinimumThickness, VerticalMarkerMaximumThickness)]
        public double VerticalAxisMarkerThickness
        {
            get
            {
                return _verticalAxisMarkerThickness;
            }

            set
            {
                // Negatives throw. The Range maximum of 5 is not enforced by this setter.
                if (value < 0)
                {
                    throw new ArgumentException("Positive number required.");
                }

                _verticalAxisMarkerThickness = value;
                SignalPropertyChanged(
                    VerticalAxisMarkerThicknessChanged, () => VerticalAxisMarkerThickness);
            }
        }

        /// <summary>Gets or sets the NumberFormat class used to format the measurements in the labels.</summary>
        [Category("Vertical Axis")]
        [Description("The number format of the vertical axis labels.")]
        [DisplayName("Number Format")]
        public NumberFormat VerticalAxisNumberFormat
        {
            get
            {
                return _verticalAxisNumberFormat;
            }
    
            set
            {
                _verticalAxisNumberFormat = value;
                SignalPropertyChanged(
                    VerticalAxisNumberFormatChanged, () => VerticalAxisNumberFormat);
            }
        }

        /// <summary>Determines whether the vertical axis number format should be made persistent.</summary>
        /// <returns>A value indicating whether the number format is different than the default value.</returns>
        private bool ShouldSerializeVerticalAxisNumberFormat()
        {
            // Same rule as the horizontal axis: equal ToString output means not persisted.
            return !_verticalAxisNumberFormat.ToString().Equals(VerticalAxisDefaultNumberFormat.ToString());
        }

        /// <summary>Gets or sets the size of the vertical axis marker label.</summary>
        [Category("Vertical Axis")]
        [Description("The amount of space that the vertical axis labels use in the layout of the component.")]
        [DisplayName("Marker Label Size")]
        [DefaultValue(VerticalTextDefaultSize)]
        [Editor(typeof(SliderEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(PortionControlTypeConverter))]
        [Range(VerticalTextMinimumSize, VerticalTextMaximumSize)]
        public double VerticalAxisTextSize
        {
            get
            {
                return _verticalAxisTextSize;
            }
    
            set
            {
                // No range check here, so values outside 0 to 100 are stored.
                _verticalAxisTextSize = value;
                SignalPropertyChanged(
                    VerticalAxisTextSizeChanged, () => VerticalAxisTextSize);
            }
        }

        /// <summary>Gets or sets whether the vertical axis has an axis line.</summary>
        [Category("Vertical Axis")]
        [Description("Controls whether to show the vertical axis line.")]
        [DisplayName("Show Axis Line")]
        [DefaultValue(VerticalLineDefault)]
        public bool ShowVerticalAxisLine
        {
            get
            {
                return _verticalAxisShowAxisLine;
            }
    
            set
            {
                _verticalAxisShowAxisLine = value;
                SignalPropertyChanged(
                    ShowVerticalAxisLineChanged, () => ShowVerticalAxisLine);
            }
        }
        #endregion
        #endregion

        /// <summary>Gets the collection of data series for the chart.</summary>
        /// <remarks>
        /// Items can only be added through the <see cref="AddNewDataSeries"/> method because
        /// there is state in the underlying DataSeries objects that cannot be reset after
        /// instantiation, namely the service provider instance. Defining
        /// the appropriate look of the data series that will be interrogated by the provider
        /// and establishing the serialization attributes for designers requires an instance
        /// to exist. After it exists, it can be manipulated, so simply having a reset method
        /// all by itself (such as is available in the <see cref="XYChartView"/> class) does
        /// not work here. That's why this collection is designed as it is.
        /// </remarks>
        public ObservableCollection<DataSeries> Data
        {
            get
            {
                return _dataSeriesCollection;
            }
            
            set
            {
                // The handler is detached from the old collection before the field is replaced.
                // Otherwise changes to the old collection would still register and unregister
                // series and change the legend.
                if (_dataSeriesCollection != null)
                {
                    _dataSeriesCollection.CollectionChanged -= DataSeriesCollectionChanged;
                }

                _dataSeriesCollection = value;
                // value must not be null. A null throws here after the old collection has already
                // been detached and the field overwritten. Replacing the collection does not
                // register or unregister any series, does not pass on the service provider, and
                // does not change legend visibility.
                _dataSeriesCollection.CollectionChanged += DataSeriesCollectionChanged;
                SignalPropertyChanged(
                    DataChanged, () => Data);
            }
        }

        /// <summary>Sets the IServiceProvider to use when fetching live data.  Cascades to sub objects</summary>
        public IServiceProvider ServiceProvider
        {
            set
            {
                _serviceProvider = value;

                // The provider is pushed only to series already in the collection. Series created
                // by AddNewDataSeries receive it through their constructor; series added to Data
                // directly receive nothing.
                foreach (var dataSeries in _dataSeriesCollection)
                {
                    dataSeries.ServiceProvider = value;
                }
            }
        }

        /// <summary>Adds a new data series to the Data collection and signals the Data change event.</summary>
        public void AddNewDataSeries()
        {
            // The name uses the count before the add, so the first series is "DataSeries 0". Names
            // can repeat after a removal. With series 0 and 1, removing series 0 and adding a new
            // one gives a second "DataSeries 1".
            var newDataSeries = new DataSeries("DataSeries " + Data.Count.ToString(), _serviceProvider);
            // The random color is picked against the current weighted palette and the visible plot
            // background. The new series is not in Data yet, so its own color is not part of the
            // palette.
            newDataSeries.Color = SerializableColor.GetRandomColor(GetColorRatios(), 75, GetVisiblePlotBackgroundColor());
            // This add raises CollectionChanged first. That registers the series and may show the
            // legend before DataChanged fires below.
            _dataSeriesCollection.Add(newDataSeries);
            // DataChanged is raised here because the collection handler only updates registration
            // and legend state and never raises it.
            SignalDataChanged();
        }

        /// <summary>Gets a collection of the colors currently defined for the graph.</summary>
        /// <remarks>This is meant to help the chart determine what is rendered colors when analyzing contrast.</remarks>
        /// <returns>A collection of weighted colors.</returns>
        private List<ColorRatio> GetColorRatios()
        {
            var colorRatios = new List<ColorRatio>();
            // The weights are 4 for the plot background, 1 for the grid lines and 2 for each
            // existing series. With three series the total weight is 4 + 1 + 6 = 11.
            colorRatios.Add(new ColorRatio(GetVisiblePlotBackgroundColor(), 4));
            colorRatios.Add(new ColorRatio(GridLineColor, 1));

            foreach (var ds in Data)
            {
                colorRatios.Add(new ColorRatio(ds.Color, 2));
            }

            return colorRatios;
        }

        /// <summary>Gets the color currently being rendered to the visible background of the plot surface.</summary>
        /// <returns>The color in use visible at the plotting surface after all control settings have been applied.</returns>
        private SerializableColor GetVisiblePlotBackgroundColor()
        {
            // Only the primary color of each gradient is looked at; the second stop is ignored.
            // The first opaque one wins, grid fill before the overall background fill.
            if (GridBackgroundFill.PrimaryColor.IsOpaque)
            {
                return GridBackgroundFill.PrimaryColor;
            }
            else if (this.BackgroundFill.PrimaryColor.IsOpaque)
            {
                return this.BackgroundFill.PrimaryColor;
            }
            else
            {
                // If neither gradient's primary color is opaque, the Windows Forms BackColor is
                // used, converted channel by channel with its alpha kept.
                return 
                    new SerializableColor(
                        this.BackColor.A,
                        this.BackColor.R,
                        this.BackColor.G,
                        this.BackColor.B);
            }
        }

        /// <summary>Removes the specified data series from the Data collection and signals the Data change event.</summary>
        /// <param name="dataSeries">The DataSeries instance to remove. (Boxed parameter to cooperate with COMs.)</param>
        /// <exception cref="ArgumentException">
        /// Thrown if <paramref name="dataSeries"/> cannot be removed from the collection (meaning
        /// it doesn't exist in collection according to <see cref="CanRemoveDataSeries"/>) or if
        /// the parameter doesn't reference a valid <see cref="DataSeries"/> object.
        /// </exception>
        public void RemoveDataSeries(object dataSeries)
        {
            // A null argument passes the cast in CanRemoveDataSeries, is not found, and ends here
            // with ArgumentException. An object that is not a DataSeries throws
            // InvalidCastException from that check instead.
            if (!CanRemoveDataSeries(dataSeries))
            {
                throw new ArgumentException("Cannot remove specified data series.");
            }

            // Remove also raises CollectionChanged, which unregisters the series before
            // DataChanged fires. DataChanged is raised only if something was actually removed.
            if (_dataSeriesCollection.Remove((DataSeries)dataSeries))
            {
                SignalDataChanged();
            }
        }

        /// <summary>Determines whether the specified data series can be removed from the Data collection.</summary>
        /// <param name="dataSeries">The DataSeries instance to query. (Boxed parameter to cooperate with COMs.)</param>
        /// <returns>Whether <paramref name="dataSeries"/> can be removed from the collection.</returns>
        /// <exception cref="InvalidCastException">Thrown if <paramref name="dataSeries"/> isn't a <see cref="DataSeries"/> instance.</exception>
        public bool CanRemoveDataSeries(object dataSeries)
        {
            // This is a direct cast, so callers passing arbitrary objects get InvalidCastException
            // rather than false.
            return _dataSeriesCollection.Contains((DataSeries)dataSeries);
        }

        /// <inheritdoc/>
        public object GetService(Type serviceType)
        {
            // Services are resolved only through the Windows Forms parent. With no parent, or one
            // that is not an IServiceProvider, every request returns null.
            var parent = this.Parent as IServiceProvider;

            if (parent == null)
            {
                return null;
            }

            return parent.GetService(serviceType);
        }

        /// <summary>Fires the chart data property change event.</summary>
        private void SignalDataChanged()
        {
            // Raised with no property-change notification, unlike the Data setter, which raises
            // both.
            if (DataChanged != null)
            {
                DataChanged(this, new EventArgs());
            }
        }

        /// <summary>Convenience method for firing a property changed event coupled with a custom event.</summary>
        /// <param name="eventHandler">The customer event handler to fire, if any.</param>
        /// <param name="property">The expression identifying the property that changed.</param>
        private void SignalPropertyChanged(
            EventHandler eventHandler, System.Linq.Expressions.Expression<Func<object>> property)
        {
            // The specific event is raised before the general PropertyChanged notification.
            if(eventHandler != null)
            {
                eventHandler(this, new EventArgs());
            }

            // Notify is an extension method, so it is reached with the delegate as an argument
            // even when PropertyChanged has no subscribers.
            PropertyChanged.Notify(property);
        }
        #region IParameterDocumentUser
        /// <summary>Implements IParameterDocumentUser.ParametersAvailable</summary>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
        }
    
        /// <summary>Implements IParameterDocumentUser.ParametersUnavailable</summary>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
        }
    
        /// <summary>Implements IParameterDocumentUser.SecurityLevelChanged</summary>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
        }
        #endregion

        #region IParameterDocumentUserRegistryUser
        /// <summary>Implements <see cref="IParameterDocumentUserRegistryUser.Register(ParameterDocumentUserRegistry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate)"/>.</summary>
        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            // The service and delegate must be stored before RegisterDataSeries runs, because it
            // returns early while the service is null. The series are registered before the chart
            // registers itself. Nothing guards against a second call, which would register every
            // series again.
            _parameterDocumentRegistrationService = registrationService;
            _pollingGroupProviderDelegate = pollingGroupProvider;
            RegisterDataSeries(_dataSeriesCollection);
            _parameterDocumentRegistrationService.RegisterIndependentParameterDocumentUser(this, _pollingGroupProviderDelegate);
        }

        /// <summary>Implements <see cref="IParameterDocumentUserRegistryUser.Unregister(ParameterDocumentUserRegistry)"/>.</summary>
        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            // The passed registrationService is not used; the one stored by Register is. An
            // earlier call leaves the stored service null, so calling Unregister twice, or before
            // Register, does nothing.
            if (_parameterDocumentRegistrationService == null)
            {
                return;
            }

            // The series are unregistered while the stored service is still set, since
            // UnregisterDataSeries returns early once it is null.
            UnregisterDataSeries(_dataSeriesCollection);
            _parameterDocumentRegistrationService.UnregisterIndependentParameterDocumentUser(this);
            // Clearing the service means any series added from now on are not registered until
            // Register is called again.
            _parameterDocumentRegistrationService = null;
            _pollingGroupProviderDelegate = null;
        }
        #endregion

        #region Data Series Collection Registration
        /// <summary>Respond to a change in the data series collection.</summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">The event data.</param>
        private void DataSeriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add, Remove, Replace and Reset change registrations. Reset (which
            // ObservableCollection raises on Clear, with no OldItems) unregisters every tracked
            // series no longer in the collection. Move leaves registrations as they were.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                UnregisterDataSeries(e.OldItems);
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                UnregisterDataSeries(e.OldItems);
                RegisterDataSeries(e.NewItems);
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                UnregisterDataSeries(_registeredDataSeries.Where(ds => !_dataSeriesCollection.Contains(ds)).ToList());
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                RegisterDataSeries(e.NewItems);

                // The legend is made visible only when the collection goes from empty to one item.
                // Later additions leave visibility as it is.
                if (_dataSeriesCollection.Count == 1)
                {
                    this.LegendVisibility = System.Windows.Visibility.Visible;
                    // Assigning the position to itself reruns the setter so all six layout values
                    // are reset and announced again. This matters after the collection was
                    // emptied: SetMinimumLegendColumnWidth forced the column to 25 pixels, and for
                    // a right-hand legend this restores the Auto width. LegendPositionChanged also
                    // fires even though the position did not change.
                    this.LegendPosition = this.LegendPosition;
                }
            }

            // This check runs after every action, including Reset, so emptying the collection in
            // any way collapses the legend and shrinks its column.
            if (_dataSeriesCollection.Count == 0)
            {
                this.LegendVisibility = System.Windows.Visibility.Collapsed;
                SetMinimumLegendColumnWidth();
            }
        }

        private void SetMinimumLegendColumnWidth()
        {
            // This matches LegendMinimumWidth. The column, row and orientation are left as they
            // are, so the LegendPosition getter still reports the last chosen side while the
            // legend is collapsed.
            this.LegendColumnWidth = new GridLength(LegendMinimumWidth);
            PropertyChanged.Notify(() => LegendColumnWidth);
        }

        /// <summary>Register a list of data series.</summary>
        /// <param name="dataSeriesCollection">The list of data series to register.</param>
        private void RegisterDataSeries(IList dataSeriesCollection)
        {
            // Series added before Register has been called are skipped here. Register later picks
            // them up by passing the whole collection.
            if (_parameterDocumentRegistrationService == null)
            {
                return;
            }

            // Each item is cast to DataSeries. The collection is typed, so Add and Remove only
            // ever pass DataSeries items here.
            foreach (DataSeries ds in dataSeriesCollection)
            {
                ds.Register(_parameterDocumentRegistrationService, _pollingGroupProviderDelegate);
                _registeredDataSeries.Add(ds);
            }
        }

        /// <summary>Unregister a list of data series.</summary>
        /// <param name="dataSeriesCollection">The list of data series to unregister.</param>
        private void UnregisterDataSeries(IList dataSeriesCollection)
        {
            if (_parameterDocumentRegistrationService == null)
            {
                return;
            }

            foreach (DataSeries ds in dataSeriesCollection)
            {
                ds.Unregister(_parameterDocumentRegistrationService);
                _registeredDataSeries.Remove(ds);
            }
        }
        #endregion
    }
}
