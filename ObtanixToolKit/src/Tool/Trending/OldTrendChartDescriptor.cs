/*
 * Describes a trend chart as a serializable node whose children are Plot nodes, and builds
 * OldTrendChart controls from it. Bounds, time span and a DataLog holding one ParameterValueLog
 * per plot are kept here; the sample rate lives inside the DataLog rather than in a field.
 * CreateControl registers the DataLog with a DataLogProvider, hands it and the plots to a new
 * chart, and records a BindingCollection for that chart in _bindings until the chart is disposed
 * or moved to a copy. Property setters build undo edits from the old value before assigning, then
 * signal the change. Deserialization accepts older document layouts and always writes the newest
 * one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.Trending
{
    [Serializable]
    class OldTrendChartDescriptor : Node, IControlDescriptor, ITrendChartDescriptor
    {
        /// <summary>
        /// Default size when no bounds are supplied: 625 by 479 at the origin.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 625, 479);
        private TimeSpan _timeSpan = PlotView.DefaultTimespan;

        /// <summary>
        /// One BindingCollection per live control created from this descriptor; Dictionary.Add
        /// throws if the same control is bound twice.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        private OldTrendChartDescriptor(OldTrendChartDescriptor other)
        {
            _bounds = other._bounds;
            _timeSpan = other._timeSpan;
            // The copy gets its own DataLog, and each cloned plot its own ParameterValueLog inside
            // it, so copy and original never record into the same logs.
            _dataLog = new DataLog();
            _dataLog.SampleRate = other.SampleRate;

            foreach (Plot plot in other.Plots)
            {
                ParameterValueLog parameterValueLog = _dataLog.AddParameterValueLog(plot.ToolParameterName, plot.ParameterDescriptor, plot.Enumeration);
                Plot clone = new Plot(plot, parameterValueLog);
                AddChild(clone);
            }
        }

        public OldTrendChartDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            _dataLog = new DataLog();
            // A new chart starts with exactly one red plot, which also satisfies the
            // CanRemoveChild rule that one plot must remain.
            AddChild(new Plot(new SerializableColor(Color.Red), _dataLog.AddParameterValueLog(toolParameterName, parameterDescriptor, LocalizedEnumeration.NullLocalizedEnumeration)));
        }

        protected OldTrendChartDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DocumentSerializationContext documentSerializationContext = context.Context as DocumentSerializationContext;

            _bounds = info.Get<Rectangle>("Bounds");

            // Before version 29, plots were stored as flat indexed keys on this object instead of
            // as child nodes, so they are rebuilt here.
            if (documentSerializationContext != null && documentSerializationContext.Version < 29)
            {
                // Version 16 renamed the count key, so a version 10 document reads "Plots.Length"
                // and a version 20 one reads "Plots.Count".
                int count = documentSerializationContext.Version < 16 ? info.GetInt32("Plots.Length") : info.GetInt32("Plots.Count");

                for (int i = 0; i < count; i++)
                {
                    ToolParameterName toolParameterName;
                    // Some old documents hold a bare ParameterName; it is wrapped in a
                    // ToolParameterName with a null first argument.
                    if (info.CanGetValue("Plots[" + i + "].ParameterName", typeof(ToolParameterName)))
                        toolParameterName = (ToolParameterName) info.GetValue("Plots[" + i + "].ParameterName", typeof(ToolParameterName));
                    else
                        toolParameterName = new ToolParameterName(null, (ParameterName) info.GetValue("Plots[" + i + "].ParameterName", typeof(ParameterName)));
                    string label = info.GetString("Plots[" + i + "].Label");
                    string units = info.GetString("Plots[" + i + "].Units");
                    Color color = (Color)info.GetValue("Plots[" + i + "].Color", typeof(Color));

                    Plot plot = new Plot(new SerializableColor((uint)color.ToArgb()), new ParameterValueLog(toolParameterName, new LocalizedString(label), new LocalizedString(units), null, LocalizedEnumeration.NullLocalizedEnumeration));
                    plot.ShowSamples = info.GetBoolean("Plots[" + i + "].ShowSamples");
                    plot.ScaleLow = info.GetSingle("Plots[" + i + "].ScaleLow");
                    plot.ScaleHigh = info.GetSingle("Plots[" + i + "].ScaleHigh");
                    plot.AutoScale = info.GetBoolean("Plots[" + i + "].AutoScale");

                    AddChild(plot);
                }
            }

            // A null context is treated as the current format, so the else branch only runs with a
            // non-null context.
            if (documentSerializationContext == null || documentSerializationContext.Version >= 35)
            {
                _dataLog = info.Get<DataLog>("_dataLog");
                _timeSpan = info.Get<TimeSpan>("_timeSpan");
            }
            else
            {
                // Documents before version 35 stored no DataLog and kept the time span as a float
                // of seconds; an empty log is created and filled once the whole document has been
                // read.
                _dataLog = new DataLog();
                _timeSpan = TimeSpan.FromSeconds(info.GetSingle("TimeSpan"));
                documentSerializationContext.DeserializationFinished += DeserializationFinished;
            }
        }

        private void DeserializationFinished(DocumentSerializationContext context)
        {
            // Adds each plot's existing ParameterValueLog to the DataLog built for an older
            // document.
            foreach (Plot plot in Plots)
                _dataLog.Add(plot.ParameterValueLog);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the newest layout is written, so a resaved old document is read back through
            // the version 35 branch.
            base.GetObjectData(info, context);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_timeSpan", _timeSpan);
            info.AddValue("_dataLog", _dataLog);
        }

        public override void Dispose()
        {
            // Each chart's Disposed handler is detached before its bindings are disposed, so a
            // later dispose of the chart cannot reach the cleared dictionary.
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
                // The edit captures the old value before the field changes, which is what undo
                // restores.
                EditOperation<TimeSpan> edit = new EditOperation<TimeSpan>(this, "TimeSpan", _timeSpan, value);
                _timeSpan = value;
                SignalPropertyChanged(edit);
            }
        }

        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
                // The new rectangle pairs the new location with the current size, so only the
                // location differs from the old bounds in the edit.
                EditBoundsOperation edit = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(edit);
            }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set
            {
                EditBoundsOperation edit = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(edit);
            }
        }

        public ObservableCollection<Plot> Plots
        {
            get
            {
                // A fresh collection is built on every read and each child is cast to Plot;
                // editing the returned collection does not change the children.
                ObservableCollection<Plot> plots = new ObservableCollection<Plot>();
                foreach (var child in Children)
                    plots.Add((Plot)child);
                return plots;
            }

            // Example: children {A, B} set to {B, C} adds C, then removes A.
            set
            {
                // add plots that aren't already children
                foreach (Plot plot in value)
                {
                    if (!Children.Contains(plot))
                        AddChild(plot);
                }

                // remove children that don't exist in value
                foreach (Plot child in new List<Node>(Children))
                {
                    if (!value.Contains(child))
                        RemoveChild(child);
                }

                SignalPropertyChanged("Plots");
            }
        }

        public int SampleRate
        {
            get { return _dataLog.SampleRate; }
            set
            {
                // The sample rate is read from and written to the DataLog, so it travels with the
                // log when serialized.
                EditOperation<int> edit = new EditOperation<int>(this, "SampleRate", _dataLog.SampleRate, value);
                _dataLog.SampleRate = value;
                SignalPropertyChanged(edit);
            }
        }

        public void SetDataLogProvider(DataLogProvider dataLogProvider)
        {
            // A provider set here is used by CreateControl instead of one looked up from the
            // service provider.
            _dataLogProvider = dataLogProvider;
        }

        public IControlDescriptor DeepCopy()
        {
            return new OldTrendChartDescriptor(this);
        }

        public IControlDescriptor DeepCopy(Control control)
        {
            // The control's bindings are moved from this descriptor to the copy, so the control
            // then drives the copy; the copy always gets design-mode bindings.
            OldTrendChartDescriptor copy = new OldTrendChartDescriptor(this);
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as OldTrendChart);
                copy.AddBindings(control as OldTrendChart, true);
            }
            return copy;
        }

        private DataLog _dataLog;
        private DataLogProvider _dataLogProvider;
        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            // The chart's Tag points back to this descriptor.
            OldTrendChart trendChart = new OldTrendChart((IUserInteraction) serviceProvider.GetService(typeof (IUserInteraction)));
            trendChart.Tag = this;

            trendChart.Bounds = _bounds;

            // The provider is looked up once and then cached in the field.
            if (_dataLogProvider == null)
                _dataLogProvider = (DataLogProvider) serviceProvider.GetService(typeof(DataLogProvider));

            _dataLogProvider.AddAndActivateDataLog(_dataLog);
            trendChart.SetDataLog(_dataLog);
            // The chart receives a snapshot collection built by the Plots getter, not the child
            // list itself.
            trendChart.Plots = Plots;

            trendChart.TimeSpan = _timeSpan;

            AddBindings(trendChart, isInDesignMode);

            return trendChart;
        }

        public override bool CanRemoveChild(Node child)
        {
            // At least one plot must remain: with three plots, two may be removed together but not
            // three.
            return Children.Count > 1;
        }

        public override bool CanRemoveChildren(Node[] children)
        {
            return Children.Count > children.Length;
        }

        public override void RemoveChild(Node child)
        {
            base.RemoveChild(child);
            SignalPropertyChanged("Plots");
        }

        private void AddBindings(OldTrendChart trendChart, bool isInDesignMode)
        {
            trendChart.Disposed += TrendChart_Disposed;
            if (isInDesignMode)
            {
                // In design mode the chart also drives position and size; at run time only time
                // span, sample rate and plots are bound.
                _bindings.Add(trendChart,
                              new BindingCollection(this, trendChart, "Location", "Size", "TimeSpan", "SampleRate",
                                                    "Plots"));
            }
            else
            {
                _bindings.Add(trendChart, new BindingCollection(this, trendChart, "TimeSpan", "SampleRate", "Plots"));
            }
        }

        private void RemoveBindings(OldTrendChart trendChart)
        {
            trendChart.Disposed -= TrendChart_Disposed;
            // The indexer throws KeyNotFoundException if the chart was never bound here.
            _bindings[trendChart].Dispose();
            _bindings.Remove(trendChart);
        }

        private void TrendChart_Disposed(object sender, EventArgs e)
        {
            // Releases the bindings of a chart as it is disposed, so the dictionary drops controls
            // that no longer exist.
            RemoveBindings(sender as OldTrendChart);
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // Renders from the current sample rate, time span, location, size and sharing state.
            formatter.RenderTrendChart(SampleRate, TimeSpan, null, Location, Size, IsShared, null);
        }
    }
}
