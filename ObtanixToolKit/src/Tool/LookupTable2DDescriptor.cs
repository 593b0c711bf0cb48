using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.Utility;
using System.Collections;
using System.Runtime.Serialization;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Describes a 2D Lookup Table.
    /// Properties of this descriptor can be configured by the user in PGC IDE
    /// and will remain self-consistent.
    /// This descriptor follows the prototype design pattern and can be cloned
    /// to create instances of a 2D Lookup Table control.
    /// </summary>
    [Serializable]
    [System.ComponentModel.ProvideProperty("IndexUnits", typeof(LookupTable2D))]
    [System.ComponentModel.ProvideProperty("OutputUnits", typeof(LookupTable2D))]
    public class LookupTable2DDescriptor : Node, IControlDescriptor, System.ComponentModel.IExtenderProvider, ICompatibleTypesFilterProvider
    {
        #region private fields
        private Rectangle _bounds = new Rectangle(0, 0, 152, 146);
        private ToolParameterName _toolParameterName;
        private LookupTableDescriptor _parameterDescriptor;
        private LocalizedString _indexLabel;
        private LocalizedString _outputLabel;
        private LocalizedString _indexUnits = new LocalizedString(string.Empty);
        private LocalizedString _outputUnits = new LocalizedString(string.Empty);
        private int _rows;
        private NumberFormat _indexNumberFormat = new NumberFormat();
        private NumberFormat _outputNumberFormat = new NumberFormat();
        private bool _updateOutputContinuously;
        private bool _updateIndexContinuously;
        private bool _isRangeIndexing;
        private bool _boundsInitialized;
        private SerializableColor _highlightColor = ArrayGrid.HighlightDefaultColor;

        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();
        #endregion private fields

        #region constructors
        /// <summary>
        /// For cloning.
        /// </summary>
        /// <param name="descriptor"></param>
        private LookupTable2DDescriptor(LookupTable2DDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            _boundsInitialized = descriptor._boundsInitialized;
            _indexLabel = new LocalizedString(descriptor._indexLabel);
            _outputLabel = new LocalizedString(descriptor._outputLabel);
            _indexUnits = new LocalizedString(descriptor._indexUnits);
            _outputUnits = new LocalizedString(descriptor._outputUnits);
            _rows = descriptor._rows;
            _updateIndexContinuously = descriptor._updateIndexContinuously;
            _updateOutputContinuously = descriptor._updateOutputContinuously;
            _toolParameterName = new ToolParameterName(descriptor._toolParameterName);
            _parameterDescriptor = descriptor._parameterDescriptor;
            _isRangeIndexing = descriptor._isRangeIndexing;
            _indexNumberFormat = descriptor._indexNumberFormat;
            _outputNumberFormat = descriptor._outputNumberFormat;
            _highlightColor = descriptor._highlightColor;
        }

        public LookupTable2DDescriptor(ToolParameterName toolParameterName,
            LookupTableDescriptor parameterDescriptor)
        {
            _toolParameterName = toolParameterName;
            _parameterDescriptor = parameterDescriptor;
            _isRangeIndexing = _parameterDescriptor.IsRangeIndexing;
            _indexUnits = new LocalizedString(_parameterDescriptor.IndexArrayDescriptors[0].Units);
            _outputUnits = new LocalizedString(_parameterDescriptor.OutputArrayDescriptor.Units);
            _indexLabel = ApplicationProperties.Singleton.DefaultParameterIdentifier(new
                ToolParameterName(null, _parameterDescriptor.IndexArrayDescriptors[0].Name));
            _outputLabel = ApplicationProperties.Singleton.DefaultParameterIdentifier(new
                ToolParameterName(null, _parameterDescriptor.OutputArrayDescriptor.Name));
            _rows = ((IArrayDescriptor)_parameterDescriptor.IndexArrayDescriptors[0].DataTypeDescriptor).Size;
            _updateIndexContinuously = _parameterDescriptor.IndexArrayDescriptors[0].IsReadOnly;
            _updateOutputContinuously = _parameterDescriptor.OutputArrayDescriptor.IsReadOnly;
        }

        protected LookupTable2DDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DocumentSerializationContext dc = context.Context as DocumentSerializationContext;
            if (info.CanGetValue("_paramName", typeof(ToolParameterName)))
            {
                _toolParameterName = info.Get<ToolParameterName>("_paramName");
            }
            else
            {
                _toolParameterName = new ToolParameterName(null, info.Get<ParameterName>("_paramName"));
            }
            if (dc == null || dc.Version > 21) _isRangeIndexing = info.GetBoolean("_isRangeIndexing");
            if (dc == null || dc.Version > 30)
            {
                // serialized as LocalizedText
                _indexLabel = info.Get<LocalizedString>("IndexLabel");
                _outputLabel = info.Get<LocalizedString>("OutputLabel");
                _indexUnits = info.Get<LocalizedString>("IndexUnits");
                _outputUnits = info.Get<LocalizedString>("OutputUnits");
            }
            else
            {
                // serialized as string
                _indexLabel = new LocalizedString(info.GetString("IndexLabel"));
                _outputLabel = new LocalizedString(info.GetString("OutputLabel"));
                _indexUnits = new LocalizedString(info.GetString("IndexUnits"));
                _outputUnits = new LocalizedString(info.GetString("OutputUnits"));
            }
            _bounds = info.Get<Rectangle>("Bounds");
            _rows = info.GetInt32("Rows");
            _updateOutputContinuously = info.GetBoolean("UpdateOutputContinuously");
            _updateIndexContinuously = info.GetBoolean("UpdateIndexContinuously");
            _indexNumberFormat = info.Get<NumberFormat>("IndexNumberFormat");
            _outputNumberFormat = info.Get<NumberFormat>("OutputNumberFormat");
            _boundsInitialized = true;
            if (dc == null || dc.Version >= 43)
            {
                _highlightColor = info.Get<SerializableColor>("HighlightColor");
            }
            else
            {
                var drawingColor = info.Get<Color>("HighlightColor");
                _highlightColor = new SerializableColor((uint)drawingColor.ToArgb());
            }
        }
        #endregion constructors

        #region ISerializable
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_paramName", _toolParameterName);
            info.AddValue("Bounds", _bounds);
            info.AddValue("IndexLabel", _indexLabel);
            info.AddValue("OutputLabel", _outputLabel);
            info.AddValue("IndexUnits", _indexUnits);
            info.AddValue("OutputUnits", _outputUnits);
            info.AddValue("Rows", _rows);
            info.AddValue("UpdateOutputContinuously", _updateOutputContinuously);
            info.AddValue("UpdateIndexContinuously", _updateIndexContinuously);
            info.AddValue("IndexNumberFormat", _indexNumberFormat);
            info.AddValue("OutputNumberFormat", _outputNumberFormat);
            info.AddValue("HighlightColor", _highlightColor);
            info.AddValue("_isRangeIndexing", _isRangeIndexing);
        }
        #endregion ISerializable

        #region IDisposable
        public override void Dispose()
        {
            foreach (var entry in _bindings)
            {
                entry.Key.Disposed -= LookupTable2D_Disposed;
                entry.Value.Dispose();
            }
            if (_bindings.Count > 0) ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
            _bindings.Clear();
            base.Dispose();
        }
        #endregion IDisposable

        #region public properties
        public bool IsRangeIndexing
        {
            get { return _isRangeIndexing; }
            set
            {
                _isRangeIndexing = value;
                SignalPropertyChanged("IsRangeIndexing");
            }
        }

        public SerializableColor HighlightColor
        {
            get { return _highlightColor; }
            set
            {
                var editOperation = new EditOperation<SerializableColor>(this, "HighlightColor", _highlightColor, value);
                _highlightColor = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public NumberFormat OutputNumberFormat
        {
            get { return _outputNumberFormat; }
            set
            {
                var editOperation = new EditOperation<NumberFormat>(this, "OutputNumberFormat", _outputNumberFormat, value);
                _outputNumberFormat = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public NumberFormat IndexNumberFormat
        {
            get { return _indexNumberFormat; }
            set
            {
                var editOperation = new EditOperation<NumberFormat>(this, "IndexNumberFormat", _indexNumberFormat, value);
                _indexNumberFormat = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public bool UpdateIndexContinuously
        {
            get { return _updateIndexContinuously; }
            set
            {
                var editOperation = new EditOperation<bool>(this, "UpdateIndexContinuously", _updateIndexContinuously, value);
                _updateIndexContinuously = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public bool UpdateOutputContinuously
        {
            get { return _updateOutputContinuously; }
            set
            {
                var editOperation = new EditOperation<bool>(this, "UpdateOutputContinuously", _updateOutputContinuously, value);
                _updateOutputContinuously = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                if (_toolParameterName.ParameterName.Equals(value)) return;

                var newToolParameterName = new ToolParameterName(_toolParameterName.DeviceName, value);
                var descriptor = ((DeviceApplications)GetService(typeof(DeviceApplications)))
                    .LookupTableDescriptor(newToolParameterName);
                if (descriptor == null) throw new ArgumentException("Invalid ParameterName");
                SetDescriptor(descriptor);

                var editOperation = new EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName, value);
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                var editOperation = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public LocalizedString IndexLabel
        {
            get { return _indexLabel; }
            set
            {
                var editOperation = new EditOperation<LocalizedString>(this, "IndexLabel", _indexLabel, value);
                _indexLabel = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public LocalizedString OutputLabel
        {
            get { return _outputLabel; }
            set
            {
                var editOperation = new EditOperation<LocalizedString>(this, "OutputLabel", _outputLabel, value);
                _outputLabel = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public LocalizedString IndexUnits
        {
            get { return _indexUnits; }
            set
            {
                // Do not edit this, because the units are in the SID (that is the true source) and this is consistency controlled with it
                if (_parameterDescriptor != null
                    && !string.IsNullOrEmpty(_parameterDescriptor.IndexArrayDescriptors[0].Units)
                    && !value.DefaultText.Equals(_parameterDescriptor.IndexArrayDescriptors[0].Units))
                {
                throw new ArgumentException("The units for the index are assigned in the SID and cannot be changed.");
                }

                var editOperation = new EditOperation<LocalizedString>(this, "IndexUnits", _indexUnits, value);
                _indexUnits = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public LocalizedString OutputUnits
        {
            get { return _outputUnits; }
            set
            {
                // Do not edit this, because the units are in the SID (that is the true source) and this is consistency controlled with it
                if (_parameterDescriptor != null
                    && !string.IsNullOrEmpty(_parameterDescriptor.OutputArrayDescriptor.Units)
                    && !value.DefaultText.Equals(_parameterDescriptor.OutputArrayDescriptor.Units))
                {
                    throw new ArgumentException("The units for the output are assigned in the SID and cannot be changed.");
                }

                var editOperation = new EditOperation<LocalizedString>(this, "OutputUnits", _outputUnits, value);
                _outputUnits = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public int Rows
        {
            get { return _rows; }
            set
            {
                _rows = value;
                SignalPropertyChanged("Rows");
            }
        }

        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
                var editOperation = new EditBoundsOperation(this, "Location", _bounds,
                    new Rectangle(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set
            {
                var editOperation = new EditBoundsOperation(this, "Size", _bounds,
                    new Rectangle(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(editOperation);
            }
        }

        #endregion public properties
        
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {
                return CompatibleParameterDescriptorsProvider.FilterOnLookupTableType(descriptor =>
                    ((LookupTableDescriptor)descriptor).IndexCount == 1
                    && ((LookupTableDescriptor)descriptor).IsRangeIndexing == _isRangeIndexing);
            }
        }

        #region IControlDescriptor Members

        public IControlDescriptor DeepCopy()
        {
            return new LookupTable2DDescriptor(this);
        }

        public IControlDescriptor DeepCopy(Control control)
        {
            LookupTable2DDescriptor copy = new LookupTable2DDescriptor(this);
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as LookupTable2D);
                copy.AddBindings(control as LookupTable2D);
            }

            return copy;
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            LookupTable2D lookupTable2D = new LookupTable2D();
            lookupTable2D.Tag = this;
            lookupTable2D.IndexLabel = _indexLabel;
            lookupTable2D.OutputLabel = _outputLabel;
            lookupTable2D.IndexUnitsText = _indexUnits;
            lookupTable2D.OutputUnitsText = _outputUnits;
            lookupTable2D.IsRangeIndexing = _isRangeIndexing;
            lookupTable2D.Rows = _rows;
            lookupTable2D.UpdateIndexContinuously = _updateIndexContinuously;
            lookupTable2D.UpdateOutputContinuously = _updateOutputContinuously;
            lookupTable2D.ParameterName = _toolParameterName.ParameterName;
            lookupTable2D.DeviceName = _toolParameterName.DeviceName;
            lookupTable2D.IndexNumberFormat = _indexNumberFormat;
            lookupTable2D.OutputNumberFormat = _outputNumberFormat;
            lookupTable2D.HighlightColor = _highlightColor;

            if (_boundsInitialized)
            {
                lookupTable2D.Bounds = _bounds;
            }
            else
            {
                _bounds = lookupTable2D.Bounds;
                _boundsInitialized = true;
            }

            if (isInDesignMode) AddBindings(lookupTable2D);
            return lookupTable2D;
        }

        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo)
        {
            var parameter = paramDoc.GetTableParameter(_toolParameterName.ParameterName);
            if (parameter != null && !parameter.IndexArrays[0].IsReadRestricted && !parameter.OutputArray.IsReadRestricted)
            {
                var indexHierarchicalName = hierarchicalName.Clone();
                indexHierarchicalName.AddSubordinate(IndexLabel.ToString());
                var outputHierarchicalName = hierarchicalName.Clone();
                outputHierarchicalName.AddSubordinate(OutputLabel.ToString());
                formatter.RenderLookupTable2DParameter(
                    indexHierarchicalName,
                    parameter.IndexArrays[0].FormattedValues(IndexNumberFormat.ToString(), cultureInfo),
                    IndexUnits.ToString(),
                    outputHierarchicalName,
                    parameter.OutputArray.FormattedValues(OutputNumberFormat.ToString(), cultureInfo),
                    OutputUnits.ToString());
            }
        }
        #endregion IControlDescriptor Members

        #region private methods
        private void AddBindings(LookupTable2D lookupTable2D)
        {
            lookupTable2D.Disposed += LookupTable2D_Disposed;

            ExtenderProviderService.Singleton.AddExtenderProvider(this);
            _bindings.Add(lookupTable2D, new BindingCollection(this, lookupTable2D,
                "Location",
                "Size",
                "ParameterName",
                "DeviceName",
                "IndexLabel",
                "OutputLabel",
                "IndexNumberFormat",
                "OutputNumberFormat",
                "UpdateIndexContinuously",
                "UpdateOutputContinuously",
                "HighlightColor"));
        }

        private void RemoveBindings(LookupTable2D lookupTable2D)
        {
            lookupTable2D.Disposed -= LookupTable2D_Disposed;

            _bindings[lookupTable2D].Dispose();
            _bindings.Remove(lookupTable2D);
            if (_bindings.Count == 0) ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
        }

        private void LookupTable2D_Disposed(object sender, EventArgs e)
        {
            RemoveBindings(sender as LookupTable2D);
        }

        private void SetDescriptor(LookupTableDescriptor descriptor)
        {
            _parameterDescriptor = descriptor;
            if (!string.IsNullOrEmpty(_parameterDescriptor.IndexArrayDescriptors[0].Units))
            {
                IndexUnits = new LocalizedString(_parameterDescriptor.IndexArrayDescriptors[0].Units);
            }
            if (!string.IsNullOrEmpty(_parameterDescriptor.OutputArrayDescriptor.Units))
            {
                OutputUnits = new LocalizedString(_parameterDescriptor.OutputArrayDescriptor.Units);
            }
        }
        #endregion private methods

        #region ISpecificationChangeListener implementation

        public void SpecificationChanged(DeviceApplications deviceApplications,
            IUserMessages specificationChangedReport, System.ComponentModel.ISynchronizeInvoke synchronizingObject)
        {
            var  properDescriptor = deviceApplications.LookupTableDescriptor(_toolParameterName);

            // Only update if the SID changes
            if (properDescriptor != null && !properDescriptor.Equals(_parameterDescriptor))
            {
                SetDescriptor(properDescriptor);
            }
        }

        #endregion ISpecificationChangeListener implementation

        #region ISearchable implementation

        public List<SearchResultItem> SearchText(string searchExpression,
            RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            List<SearchResultItem> searchResult = new List<SearchResultItem>();
            if (IndexLabel != null && Regex.IsMatch(IndexLabel.ToString(), searchExpression, options))
                searchResult.Add(new SearchResultItem(false, IndexLabel.ToString()));
            if (OutputLabel != null && Regex.IsMatch(OutputLabel.ToString(), searchExpression, options))
                searchResult.Add(new SearchResultItem(false, OutputLabel.ToString()));
            if (IndexUnits != null && Regex.IsMatch(IndexUnits.ToString(), searchExpression, options))
                searchResult.Add(new SearchResultItem(false, IndexUnits.ToString()));
            if (OutputUnits != null && Regex.IsMatch(OutputUnits.ToString(), searchExpression, options))
                searchResult.Add(new SearchResultItem(false, OutputUnits.ToString()));

            return searchResult;
        }
        #endregion ISearchable implementation

        #region ILocalizable implementation

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(IndexLabel.LocalizationIndex);
            indices.Add(OutputLabel.LocalizationIndex);
            indices.Add(IndexUnits.LocalizationIndex);
            indices.Add(OutputUnits.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            IndexLabel = new LocalizedString(IndexLabel.DefaultText,
                LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, IndexLabel.DefaultText));
            OutputLabel = new LocalizedString(OutputLabel.DefaultText,
                LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, OutputLabel.DefaultText));
            IndexUnits = new LocalizedString(IndexUnits.DefaultText,
                LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, IndexUnits.DefaultText));
            OutputUnits = new LocalizedString(OutputUnits.DefaultText,
               LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, OutputUnits.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            IndexLabel = new LocalizedString(IndexLabel.DefaultText);
            OutputLabel = new LocalizedString(OutputLabel.DefaultText);
            IndexUnits = new LocalizedString(IndexUnits.DefaultText);
            OutputUnits = new LocalizedString(OutputUnits.DefaultText);
        }

        #endregion

        #region IExtenderProvider members

        public bool CanExtend(object extendee)
        {
            return extendee is LookupTable2D && _bindings.ContainsKey(extendee as Control);
        }

        #endregion IExtenderProvider members

        #region IndexUnits Extender Provider

        /// <summary>
        /// Sets the IndexUnits property to the specified value in the specified LookupTable2D
        /// </summary>
        public void SetIndexUnits(Control lookupTable2D, LocalizedString value)
        {
            IndexUnits = value;
            ((LookupTable2D)(lookupTable2D)).IndexUnitsText = IndexUnits;
        }

        /// <summary>
        /// Gets the IndexUnits property of the specified LookupTable2D
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        public LocalizedString GetIndexUnits(Control lookupTable2D)
        {
            return IndexUnits;
        }
        #endregion IndexUnits Extender Provider

        #region OutputUnits Extender Provider

        /// <summary>
        /// Sets the OutputUnits property to the specified value in the specified LookupTable2D
        /// </summary>
        public void SetOutputUnits(Control lookupTable2D, LocalizedString value)
        {
            OutputUnits = value;
            ((LookupTable2D)(lookupTable2D)).OutputUnitsText = OutputUnits;
        }

        /// <summary>
        /// Gets the OutputUnits property of the specified LookupTable2D
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        public LocalizedString GetOutputUnits(Control lookupTable2D)
        {
            return OutputUnits;
        }
        #endregion OutputUnits Extender Provider

        #region Node overrides

        public override void Specify(Obtanix.ToolKit.ToolGraph.IGraphRenderer formatter)
        {
            formatter.RenderLookupTable2D(_toolParameterName,
                 IndexLabel, IndexNumberFormat, IndexUnits, UpdateIndexContinuously,
                 OutputLabel, OutputNumberFormat, OutputUnits, UpdateOutputContinuously, HighlightColor.DrawingColor,
                 IsRangeIndexing, Location, Size, IsShared);
        }
        #endregion Node overrides
    }
}
