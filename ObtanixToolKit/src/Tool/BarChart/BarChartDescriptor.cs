/*
 * Holds the design-time description of a bar chart control: its bounds, titles, value range, grid
 * spacing, bar colour and number format, plus Bar, threshold and reference-line child nodes. Each
 * property setter records the change as an edit operation and then signals it. The three child
 * lists are cached views of Children, which AddChild, RemoveChild and the move methods keep in
 * step. CreateControl builds a BarChart from this state and, in design mode, binds the control to
 * the descriptor until either one is disposed. Serialization writes the scalar settings by key,
 * and the reading constructor branches on the document version to accept older layouts.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.Utility;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Sid.Data;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace Obtanix.ToolKit.Tool.BarChart
{
	/// <summary>Descriptor for display types of the Bar Chart Control Element</summary>
	[Serializable]
	public class BarChartDescriptor : Node, IControlDescriptor, ISpecificationChangeListener, ISearchable
	{
		/// <summary>
		/// The public constructor never sets this, so a new chart starts at the origin with this
		/// size until Location or Size is set.
		/// </summary>
		private Rectangle _bounds = new Rectangle(0, 0, 396, 315);
		private LocalizedString _chartTitle;
		private Boolean _displayChartValues = true;
		private SerializableColor _barColor = new SerializableColor(Color.LightBlue);
		private ChartOrientation _orientation;
		private LocalizedString _gridAxisTitle;
		private LocalizedString _parameterNameAxisTitle;
		private Single _highValue;
		private Single _lowValue;
		private NumberFormat _numberFormat = new NumberFormat(); // default value on startup
		/// <summary>
		/// Null until the Bars getter first runs; from then on AddChild, RemoveChild and
		/// MoveChildByIncrement keep it matching the Bar children.
		/// </summary>
		private ObservableCollection<Bar> _bars = null;
		/// <summary>
		/// Holds only children whose display type is ThresholdLine; it is built lazily like _bars.
		/// </summary>
		private ObservableCollection<Threshold> _thresholds = null;
		/// <summary>
		/// Holds only Threshold children whose display type is ReferenceLine, so thresholds and
		/// reference lines never share a list.
		/// </summary>
		private ObservableCollection<Threshold> _referenceLines = null;
		private Int32 _majorGrid;
		private Int32 _minorGrid;
		/// <summary>
		/// One binding collection per bound control, added in design mode by AddBindings and
		/// removed when that control is disposed.
		/// </summary>
		private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        /// <summary>
        /// Copy constructor behind DeepCopy. Titles get new LocalizedString objects and each child
        /// is deep-copied, then added through AddChild.
        /// </summary>
        private BarChartDescriptor(BarChartDescriptor descriptor)
        {
			_bounds = descriptor._bounds;
			_chartTitle = new LocalizedString(descriptor._chartTitle);
			_displayChartValues = descriptor._displayChartValues;
			_orientation = descriptor._orientation;
			_gridAxisTitle = new LocalizedString(descriptor._gridAxisTitle);
			_parameterNameAxisTitle = new LocalizedString(descriptor._parameterNameAxisTitle);
			_highValue = descriptor._highValue;
			_lowValue = descriptor._lowValue;
			_barColor = descriptor._barColor;
			_numberFormat = descriptor._numberFormat;
		    _majorGrid = descriptor._majorGrid;
		    _minorGrid = descriptor._minorGrid;

			// Bars are added first, so the first copied bar always passes CanAddChild. Each later
			// bar must match that bar's descriptor units or it is dropped.
			foreach (var bar in descriptor.Bars)
			{
				AddChild(bar.DeepCopy());
			}
		    foreach (var threshold in descriptor.Thresholds)
		    {
		        AddChild(threshold.DeepCopy());
		    }
		    foreach (var referenceLine in descriptor.ReferenceLines)
		    {
		        AddChild(referenceLine.DeepCopy());
		    }
		}

		/// <summary>Constructor to create a new BarChartDescriptor</summary>
		public BarChartDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, IDescriptorProvider descrPrvdr)
        {
			// The bar's label comes from the application's default identifier for this parameter.
			// Adding it to an empty descriptor passes CanAddChild.
			Bar bar = new Bar(toolParameterName, parameterDescriptor, descrPrvdr, ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName).ToString());
			AddChild(bar);
			bar.NumberFormat = _numberFormat; // standard-number-format with localized comma characters
			_chartTitle = new LocalizedString("Title");
			_gridAxisTitle = new LocalizedString(parameterDescriptor.Units);
			_parameterNameAxisTitle = new LocalizedString(String.Empty);

			//set initial values:
			if (parameterDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor)
			{
				var enumeration = ((EnumeratedIntegerDescriptor)parameterDescriptor.DataTypeDescriptor).Enumeration;
				// Enumerated limits are stored as text, so the invariant-culture limit string is
				// looked up in the enumeration to get its numeric value. If no limit is set, the
				// data type's default range limit is used.
				_highValue = parameterDescriptor.Maximum != null ? enumeration.GetValue(new TextValue(parameterDescriptor.MaximumString(null, CultureInfo.InvariantCulture))) : parameterDescriptor.DataTypeDescriptor.DefaultMaximumRangeLimit().ConstantValue.AsFloat();
				_lowValue = parameterDescriptor.Minimum != null ? enumeration.GetValue(new TextValue(parameterDescriptor.MinimumString(null, CultureInfo.InvariantCulture))) : parameterDescriptor.DataTypeDescriptor.DefaultMinimumRangeLimit().ConstantValue.AsFloat();
			}
			else
			{
				// Numeric parameters use their own Maximum and Minimum constants, or the data
				// type's default limits when these are null.
				_highValue = parameterDescriptor.Maximum != null ? parameterDescriptor.Maximum.ConstantValue.AsFloat() : parameterDescriptor.DataTypeDescriptor.DefaultMaximumRangeLimit().ConstantValue.AsFloat();
				_lowValue = parameterDescriptor.Minimum != null ? parameterDescriptor.Minimum.ConstantValue.AsFloat() : parameterDescriptor.DataTypeDescriptor.DefaultMinimumRangeLimit().ConstantValue.AsFloat();
			}
		}

		#region Serialization

		/// <summary>Write object data for serialization</summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The keys written here must match those read in the serialization constructor. No
			// bar, threshold or reference-line entries are written; the flat "Bars[i]" style
			// entries are read only for old versions.
			base.GetObjectData(info, context);
			info.AddValue("Bounds", _bounds);
			info.AddValue("HighValue", _highValue);
			info.AddValue("LowValue", _lowValue);
			info.AddValue("BarColor", _barColor);

			info.AddValue("Title", _chartTitle);
			info.AddValue("Orientation", _orientation);
			info.AddValue("DisplayChartValues", _displayChartValues);
			info.AddValue("GridAxisTitle", _gridAxisTitle);
		    info.AddValue("MajorGrid", _majorGrid);
		    info.AddValue("MinorGrid", _minorGrid);
		    info.AddValue("ParameterNameAxisTitle", _parameterNameAxisTitle);
            info.AddValue("NumberFormat", _numberFormat);
		}

		/// <summary>Read object data for deserialization</summary>
		protected BarChartDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// A missing or foreign context is treated as the newest format in every version check
			// below.
			var toolDocumentContext = context.Context as DocumentSerializationContext;
			_bounds = info.Get<Rectangle>("Bounds");
			if (toolDocumentContext == null || toolDocumentContext.Version > 36)
			{
				_highValue = info.GetSingle("HighValue");
				_lowValue = info.GetSingle("LowValue");
			}
			else
			{
				// Versions up to 36 stored the limits as text. The text is normalized first: "1
				// 234,5" becomes "1234.5", which parses as 1234.5.
				_highValue = Convert.ToSingle(GetInvariantString(info.GetString("HighValue")), CultureInfo.InvariantCulture);
				_lowValue = Convert.ToSingle(GetInvariantString(info.GetString("LowValue")), CultureInfo.InvariantCulture);
			}

			if (toolDocumentContext == null || toolDocumentContext.Version > 30)
			{
				_chartTitle = info.Get<LocalizedString>("Title");
				_gridAxisTitle = info.Get<LocalizedString>("GridAxisTitle");
				_parameterNameAxisTitle = info.Get<LocalizedString>("ParameterNameAxisTitle");
			}
			else
			{
				// Versions up to 30 stored plain strings. The grid axis title came from
				// "YAxisTitle" and the parameter-name axis title from "XAxisTitle".
				_chartTitle = new LocalizedString(info.GetString("Title"));
				_gridAxisTitle = new LocalizedString(info.GetString("YAxisTitle"));
				_parameterNameAxisTitle = new LocalizedString(info.GetString("XAxisTitle"));
			}

			_orientation = info.Get<ChartOrientation>("Orientation");
			_displayChartValues = info.GetBoolean("DisplayChartValues");
		    _majorGrid = info.GetInt32("MajorGrid");
		    _minorGrid = info.GetInt32("MinorGrid");
            _numberFormat = info.Get<NumberFormat>("NumberFormat");

			// <-- start: serialization in older format
			if (toolDocumentContext != null && toolDocumentContext.Version < 29)
			{
				// Below version 29 the children were stored as indexed flat entries, each list
				// preceded by its count.
				Int32 barCount = info.GetInt32("Bars.Count");
				ReadBarData(barCount, info);

				Int32 thresholdCount = info.GetInt32("Thresholds.Count");
				ReadThresholdData(thresholdCount, info, toolDocumentContext);

				Int32 referenceLineCount = info.GetInt32("ReferenceLines.Count");
				ReadReferenceLineData(referenceLineCount, info, toolDocumentContext);
			}
			// --> end: serialization in older format
			if (toolDocumentContext != null && toolDocumentContext.Version < 43)
			{
				Color barColor = info.Get<Color>("BarColor");
				// Before version 43 the colour was a Color. ToArgb returns a signed value, and the
				// unchecked cast keeps its bits: opaque black, -16777216, becomes 4278190080.
				_barColor = new SerializableColor((UInt32)barColor.ToArgb());
			}
			else
			{
				_barColor = info.Get<SerializableColor>("BarColor");
			}
		}

		/// <summary>
		/// Turns every comma into a decimal point and removes spaces so invariant-culture parsing
		/// can read the value; "12,5" becomes "12.5".
		/// </summary>
		private string GetInvariantString(string str)
		{
			return str.Replace(',', '.').Replace(" ", string.Empty);
		}

		private void ReadBarData(Int32 barCount, SerializationInfo info)
		{
			ToolParameterName toolParameterName = null;
			for (var i = 0; i < barCount; i++)
			{
				try
				{
				    // The parameter name is read as a ToolParameterName first. If the stored value
				    // has the older ParameterName type, the cast fails and the name is wrapped
				    // with a null device name.
				    toolParameterName = (ToolParameterName) info.GetValue("Bars[" + i + "].ParameterName", typeof(ToolParameterName));
				}
				catch (InvalidCastException) // serialization format until 1.0.119
				{
					toolParameterName = new ToolParameterName(null, (ParameterName)info.GetValue("Bars[" + i + "].ParameterName", typeof(ParameterName)));
				}
				String label = info.GetString("Bars[" + i + "].Label");

				// Bars read from old files get no descriptor, so they are added without the
				// units check in CanAddChild.
				Bar bar = new Bar(toolParameterName, null, null, label);
				// base.AddChild skips both the units check and the cache upkeep in the override,
				// so the bar is appended to Bars here by hand. The Contains check stops a
				// duplicate when Bars was just built from Children.
				base.AddChild(bar);
				if (!Bars.Contains(bar))
					Bars.Add(bar);
			}
		}

        private void ReadThresholdData(Int32 thresholdCount, SerializationInfo info, DocumentSerializationContext toolDocumentContext)
        {
			// Each threshold is rebuilt from its flat entries and then added through AddChild,
			// where a Threshold is always accepted and lands in Thresholds.
			for (var i = 0; i < thresholdCount; i++)
			{
				Threshold threshold = new Threshold(info.GetString("Thresholds[" + i + "].Label"), Threshold.ThresholdDisplayType.ThresholdLine);
				threshold.Type = (Threshold.ThresholdType)info.GetValue("Thresholds[" + i + "].Type", typeof(Threshold.ThresholdType));

				// Constant thresholds store only a value. All other types store a parameter
				// reference plus UpdateContinuously.
				if (threshold.Type.Equals(Threshold.ThresholdType.Constant))
				{
					threshold.ConstantValue = info.GetSingle("Thresholds[" + i + "].Value");
				}
				else
				{
					if (toolDocumentContext != null && toolDocumentContext.Version < 28)// <-- start: serialization in older format
					{
						// Below version 28 a whole parameter descriptor was stored, and only its
						// name is kept; no device name is set.
						var pd = (ParameterDescriptor)info.GetValue("Thresholds[" + i + "].ParameterDescriptor", typeof(ParameterDescriptor));
						threshold.ParameterName = pd.Name;
					}
					// --> end: serialization in older format
					else
					{
					    ToolParameterName toolParameterName = null;
						// CanGetValue picks the stored type up front rather than relying on a
						// failed cast as ReadBarData does.
						if (info.CanGetValue("Thresholds[" + i + "].ParameterName", typeof(ToolParameterName)))
						{
						    toolParameterName = (ToolParameterName) info.GetValue("Thresholds[" + i + "].ParameterName", typeof (ToolParameterName));
						}
                        else
						{
						    toolParameterName = new ToolParameterName(null, (ParameterName) info.GetValue("Thresholds[" + i + "].ParameterName", typeof (ParameterName)));
						}
						if (toolParameterName != null)
						{
							threshold.ParameterName = toolParameterName.ParameterName;
						    threshold.DeviceName = toolParameterName.DeviceName;
						}
					}
					threshold.UpdateContinuously = info.GetBoolean("Thresholds[" + i + "].UpdateContinuously");
				}

				Color color = (Color)info.GetValue("Thresholds[" + i + "].ThresholdColor", typeof(Color));
				// The stored colour becomes the above colour, with the same signed-to-unsigned
				// ARGB cast as the bar colour.
				threshold.AboveColor = new SerializableColor((UInt32)color.ToArgb());
                // Entries without a line colour default to drawing the line in the above colour.
                if (info.Exists("Thresholds[" + i + "].LineColor"))
				{
					threshold.LineColor = (Threshold.ThresholdLineColor)info.GetValue("Thresholds[" + i + "].LineColor", typeof(Threshold.ThresholdLineColor));
				}
                else
				{
                    threshold.LineColor = Threshold.ThresholdLineColor.AboveColor;
				}

				AddChild(threshold);
			}
		}

        /// <summary>
        /// Mirrors ReadThresholdData, but the lines get the ReferenceLine display type and no line
        /// colour is read.
        /// </summary>
        private void ReadReferenceLineData(Int32 referenceLinsCount, SerializationInfo info, DocumentSerializationContext toolDocumentContext)
        {
			for (var i = 0; i < referenceLinsCount; i++)
			{
				Threshold referenceLine = new Threshold(info.GetString("ReferenceLines[" + i + "].Label"), Threshold.ThresholdDisplayType.ReferenceLine);
				referenceLine.Type = (Threshold.ThresholdType)info.GetValue("ReferenceLines[" + i + "].Type", typeof(Threshold.ThresholdType));

				if (referenceLine.Type.Equals(Threshold.ThresholdType.Constant))
				{
					referenceLine.ConstantValue = info.GetSingle("ReferenceLines[" + i + "].Value");
				}
				else
				{
					if (toolDocumentContext != null && toolDocumentContext.Version < 28)// <-- start: serialization in older format
					{
						var pd = (ParameterDescriptor)info.GetValue("ReferenceLines[" + i + "].ParameterDescriptor", typeof(ParameterDescriptor));
						referenceLine.ParameterName = pd.Name;
					}
					// --> end: serialization in older format
					else
					{
					    ToolParameterName toolParameterName = null;
						if (info.CanGetValue("ReferenceLines[" + i + "].ParameterName", typeof(ToolParameterName)))
						{
						    toolParameterName = (ToolParameterName) info.GetValue("ReferenceLines[" + i + "].ParameterName", typeof (ToolParameterName));
						}
                        else
						{
						    toolParameterName = new ToolParameterName(null, (ParameterName) info.GetValue("ReferenceLines[" + i + "].ParameterName", typeof (ParameterName)));
						}
						if (toolParameterName != null)
						{
							referenceLine.ParameterName = toolParameterName.ParameterName;
						    referenceLine.DeviceName = toolParameterName.DeviceName;
						}
					}
					referenceLine.UpdateContinuously = info.GetBoolean("ReferenceLines[" + i + "].UpdateContinuously");
				}

				Color color = (Color)info.GetValue("ReferenceLines[" + i + "].ThresholdColor", typeof(Color));
				referenceLine.AboveColor = new SerializableColor((UInt32)color.ToArgb());

				AddChild(referenceLine);
			}
		}

		#endregion

		/// <summary>
		/// Unhooks each control's Disposed handler before disposing its bindings. Otherwise a
		/// control disposed later would call RemoveBindings on the cleared dictionary and throw
		/// KeyNotFoundException.
		/// </summary>
		public override void Dispose()
		{
			foreach (var binding in _bindings)
			{
				binding.Key.Disposed -= BarChart_Disposed;
				binding.Value.Dispose();
			}
			_bindings.Clear();
			base.Dispose();
		}

		#region Special Get/Set Methods

		public int MinorGrid
		{
		    get { return _minorGrid; }
		    set
		    {
		        // The operation is built before the field changes so that it captures the old
		        // value for undo. The property name string must match the binding names in
		        // AddBindings.
		        var operation = new EditOperation<int>(this, "MinorGrid", _minorGrid, value);
		        _minorGrid = value;
		        SignalPropertyChanged(operation);
		    }
		}

		public int MajorGrid
		{
		    get { return _majorGrid; }
		    set
		    {
		        var operation = new EditOperation<int>(this, "MajorGrid", _majorGrid, value);
		        _majorGrid = value;
		        SignalPropertyChanged(operation);
		    }
		}

		public NumberFormat NumberFormat
	    {
            get { return _numberFormat; }
            set
            {
				// The other setters below follow the same pattern: create the edit operation,
				// assign the field, then signal the change.
				var operation = new EditOperation<NumberFormat>(this, "NumberFormat", _numberFormat, value);
				_numberFormat = value;
				SignalPropertyChanged(operation);
            }
	    }

		public SerializableColor BarColor
		{
			get { return _barColor; }
			set
			{
				var operation = new EditOperation<SerializableColor>(this, "BarColor", _barColor, value);
				_barColor = value;
				SignalPropertyChanged(operation);
			}
		}

		public Single LowValue
		{
			get { return _lowValue; }
			set
			{
				var operation = new EditOperation<Single>(this, "LowValue", _lowValue, value);
				_lowValue = value;
				SignalPropertyChanged(operation);
			}
		}

		public Single HighValue
		{
			get { return _highValue; }
			set
			{
				var operation = new EditOperation<Single>(this, "HighValue", _highValue, value);
				_highValue = value;
				SignalPropertyChanged(operation);
			}
		}

		/// <summary>
		/// Built on first access by filtering Children for Bar nodes, in child order, and returned
		/// as the same instance afterwards, so callers see later updates.
		/// </summary>
		public ObservableCollection<Bar> Bars
		{
			get {
				if (_bars == null)
					_bars = new ObservableCollection<Bar>(Children.Where(node => node is Bar).Cast<Bar>());
				return _bars;
			}
		}

		public ObservableCollection<Threshold> Thresholds
		{
			get {
				if (_thresholds == null)
					_thresholds = new ObservableCollection<Threshold>(Children.Where(node => IsThreshold(node)).Cast<Threshold>());
				return _thresholds;
			}
		}

		public ObservableCollection<Threshold> ReferenceLines
		{
			get
			{
				if (_referenceLines == null)
					_referenceLines = new ObservableCollection<Threshold>(Children.Where(node => IsReferenceLine(node)).Cast<Threshold>());
				return _referenceLines;
			}
		}

		public LocalizedString ParameterNameAxisTitle
		{
			get { return _parameterNameAxisTitle; }
			set
			{
				var operation = new EditOperation<LocalizedString>(this, "ParameterNameAxisTitle", _parameterNameAxisTitle, value);
				_parameterNameAxisTitle = value;
				SignalPropertyChanged(operation);
			}
		}

		public LocalizedString GridAxisTitle
		{
			get { return _gridAxisTitle; }
			set
			{
				var operation = new EditOperation<LocalizedString>(this, "GridAxisTitle", _gridAxisTitle, value);
				_gridAxisTitle = value;
				SignalPropertyChanged(operation);
			}
		}

		public ChartOrientation Orientation
		{
			get { return _orientation; }
			set
			{
				var operation = new EditOperation<ChartOrientation>(this, "Orientation", _orientation, value);
				_orientation = value;
				SignalPropertyChanged(operation);
			}
		}

		public Boolean DisplayChartValues
		{
			get { return _displayChartValues; }
			set
			{
				var operation = new EditOperation<Boolean>(this, "DisplayChartValues", _displayChartValues, value);
				_displayChartValues = value;
				SignalPropertyChanged(operation);
			}
		}

		public LocalizedString ChartTitle
		{
			get { return _chartTitle; }
			set
			{
				var operation = new EditOperation<LocalizedString>(this, "ChartTitle", _chartTitle, value);
				_chartTitle = value;
				SignalPropertyChanged(operation);
			}
		}

		public Point Location
		{
			get { return _bounds.Location; }
			set
			{
				// The new rectangle pairs the new location with the current size. The old
				// rectangle is passed as a struct value, so it survives the in-place change on the
				// next line.
				var operation = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
				_bounds.Location = value;
				SignalPropertyChanged(operation);
			}
		}

		public Size Size
		{
			get { return _bounds.Size; }
			set
			{
				// Mirrors Location: the new rectangle keeps the current location and takes the new
				// size.
				var operation = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
				_bounds.Size = value;
				SignalPropertyChanged(operation);
			}
		}

		/// <summary>
		/// Tells the two Threshold kinds apart by display type; any non-Threshold node returns
		/// false.
		/// </summary>
		private Boolean IsThreshold(Node child)
		{
			if (child is Threshold)
				return ((Threshold)child).DisplayType.Equals(Threshold.ThresholdDisplayType.ThresholdLine);
			return false;
		}

		private Boolean IsReferenceLine(Node child)
		{
			if (child is Threshold)
				return ((Threshold)child).DisplayType.Equals(Threshold.ThresholdDisplayType.ReferenceLine);
			return false;
		}

		#endregion

		#region IControlDescriptor Members

		/// <summary>Provides a deep copy of the descriptor</summary>
		public IControlDescriptor DeepCopy()
		{
			return new BarChartDescriptor(this);
		}

		/// <summary>
		/// If the control is bound to this descriptor, its binding moves to the copy, so the
		/// control then edits the copy.
		/// </summary>
		public IControlDescriptor DeepCopy(Control control)
		{
			BarChartDescriptor deepCopy = new BarChartDescriptor(this);
			if (_bindings.ContainsKey(control))
			{
				RemoveBindings(control as BarChart);
				deepCopy.AddBindings(control as BarChart);
			}
			return deepCopy;
		}

		public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
		{
			BarChart barChart = new BarChart();
			barChart.Bounds = _bounds;
			// The descriptor's own cached collections are passed, not copies.
			barChart.Bars = Bars;

			barChart.ChartTitle = _chartTitle;
			barChart.DisplayChartValues = _displayChartValues;
			barChart.Orientation = _orientation;
			// If the control rejects the stored grid axis title with an ArgumentException, the
			// title falls back to the first bar's descriptor units.
			try
			{
				barChart.GridAxisTitle = _gridAxisTitle;
			}
			catch (ArgumentException)
			{
				barChart.GridAxisTitle = new LocalizedString(Bars[0].Descriptor.Units);
			}
			barChart.ParameterNameAxisTitle = _parameterNameAxisTitle;
			barChart.Thresholds = Thresholds;
			barChart.ReferenceLines = ReferenceLines;

			barChart.HighValue = _highValue;
			barChart.LowValue = _lowValue;
			barChart.BarColor = _barColor;
			barChart.NumberFormat = _numberFormat;
		    barChart.MajorGrid = _majorGrid;
		    barChart.MinorGrid = _minorGrid;
			// Tag links the control back to this descriptor.
			barChart.Tag = this;

			// Only design-mode controls get bindings, and so only they are entered in _bindings.
			if (isInDesignMode)
			{
				AddBindings(barChart);
			}
			
			return barChart;
		}

		/// <summary>
		/// Dictionary.Add throws if the control is already bound. The listed names must match the
		/// property names given to the edit operations.
		/// </summary>
		private void AddBindings(BarChart barChart)
		{
            barChart.Disposed += BarChart_Disposed;
			_bindings.Add(barChart, new BindingCollection(this, barChart, "Location", "Size", "ChartTitle", "DisplayChartValues", "Orientation", "GridAxisTitle", "ParameterNameAxisTitle", "HighValue", "LowValue", "BarColor", "NumberFormat", "MajorGrid", "MinorGrid"));
		}

		private void RemoveBindings(BarChart barChart)
		{
			barChart.Disposed -= BarChart_Disposed;
			// The indexer throws KeyNotFoundException for a control with no entry, so this must be
			// called only for bound controls.
			_bindings[barChart].Dispose();
			_bindings.Remove(barChart);
		}

		/// <summary>
		/// Runs when a bound control is disposed and drops its entry and bindings.
		/// </summary>
		private void BarChart_Disposed(Object sender, EventArgs e)
		{
			RemoveBindings(sender as BarChart);
		}

		public void AddLocalizationIndicesTo(ICollection<String> indices)
		{
			indices.Add(ChartTitle.LocalizationIndex);
			indices.Add(GridAxisTitle.LocalizationIndex);
			indices.Add(ParameterNameAxisTitle.LocalizationIndex);
		}
		public void AssignLocalizationIndices()
		{
			// Each title is rebuilt with the index found for its default text. Going through the
			// setters records each change as an undoable edit.
			ChartTitle = new LocalizedString(ChartTitle.DefaultText, LocalizationProvider.GetLocalizationIndex(null, ChartTitle.DefaultText));
			GridAxisTitle = new LocalizedString(GridAxisTitle.DefaultText, LocalizationProvider.GetLocalizationIndex(null, GridAxisTitle.DefaultText));
			ParameterNameAxisTitle = new LocalizedString(ParameterNameAxisTitle.DefaultText, LocalizationProvider.GetLocalizationIndex(null, ParameterNameAxisTitle.DefaultText));
		}

		public void ClearLocalizationIndices()
		{
			// Keeps each title's default text and drops its localization index, again through the
			// setters.
			ChartTitle = new LocalizedString(ChartTitle.DefaultText);
			GridAxisTitle = new LocalizedString(GridAxisTitle.DefaultText);
			ParameterNameAxisTitle = new LocalizedString(ParameterNameAxisTitle.DefaultText);
		}

		#endregion

		#region IGraphReceiver

		public override void Specify(IGraphRenderer formatter)
		{
			// Sends the current settings to the renderer, with the colour converted to a drawing
			// colour.
			formatter.RenderBarChart(ChartTitle, BarColor.DrawingColor, NumberFormat, GridAxisTitle, ParameterNameAxisTitle, LowValue, HighValue,
                                     MinorGrid, MajorGrid, Orientation, DisplayChartValues, Location, Size, IsShared);
		}

        #endregion

		#region ISpecificationChangeListener

        /// <summary>
        /// Refreshes the grid axis title from the units of the first child's parameter, but only
        /// when that child is a Bar and the units are not null.
        /// </summary>
        public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, System.ComponentModel.ISynchronizeInvoke synchronizingObject)
		{
			if (Children.Count > 0 && Children[0] is Bar)
			{
				ParameterDescriptor pDescriptor = deviceApplications.ParameterDescriptor(((Bar)Children[0]).ToolParameterName);
				if (pDescriptor != null && pDescriptor.Units != null)
				{
					// Written to the field directly, so this change makes no edit operation and no
					// property-changed signal.
					_gridAxisTitle = new LocalizedString(pDescriptor.Units);
				}
			}
		}

		#endregion

		#region Children Manipulation

		/// <summary>
		/// Thresholds are always accepted, and so is the first bar. A later bar needs the same
		/// units as the first bar's descriptor: with first-bar units "bar", another "bar" bar is
		/// added and a "psi" bar is refused.
		/// </summary>
		public Boolean CanAddChild(Node child)
		{
			if (child is Threshold || Bars.Count == 0)
				return true;

			return Bars[0].Descriptor != null && Bars[0].Descriptor.Units == ((Bar)child).Descriptor.Units;
		}

		/// <summary>
		/// A refused child is dropped silently.
		/// </summary>
		public override void AddChild(Node child)
		{
			if (!CanAddChild(child))
				return;

			base.AddChild(child);
			
			// The child is inserted at its position among children of its kind, so the cache order
			// follows Children. The Contains check matters when the cache was first built after
			// base.AddChild and already holds the child.
			if (child is Bar && !Bars.Contains(child))
				Bars.Insert(Children.Where(node => node is Bar).ToList().IndexOf(child), (child as Bar));

			if (IsThreshold(child) && !Thresholds.Contains(child))
				Thresholds.Insert(Children.Where(node => IsThreshold(node)).ToList().IndexOf(child), (child as Threshold));

			if (IsReferenceLine(child) && !ReferenceLines.Contains(child))
			    ReferenceLines.Insert(Children.Where(node => IsReferenceLine(node)).ToList().IndexOf(child), (child as Threshold));
		}

		/// <summary>
		/// Thresholds can always be removed. Any other node is removable only while more than one
		/// bar remains, so the chart keeps at least one bar.
		/// </summary>
		public override Boolean CanRemoveChild(Node child)
		{
			if (child is Threshold)
				return true;

			return Bars.Count > 1;
		}

		/// <summary>
		/// Only bars count: with three bars, removing two is allowed, and removing all three is
		/// refused.
		/// </summary>
		public override Boolean CanRemoveChildren(Node[] children)
		{
            Bar[] barsToRemove = children.OfType<Bar>().ToArray();
			return Bars.Count > barsToRemove.Length;
		}

		public override void RemoveChild(Node child)
		{
			// The child leaves Children first; each cache then drops it only if it belongs to that
			// cache.
			base.RemoveChild(child);

			if (child is Bar && Bars.Contains(child))
				Bars.Remove(child as Bar);

			if (IsThreshold(child) && Thresholds.Contains(child))
				Thresholds.Remove(child as Threshold);

			if (IsReferenceLine(child) && ReferenceLines.Contains(child))
				ReferenceLines.Remove(child as Threshold);
		}

		public override Boolean ChildrenCanBeMoved
		{
			get { return true; }
		}

		/// <summary>
		/// Only bars can move. Thresholds and reference lines keep their places.
		/// </summary>
		public override Boolean CanMoveChildUp(Node child)
		{
			return child is Bar && Bars.IndexOf(child as Bar) != 0;
		}

		public override void MoveChildUp(Node child)
		{
			MoveChildByIncrement(child, -1);
		}

		public override Boolean CanMoveChildDown(Node child)
		{
			// The last bar cannot move down.
			return child is Bar && Bars.IndexOf(child as Bar) != Bars.Count - 1;
		}

		public override void MoveChildDown(Node child)
		{
			MoveChildByIncrement(child, +1);
		}

		/// <summary>
		/// Moves the bar inside the Bars cache, then moves it in Children to the index of the
		/// neighbouring bar. With Children [A, T, B] and B moving up, barList is [A, B], the
		/// neighbour is A, and MoveChild gets index 0.
		/// </summary>
		private void MoveChildByIncrement(Node child, Int32 increment)
		{
			if (child is Bar)
			{
				Int32 barIndex = Bars.IndexOf(child as Bar);
				Bars.Move(barIndex, barIndex + increment);

				List<Node> barList = Children.Where(node => node is Bar).ToList();
				MoveChild(child, Children.IndexOf(barList[barList.IndexOf(child) + increment]));
			}
		}

		#endregion

		#region ISeachable

		/// <summary>Searches for the search expression. Some people also name such a method "Find"</summary>
		/// <returns>A list with all found instances</returns>
		public List<SearchResultItem> SearchText(String searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
		{
			// Results come in a fixed order: chart title, grid axis title, parameter-name axis
			// title, then bar labels, threshold labels and reference-line labels.
			List<SearchResultItem> searchResults = new List<SearchResultItem>();

			AddToSearchResults(false, _chartTitle, searchExpression, options, searchResults);
			AddToSearchResults(false, _gridAxisTitle, searchExpression, options, searchResults);
			AddToSearchResults(false, _parameterNameAxisTitle, searchExpression, options, searchResults);

			foreach (Bar bar in Bars)
			{
				AddToSearchResults(false, bar.Label, searchExpression, options, searchResults);
			}
			foreach (Threshold threshold in Thresholds)
			{
				// Threshold and reference-line labels are flagged as possibly not visible, unlike
				// the titles and bar labels.
				AddToSearchResults(true, threshold.Label, searchExpression, options, searchResults);
			}
			foreach (Threshold threshold in ReferenceLines)
			{
				AddToSearchResults(true, threshold.Label, searchExpression, options, searchResults);
			}

			return searchResults;
		}

		/// <summary>
		/// Null texts are skipped. The search expression is used as a regular-expression pattern
		/// against the text's ToString value, so an invalid pattern makes Regex.IsMatch throw
		/// ArgumentException.
		/// </summary>
		private void AddToSearchResults(Boolean mayNotBeVisible, LocalizedString localizableText, String searchExpression, RegexOptions options, List<SearchResultItem> searchResults)
		{
			if (localizableText != null && Regex.IsMatch(localizableText.ToString(), searchExpression, options))
				searchResults.Add(new SearchResultItem(mayNotBeVisible, localizableText.ToString()));
		}

		#endregion
	}
}
