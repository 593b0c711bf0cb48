/*
 * Describes one enumeration parameter row of a tool layout: it holds the row's identifier, bounds,
 * tool parameter name, units, control type and the localized enumeration, and builds
 * EnumerationRow controls from them. Every public setter records an edit operation before it
 * changes state and then signals the change. In design mode, created controls are bound to these
 * properties, and the descriptor serves as extender provider for their Units and Enumeration.
 * Loading and saving both go through EnumRowDeserializer, and on load the enumeration is only
 * assigned once the whole document has finished deserializing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// ProvideProperty exposes Units and Enumeration as extra designer properties on EnumerationRow
    /// controls; GetUnits/SetUnits and GetEnumeration back them.
    /// </summary>
    [Serializable]
    [ProvideProperty("Units", typeof(EnumerationRow))]
    [ProvideProperty("Enumeration", typeof(EnumerationRow))]
    public class EnumerationRowDescriptor : Node, IControlDescriptor, IExportable, ISpecificationChangeListener, IParameterAssociate, IDeviceAssociate, ISearchable, ILocalizable, IExtenderProvider {
        #region Fields

        private LocalizedString _identifier;
        private Rectangle _bounds = new Rectangle(0, 0, 400, 26);
        /// <summary>
        /// While true, the Units setter rejects any value whose DefaultText differs from the
        /// current units.
        /// </summary>
        private bool _isUnitsSetBySid;
        private ToolParameterName _toolParameterName;
        private LocalizedString _units = new LocalizedString(string.Empty);
        private bool _updateContinuously;
        private EnumerationRow.ControlType _visibleControlType = EnumerationRow.ControlType.ComboBox;
        /// <summary>
        /// Copies made by the copy constructor share this instance and each subscribes to its
        /// Changed event.
        /// </summary>
        private LocalizedEnumeration _enumeration;

        /// <summary>
        /// One entry per control created in design mode; a non-empty dictionary means the
        /// descriptor is registered as an extender provider.
        /// </summary>
        private readonly Dictionary<Control, BindingCollectionSet<EnumerationRowDescriptor, Control, string>.BindingCollection>
            _bindings = new Dictionary<Control, BindingCollectionSet<EnumerationRowDescriptor, Control, string>.BindingCollection>();

        /// <summary>
        /// Set by the deserializing constructor and read again in DeserializationFinished;
        /// GetObjectData replaces it with a fresh instance built from the current fields.
        /// </summary>
        private EnumRowDeserializer _enumRowDeserializer;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Identifier, units and tool parameter name get new instances, while the enumeration is
        /// shared; bindings are not copied, so the copy starts with no bound controls.
        /// </summary>
        private EnumerationRowDescriptor(EnumerationRowDescriptor other) {
            _bounds = other._bounds;
            _identifier = new LocalizedString(other._identifier);
            _toolParameterName = new ToolParameterName(other._toolParameterName);
            _updateContinuously = other._updateContinuously;
            _units = new LocalizedString(other._units);
            _visibleControlType = other._visibleControlType;
            _enumeration = other._enumeration;
            SubscribeEnumerationChanged();
            _isUnitsSetBySid = other._isUnitsSetBySid;
        }

        /// <summary>
        /// _enumeration is still null here, so SetParameterDescriptor takes its enumeration and any
        /// SID units from the descriptor alone.
        /// </summary>
        public EnumerationRowDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor) {
            _toolParameterName = toolParameterName;
            _identifier = ApplicationProperties.Singleton.DefaultParameterIdentifier(_toolParameterName);
            SetParameterDescriptor(parameterDescriptor);
        }

        /// <summary>
        /// Reads every field except the enumeration, which the deserializer can only resolve after
        /// the document is complete; EnumerationChanged is passed so it can subscribe on the row's
        /// behalf.
        /// </summary>
        protected EnumerationRowDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            var serializationContext = context.Context as DocumentSerializationContext;
            _enumRowDeserializer = new EnumRowDeserializer(info, serializationContext, EnumerationChanged);
            _bounds = _enumRowDeserializer.Bounds;
            _toolParameterName = _enumRowDeserializer.ToolParameterName;
            _updateContinuously = _enumRowDeserializer.UpdateContinuously;
            _isUnitsSetBySid = _enumRowDeserializer.IsUnitsSetBySid;
            _identifier = _enumRowDeserializer.Identifier;
            _units = _enumRowDeserializer.Units;
            _visibleControlType = _enumRowDeserializer.VisibleControlType;

            // Without a DocumentSerializationContext no completion handler is registered and
            // _enumeration stays null.
            if (serializationContext != null) {
                serializationContext.DeserializationFinished += DeserializationFinished;
            }
        }

        /// <summary>
        /// Lets the deserializer finish against the complete document, then takes the resolved
        /// enumeration and the final SID units flag from it.
        /// </summary>
        private void DeserializationFinished(DocumentSerializationContext serializationContext) {
            var context = serializationContext;
            _enumRowDeserializer.OnDeserialized(context);
            _isUnitsSetBySid = _enumRowDeserializer.IsUnitsSetBySid;
            _enumeration = _enumRowDeserializer.Enumeration;
            // Only documents up to version 30 are subscribed by the deserializer; this keeps one.
            UnsubscribeEnumerationChanged();
            SubscribeEnumerationChanged();
        }

        #endregion

        #region ISerializable Members

        /// <summary>
        /// Writes the base node data first, then the row fields through a new EnumRowDeserializer.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            _enumRowDeserializer = new EnumRowDeserializer {
                ToolParameterName = _toolParameterName,
                Units = _units,
                IsUnitsSetBySid = _isUnitsSetBySid,
                Identifier = _identifier,
                UpdateContinuously = _updateContinuously,
                Bounds = _bounds,
                Enumeration = _enumeration,
                VisibleControlType = _visibleControlType
            };
            _enumRowDeserializer.Serialize(info);
        }

        #endregion

        /// <summary>
        /// Detaches and disposes each binding, unregisters as extender provider at most once, then
        /// drops the enumeration subscription before the base node is disposed.
        /// </summary>
        public override void Dispose() {
            foreach (KeyValuePair<Control, BindingCollectionSet<EnumerationRowDescriptor, Control, string>.BindingCollection> pair in _bindings) {
                pair.Key.Disposed -= EnumerationRow_Disposed;
                pair.Value.Dispose();
            }
            if (_bindings.Count > 0) {
                ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
            }
            _bindings.Clear();
            UnsubscribeEnumerationChanged();
            base.Dispose();
        }

        #region IControlDescriptor Members

        /// <summary>
        /// A null identifier is rejected before any edit operation is created.
        /// </summary>
        public LocalizedString Identifier {
            get { return _identifier; }
            set {
                if (value == null) {
                    throw new ArgumentNullException();
                }
                var editOperation = new EditOperation<LocalizedString>(this, "Identifier", _identifier, value);
                _identifier = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary>
        /// The edit operation holds the whole old rectangle and a new one that keeps the current
        /// Size; for example, bounds (0,0,400,26) set to Location (10,5) record (10,5,400,26).
        /// </summary>
        public Point Location {
            get { return _bounds.Location; }
            set {
                var editOperation = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public Size Size {
            get { return _bounds.Size; }
            set {
                var editOperation = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(editOperation);
            }
        }

        #endregion

        #region IParameterAssociate & IDeviceAssociate Members

        /// <summary>
        /// Setting an equal name is a no-op. The new name is checked against the DeviceApplications
        /// service for the same device, and an unknown name throws before anything changes.
        /// </summary>
        public ParameterName ParameterName {
            get { return _toolParameterName.ParameterName; }
            set {
                if (_toolParameterName.ParameterName.Equals(value)) {
                    return;
                }
                var toolParameterName = new ToolParameterName(_toolParameterName.DeviceName, value);
                var parameterDescriptor =
                    ((DeviceApplications) GetService(typeof (DeviceApplications))).ParameterDescriptor(toolParameterName);
                if (parameterDescriptor == null) {
                    throw new ArgumentException("Invalid ParameterName");
                }
                // The enumeration and units are updated before the name itself, so a units edit
                // may be signalled ahead of the ParameterName edit.
                SetParameterDescriptor(parameterDescriptor);
                var editOperation = new EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName, value);
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary>
        /// Unlike ParameterName, no descriptor lookup or equality check is done, so an edit is
        /// recorded even for the same device.
        /// </summary>
        public DeviceName DeviceName {
            get { return _toolParameterName.DeviceName; }
            set {
                var editOperation = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(editOperation);
            }
        }

        #endregion

        /// <summary>
        /// The setter is private; values arrive through SetUnits, SetParameterDescriptor and the
        /// localization methods. An equal value is ignored.
        /// </summary>
        public LocalizedString Units {
            get { return _units; }
            private set {
                if (_units.Equals(value)) {
                    return;
                }
                // Under SID units only the localization may change: same DefaultText with a new
                // index passes, while different text throws.
                if (_isUnitsSetBySid) {
                    if (!Equals(value?.DefaultText, _units?.DefaultText)) {
                        throw new ArgumentException(string.Format("The units for {0} are assigned in the SID and cannot be changed.", _toolParameterName.ToString()));
                    }
                }
                var editOperation = new EditOperation<LocalizedString>(this, "Units", _units, value);
                _units = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public bool UpdateContinuously {
            get { return _updateContinuously; }
            set {
                var editOperation = new EditOperation<bool>(this, "UpdateContinuously", _updateContinuously, value);
                _updateContinuously = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public EnumerationRow.ControlType VisibleControlType {
            get { return _visibleControlType; }
            set {
                var editOperation = new EditOperation<EnumerationRow.ControlType>(this, "VisibleControlType", _visibleControlType, value);
                _visibleControlType = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary>
        /// Replaces the enumeration only when LocalizedEnumeration.Get yields a different one,
        /// moving the Changed subscription and pushing the new enumeration to every bound row.
        /// </summary>
        private void SetParameterDescriptor(ParameterDescriptor paramDescr) {
            if (!Equals(LocalizedEnumeration.Get(_enumeration, paramDescr), _enumeration)) {
                UnsubscribeEnumerationChanged();
                _enumeration = LocalizedEnumeration.Get(_enumeration, paramDescr);
                SubscribeEnumerationChanged();
                foreach (Control control in _bindings.Keys) {
                    ((EnumerationRow) control).SetEnumeration(_enumeration);
                }
            }

            bool unitsSetBySid = !string.IsNullOrEmpty(paramDescr.Units);
            // The flag is cleared first so the Units setter accepts the SID text even when units
            // were already locked to different SID text.
            if (unitsSetBySid) {
                _isUnitsSetBySid = false;
                Units = new LocalizedString(paramDescr.Units);
            }

            // When the descriptor has no units the current units stay as they are but are no
            // longer locked.
            _isUnitsSetBySid = unitsSetBySid;
        }

        public IControlDescriptor DeepCopy() {
            return new EnumerationRowDescriptor(this);
        }

        /// <summary>
        /// A bound control is moved from this descriptor to the copy, so later designer edits on it
        /// change the copy; an unbound control leaves both unbound.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control) {
            var copy = new EnumerationRowDescriptor(this);
            if (_bindings.ContainsKey(control)) {
                RemoveBindings(control as EnumerationRow);
                copy.AddBindings(control as EnumerationRow);
            }
            return copy;
        }

        /// <summary>
        /// Tag links the control back to its descriptor. Only design-mode controls enter _bindings,
        /// so only they receive later enumeration updates.
        /// </summary>
        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory) {
            var enumerationRow = new EnumerationRow();
            enumerationRow.Tag = this;
            enumerationRow.Bounds = _bounds;
            enumerationRow.Identifier = _identifier;
            enumerationRow.UpdateContinuously = _updateContinuously;
            enumerationRow.ParameterName = _toolParameterName.ParameterName;
            enumerationRow.DeviceName = _toolParameterName.DeviceName;
            enumerationRow.UnitsText = _units;
            enumerationRow.VisibleControlType = _visibleControlType;
            enumerationRow.SetEnumeration(_enumeration);

            if (isInDesignMode) {
                AddBindings(enumerationRow);
            }

            return enumerationRow;
        }

        /// <summary>
        /// The stored parameter value is turned into its enumeration display text before it is
        /// rendered with the identifier and units.
        /// </summary>
        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, System.Globalization.CultureInfo cultureInfo) {
            var parameter = paramDoc.Parameter(_toolParameterName.ParameterName);
            // Parameters missing from the document or read-restricted are left out of the export.
            // Note that AddSubordinate changes the hierarchical name the caller passed in.
            if (parameter != null && !parameter.IsReadRestricted) {
                hierarchicalName.AddSubordinate((Identifier).ToString());
                var value = _enumeration.GetDisplayValue(parameter.ValueAsString(null, cultureInfo));
                formatter.RenderBasicParameter(hierarchicalName, value.ToString(), (Units).ToString());
            }
        }

        /// <summary>
        /// Ties the listed property names between descriptor and control; Units is not listed
        /// because SetUnits pushes it directly. Adding an already bound control throws from
        /// Dictionary.Add.
        /// </summary>
        private void AddBindings(EnumerationRow enumerationRow) {
            enumerationRow.Disposed += EnumerationRow_Disposed;
            ExtenderProviderService.Singleton.AddExtenderProvider(this);
            _bindings.Add(enumerationRow,
                                 new BindingCollectionSet<EnumerationRowDescriptor, Control, string>.BindingCollection(this, enumerationRow,
                                                                                                  new[] { "Identifier", "Location",
                                                                                                          "Size", "ParameterName",
                                                                                                          "DeviceName",
                                                                                                          "UpdateContinuously",
                                                                                                          "VisibleControlType" }));
        }

        /// <summary>
        /// The control must be bound, since the indexer throws for an unknown key; the extender
        /// provider is removed with the last binding.
        /// </summary>
        private void RemoveBindings(EnumerationRow enumerationRow) {
            enumerationRow.Disposed -= EnumerationRow_Disposed;
            _bindings[enumerationRow].Dispose();
            _bindings.Remove(enumerationRow);
            if (_bindings.Count == 0) {
                ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
            }
        }

        /// <summary>
        /// A bound control that is disposed unbinds itself, so _bindings holds no disposed
        /// controls.
        /// </summary>
        private void EnumerationRow_Disposed(object sender, EventArgs e) {
            RemoveBindings(sender as EnumerationRow);
        }

        #region ISpecificationChangeListener Members

        /// <summary>
        /// When the changed specification no longer describes this parameter, the current
        /// enumeration and units are kept.
        /// </summary>
        public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, ISynchronizeInvoke synchronizingObject) {
            var parameterDescriptor = deviceApplications.ParameterDescriptor(_toolParameterName);
            if (parameterDescriptor != null) {
                SetParameterDescriptor(parameterDescriptor);
            }
        }

        #endregion

        #region ISearchable Members

        /// <summary>
        /// Collects matches from the identifier text, the units text, and the document's display
        /// values for this parameter, in that order.
        /// </summary>
        public List<SearchResultItem> SearchText(string searchExpression, System.Text.RegularExpressions.RegexOptions options, ISearchableParameterDocument parameterDocument) {
            var matches = new List<SearchResultItem>();
            if (Identifier != null && System.Text.RegularExpressions.Regex.IsMatch(Identifier.ToString(), searchExpression, options)) {
                matches.Add(new SearchResultItem(false, Identifier.ToString()));
            }

            if (Units != null && System.Text.RegularExpressions.Regex.IsMatch(Units.ToString(), searchExpression, options)) {
                matches.Add(new SearchResultItem(false, Units.ToString()));
            }

            foreach (string displayValueMatch in parameterDocument.SearchValue(searchExpression, options, _toolParameterName.ParameterName)) {
                matches.Add(new SearchResultItem(false, displayValueMatch));
            }

            return matches;
        }

        #endregion

        #region IExtenderProvider Members

        /// <summary>
        /// Only rows currently bound to this descriptor get the Units and Enumeration extender
        /// properties.
        /// </summary>
        public bool CanExtend(object extendee) {
            return extendee is EnumerationRow && _bindings.ContainsKey((Control) extendee);
        }

        #endregion

        /// <summary>
        /// The Units setter runs first, so a blocked SID change throws before the control is
        /// touched.
        /// </summary>
        public void SetUnits(Control enumerationRow, LocalizedString value) {
            Units = value;
            ((EnumerationRow) enumerationRow).UnitsText = _units;
        }

        /// <summary>
        /// The control argument is ignored; every bound row shows the descriptor's single units
        /// value.
        /// </summary>
        [Category("Appearance")]
        [Description("Engineering units for the parameter.")]
        public LocalizedString GetUnits(Control enumerationRow) {
            return _units;
        }

        /// <summary>
        /// The control argument is ignored; all rows share the descriptor's enumeration.
        /// </summary>
        [Category("Appearance")]
        [Description("Localization indices for the enumeration.")]
        public LocalizedEnumeration GetEnumeration(Control enumerationRow) {
            return _enumeration;
        }

        /// <summary>
        /// The sender is ignored and the current _enumeration is pushed to each bound row before
        /// the change is signalled.
        /// </summary>
        private void EnumerationChanged(LocalizedEnumeration sender) {
            foreach (Control control in _bindings.Keys) {
                ((EnumerationRow) control).SetEnumeration(_enumeration);
            }
            SignalPropertyChanged("Enumeration");
        }

        /// <summary>
        /// A null enumeration, as after loading without a document context, is skipped.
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

        #region ILocalizable Members

        /// <summary>
        /// Relies on _enumeration being set, which is not the case after loading without a document
        /// context.
        /// </summary>
        public void AddLocalizationIndicesTo(ICollection<string> indices) {
            indices.Add(Identifier.LocalizationIndex);
            indices.Add(Units.LocalizationIndex);
            _enumeration.AddLocalizationIndicesTo(indices);
        }

        /// <summary>
        /// Indices come from the parameter name path and each default text; going through the
        /// setters records undoable edits, and SID units still pass because their DefaultText is
        /// unchanged.
        /// </summary>
        public void AssignLocalizationIndices() {
            Identifier = new LocalizedString(Identifier.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Identifier.DefaultText));
            Units = new LocalizedString(Units.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Units.DefaultText));
            _enumeration.AssignLocalizationIndices();
        }

        /// <summary>
        /// Rebuilding the strings from DefaultText alone drops their indices through the same
        /// undoable setters.
        /// </summary>
        public void ClearLocalizationIndices() {
            Identifier = new LocalizedString(Identifier.DefaultText);
            Units = new LocalizedString(Units.DefaultText);
            _enumeration.ClearLocalizationIndicies();
        }

        #endregion

        /// <summary>
        /// Hands the row's fields and the node's shared flag to the graph renderer; the enumeration
        /// itself is not passed.
        /// </summary>
        public override void Specify(IGraphRenderer formatter) {
            formatter.RenderEnumerationRow(_toolParameterName,
                                        Identifier,
                                        Units,
                                        VisibleControlType,
                                        UpdateContinuously,
                                        Location,
                                        Size,
                                        IsShared);
        }
    }
}
