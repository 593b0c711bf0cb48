/*
 * Describes one logic manager control on a tool page. It keeps the control's bounds, its labels,
 * the parameter it shows and three localized input enumerations, and it builds LogicManager
 * controls from that state. Most property setters record an edit operation and then signal the
 * change. Changing the parameter descriptor resets the delay labels and the enumerations from the
 * descriptor. Controls created in design mode are bound to this object, and it then acts as their
 * extender provider, exposing the delay labels and enumerations as extra designer properties.
 * Enumeration changes are pushed to every bound control, and serialization reads older layouts by
 * document version.
 */
namespace Obtanix.ToolKit.Tool.LogicManager
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Runtime.Serialization;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using DataAccess;
    using DataAccess.Serialization;
    using Localize;
    using Search;
    using Sid;
    using Sid.Descriptors;
    using UndoRedo;
    using Obtanix.Utility;

    /// <summary>
    /// Each name has a matching GetX method below, and the delay labels also have a SetX. The input
    /// enumerations have only a getter, so the designer gets no setter for them.
    /// </summary>
    [ProvideProperty("DelayOffText", typeof(LogicManager))]
    [ProvideProperty("DelayOnText", typeof(LogicManager))]
    [ProvideProperty("DelayOffUnits", typeof(LogicManager))]
    [ProvideProperty("DelayOnUnits", typeof(LogicManager))]
    [ProvideProperty("Input1Enumeration", typeof(LogicManager))]
    [ProvideProperty("Input2Enumeration", typeof(LogicManager))]
    [ProvideProperty("Input3Enumeration", typeof(LogicManager))]
    [Serializable]
    public class LogicManagerControlDescriptor : ToolGraph.Node, IControlDescriptor, ISearchable, ILocalizable, ICompatibleTypesFilterProvider, IExtenderProvider
    {
        /// <summary>
        /// Location and size are kept in one rectangle. The Location and Size setters each replace
        /// one half of it.
        /// </summary>
        private Rectangle _bounds;
        /// <summary>
        /// Filled from the parameter descriptor in SetParameterDescriptor. The extender setters
        /// below accept only values with the descriptor's default text.
        /// </summary>
        private LocalizedString _delayOffText;
        private LocalizedString _delayOnText;
        private LocalizedString _title;
        private bool _showRightSeparator;
        /// <summary>
        /// Holds the device name and the parameter name. The ParameterName and DeviceName setters
        /// change this instance in place instead of replacing it.
        /// </summary>
        private ToolParameterName _toolParameterName;
        /// <summary>
        /// Stays null for documents read from a version below 31, because the descriptor is not
        /// read there. The extender setters skip their checks when it is null.
        /// </summary>
        private LogicManagerDescriptor _parameterDescriptor;
        private bool _updateContinuously;
        /// <summary>
        /// Starts empty because SetParameterDescriptor assigns the units only when the descriptor's
        /// units are non-empty. Otherwise the previous value is kept.
        /// </summary>
        private LocalizedString _delayOffUnits = new LocalizedString(string.Empty);
        private LocalizedString _delayOnUnits = new LocalizedString(string.Empty);
        /// <summary>
        /// Holds three entries: indexes 0, 1 and 2 serve inputs 1, 2 and 3. This same array
        /// instance is handed to bound controls, so changing entries in place reaches them.
        /// </summary>
        private LocalizedEnumeration[] _inputEnumerations;
        /// <summary>
        /// Holds one binding collection per control created in design mode. The descriptor stays
        /// registered as an extender provider only while this holds at least one entry.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        /// <summary>
        /// Copy constructor used by DeepCopy. The labels and the parameter name are copied into new
        /// objects so edits to the copy do not reach the source. The parameter descriptor is shared
        /// with the source, and the copy gets its own enumeration array holding the same
        /// enumeration instances, to which it also subscribes. Bindings are not copied, and the copy starts with no bound
        /// controls.
        /// </summary>
        private LogicManagerControlDescriptor(LogicManagerControlDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            _title = new LocalizedString(descriptor._title);
            _toolParameterName = new ToolParameterName(descriptor._toolParameterName);
            _parameterDescriptor = descriptor._parameterDescriptor;
            _updateContinuously = descriptor._updateContinuously;
            _showRightSeparator = descriptor._showRightSeparator;
            _delayOffText = new LocalizedString(descriptor._delayOffText);
            _delayOnText = new LocalizedString(descriptor._delayOnText);
            _delayOffUnits = new LocalizedString(descriptor._delayOffUnits);
            _delayOnUnits = new LocalizedString(descriptor._delayOnUnits);
            // Clone copies only the array, so both descriptors point at the same enumeration
            // objects. A null array stays null, and the input getters then return null.
            _inputEnumerations = descriptor._inputEnumerations == null
                                     ? null
                                     : (LocalizedEnumeration[])descriptor._inputEnumerations.Clone();

            SubscribeEnumerationsChanged();
        }

        /// <summary>
        /// The title starts as the application's default identifier for the name.
        /// SetParameterDescriptor reads parameterDescriptor at once, so passing null throws.
        /// </summary>
        public LogicManagerControlDescriptor(ToolParameterName toolParameterName, LogicManagerDescriptor parameterDescriptor)
        {
            _toolParameterName = toolParameterName;
            _title = ApplicationProperties.Singleton.DefaultParameterIdentifier(_toolParameterName);
            SetParameterDescriptor(parameterDescriptor);
        }

        protected LogicManagerControlDescriptor(SerializationInfo info, StreamingContext context) :
          base(info, context)
        {
            // A context of any other type gives null here, which passes both version checks below
            // and is read as the newest layout.
            DocumentSerializationContext serializationContext = context.Context as DocumentSerializationContext;

            // Older streams store a bare ParameterName under this key. That name is wrapped with a
            // null device name.
            if (info.CanGetValue("_paramName", typeof(ToolParameterName)))
            {
                _toolParameterName = info.Get<ToolParameterName>("_paramName");
            }
            else
            {
                _toolParameterName = new ToolParameterName(null, info.Get<ParameterName>("_paramName"));
            }

            _updateContinuously = info.GetBoolean("_updateContinuously");
            _bounds = info.Get<Rectangle>("Bounds");

            // From version 31 the labels are LocalizedString values stored under field names.
            // Before that they were plain text under control-member keys and no descriptor was
            // stored. For example, version 30 takes the else branch and leaves
            // _parameterDescriptor null.
            if (serializationContext == null || serializationContext.Version >= 31)
            {
                _title = info.Get<LocalizedString>("_title");
                _delayOffText = info.Get<LocalizedString>("_delayOffText");
                _delayOnText = info.Get<LocalizedString>("_delayOnText");
                _delayOffUnits = info.Get<LocalizedString>("_delayOffUnits");
                _delayOnUnits = info.Get<LocalizedString>("_delayOnUnits");
                _parameterDescriptor = info.Get<LogicManagerDescriptor>("_parameterDescriptor");
            }
            else
            {
                _title = new LocalizedString(info.GetString("_topSeparator.Text"));
                _delayOffText = new LocalizedString(info.GetString("_delayOffLabel.Text"));
                _delayOnText = new LocalizedString(info.GetString("_delayOnLabel.Text"));
                _delayOffUnits = new LocalizedString(info.GetString("_delayOffUnitsLabel.Text"));
                _delayOnUnits = new LocalizedString(info.GetString("_delayOnUnitsLabel.Text"));
            }

            // This key keeps its control-style name in every version, and GetObjectData writes it
            // under the same key.
            _showRightSeparator = info.GetBoolean("_rightSeparator.Visible");

            // Streams before version 32 have no enumerations. The array stays null here, and
            // Deserialized may then build it from the descriptor.
            if (serializationContext == null || serializationContext.Version >= 32)
            {
                _inputEnumerations = info.Get<LocalizedEnumeration[]>("_inputEnumerations");
            }
        }

        /// <summary>
        /// Runs after the whole object graph is restored, so the descriptor and enumerations read
        /// above are usable here. A restored array only needs its Changed handlers reattached,
        /// because event subscriptions are not serialized. If both the array and the descriptor are
        /// null, the array stays null: the input getters return null and CreateControl passes a
        /// null array.
        /// </summary>
        [OnDeserialized]
        private void Deserialized(StreamingContext context)
        {
            if (_inputEnumerations == null)
            {
                if (_parameterDescriptor != null)
                {
                    // Builds a new three-entry array from the descriptor and subscribes to each
                    // entry.
                    SetInputEnumerations(_parameterDescriptor.InputEnumerations);
                }
            }
            else
            {
                SubscribeEnumerationsChanged();
            }
        }

        /// <summary>
        /// Always writes the newest layout: LocalizedString labels, a ToolParameterName and the
        /// enumeration array. The serialization constructor reads all three through its
        /// version-31-and-later branches.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_delayOffText", _delayOffText);
            info.AddValue("_delayOnText", _delayOnText);
            info.AddValue("_delayOffUnits", _delayOffUnits);
            info.AddValue("_delayOnUnits", _delayOnUnits);
            info.AddValue("_title", _title);
            info.AddValue("_rightSeparator.Visible", _showRightSeparator);
            info.AddValue("_paramName", _toolParameterName);
            info.AddValue("_parameterDescriptor", _parameterDescriptor);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_inputEnumerations", _inputEnumerations);
        }

        public override void Dispose()
        {
            // The Disposed handler is removed first. Without this, a control disposed after Clear
            // would call RemoveBindings, and the dictionary indexer would throw because the entry
            // is gone.
            foreach (KeyValuePair<Control, BindingCollection> keyValuePair in _bindings)
            {
                keyValuePair.Key.Disposed -= LogicManager_Disposed;
                keyValuePair.Value.Dispose();
            }
            // AddBindings registers the provider and RemoveBindings unregisters it when the count
            // reaches zero, so there is only something to unregister while bindings remain.
            if (_bindings.Count > 0)
            {
                ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
            }
            _bindings.Clear();
            // The array stays null for an old document without a parameter descriptor.
            UnsubscribeEnumerationsChanged();
            base.Dispose();
        }

        public Point Location
        {
            get
            {
                return _bounds.Location;
            }
            set
            {
                // Rectangle is a struct, so the old bounds are captured by value before being
                // changed on the next line. The new rectangle keeps the current Size.
                var editOperation = new EditBoundsOperation(this, "Location", _bounds,
                                         new Rectangle(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public Size Size
        {
            get
            {
                return _bounds.Size;
            }
            set
            {
                // The new rectangle keeps the current Location, so only the size part of the edit
                // differs.
                var editOperation = new EditBoundsOperation(this, "Size", _bounds,
                                        new Rectangle(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            // Setting the same name returns early and records no edit. An unknown name throws
            // before any state changes.
            set
            {
                if (_toolParameterName.ParameterName.Equals(value))
                {
                    return;
                }

                // The current device name is kept, so the descriptor is looked up for the new
                // parameter on the same device.
                var paramName = new ToolParameterName(_toolParameterName.DeviceName, value);
                var descriptor =
                    ((DeviceApplications)GetService(typeof(DeviceApplications))).LogicManagerDescriptor(paramName);
                if (descriptor == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }

                // This runs before the name changes. It replaces the delay labels, units and
                // enumerations with the new parameter's values.
                SetParameterDescriptor(descriptor);

                var editOperation = new EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName,
                                                    value);
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            // There is no equality check and no descriptor lookup here, so every set records an
            // edit, even one that keeps the same device.
            set
            {
                var editOperation = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName,
                                                    value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            // The edit is built from the old value before the field changes, so undo can restore
            // it.
            set
            {
                var editOperation = new EditOperation<bool>(this, "UpdateContinuously", _updateContinuously,
                                                            value);
                _updateContinuously = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public bool ShowRightSeparator
        {
            get { return _showRightSeparator; }
            set
            {
                var editOperation = new EditOperation<bool>(this, "ShowRightSeparator", _showRightSeparator, value);
                _showRightSeparator = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public LocalizedString Title
        {
            get { return _title; }
            // AssignLocalizationIndices and ClearLocalizationIndices go through this setter, so
            // their title changes are recorded as edits. The other labels are assigned straight to
            // their fields.
            set
            {
                var editOperation = new EditOperation<LocalizedString>(this, "Title", _title, value);
                _title = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            // Only descriptors of the LogicManagerDescriptor data type are offered as compatible.
            get { return CompatibleParameterDescriptorsProvider.FilterOnDataType(typeof(LogicManagerDescriptor)); }
        }

        public IControlDescriptor DeepCopy()
        {
            return new LogicManagerControlDescriptor(this);
        }

        /// <summary>
        /// When the control is bound to this descriptor, its bindings move to the copy. They are
        /// removed here first, which may unregister this provider, and then added on the copy. The
        /// control's Disposed handler then points only at the copy.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            LogicManagerControlDescriptor logicManagerControlDescriptor = new LogicManagerControlDescriptor(this);
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as LogicManager);
                logicManagerControlDescriptor.AddBindings(control as LogicManager);
            }
            return logicManagerControlDescriptor;
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider,
                                     PresentationFactory presentationFactory)
        {
            // Tag links the control back to this descriptor. The labels are passed as their
            // current display text.
            LogicManager logicManager = new LogicManager();
            logicManager.Tag = this;
            logicManager.Bounds = _bounds;
            logicManager.UpdateContinuously = _updateContinuously;
            logicManager.ParameterName = _toolParameterName.ParameterName;
            logicManager.DeviceName = _toolParameterName.DeviceName;
            logicManager.ShowRightSeparator = _showRightSeparator;
            logicManager.Title = _title;
            logicManager.DelayOffDisplayText = _delayOffText.ToString();
            logicManager.DelayOnDisplayText = _delayOnText.ToString();
            logicManager.DelayOffDisplayUnits = _delayOffUnits.ToString();
            logicManager.DelayOnDisplayUnits = _delayOnUnits.ToString();
            // Passes the array itself, not a copy. Later in-place changes from
            // SetInputEnumerations therefore reach the control.
            logicManager.SetInputEnumerations(_inputEnumerations);

            // Only design-mode controls enter _bindings. Controls created at run time do not
            // receive later enumeration pushes from this descriptor.
            if (isInDesignMode)
            {
                AddBindings(logicManager);
            }
            return logicManager;
        }

        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter,
                           CultureInfo cultureInfo)
        {
            // Nothing is rendered when the document has no such parameter or when it is
            // read-restricted.
            ILogicManagerParameter logicManager = paramDoc.GetLogicManagerParameter(_toolParameterName.ParameterName);

            if (logicManager != null && !logicManager.IsReadRestricted)
            {
                LogicManagerValue logicManagerValue = logicManager.Value;

                // The title is added as the next level of the hierarchical name. Input values are
                // rendered through the input enumerations. The delays are formatted with the
                // application's decimal precision, passed as a string, and the given culture. Only
                // the on-delay units are passed to the formatter.
                hierarchicalName.AddSubordinate(Title.ToString());
                formatter.RenderLogicManagerParameter(hierarchicalName, logicManagerValue.ToString(_inputEnumerations),
                    _delayOnText.ToString(), logicManagerValue.DelayOnAsString(ApplicationProperties.Singleton.DecimalPrecision.ToString(), cultureInfo),
                    _delayOffText.ToString(), logicManagerValue.DelayOffAsString(ApplicationProperties.Singleton.DecimalPrecision.ToString(), cultureInfo),
                    _delayOnUnits.ToString());
            }
        }

        /// <summary>
        /// Dictionary.Add throws if the control is already bound. The listed names do not include
        /// the delay labels or enumerations, which reach the control through the extender setters
        /// and SetInputEnumerations.
        /// </summary>
        private void AddBindings(LogicManager logicManager)
        {
            logicManager.Disposed += LogicManager_Disposed;
            ExtenderProviderService.Singleton.AddExtenderProvider(this);
            _bindings.Add(logicManager, new BindingCollection(this, logicManager,
                                                new[]
                                                {
                                                    "Location",
                                                    "Size",
                                                    "ParameterName",
                                                    "DeviceName",
                                                    "ShowRightSeparator",
                                                    "Title",
                                                    "UpdateContinuously",
                                                }));
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for a control that is not bound. When the last
        /// binding is removed, the provider is unregistered.
        /// </summary>
        private void RemoveBindings(LogicManager logicManager)
        {
            logicManager.Disposed -= LogicManager_Disposed;
            BindingCollection bindingCollection = _bindings[logicManager];
            bindingCollection.Dispose();

            _bindings.Remove(logicManager);

            if (_bindings.Count == 0)
            {
                ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
            }
        }
    
        private void LogicManager_Disposed(object sender, EventArgs e)
        {
            // A bound control that is disposed drops its own bindings, so _bindings never holds a
            // disposed control for long.
            RemoveBindings(sender as LogicManager);
        }

        public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, ISynchronizeInvoke synchronizingObject)
        {
            // Uses both the device and the parameter name. When the new specification has no such
            // descriptor, the current state is left unchanged.
            LogicManagerDescriptor paramDescriptor = deviceApplications.LogicManagerDescriptor(_toolParameterName);

            if (paramDescriptor != null)
            {
                // An equal descriptor is skipped, so labels and enumerations are not reset when
                // nothing relevant changed.
                if (!paramDescriptor.Equals(_parameterDescriptor))
                {
                    SetParameterDescriptor(paramDescriptor);
                }
            }
        }

        /// <summary>
        /// Each non-null label is tested on its own, so equal texts give duplicates. For example,
        /// on and off units both "ms" add two items. Values the document finds for this parameter
        /// are appended at the end. Regex.IsMatch throws ArgumentException for an invalid pattern.
        /// </summary>
        public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            List<SearchResultItem> list = new List<SearchResultItem>();

            if (_title != null && Regex.IsMatch(_title.ToString(), searchExpression, options))
            {
                list.Add(new SearchResultItem(false, _title.ToString()));
            }

            if (_delayOnText != null && Regex.IsMatch(_delayOnText.ToString(), searchExpression, options))
            {
                list.Add(new SearchResultItem(false, _delayOnText.ToString()));
            }

            if (_delayOffText != null && Regex.IsMatch(_delayOffText.ToString(), searchExpression, options))
            {
                list.Add(new SearchResultItem(false, _delayOffText.ToString()));
            }

            if (_delayOnUnits != null && Regex.IsMatch(_delayOnUnits.ToString(), searchExpression, options))
            {
                list.Add(new SearchResultItem(false, _delayOnUnits.ToString()));
            }

            if (_delayOffUnits != null && Regex.IsMatch(_delayOffUnits.ToString(), searchExpression, options))
            {
                list.Add(new SearchResultItem(false, _delayOffUnits.ToString()));
            }

            IEnumerable<string> values = parameterDocument.SearchValue(searchExpression, options, _toolParameterName.ParameterName);
            foreach (string value in values)
            {
                list.Add(new SearchResultItem(false, value));
            }

            return list;
        }

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Adds the indexes of all five labels and then those of each of the three
            // enumerations. The enumeration calls assume the array has three entries whenever it
            // is non-null.
            indices.Add(Title.LocalizationIndex);
            indices.Add(_delayOffText.LocalizationIndex);
            indices.Add(_delayOnText.LocalizationIndex);
            indices.Add(_delayOffUnits.LocalizationIndex);
            indices.Add(_delayOnUnits.LocalizationIndex);

            if (_inputEnumerations != null)
            {
                _inputEnumerations[0].AddLocalizationIndicesTo(indices);
                _inputEnumerations[1].AddLocalizationIndicesTo(indices);
                _inputEnumerations[2].AddLocalizationIndicesTo(indices);
            }
        }

        public void AssignLocalizationIndices()
        {
            // Each index is derived from the parameter name path and the label's default text, so
            // equal texts under one parameter get the same index.
            Title = new LocalizedString(Title.DefaultText,
                                        LocalizationProvider.GetLocalizationIndex(
                                          _toolParameterName.ParameterName.AsArray, Title.DefaultText));
            _delayOffText = new LocalizedString(_delayOffText.DefaultText,
                                        LocalizationProvider.GetLocalizationIndex(
                                          _toolParameterName.ParameterName.AsArray, _delayOffText.DefaultText));
            _delayOnText = new LocalizedString(_delayOnText.DefaultText,
                                        LocalizationProvider.GetLocalizationIndex(
                                          _toolParameterName.ParameterName.AsArray, _delayOnText.DefaultText));
            _delayOffUnits = new LocalizedString(_delayOffUnits.DefaultText,
                                        LocalizationProvider.GetLocalizationIndex(
                                          _toolParameterName.ParameterName.AsArray, _delayOffUnits.DefaultText));
            _delayOnUnits = new LocalizedString(_delayOnUnits.DefaultText,
                                        LocalizationProvider.GetLocalizationIndex(
                                          _toolParameterName.ParameterName.AsArray, _delayOnUnits.DefaultText));
            if (_inputEnumerations != null)
            {
                _inputEnumerations[0].AssignLocalizationIndices();
                _inputEnumerations[1].AssignLocalizationIndices();
                _inputEnumerations[2].AssignLocalizationIndices();
            }
        }

        public void ClearLocalizationIndices()
        {
            // Rebuilds each label from its default text alone, which drops its localization index.
            Title = new LocalizedString(Title.DefaultText);
            _delayOffText = new LocalizedString(_delayOffText.DefaultText);
            _delayOnText = new LocalizedString(_delayOnText.DefaultText);
            _delayOffUnits = new LocalizedString(_delayOffUnits.DefaultText);
            _delayOnUnits = new LocalizedString(_delayOnUnits.DefaultText);

            if (_inputEnumerations != null)
            {
                _inputEnumerations[0].ClearLocalizationIndicies();
                _inputEnumerations[1].ClearLocalizationIndicies();
                _inputEnumerations[2].ClearLocalizationIndicies();
            }
        }

        public bool CanExtend(object extendee)
        {
            // Only controls bound by this descriptor are extended. Other LogicManager controls are
            // served by their own descriptors.
            return ((extendee is LogicManager) && (_bindings.ContainsKey(extendee as Control)));
        }

        public void SetDelayOffText(Control control, LocalizedString value)
        {
            // With a descriptor, only a value with the descriptor's default text is accepted, so
            // in practice just the localization index can change. Without a descriptor any value
            // is accepted. The control's text is updated directly.
            if (_parameterDescriptor != null &&
                !string.Equals(value.DefaultText, _parameterDescriptor.DelayOffText))
            {
                throw new ArgumentException(
                    "The DelayOffText for this parameter are assigned in the SID and cannot be changed.");
            }

            _delayOffText = value;
            ((LogicManager)control).DelayOffDisplayText = _delayOffText.ToString();
        }

        [Category("Appearance")]
        [Description("DelayOffText for the parameter.")]
        public LocalizedString GetDelayOffText(Control control)
        {
            return _delayOffText;
        }

        public void SetDelayOnText(Control control, LocalizedString value)
        {
            // Works the same way as SetDelayOffText, but checks against the descriptor's on-delay
            // text.
            if (_parameterDescriptor != null &&
                !string.Equals(value.DefaultText, _parameterDescriptor.DelayOnText))
            {
                throw new ArgumentException(
                    "The DelayOnText for this parameter are assigned in the SID and cannot be changed.");
            }

            _delayOnText = value;
            ((LogicManager)control).DelayOnDisplayText = _delayOnText.ToString();
        }

        [Category("Appearance")]
        [Description("DelayOnText for the parameter.")]
        public LocalizedString GetDelayOnText(Control control)
        {
            return _delayOnText;
        }

        public void SetDelayOnUnits(Control control, LocalizedString value)
        {
            // Both units setters check against the descriptor's single DelayUnits value, which
            // SetParameterDescriptor also uses for both units.
            if (_parameterDescriptor != null &&
                !string.Equals(value.DefaultText, _parameterDescriptor.DelayUnits))
            {
                throw new ArgumentException(
                    "The DelayOnUnits for this parameter are assigned in the SID and cannot be changed.");
            }

            _delayOnUnits = value;
            ((LogicManager)control).DelayOnDisplayUnits = _delayOnUnits.ToString();
        }

        [Category("Appearance")]
        [Description("DelayOnUnits for the parameter.")]
        public LocalizedString GetDelayOnUnits(Control control)
        {
            return _delayOnUnits;
        }

        public void SetDelayOffUnits(Control control, LocalizedString value)
        {
            if (_parameterDescriptor != null &&
                !string.Equals(value.DefaultText, _parameterDescriptor.DelayUnits))
            {
                throw new ArgumentException(
                    "The DelayOffUnits for this parameter are assigned in the SID and cannot be changed.");
            }

            _delayOffUnits = value;
            LogicManager logicManager = (LogicManager)control;
            logicManager.DelayOffDisplayUnits = _delayOffUnits.ToString();
        }

        [Category("Appearance")]
        [Description("DelayOffUnits for the parameter.")]
        public LocalizedString GetDelayOffUnits(Control control)
        {
            return _delayOffUnits;
        }

        [Category("Appearance")]
        [DisplayName("Input1 Enumeration")]
        [Description("Localization for the input 1 enumeration.")]
        public LocalizedEnumeration GetInput1Enumeration(Control control)
        {
            return _inputEnumerations != null ? _inputEnumerations[0] : null;
        }

        [Category("Appearance")]
        [DisplayName("Input2 Enumeration")]
        [Description("Localization for the input 2 enumeration.")]
        public LocalizedEnumeration GetInput2Enumeration(Control control)
        {
            return _inputEnumerations != null ? _inputEnumerations[1] : null;
        }

        [Category("Appearance")]
        [DisplayName("Input3 Enumeration")]
        [Description("Localization for the input 3 enumeration.")]
        public LocalizedEnumeration GetInput3Enumeration(Control control)
        {
            return _inputEnumerations != null ? _inputEnumerations[2] : null;
        }

        public override void Specify(ToolGraph.IGraphRenderer formatter)
        {
            // Calls the label getters with a null control, which they ignore, so the renderer gets
            // the stored labels.
            formatter.RenderLogicManager(_toolParameterName, Title, GetDelayOffText(null), GetDelayOnText(null),
                                         GetDelayOffUnits(null), GetDelayOnUnits(null), ShowRightSeparator,
                                         UpdateContinuously, Location, Size, IsShared);
        }

        /// <summary>
        /// The descriptor must not be null, because it is read at once. The labels are replaced
        /// with new strings that have no localization index. The units change only when the
        /// descriptor has non-empty units.
        /// </summary>
        private void SetParameterDescriptor(LogicManagerDescriptor paramDescriptor)
        {
            _parameterDescriptor = paramDescriptor;

            _delayOffText = new LocalizedString(_parameterDescriptor.DelayOffText);
            _delayOnText = new LocalizedString(_parameterDescriptor.DelayOnText);
            if (!string.IsNullOrEmpty(_parameterDescriptor.DelayUnits))
            {
                _delayOffUnits = new LocalizedString(_parameterDescriptor.DelayUnits);
                _delayOnUnits = new LocalizedString(_parameterDescriptor.DelayUnits);
            }
            
            SetInputEnumerations(_parameterDescriptor.InputEnumerations);
            // This is needed when the array was null before and SetInputEnumerations created a new
            // one. Controls bound earlier still hold the old null reference and must get the new
            // array.
            foreach (Control logicManager in _bindings.Keys)
            {
                ((LogicManager)logicManager).SetInputEnumerations(_inputEnumerations);
            }
        }

        private void SetInputEnumerations(EnumerationDescriptor[] enumerationDescriptors)
        {
            if (_inputEnumerations == null)
            {
                // Created only when missing. After that, the same instance is reused so bound
                // controls keep seeing it.
                _inputEnumerations = new LocalizedEnumeration[3];
            }

            // Reads entries 0 to 2 of enumerationDescriptors, so it needs at least three. Each old
            // entry is unsubscribed before being replaced so it no longer calls back into this
            // descriptor.
            for (int i = 0; i < 3; i++)
            {
                if (_inputEnumerations[i] != null)
                {
                    UnsubscribeEnumerationChanged(_inputEnumerations[i]);
                }

                // The array is changed in place and is the same instance held by bound
                // controls, so they see the new entries too.
                _inputEnumerations[i] = LocalizedEnumeration.Get(enumerationDescriptors[i]);
                SubscribeEnumerationChanged(_inputEnumerations[i]);
            }
        }

        /// <summary>
        /// A null array means no enumerations exist, so there is nothing to subscribe to. The same
        /// holds for unsubscribing below.
        /// </summary>
        private void SubscribeEnumerationsChanged()
        {
            if (_inputEnumerations == null)
            {
                return;
            }
            foreach (LocalizedEnumeration enumeration in _inputEnumerations)
            {
                SubscribeEnumerationChanged(enumeration);
            }
        }

        private void UnsubscribeEnumerationsChanged()
        {
            if (_inputEnumerations == null)
            {
                return;
            }
            foreach (LocalizedEnumeration enumeration in _inputEnumerations)
            {
                UnsubscribeEnumerationChanged(enumeration);
            }
        }

        /// <summary>
        /// Whichever of the three entries changed, the whole array is handed to each bound control
        /// again. The change is then signaled by name, with no edit operation.
        /// </summary>
        private void EnumerationChanged(LocalizedEnumeration sender)
        {
            foreach (Control logicManager in _bindings.Keys)
            {
                ((LogicManager)logicManager).SetInputEnumerations(_inputEnumerations);
            }
            SignalPropertyChanged("InputEnumerations");
        }

        private void SubscribeEnumerationChanged(LocalizedEnumeration enumeration)
        {
            // Null entries are skipped, so arrays with missing entries can be subscribed to
            // without errors.
            if (enumeration != null)
            {
                enumeration.Changed += EnumerationChanged;
            }
        }

        private void UnsubscribeEnumerationChanged(LocalizedEnumeration enumeration)
        {
            // Removing a handler that was never added has no effect, so repeated unsubscribing is
            // harmless.
            if (enumeration != null)
            {
                enumeration.Changed -= EnumerationChanged;
            }
        }
    }
}
