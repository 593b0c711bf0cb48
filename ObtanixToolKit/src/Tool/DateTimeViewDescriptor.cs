/*
 * Describes a date/time display row in a tool layout. It holds the bound device parameter,
 * caption, bounds and date and time formats, persists them through ISerializable, and creates
 * DateTimeRow controls from them. Each property setter builds an undo EditOperation from the old
 * and new value before assigning, then passes it to SignalPropertyChanged. In design mode each
 * created row is entered in _bindings, and the descriptor stays registered as an extender provider
 * while any row is bound; row disposal or Dispose undoes both. Specification changes and
 * parameter-name edits re-resolve the ParameterDescriptor through DeviceApplications.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Indexing;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
	[Serializable]
    public class DateTimeViewDescriptor : Obtanix.ToolKit.ToolGraph.Node, IControlDescriptor, IExportable, ISpecificationChangeListener,
        IParameterAssociate, IDeviceAssociate, ISearchable, ILocalizable, System.ComponentModel.IExtenderProvider, ICompatibleTypesFilterProvider
    {
        public const int DefaultNonGroupedHeight = 19;
        public const int DefaultWidth = 400;
        /// <summary>
        /// Maps each design-mode control made by CreateControl to its BindingCollection. While this
        /// map is non-empty the descriptor stays registered with ExtenderProviderService. The map
        /// is neither copied nor serialized, so copies and deserialized descriptors start with no
        /// bound rows.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();
        /// <summary>
        /// Both format fields start at the first supported entry, so the time format begins as
        /// "HH:mm:ss". The view model joins the date and time formats into one pattern.
        /// </summary>
        private string _dateFormat = DateFormatConverter.SupportedDateFormats[0];
        private ToolControlViewModelBase.IdentifierPosition _identifierPosition;

        private LocalizedString _identifier;
        private bool _isReadOnly = true;
        private string _timeFormat = TimeFormatConverter.SupportedTimeFormats[0];
        private ToolParameterName _toolParameterName;
        private ParameterDescriptor _parameterDescriptor;
        private bool _updateContinuously;
        private const int DefaultRowHeight = 26;
        /// <summary>
        /// New descriptors start at the origin, 400 wide and 26 high (DefaultWidth by
        /// DefaultRowHeight); the Location and Size setters each replace one half of this
        /// rectangle.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, DefaultWidth, DefaultRowHeight);

        #region Construction etc

        public DateTimeViewDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            _toolParameterName = toolParameterName;
            // The caption starts as the application-wide default identifier for this parameter
            // name.
            _identifier = ApplicationProperties.Singleton.DefaultParameterIdentifier(_toolParameterName);
            SetParameterDescriptor(parameterDescriptor);
        }

        /// <summary>
        /// Used by DeepCopy. The identifier and tool parameter name are cloned because the
        /// ParameterName and DeviceName setters mutate the ToolParameterName in place, and a shared
        /// instance would carry an edit into the other copy. The parameter descriptor is shared.
        /// </summary>
        private DateTimeViewDescriptor(DateTimeViewDescriptor other)
        {
            _bounds = other._bounds;
            _identifier = new LocalizedString(other._identifier);
            _isReadOnly = other._isReadOnly;
            _toolParameterName = new ToolParameterName(other._toolParameterName);
            _updateContinuously = other._updateContinuously;
            _parameterDescriptor = other._parameterDescriptor;
            _dateFormat = other._dateFormat;
            _timeFormat = other._timeFormat;
            _identifierPosition = other._identifierPosition;
        }

        /// <summary>
        /// Reads the keys written by GetObjectData. A stream without "_identifierPosition" yields
        /// Left instead of failing; the other keys are read without such a check.
        /// </summary>
        protected DateTimeViewDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _bounds = info.Get<Rectangle>("Bounds");
            _toolParameterName = info.Get<ToolParameterName>("_paramName");
            _updateContinuously = info.GetBoolean("_updateContinuously");
            _parameterDescriptor = info.Get<ParameterDescriptor>("_parameterDescriptor");
            _identifier = info.Get<LocalizedString>("_identifier");
            _isReadOnly = info.GetBoolean("_isReadOnly");
            _timeFormat = info.GetString("_timeFormat");
            _dateFormat = info.GetString("_dateFormat");
            _identifierPosition = info.CanGetValue("_identifierPosition", typeof (ToolControlViewModelBase.IdentifierPosition))
            ? info.Get<ToolControlViewModelBase.IdentifierPosition>("_identifierPosition")
            : ToolControlViewModelBase.IdentifierPosition.Left;
        }

        /// <summary>
        /// Key names must stay identical to those read in the serialization constructor; the tool
        /// parameter name goes under "_paramName" and the bounds under "Bounds".
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            
            info.AddValue("_paramName", _toolParameterName);
            info.AddValue("_identifier", _identifier);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("_parameterDescriptor", _parameterDescriptor);
            info.AddValue("_isReadOnly", _isReadOnly);
            info.AddValue("_timeFormat", _timeFormat);
            info.AddValue("_dateFormat", _dateFormat);
            info.AddValue("_identifierPosition", _identifierPosition);
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Unhooks and disposes every binding before clearing the map, so a row disposed later no
        /// longer calls back into this descriptor. The extender provider is removed only if
        /// something was bound, matching AddBindings.
        /// </summary>
        public override void Dispose()
        {
            foreach (var keyValuePair in _bindings)
            {
                keyValuePair.Key.Disposed -= DateTimeRow_Disposed;
                keyValuePair.Value.Dispose();
            }
            if (_bindings.Count > 0)
            {
                ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
            }
            _bindings.Clear();
            base.Dispose();
        }

        #endregion

        #region Accessors

        public LocalizedString Identifier
        {
            get { return _identifier; }
            set
            {
                // The operation is built before the null check, so a null value throws without
                // changing the identifier or signalling a change.
                var operation = new UndoRedo.EditOperation<LocalizedString>(this, "Identifier", _identifier, value);
                _identifier = value ?? throw new System.ArgumentNullException();
                SignalPropertyChanged(operation);
            }
        }

        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
                // Undo records whole rectangles. With bounds (0, 0, 400, 26), moving to (10, 5)
                // records old (0, 0, 400, 26) and new (10, 5, 400, 26), keeping the current Size.
                var operation = new UndoRedo.EditBoundsOperation(
                                                                    this,
                                                                    "Location",
                                                                    _bounds,
                                                                    new Rectangle(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(operation);
            }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set
            {
                var operation = new UndoRedo.EditBoundsOperation(
                                                                    this,
                                                                    "Size",
                                                                    _bounds,
                                                                    new Rectangle(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        public bool ReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                var operation = new UndoRedo.EditOperation<bool>(this, "ReadOnly", _isReadOnly, value);
                _isReadOnly = value;
                SignalPropertyChanged(operation);
            }
        }

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // Assigning the current name again returns at once and records no undo step.
                if (_toolParameterName.ParameterName.Equals(value))
                    return;
                // The new name is resolved against the current device through the
                // DeviceApplications service. An unknown name throws before any field changes.
                var toolParameterName = new ToolParameterName(DeviceName, value);
                var paramDescr = ((DeviceApplications)GetService(typeof (DeviceApplications))).ParameterDescriptor(toolParameterName);
                if (paramDescr == null)
                    throw new System.ArgumentException("Invalid ParameterName");
                // The descriptor is replaced first; the undo operation below records only the old
                // and new name.
                SetParameterDescriptor(paramDescr);
                var operation = new UndoRedo.EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName, value);
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged(operation);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                var operation = new UndoRedo.EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(operation);
            }
        }

        public string TimeFormat
        {
            get { return _timeFormat; }
            set
            {
                var operation = new UndoRedo.EditOperation<string>(this, "TimeFormat", _timeFormat, value);
                _timeFormat = value;
                SignalPropertyChanged(operation);
            }
        }

        /// <summary>
        /// Limits parameter choices to those whose data type descriptor is a WgTimeDescriptor, the
        /// same test DateTimeViewModel.ParameterIsCompatible applies.
        /// </summary>
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get { return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof (WgTimeDescriptor)); }
        }

        public string DateFormat
        {
            get { return _dateFormat; }
            set
            {
                var operation = new UndoRedo.EditOperation<string>(this, "DateFormat", _dateFormat, value);
                _dateFormat = value;
                SignalPropertyChanged(operation);
            }
        }

        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                var operation = new UndoRedo.EditOperation<bool>(this, "UpdateContinuously", _updateContinuously, value);
                _updateContinuously = value;
                SignalPropertyChanged(operation);
            }
        }

        public ToolControlViewModelBase.IdentifierPosition IdentifierPosition
        {
            get { return _identifierPosition; }
            set
            {
                var operation = new UndoRedo.EditOperation<ToolControlViewModelBase.IdentifierPosition>(this, "IdentifierPosition", _identifierPosition, value);
                _identifierPosition = value;
                SignalPropertyChanged(operation);
            }
        }

        #endregion

        private void SetParameterDescriptor(ParameterDescriptor paramDescr)
        {
            _parameterDescriptor = paramDescr;
        }

        #region IControlDescription Members

        public IControlDescriptor DeepCopy()
        {
            return new DateTimeViewDescriptor(this);
        }

        /// <summary>
        /// When the control is bound to this descriptor, its binding moves to the copy: it is
        /// removed here and re-added on the copy, so the control is then tied to the copy. An
        /// unbound control just yields a plain copy.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            var deepCopy = new DateTimeViewDescriptor(this);
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as DateTimeRow);
                deepCopy.AddBindings(control as DateTimeRow);
            }
            return deepCopy;
        }

        public Control CreateControl(bool isInDesignMode, System.IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            // The row's Tag points back to this descriptor, and the stored settings are pushed to
            // the row once.
            var dateTimeRow = new DateTimeRow
                 {
                     Tag = this,
                     Bounds = _bounds,
                     Identifier = _identifier,
                     ReadOnly = _isReadOnly,
                     UpdateContinuously = _updateContinuously,
                     ParameterName = _toolParameterName.ParameterName,
                     DeviceName = _toolParameterName.DeviceName,
                     TimeFormat = _timeFormat,
                     DateFormat = _dateFormat
                 };

            // Only design-mode rows are bound; runtime rows are not tracked in _bindings.
            if (isInDesignMode)
                AddBindings(dateTimeRow);

            return dateTimeRow;
        }

        public void Export(Obtanix.DataAccess.IParameterDocument paramDoc, Obtanix.Sid.Descriptors.ParameterName hierarchicalName, Obtanix.DataAccess.IExportFormatter formatter, System.Globalization.CultureInfo cultureInfo)
        {
            // A missing or read-restricted parameter is left out of the export.
            var parm = paramDoc.Parameter(_toolParameterName.ParameterName);
            if (parm == null || parm.IsReadRestricted)
                return;

            // The caller's hierarchical name is extended in place with this row's caption. The
            // value, formatted for cultureInfo, is then rendered under that name.
            hierarchicalName.AddSubordinate(Identifier.ToString());
            formatter.RenderBasicParameter(hierarchicalName, parm.ValueAsString(cultureInfo: cultureInfo));
        }

        /// <summary>
        /// Adding the same row twice throws, because Dictionary.Add rejects duplicate keys. The
        /// provider is registered again for each bound row, and the BindingCollection receives
        /// these property names of this descriptor.
        /// </summary>
        private void AddBindings(DateTimeRow dateTimeRow)
        {
            dateTimeRow.Disposed += DateTimeRow_Disposed;
            ExtenderProviderService.Singleton.AddExtenderProvider(this);
            _bindings.Add(dateTimeRow, new BindingCollection(this, dateTimeRow, "Identifier", "Location", "Size", "ParameterName", "DeviceName", "UpdateContinuously", "TimeFormat", "DateFormat"));
        }

        /// <summary>
        /// The row must be bound, since the indexer throws KeyNotFoundException otherwise. The
        /// provider registration is dropped only when the last row goes.
        /// </summary>
        private void RemoveBindings(DateTimeRow dateTimeRow)
        {
            dateTimeRow.Disposed -= DateTimeRow_Disposed;
            _bindings[dateTimeRow].Dispose();
            _bindings.Remove(dateTimeRow);
            if (_bindings.Count == 0)
            {
                ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
            }
        }

        /// <summary>
        /// Lets a row's own disposal release its binding and, for the last row, the provider
        /// registration.
        /// </summary>
        private void DateTimeRow_Disposed(object sender, System.EventArgs e)
        {
            RemoveBindings(sender as DateTimeRow);
        }

        /// <summary>
        /// The stored descriptor is replaced only when one is still found for the name and it
        /// differs. If the parameter has vanished, the old descriptor is kept.
        /// </summary>
        public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, System.ComponentModel.ISynchronizeInvoke synchronizingObject)
        {
            var paramDescr = deviceApplications.ParameterDescriptor(_toolParameterName);
            if (paramDescr != null && !paramDescr.Equals(_parameterDescriptor))
            {
                SetParameterDescriptor(paramDescr);
            }
        }
        #endregion

        #region ISearchable

        /// <summary>
        /// Only the caption is searched, so the result holds at most one item. The caller supplies
        /// the pattern and options, and Regex.IsMatch throws ArgumentException on an invalid
        /// pattern.
        /// </summary>
        public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            var results = new List<SearchResultItem>();
            if (Identifier != null && Regex.IsMatch(Identifier.ToString(), searchExpression, options))
                results.Add(new SearchResultItem(false, Identifier.ToString()));
            return results;
        }
        #endregion

        #region IExtendProvider

        /// <summary>
        /// Extends only DateTimeRow instances still present in _bindings, that is, rows this
        /// descriptor created in design mode and has not yet released.
        /// </summary>
        public bool CanExtend(object extendee)
        {
            return extendee is DateTimeRow && _bindings.ContainsKey((Control)extendee);
        }
        #endregion        

        #region ILocalizable

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            indices.Add(Identifier.LocalizationIndex);
        }

        /// <summary>
        /// Replaces the caption through the Identifier setter, so the change is undoable and
        /// signalled. The index is derived from the parameter name path and the default text.
        /// </summary>
        public void AssignLocalizationIndices()
        {
            Identifier = new LocalizedString(Identifier.DefaultText,
                                             LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Identifier.DefaultText));
        }

        /// <summary>
        /// Drops the localization index but keeps the default text, again through the undoable
        /// setter.
        /// </summary>
        public void ClearLocalizationIndices()
        {
            Identifier = new LocalizedString(Identifier.DefaultText);
        }
        #endregion ILocalizable

        public override void Specify(Obtanix.ToolKit.ToolGraph.IGraphRenderer formatter)
        {
        }
    }
}
