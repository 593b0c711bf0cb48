/*
 * Holds the design-time settings of one text row tied to a device parameter and builds TextRow
 * controls from them. Most public setters first build an undo/redo edit operation from the old and
 * new value, then change the field, then pass the operation to SignalPropertyChanged. Controls
 * created in design mode are kept in _bindings with a BindingCollection, and the descriptor
 * registers itself as an extender provider for the Units and Enumeration properties of those rows.
 * Parameter descriptors from the device specification set the boolean flag, enumeration, maximum
 * percentage change, units and read-only state. Serialization goes through TextRowDeserializer,
 * and two values are read again once the whole document has finished deserializing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool {
    /// <summary>
    /// The Units extender property is served by GetUnits and SetUnits, and Enumeration by
    /// GetEnumeration; CanExtend limits both to rows bound to this descriptor.
    /// </summary>
    [Serializable]
    [ProvideProperty("Units", typeof(TextRow))]
    [ProvideProperty("Enumeration", typeof(TextRow))]
    public class TextRowDescriptor : Node, IControlDescriptor, ISerializable, IExportable, ISpecificationChangeListener, IParameterAssociate, IDeviceAssociate, ISearchable, ILocalizable, IExtenderProvider {

        private LocalizedString _identifier;
        private ToolParameterName _toolParameterName;
        /// <summary>
        /// New rows start at the origin with a 400 by 26 size, because the public constructor never
        /// sets bounds.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 400, 26);
        private bool _isReadOnly = true;
        private LocalizedString _units = new LocalizedString(String.Empty);
        /// <summary>
        /// When true, the Units setter rejects any value whose DefaultText differs from the current
        /// units.
        /// </summary>
        private bool _isUnitsSetBySid;
        private LocalizedEnumeration _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;
        private bool _updateContinuously;
        private SpinEditTextBox.ShowButtons _showUpDownButtons = SpinEditTextBox.ShowButtons.None;
        /// <summary>
        /// Setters keep 1 &lt;= slow &lt;= fast &lt;= _maximumPercentageChange when a maximum is
        /// known.
        /// </summary>
        private UInt32 _fastIncrementPercentage = 10;
        private UInt32 _slowIncrementPercentage = 1;
        /// <summary>
        /// Null when the parameter's data type is not numeric. Lifted comparisons against null are
        /// false, so with no maximum the fast setter only checks the lower bound.
        /// </summary>
        private UInt32? _maximumPercentageChange;
        private NumberFormat _numberFormat = new NumberFormat();
        private bool _isBooleanDataType;
        private Int32 _tabIndex;
        /// <summary>
        /// Kept as a field because the deserialization constructor finishes its work later in
        /// DeserializationFinished; GetObjectData replaces it with a fresh one.
        /// </summary>
        private TextRowDeserializer _textRowDeserializer;
        /// <summary>
        /// Maps each design-mode TextRow to the BindingCollection that links it to this
        /// descriptor's properties.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        /// <summary>
        /// Identifier, parameter name and units get new instances, so later in-place edits such as
        /// the ParameterName setter do not reach the source. Number format and enumeration are
        /// assigned as they are, and the copy also subscribes to the enumeration's Changed event.
        /// Bindings and the deserializer are not copied, so the copy starts with no bound controls.
        /// </summary>
        private TextRowDescriptor(TextRowDescriptor other) {
            _bounds = other._bounds;
            _identifier = new LocalizedString(other._identifier);
            _isReadOnly = other._isReadOnly;
            _toolParameterName = new ToolParameterName(other._toolParameterName);
            _isUnitsSetBySid = other._isUnitsSetBySid;
            _units = new LocalizedString(other._units);
            _updateContinuously = other._updateContinuously;
            _showUpDownButtons = other._showUpDownButtons;
            _fastIncrementPercentage = other._fastIncrementPercentage;
            _slowIncrementPercentage = other._slowIncrementPercentage;
            _maximumPercentageChange = other._maximumPercentageChange;
            _numberFormat = other._numberFormat;
            _tabIndex = other._tabIndex;
            _isBooleanDataType = other._isBooleanDataType;
            _enumeration = other._enumeration;
            SubscribeEnumerationChanged();
        }

        /// <summary>
        /// SetParameterDescriptor runs through the property setters, so the constructor itself
        /// records edit operations and signals changes. Units starts empty and is replaced only
        /// when the descriptor carries units.
        /// </summary>
        public TextRowDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor, IDescriptorProvider descrPrvdr) {
            _toolParameterName = toolParameterName;
            _identifier = ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName);
            SetParameterDescriptor(parameterDescriptor, descrPrvdr);
        }

        /// <summary>
        /// If the context is not a DocumentSerializationContext, documentContext is null.
        /// DeserializationFinished is then never hooked, and the values read here are final.
        /// </summary>
        protected TextRowDescriptor(SerializationInfo info, StreamingContext context) : base(info, context) {
            DocumentSerializationContext documentContext = context.Context as DocumentSerializationContext;
            _textRowDeserializer = new TextRowDeserializer(info, documentContext);
            _bounds = _textRowDeserializer.Bounds;
            _isBooleanDataType = _textRowDeserializer.IsBooleanDataType;
            _numberFormat = _textRowDeserializer.NumberFormat;
            _toolParameterName = _textRowDeserializer.ToolParameterName;
            _updateContinuously = _textRowDeserializer.UpdateContinuously;
            _tabIndex = _textRowDeserializer.TabIndex;
            _showUpDownButtons = _textRowDeserializer.ShowUpDownButtons;
            _fastIncrementPercentage = _textRowDeserializer.FastUpdateIncrement;
            _slowIncrementPercentage = _textRowDeserializer.SlowUpdateIncrement;
            _maximumPercentageChange = _textRowDeserializer.MaximumPercentageChange;
            _isUnitsSetBySid = _textRowDeserializer.IsUnitsSetBySid;
            _identifier = _textRowDeserializer.Identifier;
            _units = _textRowDeserializer.Units;
            _enumeration = _textRowDeserializer.Enumeration;
            // Subscribed only after _enumeration holds the deserialized value, so the handler is
            // attached to the right instance.
            SubscribeEnumerationChanged();
            _isReadOnly = _textRowDeserializer.IsReadOnly;
            if (documentContext != null) {
                documentContext.DeserializationFinished += DeserializationFinished;
            }
        }

        /// <summary>
        /// Reads the maximum percentage change and the SID-units flag again after the
        /// deserializer's OnDeserialized has run with the finished document context, so any change
        /// it makes to them reaches this descriptor.
        /// </summary>
        private void DeserializationFinished(DocumentSerializationContext serializationContext) {
            _textRowDeserializer.OnDeserialized(serializationContext);
            _maximumPercentageChange = _textRowDeserializer.MaximumPercentageChange;
            _isUnitsSetBySid = _textRowDeserializer.IsUnitsSetBySid;
        }

        /// <summary>
        /// Builds a fresh TextRowDeserializer from the current fields, lets it write them into
        /// info, and replaces the one kept from deserialization.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            _textRowDeserializer = new TextRowDeserializer {
                ToolParameterName = _toolParameterName,
                Units = _units,
                IsUnitsSetBySid = _isUnitsSetBySid,
                Identifier = _identifier,
                UpdateContinuously = _updateContinuously,
                Bounds = _bounds,
                TabIndex = _tabIndex,
                NumberFormat = _numberFormat,
                MaximumPercentageChange = _maximumPercentageChange,
                IsBooleanDataType = _isBooleanDataType,
                IsReadOnly = _isReadOnly,
                ShowUpDownButtons = _showUpDownButtons,
                FastUpdateIncrement = _fastIncrementPercentage,
                SlowUpdateIncrement = _slowIncrementPercentage,
                Enumeration = _enumeration
            };
            _textRowDeserializer.Serialize(info);
        }

        /// <summary>
        /// Unhooks the Disposed handler and disposes every binding. The extender provider is
        /// removed once if any binding existed, and the enumeration handler is detached before the
        /// base class is disposed.
        /// </summary>
        public override void Dispose() {
            foreach (KeyValuePair<Control, BindingCollection> binding in _bindings) {
                binding.Key.Disposed -= TextRow_Disposed;
                binding.Value.Dispose();
            }
            if (_bindings.Count > 0) {
                ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
            }
            _bindings.Clear();
            UnsubscribeEnumerationChanged();
            base.Dispose();
        }

        #region Property accessors

        public LocalizedString Identifier {
            get {
                return _identifier;
            }
            set {
                // The operation is built before the null check, so a null value throws before the
                // field changes and before anything is signalled.
                var operation = new EditOperation<LocalizedString>(this, "Identifier", _identifier, value);
                _identifier = value ?? throw new ArgumentNullException();
                SignalPropertyChanged(operation);
            }
        }

        public Point Location {
            get {
                return _bounds.Location;
            }
            set {
                // The operation stores the whole old rectangle and a new one made of the new
                // location and the current size, so undo restores both.
                var operation = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(operation);
            }
        }

        public Size Size {
            get {
                return _bounds.Size;
            }
            set {
                var operation = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Unlike Identifier, Location or Size, an unchanged value returns early, so no undo entry
        /// is recorded for a no-op.
        /// </summary>
        public bool ReadOnly {
            get {
                return _isReadOnly;
            }
            set {
                if (_isReadOnly == value) {
                    return;
                }
                var operation = new EditOperation<bool>(this, "ReadOnly", _isReadOnly, value);
                _isReadOnly = value;
                SignalPropertyChanged(operation);
            }
        }

        public ParameterName ParameterName {
            get {
                return _toolParameterName.ParameterName;
            }
            set {
                // Resolves the descriptor for the same device under the new name and throws before
                // any state changes if the name is unknown. SetParameterDescriptor runs before the
                // name changes, so its own signals, such as IsBooleanDataType, Units or ReadOnly,
                // come before this one.
                if (_toolParameterName.ParameterName.Equals(value)) {
                    return;
                }
                ToolParameterName tpn = new ToolParameterName(_toolParameterName.DeviceName, value);
                DeviceApplications deviceApps = (DeviceApplications)GetService(typeof(DeviceApplications));
                ParameterDescriptor paramDescriptor = deviceApps.ParameterDescriptor(tpn);
                if (paramDescriptor == null)
                    throw new ArgumentException("Invalid parameter name");
                SetParameterDescriptor(paramDescriptor, deviceApps);
                var operation = new EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName, value);
                // Changes the ToolParameterName instance in place; copies are unaffected because
                // the copy constructor gives each copy its own instance.
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Unlike ParameterName, changing the device does not look up or apply a new parameter
        /// descriptor.
        /// </summary>
        public DeviceName DeviceName {
            get {
                return _toolParameterName.DeviceName;
            }
            set {
                var operation = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(operation);
            }
        }

        public LocalizedString Units {
            get {
                return _units;
            }
            // Private, and reached from SetUnits, SetParameterDescriptor and the localization
            // methods. When the units come from the SID, only a value with the same DefaultText
            // passes. For example, a new localization index for "mm" is accepted, but changing
            // "mm" to "in" throws.
            private set {
                if (_units.Equals(value)) {
                    return;
                }
                if (_isUnitsSetBySid) {
                    if (!Object.Equals(value?.DefaultText, _units?.DefaultText)) {
                        throw new ArgumentException(
                            $"The units for {_toolParameterName} are assigned in the SID and cannot be changed.");
                    }
                }
                var operation = new EditOperation<LocalizedString>(this, "Units", _units, value);
                _units = value;
                SignalPropertyChanged(operation);
            }
        }

        public bool UpdateContinuously {
            get {
                return _updateContinuously;
            }
            set {
                var operation = new EditOperation<bool>(this, "UpdateContinuously", _updateContinuously, value);
                _updateContinuously = value;
                SignalPropertyChanged(operation);
            }
        }

        public SpinEditTextBox.ShowButtons ShowUpDownButtons {
            get {
                return _showUpDownButtons;
            }
            set {
                var operation = new EditOperation<SpinEditTextBox.ShowButtons>(this, "ShowUpDownButtons", _showUpDownButtons, value);
                _showUpDownButtons = value;
                SignalPropertyChanged(operation);
            }
        }

        public UInt32 FastIncrementPercentage {
            get {
                return _fastIncrementPercentage;
            }
            set {
                // Example: with a maximum of 20, both 0 and 25 throw; with a null maximum, every
                // value from 1 up is accepted. Changing this value does not touch the slow
                // increment.
                if ((value < 1 || value > _maximumPercentageChange)) {
                    throw new ArgumentOutOfRangeException($"The value cannot be less then 1 or greater than {_maximumPercentageChange}.");
                }
                var operation = new EditOperation<UInt32>(this, "FastIncrementPercentage", _fastIncrementPercentage, value);
                _fastIncrementPercentage = value;
                SignalPropertyChanged(operation);
            }
        }

        public UInt32 SlowIncrementPercentage {
            get {
                return _slowIncrementPercentage;
            }
            set {
                // Bounded by the current fast increment. For example, with fast at 10, a value of
                // 15 throws.
                if ((value < 1 || value > FastIncrementPercentage)) {
                    throw new ArgumentOutOfRangeException($"The value cannot be less then 1 or greater than {FastIncrementPercentage}.");
                }
                var operation = new EditOperation<UInt32>(this, "SlowIncrementPercentage", _slowIncrementPercentage, value);
                _slowIncrementPercentage = value;
                SignalPropertyChanged(operation);
            }
        }

        public NumberFormat NumberFormat {
            get {
                return _numberFormat;
            }
            set {
                var operation = new EditOperation<NumberFormat>(this, "NumberFormat", _numberFormat, value);
                _numberFormat = value;
                SignalPropertyChanged(operation);
            }
        }

        public bool IsBooleanDataType {
            get {
                return _isBooleanDataType;
            }
            set {
                if (_isBooleanDataType == value) {
                    return;
                }
                var operation = new EditOperation<bool>(this, "IsBooleanDataType", _isBooleanDataType, value);
                _isBooleanDataType = value;
                SignalPropertyChanged(operation);
            }
        }

        public Int32 TabIndex {
            get {
                return _tabIndex;
            }
            set {
                var operation = new EditOperation<Int32>(this, "TabIndex", _tabIndex, value);
                _tabIndex = value;
                SignalPropertyChanged(operation);
            }
        }

        #endregion

        #region IControlDescriptor Members

        /// <summary>
        /// The copy has no bound controls.
        /// </summary>
        public IControlDescriptor DeepCopy() {
            return new TextRowDescriptor(this);
        }

        /// <summary>
        /// When this descriptor is bound to the control, the binding moves to the copy. The
        /// descriptor drops it and may unregister as extender if it was its last, while the copy
        /// registers itself.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control) {
            TextRowDescriptor copy = new TextRowDescriptor(this);
            if (_bindings.ContainsKey(control)) {
                RemoveBindings(control as TextRow);
                copy.AddBindings(control as TextRow);
            }
            return copy;
        }

        /// <summary>
        /// Tag lets code find the descriptor from the control. Only design-mode rows go into
        /// _bindings, so only they follow later property and enumeration changes.
        /// </summary>
        public Control CreateControl(Boolean isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory) {
            TextRow textRow = new TextRow {
                Tag = this,
                Bounds = _bounds,
                Identifier = _identifier,
                ReadOnly = _isReadOnly,
                ParameterName = _toolParameterName.ParameterName,
                DeviceName = _toolParameterName.DeviceName,
                UnitsText = _units,
                UpdateContinuously = _updateContinuously,
                ShowUpDownButtons = _showUpDownButtons,
                FastIncrementPercentage = _fastIncrementPercentage,
                SlowIncrementPercentage = _slowIncrementPercentage,
                NumberFormat = _numberFormat,
                IsBooleanDataType = _isBooleanDataType,
                TabIndex = _tabIndex
            };
            textRow.SetEnumeration(_enumeration);
            if (isInDesignMode) {
                AddBindings(textRow);
            }
            return textRow;
        }

        /// <summary>
        /// Skips parameters that are missing or read-restricted. Appends the identifier to the
        /// caller's hierarchicalName, formats the value with NumberFormat and the given culture,
        /// and maps it through the enumeration's display value when an enumeration is present.
        /// </summary>
        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo) {
            var parameter = paramDoc.Parameter(_toolParameterName.ParameterName);
            if (parameter != null && !parameter.IsReadRestricted) {
                hierarchicalName.AddSubordinate(Identifier.ToString());
                string value = _enumeration != null
                    ? _enumeration.GetDisplayValue(parameter.ValueAsString(NumberFormat.ToString(), cultureInfo)).ToString()
                    : parameter.ValueAsString(NumberFormat.ToString(), cultureInfo);
                formatter.RenderBasicParameter(hierarchicalName, value, Units.ToString());
            }
        }

        #endregion

        #region Update Text Row Bindings

        /// <summary>
        /// Disposing the control removes its binding through TextRow_Disposed. Dictionary.Add
        /// throws if the row is already bound. Units and enumeration are not in the list; they
        /// reach the row through SetUnits and SetEnumeration.
        /// </summary>
        private void AddBindings(TextRow textRow) {
            textRow.Disposed += TextRow_Disposed;
            ExtenderProviderService.Singleton.AddExtenderProvider(this);
            _bindings.Add(textRow, new BindingCollection(this, textRow, new[]{
                "Identifier",
                "Location",
                "Size",
                "ReadOnly",
                "ParameterName",
                "DeviceName",
                "UpdateContinuously",
                "ShowUpDownButtons",
                "FastIncrementPercentage",
                "SlowIncrementPercentage",
                "NumberFormat",
                "IsBooleanDataType",
                "TabIndex"
            }));
        }

        /// <summary>
        /// The indexer throws if the row is not bound. The descriptor stops being an extender
        /// provider when the last row is removed.
        /// </summary>
        private void RemoveBindings(TextRow textRow) {
            textRow.Disposed -= TextRow_Disposed;
            _bindings[textRow].Dispose();
            _bindings.Remove(textRow);
            if (_bindings.Count == 0) {
                ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
            }
        }

        private void TextRow_Disposed(Object sender, EventArgs e) {
            RemoveBindings(sender as TextRow);
        }

        #endregion

        #region ISpecificationChangeListener Members

        /// <summary>
        /// Applied in this order: boolean flag, enumeration, increment limits, units, read-only. A
        /// new enumeration gets its Changed handler moved over and is pushed to every bound row.
        /// </summary>
        private void SetParameterDescriptor(ParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr) {
            IsBooleanDataType = paramDescriptor.DataTypeDescriptor is BooleanDescriptor;
            var enumeration = EnumerationFromParameterDescriptor(paramDescriptor, descrPrvdr);
            if (!Equals(_enumeration, enumeration)) {
                UnsubscribeEnumerationChanged();
                _enumeration = enumeration;
                SubscribeEnumerationChanged();
                foreach (Control textRow in _bindings.Keys) {
                    ((TextRow)textRow).SetEnumeration(_enumeration);
                }
            }
            // Example: fast 10, slow 5 and a new maximum of 4 give fast 4 and then slow 4. With a
            // null maximum the comparison is false and nothing is clamped.
            _maximumPercentageChange = (paramDescriptor.DataTypeDescriptor as INumericDescriptor)?.MaximumPercentageChange;
            if (FastIncrementPercentage > _maximumPercentageChange) {
                FastIncrementPercentage = _maximumPercentageChange.Value;
                if (SlowIncrementPercentage > FastIncrementPercentage) {
                    SlowIncrementPercentage = FastIncrementPercentage;
                }
            }
            // The flag is cleared first so the Units setter accepts SID units that differ from
            // earlier SID units. When the descriptor has no units, the current units stay and the
            // flag ends false, so they become editable.
            var isUnitsSetBySid = !String.IsNullOrEmpty(paramDescriptor.Units);  // Dimensionless or enumeration units are null or empty string.
            if (isUnitsSetBySid) {
                _isUnitsSetBySid = false;
                Units = new LocalizedString(paramDescriptor.Units);
            }
            _isUnitsSetBySid = isUnitsSetBySid;
            // Only forces read-only on; a writable descriptor leaves the current setting as it is.
            if (paramDescriptor.IsReadOnly) {
                ReadOnly = true;
            }
        }

        /// <summary>
        /// When the parameter has an expression descriptor, the enumeration comes from the
        /// parameter it names on the same device. If that parameter cannot be resolved, it falls
        /// back to the parameter's own descriptor.
        /// </summary>
        private LocalizedEnumeration EnumerationFromParameterDescriptor(ParameterDescriptor paramDescriptor, IDescriptorProvider descrPrvdr) {
            var resultDescriptor = paramDescriptor;
            var expressionDescriptor = paramDescriptor.ExpressionDescriptor;
            if (expressionDescriptor != null) {
                var toolParamName = new ToolParameterName(_toolParameterName.DeviceName, expressionDescriptor.ParameterName);
                var resultParamDescriptor = descrPrvdr.ParameterDescriptor(toolParamName);
                if (resultParamDescriptor != null) {
                    resultDescriptor = resultParamDescriptor;
                }
            }
            return LocalizedEnumeration.Get(_enumeration, resultDescriptor);
        }

        /// <summary>
        /// If the parameter is no longer in the specification, the descriptor keeps its current
        /// settings.
        /// </summary>
        public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, ISynchronizeInvoke synchronizingObject) {
            ParameterDescriptor paramDescriptor = deviceApplications.ParameterDescriptor(_toolParameterName);
            if (paramDescriptor != null) {
                SetParameterDescriptor(paramDescriptor, deviceApplications);
            }
        }

        #endregion

        #region ISearchable Members

        /// <summary>
        /// Adds one result for each of the identifier and units text that matches. An invalid
        /// pattern makes Regex.IsMatch throw ArgumentException.
        /// </summary>
        public List<SearchResultItem> SearchText(String searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument) {
            List<SearchResultItem> results = new List<SearchResultItem>();
            if (Identifier != null && Regex.IsMatch(Identifier.ToString(), searchExpression, options)) {
                results.Add(new SearchResultItem(false, Identifier.ToString()));
            }
            if (Units != null && Regex.IsMatch(Units.ToString(), searchExpression, options)) {
                results.Add(new SearchResultItem(false, Units.ToString()));
            }
            return results;
        }

        #endregion

        #region ILocalizable Members

        /// <summary>
        /// Collects the identifier and units indices first, then lets the enumeration add its own.
        /// </summary>
        public void AddLocalizationIndicesTo(ICollection<String> indices) {
            indices.Add(Identifier.LocalizationIndex);
            indices.Add(Units.LocalizationIndex);
            _enumeration.AddLocalizationIndicesTo(indices);
        }

        /// <summary>
        /// Goes through the property setters, so edit operations are recorded. The Units setter
        /// accepts the new value even when the units come from the SID, because DefaultText is
        /// unchanged.
        /// </summary>
        public void AssignLocalizationIndices() {
            Identifier = new LocalizedString(Identifier.DefaultText,
                LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Identifier.DefaultText));
            Units = new LocalizedString(Units.DefaultText,
                LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Units.DefaultText));
            _enumeration.AssignLocalizationIndices();
        }

        /// <summary>
        /// Keeps the default texts and drops the indices, again recording edit operations through
        /// the setters.
        /// </summary>
        public void ClearLocalizationIndices() {
            Identifier = new LocalizedString(Identifier.DefaultText);
            Units = new LocalizedString(Units.DefaultText);
            _enumeration.ClearLocalizationIndicies();
        }

        #endregion
        #region IExtenderProvider Members

        /// <summary>
        /// Only rows bound to this descriptor, which are only those created in design mode, get the
        /// Units and Enumeration extender properties.
        /// </summary>
        public Boolean CanExtend(Object extendee) {
            return extendee is TextRow && _bindings.ContainsKey((Control)extendee);
        }

        #endregion
        #region IExtenders for Units and Enumeration Properties

        /// <summary>
        /// Units are set first, which may throw when they come from the SID, and only then is the
        /// control updated. The control must be a TextRow.
        /// </summary>
        public void SetUnits(Control textRow, LocalizedString value) {
            Units = value;
            ((TextRow)textRow).UnitsText = Units;
        }

        [Category("Appearance")]
        [Description("Engineering units for the parameter.")]
        public LocalizedString GetUnits(Control textRow) {
            return Units;
        }

        [Category("Appearance")]
        [Description("Localization indices for the enumeration.")]
        public LocalizedEnumeration GetEnumeration(Control enumerationRow) {
            return _enumeration;
        }

        #endregion
        #region Enumeration Helpers

        /// <summary>
        /// Pushes the current enumeration to every bound row and signals by property name only, so
        /// no edit operation is recorded.
        /// </summary>
        private void EnumerationChanged(LocalizedEnumeration sender) {
            foreach (Control textRow in _bindings.Keys) {
                ((TextRow) textRow).SetEnumeration(_enumeration);
            }
            SignalPropertyChanged("Enumeration");
        }

        /// <summary>
        /// Guards against a null enumeration; the same check is used when unsubscribing.
        /// </summary>
        private void SubscribeEnumerationChanged() {
            if (_enumeration != null) {
                _enumeration.Changed += EnumerationChanged;
            }
        }

        private void UnsubscribeEnumerationChanged() {
            if (_enumeration != null) {
                _enumeration.Changed -= EnumerationChanged;
            }
        }

        #endregion

        #region Node Members

        /// <summary>
        /// Renders the row's settings through the renderer; the enumeration and the boolean flag
        /// are not passed.
        /// </summary>
        public override void Specify(IGraphRenderer formatter) {
            formatter.RenderTextRow(_toolParameterName, Identifier, NumberFormat, Units, ShowUpDownButtons,
                FastIncrementPercentage, SlowIncrementPercentage, ReadOnly, TabIndex, UpdateContinuously, Location,
                Size, IsShared);
        }

        #endregion
    }
}
