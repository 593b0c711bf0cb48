/*
 * Describes a trend chart on the tool graph: its bounds, time span, legend height, plotting style
 * and sample rate, plus a DataLog whose parameter value logs feed the Plot children. Each property
 * setter builds an edit operation holding the old and new value before signalling the change.
 * CreateControl registers the data log with the DataLogProvider, builds a TrendChart and binds
 * chart properties back to this descriptor; those bindings are dropped when the chart is disposed.
 * From version 35 on, the data log is serialized directly; older documents rebuild it from the
 * plots once deserialization ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;
using System.Text.RegularExpressions;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool.Trending
{
    [Serializable]
    public class TrendChartDescriptor :
        Node,
        IControlDescriptor,
        IDisposable,
        INotifyPropertyChanged,
        ISearchable,
        ISerializable,
        ITrendChartDescriptor
    {
        /// <summary>
        /// Copy constructor used by DeepCopy: copies the layout and the sample rate, but makes a
        /// fresh DataLog and rebuilds every plot against a new ParameterValueLog in it. The copy
        /// therefore shares no logged data with the original. _dataLogProvider is not copied, so
        /// CreateControl on the copy fetches it from the service provider.
        /// </summary>
        private TrendChartDescriptor(TrendChartDescriptor other)
        {
            _bounds = other._bounds;
            _timeSpan = other._timeSpan;
            _zoomTimeSpan = other._zoomTimeSpan;
            _dataLog = new DataLog();
            _dataLog.SampleRate = other.SampleRate;
            _legendHeight = other._legendHeight;
            _plottingStyle = other._plottingStyle;

            foreach (Trending.Plot otherPlot in other.Plots)
            {
                ParameterValueLog paramValueLog = _dataLog.AddParameterValueLog(otherPlot.ToolParameterName, otherPlot.Label, otherPlot.Units, otherPlot.ParameterDescriptor, otherPlot.Enumeration);
                AddChild(new Plot(otherPlot, paramValueLog));
            }
        }

        /// <summary>
        /// Builds a chart with a single red plot for the given parameter; _timeSpan already holds
        /// its 20 second field default here because field initializers run before the constructor
        /// body.
        /// </summary>
        public TrendChartDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, DataLogProvider dataLogProvider, IDescriptorProvider descrPrvdr)
        {
            _dataLogProvider = dataLogProvider;

            _dataLog = new DataLog();
            LocalizedEnumeration localizedEnumeration = GetLocalizedEnumeration(toolParameterName, parameterDescriptor, descrPrvdr);
            ParameterValueLog paramValueLog = _dataLog.AddParameterValueLog(toolParameterName,
                                                                            parameterDescriptor,
                                                                            localizedEnumeration);
            
            Plot plot = new Plot(new SerializableColor(Color.Red), paramValueLog,DateTime.MaxValue,_timeSpan);
            AddChild(plot);

            // With both limits present the plot gets a fixed scale, e.g. Minimum 0 and Maximum 100
            // give ScaleLow 0, ScaleHigh 100 and AutoScale off. If either conversion throws, the
            // constructor returns early; the plot is already added, so only the scaling is
            // skipped.
            if (parameterDescriptor.Minimum != null && parameterDescriptor.Maximum != null)
            {
                float scaleLow;
                float scaleHigh;
                try
                {
                    scaleLow = parameterDescriptor.Minimum.ConstantValue.AsFloat();
                    scaleHigh = parameterDescriptor.Maximum.ConstantValue.AsFloat();
                }
                catch
                {
                    return;
                }

                plot.ScaleLow = scaleLow;
                plot.ScaleHigh = scaleHigh;
                plot.AutoScale = false;
            }
        }

        #region Serialization
        /// <summary>
        /// Serialization constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected TrendChartDescriptor(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
            // A context that is not a DocumentSerializationContext yields null here, and the data
            // is then read in the current format.
            DocumentSerializationContext docContext = context.Context as DocumentSerializationContext;

            _bounds = info.Get<System.Drawing.Rectangle>("Bounds");
            // Goes through the property setter, so unlike the other fields it builds an edit
            // operation and signals a change while deserializing.
            LegendHeight = info.GetInt32("LegendHeight");

            if (docContext == null || docContext.Version >= 35)
            {
                _dataLog = info.Get<DataLog>("_dataLog");
                _timeSpan = info.Get<TimeSpan>("_timeSpan");
                _plottingStyle = info.Get<PlottingStyle>("_plottingStyle");
            }
            else
            {
                // Data saved before version 35
                _dataLog = new DataLog();
                // Older documents stored the time span as float seconds under "TimeSpan", e.g.
                // 20.0 becomes 00:00:20, and always get the Oscilloscope style.
                _timeSpan = TimeSpan.FromSeconds(info.GetSingle("TimeSpan"));
                _plottingStyle = PlottingStyle.Oscilloscope;

                // The empty data log is filled from the plots' value logs only after the whole
                // document has finished deserializing.
                docContext.DeserializationFinished += DeserializationFinished;
            }

            // The zoom is not saved, so after loading it always starts equal to the full time
            // span.
            _zoomTimeSpan = _timeSpan;
        }

        void DeserializationFinished(DocumentSerializationContext context)
        {
            foreach(Plot plot in Plots)
            {
                _dataLog.Add(plot.ParameterValueLog);
            }
        }

        /// <summary>
        /// Writes only the version 35 keys, so a saved document is always read back through the
        /// first branch of the serialization constructor.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_timeSpan", _timeSpan);
            info.AddValue("LegendHeight", LegendHeight);
            info.AddValue("_dataLog", _dataLog);
            info.AddValue("_plottingStyle", _plottingStyle);
        }
        #endregion

        /// <summary>
        /// The Disposed handler is detached before each collection is disposed and the dictionary
        /// cleared; otherwise a chart disposed later would call RemoveBindings, whose indexer
        /// throws KeyNotFoundException for a missing entry.
        /// </summary>
        public override void Dispose()
        {
            foreach (KeyValuePair<Control, BindingCollection> binding in _bindings)
            {
                binding.Key.Disposed -= TrendChart_Disposed;
                binding.Value.Dispose();
            }
            _bindings.Clear();
            base.Dispose();
        }

        public TimeSpan TimeSpan
        {
            get { return _timeSpan; }
            set
            {
                // Setting the time span also resets the zoom to it, but the edit operation records
                // only the TimeSpan change.
                IEditOperation<TimeSpan> editOperation = new EditOperation<TimeSpan>(this, "TimeSpan", _timeSpan, value);
                _timeSpan = value;
                _zoomTimeSpan = _timeSpan;
                SignalPropertyChanged(editOperation);
            }
        }

        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
                // Recorded as a whole-rectangle edit with the old bounds and the new location at
                // the current size, so undo restores the full rectangle.
                IEditOperation<Rectangle> editOperation = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set
            {
                IEditOperation<Rectangle> editOperation = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary>
        /// Each get builds a new collection from Children and casts every child to Plot; changing
        /// the returned collection does not change the chart unless it is assigned back.
        /// </summary>
        public ObservableCollection<Plot> Plots
        {
            get
            {
                ObservableCollection<Plot> plots = new ObservableCollection<Plot>();
                foreach (Plot plot in Children)
                {
                    plots.Add(plot);
                }
                return plots;
            }

            // Works as a diff against the current children, so plots present in both keep their
            // identity.
            set
            {
                // Add any missing new plots
                foreach (Plot plot in value)
                {
                    if (!Children.Contains(plot))
                    {
                        AddChild(plot);
                    }
                }

                // Remove any missing old plots
                foreach (Plot plot in new List<Node>(Children))
                {
                    if (!value.Contains(plot))
                    {
                        RemoveChild(plot);
                    }
                }

                SignalPropertyChanged("Plots");
            }
        }

        /// <summary>
        /// The sample rate lives on the data log, which is what the chart control and the provider
        /// see.
        /// </summary>
        public int SampleRate
        {
            get
            {
                return _dataLog.SampleRate;
            }
            set
            {
                IEditOperation<int> editOperation = new EditOperation<int>(this, "SampleRate", _dataLog.SampleRate, value);
                _dataLog.SampleRate = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public int LegendHeight
        {
            get
            {
                return _legendHeight;
            }
            set
            {
                IEditOperation<int> editOperation = new EditOperation<int>(this, "LegendHeight", _legendHeight, value);
                _legendHeight = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public PlottingStyle PlottingStyle
        {
            get
            {
                return _plottingStyle;
            }
            set
            {
                IEditOperation<PlottingStyle> editOperation = new EditOperation<PlottingStyle>(this, "PlottingStyle", _plottingStyle, value);
                _plottingStyle = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary>
        /// Has no edit operation or change signal; in run mode the chart binds to this property
        /// instead of Location and Size.
        /// </summary>
        public TimeSpan ZoomTimeSpan
        {
            get
            {
                return _zoomTimeSpan;
            }
            set
            {
                _zoomTimeSpan = value;
            }
        }

        /// <summary>
        /// When the parameter is defined by an expression, the enumeration comes from the parameter
        /// that expression names on the same device. If that descriptor cannot be found, the
        /// original descriptor is used instead.
        /// </summary>
        private LocalizedEnumeration GetLocalizedEnumeration(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr)
        {
            LocalizedEnumeration localizedEnumeration = LocalizedEnumeration.NullLocalizedEnumeration;
            ParameterDescriptor parameterDescriptor = paramDescriptor;
            ExpressionDescriptor expDescriptor = paramDescriptor.ExpressionDescriptor;
            if (expDescriptor != null)
            {
                ToolParameterName otpName = new ToolParameterName(toolParameterName.DeviceName, expDescriptor.ParameterName);
                ParameterDescriptor otpDescriptor = descrPrvdr.ParameterDescriptor(otpName);
                if (otpDescriptor != null)
                {
                    parameterDescriptor = otpDescriptor;
                }
            }
            return LocalizedEnumeration.Get(localizedEnumeration, parameterDescriptor);
        }

        public void SetDataLogProvider(DataLogProvider dataLogProvider)
        {
            _dataLogProvider = dataLogProvider;
        }

        public IControlDescriptor DeepCopy()
        {
            return new TrendChartDescriptor(this);
        }

        /// <summary>
        /// If the control is bound to this descriptor, its bindings move to the clone, which always
        /// binds with the design-mode property set.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            TrendChartDescriptor clone = new TrendChartDescriptor(this);
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as TrendChart);

                clone.AddBindings(control as TrendChart, true);
            }
            return clone;
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            // An explicitly set provider wins; otherwise it is resolved from the service provider
            // on first use.
            if(_dataLogProvider == null)
            {
                _dataLogProvider = (DataLogProvider)serviceProvider.GetService(typeof(DataLogProvider));
            }
            // The data log is added and activated before the chart is built on it.
            _dataLogProvider.AddAndActivateDataLog(_dataLog);

            TrendChart trendChart = new TrendChart(_dataLog, _bounds, _zoomTimeSpan, _legendHeight, _plottingStyle, Plots,(IUserInteraction)serviceProvider.GetService(typeof(IUserInteraction)));
            // Tag lets code holding only the control find its descriptor.
            trendChart.Tag = this;

            AddBindings(trendChart, isInDesignMode);

            return trendChart;
        }

        /// <summary>
        /// Keeps at least one plot: with 3 children, removing 2 is allowed but removing 3 is not.
        /// </summary>
        public override bool CanRemoveChild(Node child)
        {
            return (Children.Count > 1);
        }

        public override bool CanRemoveChildren(Node[] children)
        {
            return (Children.Count > children.Length);
        }

        public override void RemoveChild(Node child)
        {
            base.RemoveChild(child);
            SignalPropertyChanged("Plots");
        }

        #region private members
        /// <summary>
        /// In design mode Location and Size are bound so that moving or resizing the chart edits
        /// the descriptor; in run mode ZoomTimeSpan is bound instead. Dictionary.Add throws if the
        /// same chart is bound twice.
        /// </summary>
        private void AddBindings(TrendChart trendChart, bool isInDesignMode)
        {
            trendChart.Disposed += TrendChart_Disposed;
            if (isInDesignMode)
            {
                _bindings.Add(trendChart,
                    new BindingCollection(this, trendChart, new string[]
                        {   "Location",
                            "Size",
                            "TimeSpan",
                            "SampleRate",
                            "Plots",
                            "LegendHeight",
                            "PlottingStyle"}));
            }
            else
            {
                _bindings.Add(trendChart,
                    new BindingCollection(this, trendChart, new string[]
                        {   "ZoomTimeSpan",
                            "TimeSpan",
                            "SampleRate",
                            "Plots",
                            "LegendHeight",
                            "PlottingStyle"}));
            }
        }

        private void RemoveBindings(TrendChart trendChart)
        {
            trendChart.Disposed -= TrendChart_Disposed;
            _bindings[trendChart].Dispose();
            _bindings.Remove(trendChart);
        }

        /// <summary>
        /// Disposing a chart drops its bindings automatically.
        /// </summary>
        void TrendChart_Disposed(object sender, EventArgs e)
        {
            RemoveBindings(sender as TrendChart);
        }

        /// <summary>
        /// Unknown parents are ignored. The data log is removed from the provider unless the
        /// descriptor is shared.
        /// </summary>
        protected override void RemoveParent(Node parent)
        {
            if(!Parents.Contains(parent))
                return;

            if (!IsShared)
            {
                _dataLogProvider.RemoveDataLog(_dataLog);
            }
            base.RemoveParent(parent);
        }

        /// <summary>
        /// Hands the chart settings to the graph renderer; plots are not passed here.
        /// </summary>
        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderTrendChart(SampleRate, TimeSpan, LegendHeight, Location, Size, IsShared,PlottingStyle);
        }

        #endregion

        #region ISearchable members
        /// <summary>
        /// Every plot's label and units are tested against the pattern, so a single plot can add up
        /// to two results.
        /// </summary>
        public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            List<SearchResultItem> searchResults = new List<SearchResultItem>();

            foreach (Plot node in Children)
            {
                AddToSearchResults(node.Label, searchExpression, options, searchResults);
                AddToSearchResults(node.Units, searchExpression, options, searchResults);
            }

            return searchResults;
        }

        private void AddToSearchResults(LocalizedString localizableText, string searchExpression, RegexOptions options, List<SearchResultItem> searchResults)
        {
            // A null text is skipped; each match stores the text as rendered by ToString.
            if (localizableText != null && Regex.IsMatch(localizableText.ToString(), searchExpression, options))
            {
                searchResults.Add(new SearchResultItem(false, localizableText.ToString()));
            }
        }
        #endregion

        #region private fields
        /// <summary>
        /// Default layout of 625 by 479 at the origin, with a 20 second window, a legend of 107 and
        /// strip-chart plotting, until the constructors or deserialization override them.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 625, 479); 
        private DataLog _dataLog;
        private DataLogProvider _dataLogProvider;
        private TimeSpan _timeSpan = new TimeSpan(0, 0, 20);
        private TimeSpan _zoomTimeSpan = new TimeSpan(0, 0, 20);
        private int _legendHeight = 107;
        private PlottingStyle _plottingStyle = PlottingStyle.StripChart;
        /// <summary>
        /// Holds one binding collection per live chart control made from this descriptor, keyed by
        /// that control.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();
        #endregion
    }
}
