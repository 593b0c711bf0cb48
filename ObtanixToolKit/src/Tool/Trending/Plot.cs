using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;

using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.Trending
{
    /// <summary>
    ///     Represents a logicval variable with respect to time in a trend.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(PlotConverter))]
    public class Plot : Node, ISerializable, IParameterAssociate, IDeviceAssociate, ILocalizable,
                        INotifyPropertyChanged, ICompatibleTypesFilterProvider

    {
        /// <summary>
        ///     The delegate used to handle the value added event.
        /// </summary>
        public delegate void ValueAddedEventHandler(Plot plot, string value);


        /// <summary>
        ///     The default value for the AutoScale property.
        /// </summary>
        private const bool DefaultAutoScale = true;

        /// <summary>
        ///     The default value for the ShowSamples property.
        /// </summary>
        private const bool DefaultShowSamples = false;

        private float _paramScaleLow;
        private readonly ParameterValueLog _parameterValueLog;
        private readonly PlotCache _plotCache;

        /// <summary>
        ///     The color of the pen used to draw this line plot.
        /// </summary>
        private SerializableColor _penColor = new SerializableColor(0u);

        /// <summary>
        /// Local value of High Scale Parameter
        /// </summary>
        private float _paramScaleHigh = 100.0f;

        /// <summary>
        /// If true, scaling will automatically be done.
        /// </summary>
        private bool _autoScale = DefaultAutoScale;

        /// <summary>
        /// If true then the samples will be marked.
        /// </summary>
        private bool _showSamples = DefaultShowSamples;

        #region Construction

        internal Plot(SerializableColor penColor, ParameterValueLog parameterValueLog, DateTime oldestTime, TimeSpan timeSpan)
        {
            _penColor = penColor;

            _parameterValueLog = parameterValueLog;

            _plotCache = new PlotCache(oldestTime, timeSpan);

            if (_parameterValueLog.ParameterDescriptor != null)
            {
                // Booleans and non-analog enumerations draw as steps. Every other data type, and a
                // plot without a descriptor, draws lines between samples.
                LinearInterpolate = IsAnalog(_parameterValueLog.ParameterDescriptor.DataTypeDescriptor);
            }
            else
            {
                LinearInterpolate = true;
            }
            
            // Let the plot know if it is no longer synchronized
            _parameterValueLog.StateChanged += ParameterValueLogStateChanged;

            // Every value the log records also goes into this plot's cache, so the plot keeps the
            // log alive through this handler.
            _parameterValueLog.ValueLogged += _plotCache.Add;
        }

        /// <summary>
        /// A new plot whose cache starts empty, over the default time span.
        /// </summary>
        internal Plot(SerializableColor penColor, ParameterValueLog parameterValueLog)
            : this(penColor, parameterValueLog, DateTime.MaxValue, PlotView.DefaultTimespan)
        {
        }

        /// <summary>
        ///     Determines whether the data type holds analog values.
        /// </summary>
        private static bool IsAnalog(IDataTypeDescriptor dataType)
        {
            // Booleans are always discrete. An enumeration uses its own analog flag, and any other
            // type is analog.
            if (dataType is BooleanDescriptor)
            {
                return false;
            }

            EnumeratedIntegerDescriptor enumerated = dataType as EnumeratedIntegerDescriptor;
            return enumerated == null || enumerated.Enumeration.IsAnalog;
        }

        /// <summary>
        ///     Constructs a Plot.
        /// </summary>
        internal Plot()
        {
        }

        /// <summary>
        /// The copy takes a new log, not the other plot's log, so its events feed only this plot's
        /// copy of the cache. The settings are copied field by field, without undo operations.
        /// </summary>
        internal Plot(Plot other, ParameterValueLog parameterValueLog)
        {
            _parameterValueLog = parameterValueLog;

            // Let the plot know if it is no longer synchronized
            _parameterValueLog.StateChanged += ParameterValueLogStateChanged;

            // This cache is copied from the other plot's cache, so the two can diverge afterwards.
            _plotCache = new PlotCache(other._plotCache);
            _parameterValueLog.ValueLogged += _plotCache.Add;

            _penColor = other._penColor;
            _showSamples = other._showSamples;
            _autoScale = other._autoScale;
            _paramScaleHigh = other._paramScaleHigh;
            _paramScaleLow = other._paramScaleLow;
            LinearInterpolate = other.LinearInterpolate;
        }

        /// <summary>
        ///     Construct a Plot off the given SerializationInfo object.
        /// </summary>
        /// <param name = "info">Gives access to the serialized data.</param>
        /// <param name="context">The serialization context.</param>
        internal Plot(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Get the document context if present.
            DocumentSerializationContext documentContext = context.Context as DocumentSerializationContext;

            _showSamples = info.GetBoolean("_showSamples");
            _autoScale = info.GetBoolean("_autoScale");
            _paramScaleHigh = info.GetSingle("_paramScaleHigh");
            _paramScaleLow = info.GetSingle("_paramScaleLow");

            // A deserialized plot starts with an empty cache based at DateTime.MaxValue with a
            // zero span. It shows no data until Unfreeze or Synchronize loads it from a data log.
            _plotCache = new PlotCache(DateTime.MaxValue, TimeSpan.Zero);

            // Pen color
            if (documentContext == null || documentContext.Version >= 44)
            {
                _penColor = info.Get<SerializableColor>("_penColor");
            }
            else
            {
                // Before version 44 the pen color was stored as a System.Drawing.Color. It is
                // converted to the ARGB value that SerializableColor holds.
                Color oldColor = info.Get<Color>("_penColor");
                _penColor = new SerializableColor((uint)oldColor.ToArgb());
            }

            // Parameter name
            if (documentContext == null || documentContext.Version >= 35)
            {
                _parameterValueLog = info.Get<ParameterValueLog>("_parameterValueLog");
                LinearInterpolate = info.GetBoolean("Interpolate");
            }
            else
            {
                LocalizedString label;
                // Documents from version 34 carry a parameter descriptor; earlier ones leave it
                // null.
                LocalizedString units;
                ParameterDescriptor descriptor = null;

                if (documentContext.Version >= 34)
                {
                    descriptor = info.Get<ParameterDescriptor>("_descriptor");
                    LinearInterpolate = info.GetBoolean("Interpolate");
                }
                else
                {
                    LinearInterpolate = true;
                }

                // From version 31 label and units are localized strings. Earlier documents hold
                // plain strings, which are wrapped here.
                if (documentContext.Version >= 31)
                {
                    label = info.Get<LocalizedString>("_label");
                    units = info.Get<LocalizedString>("_units");
                }
                else
                {
                    label = new LocalizedString(info.GetString("_label"));
                    units = new LocalizedString(info.GetString("_units"));
                }

                // This last read decides LinearInterpolate for every old format: the stored flag
                // if the document has one, otherwise true (lines drawn between samples).
                LinearInterpolate = info.CanGetValue("Interpolate", typeof(bool)) ? info.GetBoolean("Interpolate") : true;

                ToolParameterName toolParameterName;
                // The parameter name was stored either as a full tool parameter name or as a bare
                // parameter name. A bare name gets a null device name.
                if (info.CanGetValue("_parameterName", typeof(ToolParameterName)))
                {
                    toolParameterName = info.Get<ToolParameterName>("_parameterName");
                }
                else
                {
                    toolParameterName = new ToolParameterName((DeviceName)null, info.Get<ParameterName>("_parameterName"));
                }
                // Older documents have no logged values, so the log is rebuilt from the pieces
                // read above with no enumeration localization.
                _parameterValueLog = new ParameterValueLog(toolParameterName, label, units, descriptor, LocalizedEnumeration.NullLocalizedEnumeration);
            }

            // Let the plot know if it is no longer synchronized
            _parameterValueLog.StateChanged += ParameterValueLogStateChanged;
            // The cache must exist before this subscription. Both subscriptions happen after every
            // branch, so each deserialized plot is hooked to its log.
            _parameterValueLog.ValueLogged += _plotCache.Add;
        }

        #endregion


        #region Serialization

        /// <summary>
        ///     Serializes the object.
        /// </summary>
        /// <param name="info">The serialization info object relevant to the serialization procedure.</param>
        /// <param name="context">The streaming context of the serialization operation.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These keys must match the names read by the serialization constructor. The legacy
            // branches there also depend on "_penColor", "Interpolate" and "_parameterValueLog"
            // keeping their names.
            base.GetObjectData(info, context);

            info.AddValue("_penColor", _penColor);
            info.AddValue("_showSamples", _showSamples);
            info.AddValue("_autoScale", _autoScale);
            info.AddValue("_paramScaleHigh", _paramScaleHigh);
            info.AddValue("_paramScaleLow", _paramScaleLow);

            info.AddValue("Interpolate", LinearInterpolate);

            info.AddValue("_parameterValueLog", _parameterValueLog);
        }

        #endregion


        #region Document synchronization support

        /// <summary>
        /// Freeze and Unfreeze pass through to the cache, which decides what a frozen plot keeps.
        /// </summary>
        internal void Freeze()
        {
            _plotCache.Freeze();
        }

        /// <summary>
        ///     Unfreeze the plot and load it with the appropriate data.  (This returns it to
        ///     its non-synchronized state."
        /// </summary>
        /// <param name="dataLog">The datalog object containing the sample data.</param>
        /// <param name="baseTime">The left most time on the trend display.</param>
        /// <param name="timeSpan">The time covered by the plot.</param>
        internal void Unfreeze(DataLog dataLog, DateTime baseTime, TimeSpan timeSpan)
        {
            // The cache reloads only this plot's parameter from the data log over the given
            // window.
            _plotCache.Unfreeze(dataLog, _parameterValueLog.ToolParameterName, baseTime, timeSpan);
        }

        /// <summary>
        ///     Synchronize the plot and fill it with the calculated number of points.
        /// </summary>
        /// <param name="dataLog">The datalog object containing the sample data.</param>
        /// <param name="baseTime">The left most time on the trend display.</param>
        /// <param name="timeSpan">The time covered by the plot.</param>
        internal void Synchronize(DataLog dataLog,
                                  DateTime baseTime,
                                  TimeSpan timeSpan)
        {
            _plotCache.Synchronize(dataLog, _parameterValueLog.ToolParameterName, baseTime, timeSpan);
        }

        #endregion


        [Browsable(false)]
        internal ParameterValueLog ParameterValueLog
        {
            get {
                return _parameterValueLog;
            }
        }

        /// <summary>
        ///     Gets the current state of the plot.
        /// </summary>
        /// <value>The state.</value>
        [Browsable(false)]
        public ParameterValueLog.ParameterValueLogState State
        {
            get {
                return _parameterValueLog.State;
            }
        }

        [Browsable(false)]
        internal ParameterDescriptor ParameterDescriptor
        {
            get {
                return _parameterValueLog.ParameterDescriptor;
            }
        }

        #region Public API

        /// <summary>The largest value that can be viewed.</summary>
        [Description("The largest value that can be viewed.")]
        [Category("Appearance")]
        [DefaultValue(100f)]
        public float ScaleHigh
        {
            get {
                return _paramScaleHigh;
            }
            set {
                // A high scale at or below the low scale is silently ignored, as is an unchanged
                // value. With auto scale on, no undo operation is recorded, but listeners still
                // hear about the scale change.
                if (value > _paramScaleLow && value != _paramScaleHigh)
                {
                    EditOperation<float> op = new EditOperation<float>(this, "ScaleHigh",
                                                                       _paramScaleHigh, value);

                    _paramScaleHigh = value;

                    if (!_autoScale)
                    {
                        SignalPropertyChanged(op);
                    }

                    NotifyScaleChanged();
                }
            }
        }

        /// <summary>The smallest value that can be viewed.</summary>
        [Description("The smallest value that can be viewed.")]
        [Category("Appearance")]
        [DefaultValue(0f)]
        public float ScaleLow
        {
            get {
                return _paramScaleLow;
            }
            set {
                // This mirrors ScaleHigh: the low scale must stay below the high scale. Setting
                // both to new values in the wrong order can drop one of them, for example raising
                // the range above the current high scale.
                if (value < _paramScaleHigh && value != _paramScaleLow)
                {
                    EditOperation<float> op = new EditOperation<float>
                        (this, "ScaleLow", _paramScaleLow, value);

                    _paramScaleLow = value;

                    if (!_autoScale)
                    {
                        SignalPropertyChanged(op);
                    }

                    NotifyScaleChanged();
                }
            }
        }

        /// <summary>The name of the parameter associated with this component.</summary>
        /// <remarks>
        ///     The name is hiearchical and the parts of the name are separated with a period ('.'). Periods within a
        ///     name are represented with two periods ('..'). Parameter names are defined by the device application.
        /// </remarks>
        [Category("Data")]
        [DisplayName("Parameter Name")]
        [ReadOnly(true)]
        [Editor(typeof(FilteredParameterDescriptorEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
        public ParameterName ParameterName
        {
            get {
                return _parameterValueLog.ParameterName;
            }

            set {
                // A plot stays bound to one parameter for its whole life. To change it, replace
                // the plot.
                throw new NotSupportedException("A plot cannot be changed to work with a different parameter.");
            }
        }

        /// <summary>
        ///     Gets and sets the name of the device as it is known in the device database.
        /// </summary>
        [DisplayName("Device")]
        [Description("The name of the device that provides the parameter.")]
        [Category("Data")]
        [ReadOnly(true)]
        public DeviceName DeviceName
        {
            get {
                return _parameterValueLog.DeviceName;
            }
            set {
                // Unlike the other setters, this one records an undo operation and raises a change
                // even when the device name is the same.
                var op = new EditOperation<DeviceName>(this, "DeviceName", _parameterValueLog.DeviceName, value);

                _parameterValueLog.DeviceName = value;

                SignalPropertyChanged(op);
            }
        }

        /// <summary>
        ///     Get the full name of the parameter bound to the plot.
        /// </summary>
        [ReadOnly(true)]
        public ToolParameterName ToolParameterName
        {
            get {
                return _parameterValueLog.ToolParameterName;
            }
        }

        /// <summary>
        ///     Gets the text that describes the plot.
        /// </summary>
        /// <value>The text that describes the plot.</value>
        [Description("Text that describes the plot.")]
        [Category("Appearance")]
        public LocalizedString Label
        {
            get {
                return _parameterValueLog.Label;
            }
            set {
                if (_parameterValueLog.Label != value)
                {
                    var op = new EditOperation<LocalizedString>(this, "Label", _parameterValueLog.Label, value);

                    _parameterValueLog.Label = value;

                    SignalPropertyChanged(op);
                }
            }
        }

        /// <summary>Automatically adjust the scale to fit the plot.</summary>
        [Description("Automatically adjust the scale to fit the plot.")]
        [Category("Appearance")]
        [DefaultValue(DefaultAutoScale)]
        public bool AutoScale
        {
            get {
                return _autoScale;
            }
            set {
                if (_autoScale != value)
                {
                    EditOperation<bool> op = new EditOperation<bool>(this, "AutoScale", _autoScale, value);

                    _autoScale = value;

                    SignalPropertyChanged(op);
                }
            }
        }

        /// <summary>The Color of the plot.</summary>
        [Description("Color of the plot.")]
        [Category("Appearance")]
        public SerializableColor Color
        {
            get {
                return _penColor;
            }
            set {
                if (_penColor != value)
                {
                    var op = new EditOperation<SerializableColor>(this, "Color", _penColor, value);

                    _penColor = value;

                    SignalPropertyChanged(op);
                }
            }
        }

        /// <summary>Mark the samples on the plot.</summary>
        [Description("Mark the samples on the plot.")]
        [Category("Appearance")]
        [DefaultValue(DefaultShowSamples)]
        public bool ShowSamples
        {
            get {
                return _showSamples;
            }
            set {
                if (_showSamples != value)
                {
                    EditOperation<bool> op = new EditOperation<bool>(this, "ShowSamples", _showSamples, value);

                    _showSamples = value;

                    SignalPropertyChanged(op);
                }
            }
        }

        /// <summary>
        /// Text that describes the plot's units.
        /// </summary>
        [Description("Text that describes the plot's units.")]
        [Category("Appearance")]
        public LocalizedString Units
        {
            get {
                return _parameterValueLog.Units;
            }
            set {
                // Equals with two arguments also handles null on either side.
                if (!Equals(_parameterValueLog.Units, value))
                {
                    var op = new EditOperation<LocalizedString>(this, "Units", _parameterValueLog.Units, value);

                    _parameterValueLog.Units = value;

                    SignalPropertyChanged(op);
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether [linear interpolate].  This function is here for upgrading old
        ///     trend panels.
        /// </summary>
        /// <value><c>true</c> if [linear interpolate]; otherwise, <c>false</c>.</value>
        [Category("Appearance")]
        [DisplayName("Linear Interpolation")]
        [Description("If set to True, linear interpolation is used and lines are drawn between sample points. Otherwise, steps are drawn between sample points.  Linear interpolation is typically used with analog values, and not used with discrete values.")]
        public bool LinearInterpolate { get; set; }

        /// <summary>
        ///     The localization indices for the enumeration.
        /// </summary>
        [ReadOnly(true)]
        [Description("Localization indices for the enumeration.")]
        [Category("Appearance")]
        public LocalizedEnumeration Enumeration
        {
            get {
                return _parameterValueLog.Enumeration;
            }
        }

        /// <summary>
        ///    Returns a filter for use with the <see cref="FilteredParameterNameTypeConverter"/>.
        /// </summary>
        [Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get {
                return CompatibleParameterDescriptorsProvider.FilterOnDataType(typeof(ParameterDescriptor));
            }
        }

        /// <summary>
        ///     Gets the current value of the parameter.
        /// </summary>
        [Browsable(false)]
        internal string CurrentValueAsString
        {
            get {
                return _parameterValueLog.CurrentValueAsString;
            }
        } 

        /// <summary>
        ///     Clears the data from the plot.
        /// </summary>
        internal void Clear()
        {
            _plotCache.Clear();
        }

        /// <summary>
        /// After all the plots are laid out, update the auto scale value.
        /// </summary>
        internal void UpdateAutoScale()
        {
            // don't do anything if there aren't any samples or we aren't actually autoscaling
            if (!_autoScale || _plotCache.SampleCount < 1)
            {
                return;
            }

            // Default the scale to 1 percent of the maximum-minim value.
            double delta = 0.01 * (_plotCache.MaxValue - _plotCache.MinValue);

            // If the calculated delta was 0 then default it to 1 percent of the max value's magnitude.
            if (delta == 0)
            {
                delta = Math.Abs(_plotCache.MaxValue) * 0.01;
            }

            float scaleHigh = (float)(_plotCache.MaxValue + delta);
            float scaleLow = (float)(_plotCache.MinValue - delta);

            // If the range is still zero, pad it by the min/max ranges.
            if (scaleHigh == scaleLow)
            {
                scaleHigh += (float)Math.Max(scaleHigh * 0.01f, 0.00001);
                scaleLow -= (float)Math.Max(scaleLow * 0.01f, 0.00001);
            }

            // Only notify a change if the scales changed.  It's possible that when we add
            // more data that it won't change the how we scale the data.  (i.e. it doesn't
            // go out of bounds)
            if (scaleHigh != _paramScaleHigh || scaleLow != _paramScaleLow)
            {
                // The fields are set directly, not through ScaleHigh and ScaleLow. This records no
                // undo operation for an automatic rescale and skips the high-above-low check,
                // which the padding above already ensures.
                _paramScaleHigh = scaleHigh;
                _paramScaleLow = scaleLow;
                NotifyScaleChanged();
            }
        }

        internal void Paint(Graphics g, DataLog datalog)
        {
            // Create a pen with our line specification.
            using (Pen pen = CreatePen(g))
            {
                // NaN makes the first sample count as having no predecessor, so no line is drawn
                // into it.
                PointF previousSample = new PointF(float.NaN, float.NaN);
                _plotCache.Iterate(currentSample =>
                    {
                        // If we have a previous sample then we need to connect the samples
                        if (Plottable(previousSample))
                        {
                            try
                            {
                                if (Plottable(currentSample))
                                {
                                    if (LinearInterpolate)
                                    {
                                        g.DrawLine(pen, previousSample, currentSample);
                                    }
                                    else
                                    {
                                        // In step mode the value holds flat until the next
                                        // sample's time, then jumps vertically to it.
                                        var newPoint = new PointF(currentSample.X, previousSample.Y);
                                        g.DrawLine(pen, previousSample, newPoint);
                                        g.DrawLine(pen, newPoint, currentSample);
                                    }
                                }
                                else
                                {
                                    // An unplottable sample (NaN or infinite Y) ends the trace
                                    // with a flat run up to its time. The sample after it has no
                                    // plottable predecessor, so no line joins across the gap.
                                    PointF newPoint = new PointF(currentSample.X, previousSample.Y);
                                    g.DrawLine(pen, previousSample, newPoint);
                                }
                            }
                            catch (OverflowException)
                            {
                            }
                        }

                        // If the show samples is on then mark the samples.
                        if (_showSamples && Plottable(currentSample))
                        {
                            // Adjust for the downsampling scale.
                            float xTransform = 2.0f / g.Transform.Elements[0];
                            // The Y scale is negated because the transform is expected to flip Y
                            // (a negative scale) so values grow upward. This keeps the height
                            // positive.
                            float yTransform = 2.0f / (-g.Transform.Elements[3]);
                            g.DrawRectangle(pen, currentSample.X - xTransform, currentSample.Y - yTransform,
                                            2.0f * xTransform, 2.0f * yTransform);
                        }

                        // Save the old sample so that we can add it to the plot.
                        previousSample = currentSample;
                    }
                );
            }
        }

        /// <summary>
        ///     Create a pen using the plot attributes.. Users of thie function need to be sure to clean up the pen when they are done.
        /// </summary>
        private Pen CreatePen(Graphics g)
        {
            // The caller must dispose the returned pen; Paint does so with a using block.
            Pen pen = new Pen(_penColor.DrawingColor, 2);

            // We want the line width to always be 2
            pen.ScaleTransform(1.0f / g.Transform.Elements[0], 1.0f / g.Transform.Elements[3]);

            return pen;
        }

        /// <summary>
        ///     Is the point something that can be plotted.
        /// </summary>
        private bool Plottable(PointF point)
        {
            // Only Y is checked. X comes from the sample time and is taken as always valid.
            return !float.IsNaN(point.Y) && !float.IsInfinity(point.Y);
        }

        private void ParameterValueLogStateChanged(ParameterValueLog.ParameterValueLogState state)
        {
            // State reads through to the log, so a log state change is reported as a change of
            // this property.
            SignalPropertyChanged("State");
        }

        #endregion


        #region Notify changed functions

        private void NotifyScaleChanged()
        {
            // ScaleChanged fires before the property change notices, so scale listeners see the
            // new range first.
            if (ScaleChanged != null)
            {
                ScaleChanged(this, System.EventArgs.Empty);
            }

            SignalPropertyChanged("ScaleHigh");
            SignalPropertyChanged("ScaleLow");
        }

        public event System.EventHandler ScaleChanged;

        #endregion


        public override string ToString()
        {
            // This text shows the parameter's display name, not the label.
            return _parameterValueLog.ParameterName.DisplayName;
        }

        #region // Methods used to get the format text.

        /// <summary>
        /// Override of Specify supplies a formatter with data from 
        /// an instance of ANode (the node to be formatted).
        /// </summary>        
        /// <param name="formatter">Formatter object which formats the visitied ANode object.</param>
        public override void Specify(IGraphRenderer formatter)
        {
            // The renderer gets the current settings, so an auto scaled plot reports its most
            // recent computed range.
            formatter.RenderPlot(_parameterValueLog.ToolParameterName, Label, Units, 
                Color.DrawingColor, AutoScale, ScaleLow, ScaleHigh, ShowSamples);
        }

        #endregion
        #region // Localization Methods

        /// <summary>
        /// Adds the localization indices to a collection
        /// </summary>
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            _parameterValueLog.AddLocalizationIndicesTo(indices);
        }

        /// <summary>
        /// Assigns localization information
        /// </summary>        
        public void AssignLocalizationIndices()
        {
            _parameterValueLog.AssignLocalizationIndices();
        }

        /// <summary>
        /// Clears the localization indices
        /// </summary>
        public void ClearLocalizationIndices()
        {
            _parameterValueLog.ClearLocalizationIndices();
        }

        #endregion

    }

    /// <summary>
    /// Carries a list change of plots. A removal gives only the old plot, and a replacement gives
    /// both plots.
    /// </summary>
    internal class PlotListChangedEventArgs : System.EventArgs
    {
        private readonly ListChangedType _changeType;
        private readonly Plot _newPlot;
        private readonly Plot _oldPlot;

        public PlotListChangedEventArgs(ListChangedType type,
                                        Plot newPlot,
                                        Plot oldPlot)
            : this(type, oldPlot)
        {
            _newPlot = newPlot;
        }

        public PlotListChangedEventArgs(ListChangedType type,
                                        Plot oldPlot)
        {
            _changeType = type;
            _oldPlot = oldPlot;
        }

        public Plot OldPlot
        {
            get {
                return _oldPlot;
            }
        }

        public Plot NewPlot
        {
            get {
                return _newPlot;
            }
        }

        public ListChangedType ListChangedType
        {
            get {
                return _changeType;
            }
        }
    }
}
