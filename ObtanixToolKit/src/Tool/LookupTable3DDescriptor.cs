/*
 * Describes a lookup table placed on a tool canvas for a parameter with two index arrays and one
 * output array. It keeps the labels, units, number formats, update modes, highlight color and
 * bounds; builds LookupTable3D controls from them; and passes them to serialization, report
 * export, text search, localization and graph rendering. Settings come either from a
 * LookupTableDescriptor, where index array 0 drives the vertical axis and row count and index
 * array 1 the horizontal axis and column count, or from a saved stream. In design mode each
 * created control gets a binding collection in a dictionary, and the descriptor registers as
 * extender provider to supply the three units properties. A control's Disposed event, or Dispose
 * on the descriptor, removes those entries again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Descriptor defining a Graphical Lookup Table Control.
    /// </summary>
    [Serializable]
    [ProvideProperty("HorizontalIndexUnits", typeof(LookupTable3D))]
    [ProvideProperty("VerticalIndexUnits", typeof(LookupTable3D))]
    [ProvideProperty("OutputUnits", typeof(LookupTable3D))]
    public class LookupTable3DDescriptor : Node, IControlDescriptor, IExtenderProvider, ICompatibleTypesFilterProvider
    {
        /// <summary>
        /// Copy constructor used by both DeepCopy overloads. Labels, units and the parameter name
        /// are rebuilt as new objects, so editing the copy's strings leaves the source untouched.
        /// The LookupTableDescriptor reference is shared. The copy's binding dictionary comes from
        /// the field initializer and starts empty, so the copy is bound to no control.
        /// </summary>
        private LookupTable3DDescriptor(LookupTable3DDescriptor descriptor)
        {
            // LocalizedString values are wrapped in new instances rather than assigned, so the
            // copy owns its own strings.
            _horizontalIndexLabel = new LocalizedString(descriptor._horizontalIndexLabel);
            _verticalIndexLabel = new LocalizedString(descriptor._verticalIndexLabel);
            _outputLabel = new LocalizedString(descriptor._outputLabel);
            _horizontalIndexUnits = new LocalizedString(descriptor._horizontalIndexUnits);
            _verticalIndexUnits = new LocalizedString(descriptor._verticalIndexUnits);
            _outputUnits = new LocalizedString(descriptor._outputUnits);
            _rows = descriptor._rows;
            _columns = descriptor._columns;
            _updateOutputContinuously = descriptor._updateOutputContinuously;
            _updateHorizontalIndexContinuously = descriptor._updateHorizontalIndexContinuously;
            _updateVerticalIndexContinuously = descriptor._updateVerticalIndexContinuously;
            _horizontalIndexNumberFormat = descriptor._horizontalIndexNumberFormat;
            _verticalIndexNumberFormat = descriptor._verticalIndexNumberFormat;
            _outputNumberFormat = descriptor._outputNumberFormat;
            _highlightColor = descriptor._highlightColor;
            // Rectangle is a struct, so this assignment gives the copy its own bounds; moving one
            // descriptor does not move the other.
            _bounds = descriptor._bounds;
            _boundsInitialized = descriptor._boundsInitialized;

            // A fresh ToolParameterName is needed because the ParameterName and DeviceName setters
            // mutate this object in place.
            _toolParameterName = new ToolParameterName(descriptor._toolParameterName);
            _parameterDescriptor = descriptor._parameterDescriptor;
            _isRangeIndexing = descriptor._isRangeIndexing;
        }

        /// <summary>
        /// Constructor requiring a ParameterName and a DeviceName.
        /// </summary>
        public LookupTable3DDescriptor(ToolParameterName toolParameterName, LookupTableDescriptor parameterDescriptor)
        {
            // Every later step reads the SID descriptor, so the parameter descriptor must be
            // stored before anything else.
            _toolParameterName = toolParameterName;
            _parameterDescriptor = parameterDescriptor;
            _isRangeIndexing = _parameterDescriptor.IsRangeIndexing;

            // Index array 0 is treated as the vertical axis and index array 1 as the horizontal
            // axis. The same mapping is used by the units setters, SetDescriptor and Export.
            _verticalIndexUnits = new LocalizedString(_parameterDescriptor.IndexArrayDescriptors[0].Units);
            _horizontalIndexUnits = new LocalizedString(_parameterDescriptor.IndexArrayDescriptors[1].Units);
            _outputUnits = new LocalizedString(_parameterDescriptor.OutputArrayDescriptor.Units);

            // Default labels come from each array's name passed through the application's default
            // identifier rule, with no device name attached.
            _verticalIndexLabel = ApplicationProperties.Singleton.DefaultParameterIdentifier(new ToolParameterName(null, _parameterDescriptor.IndexArrayDescriptors[0].Name));
            _horizontalIndexLabel = ApplicationProperties.Singleton.DefaultParameterIdentifier(new ToolParameterName(null, _parameterDescriptor.IndexArrayDescriptors[1].Name));
            _outputLabel = ApplicationProperties.Singleton.DefaultParameterIdentifier(new ToolParameterName(null, _parameterDescriptor.OutputArrayDescriptor.Name));

            // The grid size follows the declared array sizes. For example, a vertical index of 8
            // entries and a horizontal index of 12 gives Rows = 8 and Columns = 12.
            _rows = ((IArrayDescriptor)_parameterDescriptor.IndexArrayDescriptors[0].DataTypeDescriptor).Size;
            _columns = ((IArrayDescriptor)_parameterDescriptor.IndexArrayDescriptors[1].DataTypeDescriptor).Size;

            // A read-only array starts in continuous-update mode, and a writable one starts
            // without it.
            _updateVerticalIndexContinuously = _parameterDescriptor.IndexArrayDescriptors[0].IsReadOnly;
            _updateHorizontalIndexContinuously = _parameterDescriptor.IndexArrayDescriptors[1].IsReadOnly;
            _updateOutputContinuously = _parameterDescriptor.OutputArrayDescriptor.IsReadOnly;
        }

        #region Serialization

        #region Deserialization Constructor

        /// <summary>
        /// Used for serialization.
        /// </summary>
        protected LookupTable3DDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The `as` cast yields null when the streaming context carries no document context.
            // Every version check below then takes its newest-format branch.
            var serializationContext = context.Context as DocumentSerializationContext;

            // Verify file version supports serializable paramName properties (version 24-25)
            if (info.CanGetValue("_paramName", typeof(ToolParameterName)))
            {
                _toolParameterName = info.Get<ToolParameterName>("_paramName");
            }
            else // Maintain backward-compatibility with above files (version 23 and lower)
            {
                _toolParameterName = new ToolParameterName(null, info.Get<ParameterName>("_paramName"));
            }
            // Streams at version 21 or lower have no range-indexing entry, so the flag keeps its
            // default of false.
            if (serializationContext == null || serializationContext.Version > 21)
            {
                _isRangeIndexing = info.GetBoolean("_isRangeIndexing");
            }
            // Above version 30, labels and units are stored as LocalizedString objects. At version
            // 30 or lower they are plain strings and are wrapped here with no localization index.
            if (serializationContext == null || serializationContext.Version > 30)
            {
                _horizontalIndexLabel = info.Get<LocalizedString>("HorizontalIndexLabel");
                _verticalIndexLabel = info.Get<LocalizedString>("VerticalIndexLabel");
                _outputLabel = info.Get<LocalizedString>("OutputLabel");
                _horizontalIndexUnits = info.Get<LocalizedString>("HorizontalIndexUnits");
                _verticalIndexUnits = info.Get<LocalizedString>("VerticalIndexUnits");
                _outputUnits = info.Get<LocalizedString>("OutputUnits");
            }
            else
            {
                _horizontalIndexLabel = new LocalizedString(info.GetString("HorizontalIndexLabel"));
                _verticalIndexLabel = new LocalizedString(info.GetString("VerticalIndexLabel"));
                _outputLabel = new LocalizedString(info.GetString("OutputLabel"));
                _horizontalIndexUnits = new LocalizedString(info.GetString("HorizontalIndexUnits"));
                _verticalIndexUnits = new LocalizedString(info.GetString("VerticalIndexUnits"));
                _outputUnits = new LocalizedString(info.GetString("OutputUnits"));
            }
            _rows = info.GetInt32("Rows");
            _columns = info.GetInt32("Columns");
            _updateOutputContinuously = info.GetBoolean("UpdateOutputContinuously");
            _updateHorizontalIndexContinuously = info.GetBoolean("UpdateHorizontalIndexContinuously");
            _horizontalIndexNumberFormat = info.Get<NumberFormat>("HorizontalIndexNumberFormat");
            _updateVerticalIndexContinuously = info.GetBoolean("UpdateVerticalIndexContinuously");
            _verticalIndexNumberFormat = info.Get<NumberFormat>("VerticalIndexNumberFormat");
            _outputNumberFormat = info.Get<NumberFormat>("OutputNumberFormat");
            _bounds = info.Get<Rectangle>("Bounds");
            // Saved bounds are always trusted, so CreateControl applies them to the control
            // instead of adopting the control's own default bounds.
            _boundsInitialized = true;
            // Files older than version 43 store the highlight color as a Color, which is converted to a SerializableColor
            if (serializationContext != null && serializationContext.Version < 43)
            {
                Color colorToConvert = info.Get<Color>("HighlightColor");
                // ToArgb returns a signed int and is reinterpreted as uint. An opaque color with a
                // negative ARGB int therefore keeps its exact bit pattern.
                _highlightColor = new SerializableColor((uint)colorToConvert.ToArgb());
            }
            else
            {
                _highlightColor = info.Get<SerializableColor>("HighlightColor");
            }
        }
        #endregion

        /// <summary>
        /// Used to serialize the current instance.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base class writes its own entries first. The keys written here must match the
            // names read by the deserialization constructor, including the legacy "_paramName"
            // key.
            base.GetObjectData(info, context);
            info.AddValue("_paramName", _toolParameterName);
            info.AddValue("Bounds", _bounds);
            info.AddValue("HorizontalIndexLabel", _horizontalIndexLabel);
            info.AddValue("VerticalIndexLabel", _verticalIndexLabel);
            info.AddValue("OutputLabel", _outputLabel);
            info.AddValue("HorizontalIndexUnits", _horizontalIndexUnits);
            info.AddValue("VerticalIndexUnits", _verticalIndexUnits);
            info.AddValue("OutputUnits", _outputUnits);
            info.AddValue("Rows", _rows);
            info.AddValue("Columns", _columns);
            info.AddValue("UpdateOutputContinuously", _updateOutputContinuously);
            info.AddValue("UpdateVerticalIndexContinuously", _updateVerticalIndexContinuously);
            info.AddValue("UpdateHorizontalIndexContinuously", _updateHorizontalIndexContinuously);
            info.AddValue("HorizontalIndexNumberFormat", _horizontalIndexNumberFormat);
            info.AddValue("VerticalIndexNumberFormat", _verticalIndexNumberFormat);
            info.AddValue("OutputNumberFormat", _outputNumberFormat);
            info.AddValue("HighlightColor", _highlightColor);
            info.AddValue("_isRangeIndexing", _isRangeIndexing);
        }
        #endregion

        /// <summary>
        /// Disposes of the <see cref="LookupTable3DDescriptor"/> instance.
        /// </summary>
        public override void Dispose()
        {
            // Each bound control is unhooked before its binding collection is disposed. Otherwise
            // a later Disposed event on that control would call RemoveBindings for a key that no
            // longer exists.
            foreach (KeyValuePair<Control, BindingCollection> binding in _bindings)
            {
                binding.Key.Disposed -= LookupTable3D_Disposed;
                binding.Value.Dispose();
            }

            // Removal from the extender service is asked for only when there were bindings,
            // because only AddBindings registers this provider.
            if (_bindings.Count > 0)
                ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
            _bindings.Clear();
            base.Dispose();
        }

        #region Properties

        /// <summary>
        /// Specifies whether or not the lookup table is using range indexing
        /// </summary>
        public bool IsRangeIndexing
        {
            // Unlike most setters here, this one raises a plain named notification and builds no
            // edit operation with the old value.
            get { return _isRangeIndexing; }
            set
            {
                _isRangeIndexing = value;
                SignalPropertyChanged("IsRangeIndexing");
            }
        }
        /// <summary>
        /// Highlight Color
        /// </summary>
        public SerializableColor HighlightColor
        {
            get { return _highlightColor; }
            set
            {
                // Each edit operation is built before the field changes so that it can capture the
                // old value next to the new one.
                var operation = new EditOperation<SerializableColor>(this, "HighlightColor", _highlightColor, value);
                _highlightColor = value;
                this.SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// NumberFormat for output grid.
        /// </summary>
        public NumberFormat OutputNumberFormat
        {
            get { return _outputNumberFormat; }
            set
            {
                var operation = new EditOperation<NumberFormat>(this, "OutputNumberFormat", _outputNumberFormat, value);
                _outputNumberFormat = value;
                this.SignalPropertyChanged(operation);
            }
        }

        public NumberFormat HorizontalIndexNumberFormat
        {
            get { return _horizontalIndexNumberFormat; }
            set
            {
                var operation = new EditOperation<NumberFormat>(this, "HorizontalIndexNumberFormat", _horizontalIndexNumberFormat, value);
                _horizontalIndexNumberFormat = value;
                this.SignalPropertyChanged(operation);
            }
        }

        public NumberFormat VerticalIndexNumberFormat
        {
            get { return _verticalIndexNumberFormat; }
            set
            {
                var operation = new EditOperation<NumberFormat>(this, "VerticalIndexNumberFormat", _verticalIndexNumberFormat, value);
                _verticalIndexNumberFormat = value;
                this.SignalPropertyChanged(operation);
            }
        }

        public bool UpdateHorizontalIndexContinuously
        {
            get { return _updateHorizontalIndexContinuously; }
            set
            {
                var operation = new EditOperation<bool>(this, "UpdateHorizontalIndexContinuously", _updateHorizontalIndexContinuously, value);
                _updateHorizontalIndexContinuously = value;
                this.SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Flag indicating whether or not the updates to the parameter should happen continuously or after pressing enter/timeout
        /// </summary>
        public bool UpdateVerticalIndexContinuously
        {
            get { return _updateVerticalIndexContinuously; }
            set
            {
                var operation = new EditOperation<bool>(this, "UpdateVerticalIndexContinuously", _updateVerticalIndexContinuously, value);
                _updateVerticalIndexContinuously = value;
                this.SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Flag indicating whether or not the updates to the parameter should happen continuously or after pressing enter/timeout
        /// </summary>
        public bool UpdateOutputContinuously
        {
            get { return _updateOutputContinuously; }
            set
            {
                var operation = new EditOperation<bool>(this, "UpdateOutputContinuously", _updateOutputContinuously, value);
                _updateOutputContinuously = value;
                this.SignalPropertyChanged(operation);
            }
        }
        /// <summary>
        /// PARAMETER NAME
        /// </summary>
        public ParameterName ParameterName
        {
            // The parameter name lives inside the shared ToolParameterName, so the getter and
            // setter read and mutate that object rather than a separate field.
            get { return _toolParameterName.ParameterName; }
            set
            {
                // Assigning the current name is a no-op and raises no notification.
                if (_toolParameterName.ParameterName.Equals(value))
                    return;

                ToolParameterName testToolParamName = new ToolParameterName(_toolParameterName.DeviceName, value);
                // The replacement name is checked against the device's SID through the
                // DeviceApplications service, keeping the current device name. If the SID has no
                // lookup table by that name, the setter throws and changes nothing.
                LookupTableDescriptor newDescriptor = ((DeviceApplications)GetService(typeof(DeviceApplications))).LookupTableDescriptor(testToolParamName);
                if(newDescriptor == null)
                    throw new ArgumentException("Invalid ParameterName");

                // SetDescriptor runs before the name changes. It stores the new descriptor first
                // and then assigns any SID units through the validating setters, so those units
                // pass the check against the new table.
                SetDescriptor(newDescriptor);
                var operation = new EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName, value);
                _toolParameterName.ParameterName = value;
                this.SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// DEVICE NAME
        /// </summary>
        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // A device change is not checked against the SID, unlike a parameter-name change.
                var operation = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                this.SignalPropertyChanged(operation);
            }
        }


        public LocalizedString HorizontalIndexLabel
        {
            get { return _horizontalIndexLabel; }
            set
            {
                var operation = new EditOperation<LocalizedString>(this, "HorizontalIndexLabel", _horizontalIndexLabel, value);
                _horizontalIndexLabel = value;
                this.SignalPropertyChanged(operation);
            }
        }

        public LocalizedString VerticalIndexLabel
        {
            get { return _verticalIndexLabel; }
            set
            {
                var operation = new EditOperation<LocalizedString>(this, "VerticalIndexLabel", _verticalIndexLabel, value);
                _verticalIndexLabel = value;
                this.SignalPropertyChanged(operation);
            }
        }

        public LocalizedString OutputLabel
        {
            get { return _outputLabel; }
            set
            {
                var operation = new EditOperation<LocalizedString>(this, "OutputLabel", _outputLabel, value);
                _outputLabel = value;
                this.SignalPropertyChanged(operation);
            }
        }

        public LocalizedString HorizontalIndexUnits
        {
            get { return _horizontalIndexUnits; }
            set
            {
                // Units are fixed by the SID only when a descriptor is present and it declares
                // non-empty units for that array. For example, SID units "mm" accept a value whose
                // default text is "mm" and reject "cm", while empty SID units accept anything. A
                // descriptor restored from a stream has no parameter descriptor, so any value is
                // accepted until SetDescriptor runs.
                if (_parameterDescriptor != null
                    && (!String.IsNullOrEmpty(_parameterDescriptor.IndexArrayDescriptors[1].Units)
                    && !value.DefaultText.Equals(_parameterDescriptor.IndexArrayDescriptors[1].Units)))            
                {
                    throw new ArgumentException("The units for the index are assigned in the SID and cannot be changed.");                
                }

                var operation = new EditOperation<LocalizedString>(this, "HorizontalIndexUnits", _horizontalIndexUnits, value);
                _horizontalIndexUnits = value;
                this.SignalPropertyChanged(operation);
            }
        }

        public LocalizedString VerticalIndexUnits
        {
            get { return _verticalIndexUnits; }
            set
            {
                // Same rule as HorizontalIndexUnits, checked against index array 0, the vertical
                // axis.
                if (_parameterDescriptor != null
                    && (!String.IsNullOrEmpty(_parameterDescriptor.IndexArrayDescriptors[0].Units)
                    && !value.DefaultText.Equals(_parameterDescriptor.IndexArrayDescriptors[0].Units)))
                {
                    throw new ArgumentException("The units for the index are assigned in the SID and cannot be changed.");
                }

                var operation = new EditOperation<LocalizedString>(this, "VerticalIndexUnits", _verticalIndexUnits, value);
                _verticalIndexUnits = value;
                this.SignalPropertyChanged(operation);
            }
        }

        public LocalizedString OutputUnits
        {
            get { return _outputUnits; }
            set
            {
                // Same rule, checked against the output array's units.
                if (_parameterDescriptor != null
                    && (!String.IsNullOrEmpty(_parameterDescriptor.OutputArrayDescriptor.Units)
                    && !value.DefaultText.Equals(_parameterDescriptor.OutputArrayDescriptor.Units)))
                {
                    throw new ArgumentException("The units for the output are assigned in the SID and cannot be changed.");
                }

                var operation = new EditOperation<LocalizedString>(this, "OutputUnits", _outputUnits, value);
                _outputUnits = value;
                this.SignalPropertyChanged(operation);
            }
        }

        public int Rows
        {
            get { return _rows; }
            set 
            { 
                // Rows and Columns raise a plain named notification without an edit operation, and
                // are not among the bound properties in AddBindings.
                _rows = value;                
                SignalPropertyChanged("Rows");
            }
        }

        public int Columns
        {
            get { return _columns; }
            set 
            { 
                _columns = value;
                SignalPropertyChanged("Columns");
            }
        }

        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation records the full old rectangle and a new one that pairs the
                // incoming location with the current size. For example, bounds (0,0,392,238) moved
                // to (10,20) record a new rectangle of (10,20,392,238).
                var operation = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
                _bounds.Location = value;
                this.SignalPropertyChanged<Rectangle>(operation);
            }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set
            {
                // Same pattern as Location, pairing the current location with the incoming size.
                var operation = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
                _bounds.Size = value;
                this.SignalPropertyChanged<Rectangle>(operation);
            }
        }

        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {
                // Only lookup tables with more than one index are offered, and only those whose
                // range-indexing mode matches this control. A one-index table, or a range table
                // when this control uses point indexing, is filtered out.
                return CompatibleParameterDescriptorsProvider.FilterOnLookupTableType(descriptor =>
                    ((LookupTableDescriptor)descriptor).IndexCount > 1
                    && ((LookupTableDescriptor)descriptor).IsRangeIndexing == _isRangeIndexing);
            }
        }
        #endregion Properties

        #region IControlDescriptor Members

        /// <summary>
        /// Make a deep copy of this object and return it.
        /// </summary>
        /// <returns>A deep copy of this object.</returns>
        public IControlDescriptor DeepCopy()
        {
            // The copy is unbound. Use the Control overload to move an existing binding onto the
            // copy.
            return new LookupTable3DDescriptor(this);
        }

        /// <summary>
        /// Make a deep copy of this object and return it.
        /// </summary>
        /// <param name="control">The control associated with the DeepCopy.</param>
        /// <returns>A deep copy of this object.</returns>
        public IControlDescriptor DeepCopy(Control control)
        {
            LookupTable3DDescriptor newCopy = new LookupTable3DDescriptor(this);
            // If the control is bound to this descriptor, its binding moves to the copy: it is
            // removed here, which may unregister this provider, and then added to the new
            // descriptor. A control that is not bound is left alone.
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as LookupTable3D);
                newCopy.AddBindings(control as LookupTable3D);
            }

            return newCopy;
        }

        /// <summary>
        /// Abstract method used to specify the interface.
        /// </summary>
        /// <param name="isInDesignMode">Is the method being called during debugging.</param>
        /// <param name="serviceProvider">Services used by the Lookup Table Control.</param>
        /// <param name="presentationFactory">Overrides to the default rendering of the Lookup Table Control.</param>
        /// <returns>A control that can be placed in the view.</returns>
        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            LookupTable3D lookupTable3D = new LookupTable3D();

            // Tag links the control back to this descriptor.
            lookupTable3D.Tag = this;

            lookupTable3D.HorizontalIndexLabel = _horizontalIndexLabel;
            lookupTable3D.VerticalIndexLabel = _verticalIndexLabel;
            lookupTable3D.OutputLabel = _outputLabel;

            lookupTable3D.HorizontalIndexUnitsText = _horizontalIndexUnits;
            lookupTable3D.VerticalIndexUnitsText = _verticalIndexUnits;
            lookupTable3D.OutputUnitsText = _outputUnits;

            lookupTable3D.IsRangeIndexing = _isRangeIndexing;

            lookupTable3D.Rows = _rows;
            lookupTable3D.Columns = _columns;

            lookupTable3D.UpdateOutputContinuously = _updateOutputContinuously;
            lookupTable3D.UpdateHorizontalIndexContinuously = _updateHorizontalIndexContinuously;
            lookupTable3D.UpdateVerticalIndexContinuously = _updateVerticalIndexContinuously;

            lookupTable3D.HorizontalIndexNumberFormat = _horizontalIndexNumberFormat;
            lookupTable3D.VerticalIndexNumberFormat = _verticalIndexNumberFormat;
            lookupTable3D.OutputNumberFormat = _outputNumberFormat;

            lookupTable3D.HighlightColor = _highlightColor;

            // Only the parameter and device names are passed to the control, not the
            // LookupTableDescriptor.
            lookupTable3D.ParameterName = _toolParameterName.ParameterName;
            lookupTable3D.DeviceName = _toolParameterName.DeviceName;

            // A descriptor built from a SID descriptor has no bounds yet, so on first creation it
            // adopts the control's default bounds. Every later control created from it reuses
            // those bounds.
            if (_boundsInitialized)
            {
                lookupTable3D.Bounds = _bounds;
            }
            else
            {
                _bounds = lookupTable3D.Bounds;
                _boundsInitialized = true;
            }

            // Bindings and the extender provider are attached only in design mode, so run-time
            // controls do not write edits back into this descriptor.
            if (isInDesignMode)
            {
                AddBindings(lookupTable3D);
            }

            return lookupTable3D;
        }

        /// <summary>
        /// Insert the Descriptor info into a Report
        /// </summary>
        /// <param name="paramDoc">The ParameterDocument containing the parameter's value.</param>
        /// <param name="hierarchicalName">The full Hierarchical Name to be used.</param>
        /// <param name="formatter">The export format to place the data in.</param>
        /// <param name="cultureInfo">The culture information to use when formatting the parameter data.</param>
        /// <remarks>Sample of Expected Javascript-syntax</remarks>
        /// <code>
        /// 
        /// [
        ///		{
        ///			paramPath:	'Left Header',
        ///			value:		'Left Value',
        ///			units:		'Left Units'
        ///		},
        ///		{
        ///			paramPath:	'Right Header',
        ///			value:		'Right Value',
        ///			units:		'Right Units'
        ///		}
        /// ]
        /// 
        /// </code>
        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo)
        {
            // Nothing is exported when the document has no such table, or when any of the three
            // arrays is read-restricted.
            var parameter = paramDoc.GetTableParameter(_toolParameterName.ParameterName);
            if (parameter != null && !parameter.IndexArrays[0].IsReadRestricted && !parameter.IndexArrays[1].IsReadRestricted && !parameter.OutputArray.IsReadRestricted)
            {
	            // Each array gets its own hierarchical name: a clone of the supplied name with
	            // that array's label added as a subordinate. Cloning keeps the caller's name
	            // unchanged.
	            ParameterName vertIndexHierName = hierarchicalName.Clone();
                vertIndexHierName.AddSubordinate(VerticalIndexLabel.ToString());
	            ParameterName horzIndexHierName = hierarchicalName.Clone();
                horzIndexHierName.AddSubordinate(HorizontalIndexLabel.ToString());
	            ParameterName outputHierName = hierarchicalName.Clone();
                outputHierName.AddSubordinate(OutputLabel.ToString());
                // Values are formatted with the matching number format and culture. The arguments
                // are passed in vertical, horizontal, output order, matching index arrays 0, 1 and
                // the output array.
                formatter.RenderLookupTable3DParameter(
                    vertIndexHierName, parameter.IndexArrays[0].FormattedValues(VerticalIndexNumberFormat.ToString(), cultureInfo), VerticalIndexUnits.ToString(),
                    horzIndexHierName, parameter.IndexArrays[1].FormattedValues(HorizontalIndexNumberFormat.ToString(), cultureInfo),   HorizontalIndexUnits.ToString(),  
                    outputHierName,    parameter.OutputArray.FormattedValues(OutputNumberFormat.ToString(), cultureInfo),              OutputUnits.ToString());
            }
        }

        #endregion IControlDescriptor Members

        #region Private methods

        /// <summary>
        /// Adds bindings and context menu to a given LookupTable3D control
        /// </summary>
        /// <param name="lookupTable3D">The control to add the bindings and context menu to</param>
        private void AddBindings(LookupTable3D lookupTable3D)
        {
            // Disposed removes the bindings automatically when the control goes away.
            lookupTable3D.Disposed += LookupTable3D_Disposed;
            // The provider is registered on every call, while RemoveBindings and Dispose
            // unregister it only when the dictionary becomes empty or is cleared.
            ExtenderProviderService.Singleton.AddExtenderProvider(this);
            // Dictionary.Add throws if the control is already bound. The three units properties
            // are not in this list; they reach the control through the extender Set methods
            // instead.
            _bindings.Add(lookupTable3D, new BindingCollection(this, lookupTable3D, "Location", "Size", "ParameterName",
                "DeviceName", "HorizontalIndexLabel", "VerticalIndexLabel", "OutputLabel", "HorizontalIndexNumberFormat",
                "VerticalIndexNumberFormat", "OutputNumberFormat", "UpdateHorizontalIndexContinuously",
                "UpdateVerticalIndexContinuously", "UpdateOutputContinuously", "HighlightColor"));
        }

        /// <summary>
        /// Removes the bindings and context menu from the given LookupTable3D control
        /// </summary>
        /// <param name="lookupTable3D">The LookupTable3D to remove bindings and context menu from</param>
        private void RemoveBindings(LookupTable3D lookupTable3D)
        {
            // The indexer throws KeyNotFoundException if the control was never bound, so callers
            // check the dictionary first or come from the Disposed handler.
            lookupTable3D.Disposed -= LookupTable3D_Disposed;
            _bindings[lookupTable3D].Dispose();
            _bindings.Remove(lookupTable3D);
            // The extender provider stays registered while at least one control is still bound.
            if (_bindings.Count == 0)
                ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
        }

        /// <summary>
        /// Method to call RemoveBindings when LookupTable3D is disposed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LookupTable3D_Disposed(object sender, EventArgs e)
        {
            // The `as` cast gives null for any sender that is not a LookupTable3D.
            RemoveBindings(sender as LookupTable3D);
        }

        /// <summary>
        /// This method sets the descriptor and updates dependent members
        /// </summary>
        /// <param name="descriptor">The new descriptor</param>
        private void SetDescriptor(LookupTableDescriptor descriptor)
        {
            // The descriptor is stored before the units setters run, because those setters
            // validate against the stored descriptor.
            _parameterDescriptor = descriptor;
            // Only non-empty SID units are pushed. If the new table declares no units for an
            // array, the current user-entered units are kept.
            if (!String.IsNullOrEmpty(_parameterDescriptor.IndexArrayDescriptors[0].Units))
            {
                VerticalIndexUnits = new LocalizedString(_parameterDescriptor.IndexArrayDescriptors[0].Units);
            }
            if (!String.IsNullOrEmpty(_parameterDescriptor.IndexArrayDescriptors[1].Units))
            {
                HorizontalIndexUnits = new LocalizedString(_parameterDescriptor.IndexArrayDescriptors[1].Units);
            }
            if (!String.IsNullOrEmpty(_parameterDescriptor.OutputArrayDescriptor.Units))
            {
                OutputUnits = new LocalizedString(_parameterDescriptor.OutputArrayDescriptor.Units);
            }
        }
        #endregion Private methods

        #region ISpecificationChangeListener Members

        /// <summary>
        /// When a specification changes, each listener will be notified to perform validation and potential corrective actions
        /// </summary>
        /// <param name="deviceApplications">Device Applications with latest SID definitions</param>
        /// <param name="specificationChangedReport">Report to specify correction actions made when a specification change occurs</param>
        /// <param name="synchronizingObject">An InvokeSynchronizer to create, cache, and dispatch exceptions to the appropriate User Messages instance</param>
        public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, ISynchronizeInvoke synchronizingObject)
        {
            // The lookup uses the current device and parameter name. If the parameter no longer
            // exists, the old descriptor is kept unchanged.
            LookupTableDescriptor descriptor = deviceApplications.LookupTableDescriptor(_toolParameterName);
            // An equal descriptor is skipped, so no units edits or notifications are raised when
            // nothing changed.
            if (descriptor != null && !descriptor.Equals(_parameterDescriptor))
            {
                SetDescriptor(descriptor);
            }
        }

        #endregion

        #region ISearchable Members

        /// <summary>
        /// Search the LookupTableControl and return any matches for the specified expression.
        /// </summary>
        /// <param name="searchExpression">The expression to search for.</param>
        /// <param name="options">The RegexOptions for the search.</param>
        /// <param name="parameterDocument">The ParameterDocument to search the parameter value on.</param>
        /// <returns>Any SearchResults found.</returns>
        public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            // Labels and units are checked in a fixed order: vertical, horizontal, output labels,
            // then the same three units. Each matching string adds one result, so the list holds
            // zero to six items.
            List<SearchResultItem> searchResults = new List<SearchResultItem>();

            // The expression is treated as a regular expression with the caller's options. A null
            // string is skipped rather than matched.
            if (VerticalIndexLabel != null && Regex.IsMatch(VerticalIndexLabel.ToString(), searchExpression, options))
            {
                searchResults.Add(new SearchResultItem(false, VerticalIndexLabel.ToString()));
            }
            if (HorizontalIndexLabel != null && Regex.IsMatch(HorizontalIndexLabel.ToString(), searchExpression, options))
            {
                searchResults.Add(new SearchResultItem(false, HorizontalIndexLabel.ToString()));
            }
            if (OutputLabel != null && Regex.IsMatch(OutputLabel.ToString(), searchExpression, options))
            {
                searchResults.Add(new SearchResultItem(false, OutputLabel.ToString()));
            }
            if (VerticalIndexUnits != null && Regex.IsMatch(VerticalIndexUnits.ToString(), searchExpression, options))
            {
                searchResults.Add(new SearchResultItem(false, VerticalIndexUnits.ToString()));
            }
            if (HorizontalIndexUnits != null && Regex.IsMatch(HorizontalIndexUnits.ToString(), searchExpression, options))
            {
                searchResults.Add(new SearchResultItem(false, HorizontalIndexUnits.ToString()));
            }
            if (OutputUnits != null && Regex.IsMatch(OutputUnits.ToString(), searchExpression, options))
            {
                searchResults.Add(new SearchResultItem(false, OutputUnits.ToString()));
            }

            return searchResults;
        }

        #endregion

        #region ILocalizable members
        /// <summary>
        /// Add the localization indices for the localized strings to the supplied collection.
        /// This includes any localized strings that are stored independently or included within other localizable objects.
        /// </summary>
        /// <param name="indices">The set of localization indices to which the control's indices should be added.</param>
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Exactly six indices are added, one per label and units string, with no duplicate
            // check; equal indices are added as many times as they occur.
            indices.Add(VerticalIndexLabel.LocalizationIndex);
            indices.Add(HorizontalIndexLabel.LocalizationIndex);
            indices.Add(OutputLabel.LocalizationIndex);
            indices.Add(VerticalIndexUnits.LocalizationIndex);
            indices.Add(HorizontalIndexUnits.LocalizationIndex);
            indices.Add(OutputUnits.LocalizationIndex);
        }

        /// <summary>
        /// Assign the localization indices for the localized strings based on the supplied hierarchical name and default text.
        /// This includes any localized strings that are stored independently or included within other localizable objects.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            // Each string is rebuilt from its default text plus an index derived from the
            // parameter name path and that text. The assignments go through the property setters,
            // so each raises a change notification. The units setters still validate, and pass
            // because the default text is unchanged.
            VerticalIndexLabel = new LocalizedString(VerticalIndexLabel.DefaultText, Obtanix.Localize.LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, VerticalIndexLabel.DefaultText));
            HorizontalIndexLabel = new LocalizedString(HorizontalIndexLabel.DefaultText, Obtanix.Localize.LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, HorizontalIndexLabel.DefaultText));
            OutputLabel = new LocalizedString(OutputLabel.DefaultText, Obtanix.Localize.LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, OutputLabel.DefaultText));
            VerticalIndexUnits = new LocalizedString(VerticalIndexUnits.DefaultText, Obtanix.Localize.LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, VerticalIndexUnits.DefaultText));
            HorizontalIndexUnits = new LocalizedString(HorizontalIndexUnits.DefaultText, Obtanix.Localize.LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, HorizontalIndexUnits.DefaultText));
            OutputUnits = new LocalizedString(OutputUnits.DefaultText, Obtanix.Localize.LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, OutputUnits.DefaultText));
        }

        /// <summary>
        /// Clear the localization indices for all localizable objects.
        /// This includes any localized strings that are stored independently or included within other localizable objects and any localizable objectd created.
        /// </summary>
        public void ClearLocalizationIndices()
        {
            // Each string is rebuilt from its default text alone, dropping its localization index.
            // This also goes through the setters and raises one notification per string.
            VerticalIndexLabel = new LocalizedString(VerticalIndexLabel.DefaultText);
            HorizontalIndexLabel = new LocalizedString(HorizontalIndexLabel.DefaultText);
            OutputLabel = new LocalizedString(OutputLabel.DefaultText);
            VerticalIndexUnits = new LocalizedString(VerticalIndexUnits.DefaultText);
            HorizontalIndexUnits = new LocalizedString(HorizontalIndexUnits.DefaultText);
            OutputUnits = new LocalizedString(OutputUnits.DefaultText);
        }
        #endregion

        #region IExtenderProvider Members

        /// <summary>
        /// Checks whether or not a given control should be extended
        /// </summary>
        /// <param name="extendee"></param>
        /// <returns></returns>
        public bool CanExtend(object extendee)
        {
            // Only LookupTable3D controls that currently have bindings from this descriptor
            // receive the extended units properties.
            return (extendee is LookupTable3D && _bindings.ContainsKey((Control)extendee));
        }

        public void SetVerticalIndexUnits(Control lookupTable3D, LocalizedString value)
        {
            // The validating property setter runs first. If the SID fixes the units and the value
            // differs, it throws, and the control keeps its old text.
            VerticalIndexUnits = value;
            ((LookupTable3D)lookupTable3D).VerticalIndexUnitsText = VerticalIndexUnits;
        }

        /// <summary>
        /// The control argument is not used: every bound control shows the descriptor's single
        /// units value.
        /// </summary>
        [Category("Appearance")]
        public LocalizedString GetVerticalIndexUnits(Control lookupTable3D)
        {
            return VerticalIndexUnits;
        }

        /// <summary>
        /// Same order as SetVerticalIndexUnits: validate and store, then push to the control.
        /// </summary>
        public void SetHorizontalIndexUnits(Control lookupTable3D, LocalizedString value)
        {
            HorizontalIndexUnits = value;
            ((LookupTable3D)lookupTable3D).HorizontalIndexUnitsText = HorizontalIndexUnits;
        }

        /// <summary>
        /// Returns the descriptor's value for any bound control.
        /// </summary>
        [Category("Appearance")]
        public LocalizedString GetHorizontalIndexUnits(Control lookupTable3D)
        {
            return HorizontalIndexUnits;
        }

        /// <summary>
        /// Same order as the other units setters, applied to the output units.
        /// </summary>
        public void SetOutputUnits(Control lookupTable3D, LocalizedString value)
        {
            OutputUnits = value;
            ((LookupTable3D)lookupTable3D).OutputUnitsText = OutputUnits;
        }

        /// <summary>
        /// Returns the descriptor's value for any bound control.
        /// </summary>
        [Category("Appearance")]
        public LocalizedString GetOutputUnits(Control lookupTable3D)
        {
            return OutputUnits;
        }

        #endregion

        /// <summary>
        /// Specify the Node to the supplied formatter.
        /// </summary>
        /// <param name="formatter">The formatter to which the Node is to be specified.</param>
        public override void Specify(IGraphRenderer formatter)
        {
            // Passes every rendering setting, the highlight color converted to a drawing color,
            // the current bounds and the shared flag to the graph renderer.
            formatter.RenderLookupTable3D(_toolParameterName, HorizontalIndexLabel, HorizontalIndexNumberFormat, HorizontalIndexUnits, UpdateHorizontalIndexContinuously, VerticalIndexLabel, VerticalIndexNumberFormat, VerticalIndexUnits, UpdateVerticalIndexContinuously, OutputLabel, OutputNumberFormat, OutputUnits, UpdateOutputContinuously, HighlightColor.DrawingColor, IsRangeIndexing, Location, Size, IsShared);
        }

        #region Fields
        /// <summary>
        /// Labels have no initializer: they are set by whichever constructor runs.
        /// </summary>
        private LocalizedString _horizontalIndexLabel;
        private LocalizedString _verticalIndexLabel;
        private LocalizedString _outputLabel;

        /// <summary>
        /// Units start empty and are replaced by whichever constructor runs.
        /// </summary>
        private LocalizedString _horizontalIndexUnits = new LocalizedString(String.Empty);
        private LocalizedString _verticalIndexUnits = new LocalizedString(String.Empty);
        private LocalizedString _outputUnits = new LocalizedString(String.Empty);

        /// <summary>
        /// Grid size: rows follow the vertical index array and columns the horizontal index array.
        /// </summary>
        private int _rows;
        private int _columns;

        /// <summary>
        /// Number formats keep their defaults when built from a SID descriptor; they are set only
        /// by the copy and deserialization constructors or by the setters.
        /// </summary>
        private NumberFormat _horizontalIndexNumberFormat = new NumberFormat();
        private NumberFormat _verticalIndexNumberFormat = new NumberFormat();
        private NumberFormat _outputNumberFormat = new NumberFormat();

        // Rendering options
        private bool _updateOutputContinuously;
        /// <summary>
        /// True when the matching array starts read-only in the SID constructor; afterwards the
        /// value can be changed through its setter.
        /// </summary>
        private bool _updateHorizontalIndexContinuously;
        private bool _updateVerticalIndexContinuously;
        // Highlight Color, used to control highlight of grid cell currently being changed as well as bounding rectangle of LookupTable3D
        private SerializableColor _highlightColor = ArrayGrid.HighlightDefaultColor;

        // Bounds.
        private System.Drawing.Rectangle _bounds = new System.Drawing.Rectangle(0, 0, 392, 238);

        /// <summary>
        /// Shared with the ParameterName and DeviceName setters, which mutate it in place. Also
        /// used for SID lookups and for localization index paths.
        /// </summary>
        private ToolParameterName _toolParameterName;
        // The Definitions of the object.
        private LookupTableDescriptor _parameterDescriptor;
        /// <summary>
        /// Compared against candidate descriptors in CompatibleDescriptorFilter.
        /// </summary>
        private bool _isRangeIndexing;

        // Track whether or not the Bounds property has been initialized
        private bool _boundsInitialized;

        // Dictionary of control bindings
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();
        #endregion Fields
    }
}
