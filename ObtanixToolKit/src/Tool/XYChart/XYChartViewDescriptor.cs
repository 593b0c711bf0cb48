/*
 * Holds the saved, undoable settings of an XY chart: its bounds, title, border, plot grid, both
 * axes and legend, plus a list of data series kept as child nodes. Each property setter builds an
 * edit operation from the old and new value, assigns the field, then hands the operation to
 * SignalPropertyChanged. CreateControl builds an XYChartViewModel that wraps an XYChartView and
 * copies every setting into it. In design mode it also records a BindingCollection for that model
 * in _bindings, and that entry is dropped when the model or this descriptor is disposed, or moved
 * to a copy by DeepCopy(Control). Serialization writes and reads each field under a fixed key. The
 * series live both in the Node children and in the lazily built Data collection, and AddChild and
 * RemoveChild keep the two in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Gradients;
using Obtanix.ToolKit.LineStyles;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.PlottingData;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.XYChart
{
    /// <summary>
    /// Custom serialization goes through the protected constructor and GetObjectData, which must
    /// use the same keys; _bindings and _data are written by neither.
    /// </summary>
    [Serializable]
    public class XYChartViewDescriptor : Node, IControlDescriptor, ILocalizable, ISearchable
    {
        /// <summary>
        /// Location and Size read and write parts of this one rectangle; a new chart starts at the
        /// origin, 600 wide and 500 high.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 600, 500);
        /// <summary>
        /// The default titles start as plain text without a localization index until
        /// AssignLocalizationIndices gives them one.
        /// </summary>
        private LocalizedString _title = new LocalizedString("Plot Title");
        private SerializableColor _titleColor = XYChartViewModel.TitleDefaultColor;
        private double _titleSize = XYChartViewModel.TitleDefaultSize;
        private double _axisTitleSize = XYChartViewModel.AxisTitlelDefaultSize;
        private SerializableGradient _backgroundFill = XYChartViewModel.BackgroundDefaultFill;
        private SerializableGradient _borderFill = XYChartViewModel.BorderDefaultFill;
        private double _borderThickness = XYChartViewModel.BorderDefaultThickness;

        /// <summary>
        /// Has no initializer, so a new descriptor starts with a grid border thickness of 0, unlike
        /// the other grid settings, which take model defaults.
        /// </summary>
        private double _gridBorderThickness;
        private double _gridLineThickness = XYChartViewModel.GridLineDefaultThickness;
        private SerializableLineStyle _gridBorderStyle = XYChartViewModel.GridBorderStyleDefault;
        private SerializableLineStyle _gridLineStyle = XYChartViewModel.GridLineStyleDefault;
        private SerializableColor _gridBorderColor = XYChartViewModel.GridBorderDefaultColor;
        private SerializableGradient _gridBackgroundFill = XYChartViewModel.GridBackgroundDefaultFill;
        private SerializableColor _gridLineColor = XYChartViewModel.GridLineDefaultColor;
        
        private LocalizedString _horizontalAxisTitle = new LocalizedString("Horizontal Axis Title");
        private LocalizedString _verticalAxisTitle = new LocalizedString("Vertical Axis Title");

        /// <summary>
        /// Starts at 0; the matching interval field is computed in the public constructor from this
        /// value and the max.
        /// </summary>
        private double _horizontalAxisMin;
        private double _horizontalAxisMax = XYChartViewModel.HorizontalAxisMaxDefault;
        /// <summary>
        /// Left at 0 here because a field initializer cannot read other instance fields; the public
        /// constructor fills it in.
        /// </summary>
        private double _horizontalAxisInterval;
        private SerializableColor _horizonalAxisColor = XYChartViewModel.HorizontalAxisDefaultColor;
        private double _horizonalAxisMarkerLength = XYChartViewModel.HorizontalMarkerDefaultLength;
        private double _horizonalAxisMarkerThickness = XYChartViewModel.HorizontalMarkerDefaultThickness;
        private NumberFormat _horizontalAxisNumberFormat = XYChartViewModel.HorizontalAxisDefaultNumberFormat;
        private double _horizontalAxisTextSize = XYChartViewModel.HorizontalTextDefaultSize;
        /// <summary>
        /// Both axis lines are shown by default.
        /// </summary>
        private bool _horizontalAxisShowAxisLine = true;

        private double _verticalAxisMin;
        private double _verticalAxisMax = XYChartViewModel.VerticalAxisMaxDefault;
        private double _verticalAxisInterval;
        private SerializableColor _verticalAxisColor = XYChartViewModel.VerticalAxisDefaultColor;
        private double _verticalAxisMarkerLength = XYChartViewModel.VerticalMarkerDefaultLength;
        private double _verticalAxisMarkerThickness = XYChartViewModel.VerticalMarkerDefaultThickness;
        private NumberFormat _verticalAxisNumberFormat = XYChartViewModel.VerticalAxisDefaultNumberFormat;
        private double _verticalAxisTextSize = XYChartViewModel.VerticalTextDefaultSize;
        private bool _verticalAxisShowAxisLine = true;
        
        /// <summary>
        /// No initializer, so a new chart uses the enum's zero value.
        /// </summary>
        private LegendPosition _legendPosition;
        private SerializableColor _legendTextColor = XYChartViewModel.LegendTextDefaultColor;
        private SerializableColor _legendBorderColor = XYChartViewModel.LegendBorderDefaultColor;
        private SerializableGradient _legendBackgroundFill = XYChartViewModel.LegendBackgroundDefaultFill;
        private double _legendTextSize = XYChartViewModel.LegendTextDefaultSize;

        /// <summary>
        /// Maps each model created in design mode to its BindingCollection. Entries are added only
        /// by AddBindings, with XYChartViewModel keys, and are removed by RemoveBindings or cleared
        /// in Dispose.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();
        /// <summary>
        /// Built on first read of Data from the current Children. Since neither serialization
        /// method stores it, a deserialized descriptor rebuilds it from its children.
        /// </summary>
        private ObservableCollection<DataSeries> _data;

        /// <summary>
        /// A new chart always starts with exactly one series, which matches CanRemoveChild's rule
        /// that at least one must remain.
        /// </summary>
        public XYChartViewDescriptor(IServiceProvider serviceProvider)
        {
            DataSeries dataSeriesOne = new DataSeries("DataSeries 0", null);
            // The grid background's two colors and the grid line color are collected as ColorRatio
            // entries and, with the background primary color, passed to GetRandomColor to choose
            // the first series' color.
            List<ColorRatio> colorRatios = new List<ColorRatio>();
            colorRatios.Add(new ColorRatio(GridBackgroundFill.PrimaryColor));
            colorRatios.Add(new ColorRatio(GridBackgroundFill.SecondaryColor));
            colorRatios.Add(new ColorRatio(GridLineColor));
            dataSeriesOne.Color = SerializableColor.GetRandomColor(colorRatios, 100, GridBackgroundFill.PrimaryColor);
            // The AddChild override puts the series into both Children and Data.
            AddChild(dataSeriesOne);

            // Runs after the field initializers, so it uses the default min of 0 and the model's
            // default max. For example, a max of 100 with 10 divisions gives an interval of 10.
            // Later changes to min or max do not recompute it.
            _horizontalAxisInterval = (_horizontalAxisMax - _horizontalAxisMin) / XYChartViewModel.HorizontalAxisDivisionsDefault;
            _verticalAxisInterval = (_verticalAxisMax - _verticalAxisMin) / XYChartViewModel.VerticalAxisDivisionsDefault;
        }

        /// <summary>
        /// Used only by the DeepCopy overloads. Gradients are cloned, and most colors, line styles,
        /// number formats and titles are built anew from the source, so the copy holds its own
        /// instances of those. Rectangle is a struct, so assigning _bounds gives the copy its own
        /// value. No bindings are copied.
        /// </summary>
        private XYChartViewDescriptor(XYChartViewDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            _title = new LocalizedString(descriptor._title);
            _titleSize = descriptor._titleSize;
            _titleColor = descriptor._titleColor;
            _backgroundFill = descriptor._backgroundFill.Clone();
            _borderFill = descriptor._borderFill.Clone();
            _borderThickness = descriptor._borderThickness;

            _horizontalAxisTitle = new LocalizedString(descriptor._horizontalAxisTitle);
            _horizonalAxisColor = new SerializableColor(descriptor._horizonalAxisColor);
            _horizontalAxisMin = descriptor._horizontalAxisMin;
            _horizontalAxisMax = descriptor._horizontalAxisMax;
            _horizontalAxisInterval = descriptor._horizontalAxisInterval;
            _horizonalAxisMarkerLength = descriptor._horizonalAxisMarkerLength;
            _horizonalAxisMarkerThickness = descriptor._horizonalAxisMarkerThickness;
            // NumberFormat is rebuilt from its type and precision, the two values this constructor
            // reads from the source.
            _horizontalAxisNumberFormat = new NumberFormat(descriptor._horizontalAxisNumberFormat.NumberFormatType,
                descriptor._horizontalAxisNumberFormat.Precision);
            _horizontalAxisTextSize = descriptor._horizontalAxisTextSize;
            _axisTitleSize = descriptor._axisTitleSize;
            _horizontalAxisShowAxisLine = descriptor._horizontalAxisShowAxisLine;

            _verticalAxisTitle = new LocalizedString(descriptor._verticalAxisTitle);
            _verticalAxisColor = new SerializableColor(descriptor._verticalAxisColor);
            _verticalAxisMin = descriptor._verticalAxisMin;
            _verticalAxisMax = descriptor._verticalAxisMax;
            _verticalAxisInterval = descriptor._verticalAxisInterval;
            _verticalAxisMarkerLength = descriptor._verticalAxisMarkerLength;
            _verticalAxisMarkerThickness = descriptor._verticalAxisMarkerThickness;
            _verticalAxisNumberFormat = new NumberFormat(descriptor._verticalAxisNumberFormat.NumberFormatType,
                descriptor._verticalAxisNumberFormat.Precision);
            _verticalAxisTextSize = descriptor._verticalAxisTextSize;
            _verticalAxisShowAxisLine = descriptor._verticalAxisShowAxisLine;
            
            _gridBorderColor = new SerializableColor(descriptor._gridBorderColor);
            _gridBackgroundFill = descriptor._gridBackgroundFill.Clone();
            _gridLineColor = new SerializableColor(descriptor._gridLineColor);
            _gridLineThickness = descriptor._gridLineThickness;
            _gridBorderThickness = descriptor._gridBorderThickness;
            _gridBorderStyle = new SerializableLineStyle(descriptor._gridBorderStyle);
            _gridLineStyle = new SerializableLineStyle(descriptor._gridLineStyle);

            _legendPosition = descriptor._legendPosition;
            _legendTextColor = descriptor._legendTextColor;
            _legendBorderColor = descriptor._legendBorderColor;
            _legendBackgroundFill = descriptor._legendBackgroundFill.Clone();
            _legendTextSize = descriptor._legendTextSize;

            // This constructor skips the public one, so no random first series is added; the copy
            // gets exactly one new DataSeries per source series, in the same order, each added
            // through AddChild so Children and Data both receive it.
            foreach (DataSeries dataSeries in descriptor.Data)
            {
                AddChild(new DataSeries(dataSeries));
            }
        }

        /// <summary>
        /// Reads back the keys written by GetObjectData. Each key is the field name spelled exactly
        /// as the field, so renaming a field without keeping its key string breaks loading data
        /// that was saved earlier. The base constructor restores Node's own state first.
        /// </summary>
        protected XYChartViewDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _backgroundFill = info.Get<SerializableGradient>("_backgroundFill");
            _borderFill = info.Get<SerializableGradient>("_borderFill");
            _borderThickness = info.GetDouble("_borderThickness");
            _gridBackgroundFill = info.Get<SerializableGradient>("_gridBackgroundFill");
            _gridLineColor = info.Get<SerializableColor>("_gridLineColor");
            _gridLineStyle = info.Get<SerializableLineStyle>("_gridLineStyle");
            _gridLineThickness = info.GetDouble("_gridLineThickness");
            _gridBorderColor = info.Get<SerializableColor>("_gridBorderColor");
            _gridBorderThickness = info.GetDouble("_gridBorderThickness");
            _gridBorderStyle = info.Get<SerializableLineStyle>("_gridBorderStyle");
            _title = info.Get<LocalizedString>("_title");
            _titleColor = info.Get<SerializableColor>("_titleColor");
            _titleSize = info.GetDouble("_titleSize");
            _axisTitleSize = info.GetDouble("_axisTitleSize");
            _horizontalAxisTitle = info.Get<LocalizedString>("_horizontalAxisTitle");
            _horizontalAxisMin = info.GetDouble("_horizontalAxisMin");
            _horizontalAxisMax = info.GetDouble("_horizontalAxisMax");
            _horizontalAxisInterval = info.GetDouble("_horizontalAxisInterval");
            _horizonalAxisColor = info.Get<SerializableColor>("_horizonalAxisColor");
            _horizonalAxisMarkerLength = info.GetDouble("_horizonalAxisMarkerLength");
            _horizonalAxisMarkerThickness = info.GetDouble("_horizonalAxisMarkerThickness");
            _horizontalAxisNumberFormat = info.Get<NumberFormat>("_horizontalAxisNumberFormat");
            _horizontalAxisTextSize = info.GetDouble("_horizontalAxisTextSize");
            _horizontalAxisShowAxisLine = info.GetBoolean("_horizontalAxisShowAxisLine");
            _verticalAxisTitle = info.Get<LocalizedString>("_verticalAxisTitle");
            _verticalAxisMin = info.GetDouble("_verticalAxisMin");
            _verticalAxisMax = info.GetDouble("_verticalAxisMax");
            _verticalAxisInterval = info.GetDouble("_verticalAxisInterval");
            _verticalAxisColor = info.Get<SerializableColor>("_verticalAxisColor");
            _verticalAxisMarkerLength = info.GetDouble("_verticalAxisMarkerLength");
            _verticalAxisMarkerThickness = info.GetDouble("_verticalAxisMarkerThickness");
            _verticalAxisNumberFormat = info.Get<NumberFormat>("_verticalAxisNumberFormat");
            _verticalAxisTextSize = info.GetDouble("_verticalAxisTextSize");
            _verticalAxisShowAxisLine = info.GetBoolean("_verticalAxisShowAxisLine");
            _legendPosition = info.Get<LegendPosition>("_legendPosition");
            _legendTextColor = info.Get<SerializableColor>("_legendTextColor");
            _legendBorderColor = info.Get<SerializableColor>("_legendBorderColor");
            _legendBackgroundFill = info.Get<SerializableGradient>("_legendBackgroundFill");
            _legendTextSize = info.GetDouble("_legendTextSize");

            // The bounds alone are stored under a property-style key rather than the field name.
            _bounds = info.Get<Rectangle>("Bounds");
        }

        /// <summary>
        /// The base call comes first so Node's own data is stored alongside these values. Every key
        /// here needs a matching read in the serialization constructor.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("_backgroundFill", _backgroundFill);
            info.AddValue("_borderFill", _borderFill);
            info.AddValue("_borderThickness", _borderThickness);
            info.AddValue("_gridBackgroundFill", _gridBackgroundFill);
            info.AddValue("_gridLineColor", _gridLineColor);
            info.AddValue("_gridLineThickness", _gridLineThickness);
            info.AddValue("_gridLineStyle", _gridLineStyle);
            info.AddValue("_gridBorderColor", _gridBorderColor);
            info.AddValue("_gridBorderThickness", _gridBorderThickness);
            info.AddValue("_gridBorderStyle", _gridBorderStyle);
            info.AddValue("_title", _title);
            info.AddValue("_titleColor", _titleColor);
            info.AddValue("_titleSize", _titleSize);
            info.AddValue("_axisTitleSize", _axisTitleSize);
            info.AddValue("_horizontalAxisTitle", _horizontalAxisTitle);
            info.AddValue("_horizontalAxisMin", _horizontalAxisMin);
            info.AddValue("_horizontalAxisMax", _horizontalAxisMax);
            info.AddValue("_horizontalAxisInterval", _horizontalAxisInterval);
            info.AddValue("_horizonalAxisColor", _horizonalAxisColor);
            info.AddValue("_horizonalAxisMarkerLength", _horizonalAxisMarkerLength);
            info.AddValue("_horizonalAxisMarkerThickness", _horizonalAxisMarkerThickness);
            info.AddValue("_horizontalAxisNumberFormat", _horizontalAxisNumberFormat);
            info.AddValue("_horizontalAxisTextSize", _horizontalAxisTextSize);
            info.AddValue("_horizontalAxisShowAxisLine", _horizontalAxisShowAxisLine);
            info.AddValue("_verticalAxisTitle", _verticalAxisTitle);
            info.AddValue("_verticalAxisMin", _verticalAxisMin);
            info.AddValue("_verticalAxisMax", _verticalAxisMax);
            info.AddValue("_verticalAxisInterval", _verticalAxisInterval);
            info.AddValue("_verticalAxisColor", _verticalAxisColor);
            info.AddValue("_verticalAxisMarkerLength", _verticalAxisMarkerLength);
            info.AddValue("_verticalAxisMarkerThickness", _verticalAxisMarkerThickness);
            info.AddValue("_verticalAxisNumberFormat", _verticalAxisNumberFormat);
            info.AddValue("_verticalAxisTextSize", _verticalAxisTextSize);
            info.AddValue("_verticalAxisShowAxisLine", _verticalAxisShowAxisLine);
            info.AddValue("_legendPosition", _legendPosition);
            info.AddValue("_legendTextColor", _legendTextColor);
            info.AddValue("_legendBorderColor", _legendBorderColor);
            info.AddValue("_legendBackgroundFill", _legendBackgroundFill);
            info.AddValue("_legendTextSize", _legendTextSize);

            info.AddValue("Bounds", _bounds);
        }

        /// <summary>
        /// Handlers are detached before each collection is disposed, so a model disposed later does
        /// not call RemoveBindings, whose indexer would throw on the emptied dictionary. The loop
        /// cannot call RemoveBindings itself, because that would change the dictionary while it is
        /// being enumerated, so the entries are cleared once the loop ends.
        /// </summary>
        public override void Dispose()
        {
            foreach (KeyValuePair<Control, BindingCollection> binding in _bindings)
            {
                binding.Key.Disposed -= XyChartViewView_Disposed;
                binding.Value.Dispose();
            }
            _bindings.Clear();

            base.Dispose();
        }

        /// <summary>
        /// Rectangle is a struct, so passing _bounds hands the operation the rectangle as it was
        /// before the edit; the field is then changed in place.
        /// </summary>
        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
                // The new rectangle combines the incoming location with the current size, giving
                // the operation the full bounds before and after.
                var editBoundsOperation = new EditBoundsOperation(this, "Location", _bounds,
                    new Rectangle(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(editBoundsOperation);
            }
        }

        /// <summary>
        /// Mirrors Location: the operation gets the old rectangle and one with the current location
        /// and new size, then only the size part of the field changes.
        /// </summary>
        public Size Size
        {
            get { return _bounds.Size; }
            set
            {
                var editBoundsOperation = new EditBoundsOperation(this, "Size", _bounds,
                    new Rectangle(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(editBoundsOperation);
            }
        }

        /// <summary>
        /// Built once from Children and then kept in step by AddChild and RemoveChild rather than
        /// rebuilt. Every child must be a DataSeries; the cast in the loop throws for any other
        /// node.
        /// </summary>
        public ObservableCollection<DataSeries> Data
        {
            get
            {
                if (_data == null)
                {
                    _data = new ObservableCollection<DataSeries>();
                    foreach (DataSeries series in Children)
                    {
                        _data.Add(series);
                    }
                }

                return _data;
            }
        }

        /// <summary>
        /// All settable properties below follow the same order. The operation is built before the
        /// assignment so it captures the old value. There is no equality check, so assigning the
        /// current value still records an operation and signals a change. Gradient properties use
        /// EditGradientOperation; the others use EditOperation of the property's type.
        /// </summary>
        public SerializableGradient BackgroundFill
        {
            get { return _backgroundFill; }
            set
            {
                var undo = new EditGradientOperation(this, "BackgroundFill", _backgroundFill, value);
                _backgroundFill = value;
                SignalPropertyChanged(undo);
            }
        }

        public SerializableGradient BorderFill
        {
            get { return _borderFill; }
            set
            {
                var undo = new EditGradientOperation(this, "BorderFill", _borderFill, value);
                _borderFill = value;
                SignalPropertyChanged(undo);
            }
        }

        public double BorderThickness
        {
            get { return _borderThickness; }
            set
            {
                var undo = new EditOperation<double>(this, "BorderThickness", _borderThickness, value);
                _borderThickness = value;
                SignalPropertyChanged(undo);
            }
        }

        public SerializableGradient GridBackgroundFill
        {
            get { return _gridBackgroundFill; }
            set
            {
                var undo = new EditGradientOperation(this, "GridBackgroundFill", _gridBackgroundFill, value);
                _gridBackgroundFill = value;
                SignalPropertyChanged(undo);
            }
        }

        public SerializableColor GridLineColor
        {
            get { return _gridLineColor; }
            set
            {
                var undo = new EditOperation<SerializableColor>(this, "GridLineColor", _gridLineColor, value);
                _gridLineColor = value;
                SignalPropertyChanged(undo);
            }
        }

        public SerializableColor GridBorderColor
        {
            get { return _gridBorderColor; }
            set
            {
                var undo = new EditOperation<SerializableColor>(this, "GridBorderColor", _gridBorderColor, value);
                _gridBorderColor = value;
                SignalPropertyChanged(undo);
            }
        }

        /// <summary>
        /// New charts start this at 0, because the field has no initializer.
        /// </summary>
        public double GridBorderThickness
        {
            get { return _gridBorderThickness; }
            set
            {
                var undo = new EditOperation<double>(this, "GridBorderThickness", _gridBorderThickness, value);
                _gridBorderThickness = value;
                SignalPropertyChanged(undo);
            }
        }

        public SerializableLineStyle GridBorderStyle
        {
            get { return _gridBorderStyle; }
            set
            {
                var undo = new EditOperation<SerializableLineStyle>(this, "GridBorderStyle", _gridBorderStyle, value);
                _gridBorderStyle = value;
                SignalPropertyChanged(undo);
            }
        }

        public double GridLineThickness
        {
            get { return _gridLineThickness; }
            set
            {
                var undo = new EditOperation<double>(this, "GridLineThickness", _gridLineThickness, value);
                _gridLineThickness = value;
                SignalPropertyChanged(undo);
            }
        }

        public SerializableLineStyle GridLineStyle
        {
            get { return _gridLineStyle; }
            set
            {
                var undo = new EditOperation<SerializableLineStyle>(this, "GridLineStyle", _gridLineStyle, value);
                _gridLineStyle = value;
                SignalPropertyChanged(undo);
            }
        }

        /// <summary>
        /// Titles are replaced as whole LocalizedString objects; AssignLocalizationIndices and
        /// ClearLocalizationIndices also set them through this setter, so those changes are
        /// undoable too.
        /// </summary>
        public LocalizedString Title
        {
            get { return _title; }
            set
            {
                var undo = new EditOperation<LocalizedString>(this, "Title", _title, value);
                _title = value;
                SignalPropertyChanged(undo);
            }
        }

        public SerializableColor TitleColor
        {
            get { return _titleColor; }
            set
            {
                var undo = new EditOperation<SerializableColor>(this, "TitleColor", _titleColor, value);
                _titleColor = value;
                SignalPropertyChanged(undo);
            }
        }

        public double TitleSize
        {
            get { return _titleSize; }
            set
            {
                var undo = new EditOperation<double>(this, "TitleSize", _titleSize, value);
                _titleSize = value;
                SignalPropertyChanged(undo);
            }
        }

        public double AxisTitleSize
        {
            get { return _axisTitleSize; }
            set
            {
                var undo = new EditOperation<double>(this, "AxisTitleSize", _axisTitleSize, value);
                _axisTitleSize = value;
                SignalPropertyChanged(undo);
            }
        }

        public LocalizedString HorizontalAxisTitle
        {
            get { return _horizontalAxisTitle; }
            set
            {
                var undo = new EditOperation<LocalizedString>(this, "HorizontalAxisTitle", _horizontalAxisTitle, value);
                _horizontalAxisTitle = value;
                SignalPropertyChanged(undo);
            }
        }

        /// <summary>
        /// Changing the min does not update HorizontalAxisInterval; the interval only changes when
        /// set directly.
        /// </summary>
        public double HorizontalAxisMin
        {
            get { return _horizontalAxisMin; }
            set
            {
                var undo = new EditOperation<double>(this, "HorizontalAxisMin", _horizontalAxisMin, value);
                _horizontalAxisMin = value;
                SignalPropertyChanged(undo);
            }
        }

        public double HorizontalAxisMax
        {
            get { return _horizontalAxisMax; }
            set
            {
                var undo = new EditOperation<double>(this, "HorizontalAxisMax", _horizontalAxisMax, value);
                _horizontalAxisMax = value;
                SignalPropertyChanged(undo);
            }
        }

        /// <summary>
        /// Set in the public constructor as the range divided by the default division count; after
        /// that it is independent of min and max.
        /// </summary>
        public double HorizontalAxisInterval
        {
            get { return _horizontalAxisInterval; }
            set
            {
                var undo = new EditOperation<double>(this, "HorizontalAxisInterval", _horizontalAxisInterval, value);
                _horizontalAxisInterval = value;
                SignalPropertyChanged(undo);
            }
        }

        /// <summary>
        /// The property is spelled differently from its backing field, and the field's spelling is
        /// also the serialization key.
        /// </summary>
        public SerializableColor HorizontalAxisColor
        {
            get { return _horizonalAxisColor; }
            set
            {
                var undo = new EditOperation<SerializableColor>(this, "HorizontalAxisColor", _horizonalAxisColor,
                    value);
                _horizonalAxisColor = value;
                SignalPropertyChanged(undo);
            }
        }

        public double HorizontalAxisMarkerLength
        {
            get { return _horizonalAxisMarkerLength; }
            set
            {
                var undo = new EditOperation<double>(this, "HorizontalAxisMarkerLength", _horizonalAxisMarkerLength,
                    value);
                _horizonalAxisMarkerLength = value;
                SignalPropertyChanged(undo);
            }
        }

        public double HorizontalAxisMarkerThickness
        {
            get { return _horizonalAxisMarkerThickness; }
            set
            {
                var undo = new EditOperation<double>(this, "HorizontalAxisMarkerThickness",
                    _horizonalAxisMarkerThickness, value);
                _horizonalAxisMarkerThickness = value;
                SignalPropertyChanged(undo);
            }
        }

        public NumberFormat HorizontalAxisNumberFormat
        {
            get { return _horizontalAxisNumberFormat; }
            set
            {
                var undo = new EditOperation<NumberFormat>(this, "HorizontalAxisNumberFormat",
                    _horizontalAxisNumberFormat, value);
                _horizontalAxisNumberFormat = value;
                SignalPropertyChanged(undo);
            }
        }

        public double HorizontalAxisTextSize
        {
            get { return _horizontalAxisTextSize; }
            set
            {
                var undo = new EditOperation<double>(this, "HorizontalAxisTextSize", _horizontalAxisTextSize, value);
                _horizontalAxisTextSize = value;
                SignalPropertyChanged(undo);
            }
        }

        /// <summary>
        /// The property name differs from its field; this name, not the field's, is the one used in
        /// the operation and in AddBindings.
        /// </summary>
        public bool ShowHorizontalAxisLine
        {
            get { return _horizontalAxisShowAxisLine; }
            set
            {
                var undo = new EditOperation<bool>(this, "ShowHorizontalAxisLine", _horizontalAxisShowAxisLine, value);
                _horizontalAxisShowAxisLine = value;
                SignalPropertyChanged(undo);
            }
        }

        public LocalizedString VerticalAxisTitle
        {
            get { return _verticalAxisTitle; }
            set
            {
                var undo = new EditOperation<LocalizedString>(this, "VerticalAxisTitle", _verticalAxisTitle, value);
                _verticalAxisTitle = value;
                SignalPropertyChanged(undo);
            }
        }

        /// <summary>
        /// As with the horizontal axis, changing the vertical min or max leaves
        /// VerticalAxisInterval as it was.
        /// </summary>
        public double VerticalAxisMin
        {
            get { return _verticalAxisMin; }
            set
            {
                var undo = new EditOperation<double>(this, "VerticalAxisMin", _verticalAxisMin, value);
                _verticalAxisMin = value;
                SignalPropertyChanged(undo);
            }
        }

        public double VerticalAxisMax
        {
            get { return _verticalAxisMax; }
            set
            {
                var undo = new EditOperation<double>(this, "VerticalAxisMax", _verticalAxisMax, value);
                _verticalAxisMax = value;
                SignalPropertyChanged(undo);
            }
        }

        /// <summary>
        /// Derived only once in the public constructor, from the vertical range and the default
        /// division count.
        /// </summary>
        public double VerticalAxisInterval
        {
            get { return _verticalAxisInterval; }
            set
            {
                var undo = new EditOperation<double>(this, "VerticalAxisInterval", _verticalAxisInterval, value);
                _verticalAxisInterval = value;
                SignalPropertyChanged(undo);
            }
        }

        public SerializableColor VerticalAxisColor
        {
            get { return _verticalAxisColor; }
            set
            {
                var undo = new EditOperation<SerializableColor>(this, "VerticalAxisColor", _verticalAxisColor, value);
                _verticalAxisColor = value;
                SignalPropertyChanged(undo);
            }
        }

        public double VerticalAxisMarkerLength
        {
            get { return _verticalAxisMarkerLength; }
            set
            {
                var undo = new EditOperation<double>(this, "VerticalAxisMarkerLength", _verticalAxisMarkerLength,
                    value);
                _verticalAxisMarkerLength = value;
                SignalPropertyChanged(undo);
            }
        }

        public double VerticalAxisMarkerThickness
        {
            get { return _verticalAxisMarkerThickness; }
            set
            {
                var undo = new EditOperation<double>(this, "VerticalAxisMarkerThickness", _verticalAxisMarkerThickness,
                    value);
                _verticalAxisMarkerThickness = value;
                SignalPropertyChanged(undo);
            }
        }

        public NumberFormat VerticalAxisNumberFormat
        {
            get { return _verticalAxisNumberFormat; }
            set
            {
                var undo = new EditOperation<NumberFormat>(this, "VerticalAxisNumberFormat",
                    _verticalAxisNumberFormat, value);
                _verticalAxisNumberFormat = value;
                SignalPropertyChanged(undo);
            }
        }

        public double VerticalAxisTextSize
        {
            get { return _verticalAxisTextSize; }
            set
            {
                var undo = new EditOperation<double>(this, "VerticalAxisTextSize", _verticalAxisTextSize, value);
                _verticalAxisTextSize = value;
                SignalPropertyChanged(undo);
            }
        }

        public bool ShowVerticalAxisLine
        {
            get { return _verticalAxisShowAxisLine; }
            set
            {
                var undo = new EditOperation<bool>(this, "ShowVerticalAxisLine", _verticalAxisShowAxisLine, value);
                _verticalAxisShowAxisLine = value;
                SignalPropertyChanged(undo);
            }
        }

        public LegendPosition LegendPosition
        {
            get { return _legendPosition; }
            set
            {
                var undo = new EditOperation<LegendPosition>(this, "LegendPosition", _legendPosition, value);
                _legendPosition = value;
                SignalPropertyChanged(undo);
            }
        }

        public SerializableColor LegendTextColor
        {
            get { return _legendTextColor; }
            set
            {
                var undo = new EditOperation<SerializableColor>(this, "LegendTextColor", _legendTextColor, value);
                _legendTextColor = value;
                SignalPropertyChanged(undo);
            }
        }

        public SerializableColor LegendBorderColor
        {
            get { return _legendBorderColor; }
            set
            {
                var undo = new EditOperation<SerializableColor>(this, "LegendBorderColor", _legendBorderColor, value);
                _legendBorderColor = value;
                SignalPropertyChanged(undo);
            }
        }

        public SerializableGradient LegendBackgroundFill
        {
            get { return _legendBackgroundFill; }
            set
            {
                var undo = new EditGradientOperation(this, "LegendBackgroundFill", _legendBackgroundFill, value);
                _legendBackgroundFill = value;
                SignalPropertyChanged(undo);
            }
        }

        public double LegendTextSize
        {
            get { return _legendTextSize; }
            set
            {
                var undo = new EditOperation<double>(this, "LegendTextSize", _legendTextSize, value);
                _legendTextSize = value;
                SignalPropertyChanged(undo);
            }
        }

        /// <summary>
        /// If the control is bound to this descriptor, its binding moves: it is removed here and
        /// registered on the copy, so the live control now follows the copy. The cast cannot fail
        /// for a bound control, because only AddBindings adds keys and it only takes
        /// XYChartViewModel. An unbound control leaves both descriptors' bindings as they were.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            var descriptor = new XYChartViewDescriptor(this);
            if (_bindings.ContainsKey(control))
            {
                XYChartViewModel viewModel = control as XYChartViewModel;
                RemoveBindings(viewModel);
                descriptor.AddBindings(viewModel);
            }

            return descriptor;
        }

        /// <summary>
        /// Gives an independent copy with no bindings.
        /// </summary>
        public IControlDescriptor DeepCopy()
        {
            return new XYChartViewDescriptor(this);
        }

        /// <summary>
        /// The model holds the view as its Child and is also the view's DataContext. Each call
        /// makes a new model, so AddBindings never meets an existing key from this path. Outside
        /// design mode the model is not recorded in _bindings, and the settings are only copied in
        /// once here.
        /// </summary>
        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider,
            PresentationFactory presentationFactory)
        {
            var model = new XYChartViewModel();
            var view = new XYChartView {DataContext = model};
            model.Child = view;

            model.Title = Title;
            model.TitleColor = TitleColor;
            model.TitleSize = TitleSize;
            model.AxisTitleSize = AxisTitleSize;
            model.BackgroundFill = BackgroundFill;
            model.BorderFill = BorderFill;
            model.BorderThickness = BorderThickness;
            model.HorizontalAxisTitle = HorizontalAxisTitle;
            model.HorizontalAxisMin = HorizontalAxisMin;
            model.HorizontalAxisMax = HorizontalAxisMax;
            model.HorizontalAxisInterval = HorizontalAxisInterval;
            model.HorizontalAxisColor = HorizontalAxisColor;
            model.HorizontalAxisMarkerLength = HorizontalAxisMarkerLength;
            model.HorizontalAxisMarkerThickness = HorizontalAxisMarkerThickness;
            model.HorizontalAxisNumberFormat = HorizontalAxisNumberFormat;
            model.HorizontalAxisTextSize = HorizontalAxisTextSize;
            model.ShowHorizontalAxisLine = ShowHorizontalAxisLine;
            model.VerticalAxisTitle = VerticalAxisTitle;
            model.VerticalAxisMin = VerticalAxisMin;
            model.VerticalAxisMax = VerticalAxisMax;
            model.VerticalAxisInterval = VerticalAxisInterval;
            model.VerticalAxisColor = VerticalAxisColor;
            model.VerticalAxisMarkerLength = VerticalAxisMarkerLength;
            model.VerticalAxisMarkerThickness = VerticalAxisMarkerThickness;
            model.VerticalAxisNumberFormat = VerticalAxisNumberFormat;
            model.VerticalAxisTextSize = VerticalAxisTextSize;
            model.ShowVerticalAxisLine = ShowVerticalAxisLine;
            model.GridBackgroundFill = GridBackgroundFill;
            model.GridLineColor = GridLineColor;
            model.GridLineThickness = GridLineThickness;
            model.GridLineStyle = GridLineStyle;
            model.GridBorderColor = GridBorderColor;
            model.GridBorderThickness = GridBorderThickness;
            model.GridBorderStyle = GridBorderStyle;
            // The raw bounds give location and size in one assignment.
            model.Bounds = _bounds;
            // Data is a reference to this descriptor's own collection, so the model receives that
            // instance rather than a separate list.
            model.Data = Data;
            model.LegendPosition = LegendPosition;
            model.LegendTextColor = LegendTextColor;
            model.LegendBorderColor = LegendBorderColor;
            model.LegendBackgroundFill = LegendBackgroundFill;
            model.LegendTextSize = LegendTextSize;

            // The model's Tag refers back to the descriptor that created it.
            model.Tag = this;
            if (isInDesignMode)
            {
                AddBindings(model);
            }

            return model;
        }

        /// <summary>
        /// Base first, so when Data is read for the first time here, its lazy build from Children
        /// already includes this child. The Contains check then stops the same series being added
        /// twice. A child that is not a DataSeries throws at the cast after base.AddChild has
        /// already run.
        /// </summary>
        public override void AddChild(Node child)
        {
            base.AddChild(child);
            if (!Data.Contains((DataSeries)child))
            {
                Data.Add((DataSeries)child);
            }
        }

        /// <summary>
        /// Base first, so if Data is built lazily here it comes from Children that already lack
        /// this child, and Contains returns false. The same cast rule as AddChild applies.
        /// </summary>
        public override void RemoveChild(Node child)
        {
            base.RemoveChild(child);
            if (Data.Contains((DataSeries) child))
            {
                Data.Remove((DataSeries) child);
            }
        }

        /// <summary>
        /// The argument is ignored: one series must always remain. With 1 child this returns false;
        /// with 2 it returns true.
        /// </summary>
        public override bool CanRemoveChild(Node child)
        {
            return Children.Count > 1;
        }

        /// <summary>
        /// Removal is allowed only if at least one series would be left. For example, with 3
        /// children, removing 2 is allowed but removing 3 is not.
        /// </summary>
        public override bool CanRemoveChildren(Node[] children)
        {
            return Children.Count > children.Length;
        }

        /// <summary>
        /// Series order cannot be changed through the node tree in either direction.
        /// </summary>
        public override bool CanMoveChildDown(Node child)
        {
            return false;
        }

        public override bool CanMoveChildUp(Node child)
        {
            return false;
        }

        /// <summary>
        /// Subscribes to the model's Disposed event so the entry removes itself when the model goes
        /// away. Dictionary.Add throws if the model is already bound. Each lambda names one
        /// property of this descriptor, and the list given here is the set of properties bound to
        /// the model; a new setting that should be bound in design mode must be added to it.
        /// </summary>
        private void AddBindings(XYChartViewModel xyChartViewVm)
        {
            xyChartViewVm.Disposed += XyChartViewView_Disposed;
            _bindings.Add(xyChartViewVm, new BindingCollection(this, xyChartViewVm,
                BindingHelper.Name(() => Location),
                BindingHelper.Name(() => Size),
                BindingHelper.Name(() => BorderFill),
                BindingHelper.Name(() => BorderThickness),
                BindingHelper.Name(() => BackgroundFill),
                BindingHelper.Name(() => Title),
                BindingHelper.Name(() => TitleColor),
                BindingHelper.Name(() => TitleSize),
                BindingHelper.Name(() => HorizontalAxisTitle),
                BindingHelper.Name(() => VerticalAxisTitle),
                BindingHelper.Name(() => HorizontalAxisMin),
                BindingHelper.Name(() => HorizontalAxisMax),
                BindingHelper.Name(() => VerticalAxisMin),
                BindingHelper.Name(() => VerticalAxisMax),
                BindingHelper.Name(() => HorizontalAxisColor),
                BindingHelper.Name(() => HorizontalAxisMarkerLength),
                BindingHelper.Name(() => HorizontalAxisMarkerThickness),
                BindingHelper.Name(() => VerticalAxisColor),
                BindingHelper.Name(() => VerticalAxisMarkerLength),
                BindingHelper.Name(() => VerticalAxisMarkerThickness),
                BindingHelper.Name(() => HorizontalAxisInterval),
                BindingHelper.Name(() => VerticalAxisInterval),
                BindingHelper.Name(() => HorizontalAxisNumberFormat),
                BindingHelper.Name(() => ShowHorizontalAxisLine),
                BindingHelper.Name(() => VerticalAxisNumberFormat),
                BindingHelper.Name(() => ShowVerticalAxisLine),
                BindingHelper.Name(() => HorizontalAxisTextSize),
                BindingHelper.Name(() => VerticalAxisTextSize),
                BindingHelper.Name(() => AxisTitleSize),
                BindingHelper.Name(() => Data),
                BindingHelper.Name(() => GridBackgroundFill),
                BindingHelper.Name(() => GridLineColor),
                BindingHelper.Name(() => GridLineThickness),
                BindingHelper.Name(() => GridLineStyle),
                BindingHelper.Name(() => GridBorderThickness),
                BindingHelper.Name(() => GridBorderColor),
                BindingHelper.Name(() => GridBorderStyle),
                BindingHelper.Name(() => LegendPosition),
                BindingHelper.Name(() => LegendTextColor),
                BindingHelper.Name(() => LegendBorderColor),
                BindingHelper.Name(() => LegendBackgroundFill),
                BindingHelper.Name(() => LegendTextSize)));
        }

        /// <summary>
        /// Uses the indexer, which throws KeyNotFoundException if the model is not bound, or
        /// ArgumentNullException if it is null. Callers meet this precondition: DeepCopy checks
        /// ContainsKey first, and the Disposed handler is attached only while an entry exists.
        /// </summary>
        private void RemoveBindings(XYChartViewModel xyChartViewVm)
        {
            xyChartViewVm.Disposed -= XyChartViewView_Disposed;
            _bindings[xyChartViewVm].Dispose();
            _bindings.Remove(xyChartViewVm);
        }

        /// <summary>
        /// Runs when a bound model is disposed; a sender that is not an XYChartViewModel becomes
        /// null and makes RemoveBindings throw.
        /// </summary>
        private void XyChartViewView_Disposed(object sender, EventArgs e)
        {
            RemoveBindings(sender as XYChartViewModel);
        }

        /// <summary>
        /// Reports only the chart title and the two axis titles; series names are not included
        /// here.
        /// </summary>
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(Title.LocalizationIndex);
            indices.Add(HorizontalAxisTitle.LocalizationIndex);
            indices.Add(VerticalAxisTitle.LocalizationIndex);
        }

        /// <summary>
        /// Each title keeps its default text and gets an index from LocalizationProvider for that
        /// text. The properties are set through their setters, so this records three separate
        /// undoable operations and three change signals.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            Title = new LocalizedString(Title.DefaultText, LocalizationProvider.GetLocalizationIndex(null, Title.DefaultText));
            HorizontalAxisTitle = new LocalizedString(HorizontalAxisTitle.DefaultText,
                LocalizationProvider.GetLocalizationIndex(null, HorizontalAxisTitle.DefaultText));
            VerticalAxisTitle = new LocalizedString(VerticalAxisTitle.DefaultText,
                LocalizationProvider.GetLocalizationIndex(null, VerticalAxisTitle.DefaultText));
        }

        /// <summary>
        /// Rebuilds each title from its default text alone, dropping its index; like assignment, it
        /// goes through the setters and is undoable.
        /// </summary>
        public void ClearLocalizationIndices()
        {
            Title = new LocalizedString(Title.DefaultText);
            HorizontalAxisTitle = new LocalizedString(HorizontalAxisTitle.DefaultText);
            VerticalAxisTitle = new LocalizedString(VerticalAxisTitle.DefaultText);
        }

        /// <summary>
        /// Results come in a fixed order: chart title, horizontal axis title, vertical axis title,
        /// then each series name in Data order. Each text that matches adds one item. An invalid
        /// pattern makes Regex.IsMatch throw ArgumentException.
        /// </summary>
        public List<SearchResultItem> SearchText(string searchExpression, System.Text.RegularExpressions.RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            var searchResults = new List<SearchResultItem>();
            AddToSearchResults(Title, searchExpression, options, searchResults);
            AddToSearchResults(HorizontalAxisTitle, searchExpression, options, searchResults);
            AddToSearchResults(VerticalAxisTitle, searchExpression, options, searchResults);
            foreach (DataSeries dataSeries in Data)
            {
                AddToSearchResults(dataSeries.Name, searchExpression, options, searchResults);
            }

            return searchResults;
        }

        /// <summary>
        /// Null texts are skipped before matching. The pattern is tested against ToString() of the
        /// text, and that same string is stored in the result.
        /// </summary>
        private void AddToSearchResults(LocalizedString localizableText, string searchExpression, System.Text.RegularExpressions.RegexOptions options, List<SearchResultItem> searchResults)
        {
            if (localizableText != null && System.Text.RegularExpressions.Regex.IsMatch(localizableText.ToString(), searchExpression, options))
            {
                searchResults.Add(new SearchResultItem(false, localizableText.ToString()));
            }
        }
        /// <summary>
        /// Passes only the title, location, size and the shared flag to the graph renderer; axes,
        /// grid, legend and series are not rendered here.
        /// </summary>
        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderXYChart(Title, Location, Size, IsShared);
        }
    }
}
