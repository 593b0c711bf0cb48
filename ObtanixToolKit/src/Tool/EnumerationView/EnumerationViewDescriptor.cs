/*
 * Holds the saved settings of a control that shows one device parameter through a localized
 * enumeration: bounds, identifier, units, read-only and update flags, tab index, identifier
 * position and the enumeration. Most setters build an edit operation holding the old and new value
 * before signalling the change. Enumeration and TabIndex signal by name only.
 * SetParameterDescriptor fits the settings to a parameter descriptor by reshaping the enumeration,
 * taking its units and locking them. It runs at construction, when ParameterName changes and on
 * specification changes. A handler on the enumeration's Changed event turns edits inside it into
 * an Enumeration property change.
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
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.EnumerationView
{
    [Serializable]
    public class EnumerationViewDescriptor : Node, IControlDescriptor
    {
        /// <summary>
        /// Default bounds are 400 by 19 at the origin; Location and Size each replace only their
        /// half of this rectangle.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 400, 19);
        private LocalizedString _identifier;
        /// <summary>
        /// Starts true, so a new view is read-only until cleared; SetParameterDescriptor can force
        /// it to true but never back to false.
        /// </summary>
        private bool _isReadOnly = true;
        /// <summary>
        /// When true, the Units setter rejects any value whose DefaultText differs from the current
        /// one, so only the localization index may change.
        /// </summary>
        private bool _isUnitsSetBySid;
        private bool _updateContinuously = true;
        private LocalizedString _units = new LocalizedString(string.Empty);
        /// <summary>
        /// Starts as the shared null enumeration, which gives SetParameterDescriptor and the
        /// subscribe helpers an object to compare and hook.
        /// </summary>
        private LocalizedEnumeration _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;
        private ToolParameterName _toolParameterName;

        private int _tabIndex;
        private ToolControlViewModelBase.IdentifierPosition _identifierPosition;

        /// <summary>
        /// Used by DeepCopy: the localized strings and tool parameter name are built anew, the
        /// enumeration reference is taken from the source, and a Changed handler is attached for
        /// this copy.
        /// </summary>
        private EnumerationViewDescriptor(EnumerationViewDescriptor other)
        {
            _bounds = other._bounds;
            _identifier = new LocalizedString(other._identifier);
            _toolParameterName = new ToolParameterName(other._toolParameterName);
            _updateContinuously = other._updateContinuously;
            _units = new LocalizedString(other._units);
            _isUnitsSetBySid = other._isUnitsSetBySid;
            _isReadOnly = other._isReadOnly;
            _enumeration = other._enumeration;
            _identifierPosition = other._identifierPosition;
            SubscribeEnumerationChanged();
        }

        /// <summary>
        /// For a newly placed view: the identifier comes from the application's default for this
        /// parameter, then SetParameterDescriptor fills enumeration, units and read-only state from
        /// the parameter descriptor.
        /// </summary>
        public EnumerationViewDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            _toolParameterName = toolParameterName;
            _identifier = ApplicationProperties.Singleton.DefaultParameterIdentifier(_toolParameterName);
            SetParameterDescriptor(parameterDescriptor);
        }

        /// <summary>
        /// Takes the row converter's values, but the identifier position is not read from the
        /// converter and is fixed to Left.
        /// </summary>
        public EnumerationViewDescriptor(ParameterRowSerializationConverter converter)
        {
            _bounds = converter.Bounds;
            _enumeration = converter.Enumeration;
            _isReadOnly = converter.IsReadOnly;
            _identifier = converter.Identifier;
            _units = converter.Units;
            _updateContinuously = converter.UpdateContinuously;
            _tabIndex = converter.TabIndex;
            _toolParameterName = converter.ToolParameterName;
            _identifierPosition = ToolControlViewModelBase.IdentifierPosition.Left;
            SubscribeEnumerationChanged();
        }

        /// <summary>
        /// With no DocumentSerializationContext, or one whose Version is 57 or more, the units lock
        /// flag is read directly. For a lower Version the data holds a parameter descriptor
        /// instead. It is parked in the context under this object and its field name. Deserialized
        /// derives the flag from it once the object graph has been built.
        /// </summary>
        protected EnumerationViewDescriptor(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
            var ctx = context.Context as DocumentSerializationContext;

            _bounds = info.Get<Rectangle>("_bounds");
            _toolParameterName = info.Get<ToolParameterName>("_toolParameterName");
            _updateContinuously = info.GetBoolean("_updateContinuously");
            _isReadOnly = info.GetBoolean("_isReadOnly");
            if (ctx == null || ctx.Version >= 57)
                _isUnitsSetBySid = info.GetBoolean("_isUnitsSetBySid");
            else
            {
                var descriptor = info.Get<ParameterDescriptor>("_parameterDescriptor");
                ctx.StoreTemporary(descriptor, this, "_parameterDescriptor");
            }
            _identifier = info.Get<LocalizedString>("_identifier");
            _units = info.Get<LocalizedString>("_units");
            _tabIndex = info.GetInt32("_tabIndex");
            _enumeration = info.Get<LocalizedEnumeration>("_enumeration");
            _identifierPosition = info.Get<ToolControlViewModelBase.IdentifierPosition>("_identifierPosition");

        }

        /// <summary>
        /// For a context Version below 57, takes back the parked descriptor and sets the lock when
        /// it has units: Units "mm" gives true, an empty string gives false. The Changed handler is
        /// attached here because the serialization constructor does not attach it.
        /// </summary>
        [OnDeserialized]
        private void Deserialized(StreamingContext context)
        {
            var ctx = context.Context as DocumentSerializationContext;
            if (ctx != null && ctx.Version < 57)
            {
                var descriptor = ctx.RemoveTemporary<ParameterDescriptor>(this, "_parameterDescriptor");
                _isUnitsSetBySid = !string.IsNullOrEmpty(descriptor.Units);
            }
            SubscribeEnumerationChanged();
        }

        /// <summary>
        /// Writes the lock flag itself and no parameter descriptor, matching what the constructor
        /// reads for Version 57 or more.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("_bounds", _bounds);
            info.AddValue("_toolParameterName", _toolParameterName);
            info.AddValue("_identifier", _identifier);
            info.AddValue("_isReadOnly", _isReadOnly);
            info.AddValue("_units", _units);
            info.AddValue("_isUnitsSetBySid", _isUnitsSetBySid);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("_tabIndex", _tabIndex);
            info.AddValue("_enumeration", _enumeration);
            info.AddValue("_identifierPosition", _identifierPosition);
        }

        #region Disposable pattern

        /// <summary>
        /// Detaches from the enumeration's Changed event before base disposal, so the enumeration
        /// keeps no handler into this descriptor.
        /// </summary>
        public override void Dispose()
        {
            UnsubscribeEnumerationChanged();
            base.Dispose();
        }

        #endregion Disposable pattern
        #region Public member data

        public LocalizedString Identifier
        {
            get { return _identifier; }
            // Null is refused because export and localization call members on Identifier without
            // checking it.
            set
            {
                if (value == null)
                    throw new ArgumentNullException();

                // The edit operation is built before the field is overwritten so it captures the
                // old value.
                var op = new EditOperation<LocalizedString>(this, "Identifier", _identifier, value);
                _identifier = value;
                SignalPropertyChanged(op);
            }
        }

        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
                // The operation records the whole rectangle before and after; only the location
                // part of _bounds changes and the size is kept.
                var undo = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(undo);
            }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set
            {
                var undo = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(undo);
            }
        }

        public bool ReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                var op = new EditOperation<bool>(this, "ReadOnly", _isReadOnly, value);
                _isReadOnly = value;
                SignalPropertyChanged(op);
            }
        }   

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // Setting the current name returns at once and records no edit operation.
                if (_toolParameterName.ParameterName.Equals(value))
                    return;

                // The new name is looked up for the same device in the DeviceApplications service
                // before anything changes; an unknown name throws and leaves the descriptor as it
                // was.
                var tpn = new ToolParameterName(_toolParameterName.DeviceName, value);
                var apps = (DeviceApplications)GetService(typeof(DeviceApplications));
                var pd = apps.ParameterDescriptor(tpn);
                if (pd == null)
                    throw new ArgumentException(@"Invalid ParameterName");
                // Runs before the name is stored, so enumeration and units are already adapted
                // when the name change is signalled.
                SetParameterDescriptor(pd);

                var op = new EditOperation<ParameterName>(this, "ParameterName",
                    _toolParameterName.ParameterName, value);
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged(op);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                var op = new EditOperation<DeviceName>(this, "DeviceName",
                    _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(op);
            }
        }

        public LocalizedString Units
        {
            get { return _units; }
            set
            {
                // An equal value returns without an edit operation or change signal.
                if (_units.Equals(value))
                    return;

                // While units come from the parameter descriptor, only a value with the same
                // DefaultText passes. Re-indexing for localization still works, but changing "mm"
                // to "in" throws.
                if (_isUnitsSetBySid)
                {
                    if (!Equals(value?.DefaultText, _units?.DefaultText))
                        throw new ArgumentException(
                            string.Format("The units for {0} are assigned in the SID and cannot be changed.",
                                _toolParameterName));
                }

                var op = new EditOperation<LocalizedString>(this, "Units", _units, value);
                _units = value;
                SignalPropertyChanged(op);
            }
        }

        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {   
                var op = new EditOperation<bool>(this, "UpdateContinuously", _updateContinuously, value);
                _updateContinuously = value;
                SignalPropertyChanged(op);
            }
        }

        public ToolControlViewModelBase.IdentifierPosition IdentifierPosition
        {
            get { return _identifierPosition; }
            set
            {
                var op = new EditOperation<ToolControlViewModelBase.IdentifierPosition>(this, "IdentifierPosition", _identifierPosition, value);
                _identifierPosition = value;
                SignalPropertyChanged(op);
            }
        }

        public LocalizedEnumeration Enumeration
        {
            get { return _enumeration; }
            // Stores the value and signals by name without an edit operation;
            // SetParameterDescriptor unhooks and rehooks the Changed handler around its call to
            // this setter.
            set
            {
                _enumeration = value;
                SignalPropertyChanged(@"Enumeration");
            }
        }

        public int TabIndex
        {
            get { return _tabIndex; }
            set
            {
                _tabIndex = value;
                SignalPropertyChanged(@"TabIndex");
            }
        }

        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {   
                // A read-only view may also show booleans, a writable one only enumerated
                // integers; the view model's ParameterIsCompatible applies the same rule.
                return ReadOnly
                    ? CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(
                        typeof (EnumeratedIntegerDescriptor), typeof (BooleanDescriptor))
                    : CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(
                        typeof (EnumeratedIntegerDescriptor));
            }
        }

        #endregion Public member data
        #region Non-public member functions

        /// <summary>
        /// Called from the constructor, the ParameterName setter and SpecificationChanged.
        /// </summary>
        private void SetParameterDescriptor(ParameterDescriptor paramDescr)
        {
            // I believe it is desirable to reset the enumeration values when switching types
            // - no silly exceptions or confusing real estate caused by extra enumeration values
            // - the extra enumeration values did not help when the user later switched back to the original type
            if (!Equals(LocalizedEnumeration.Get(Enumeration, paramDescr), Enumeration))
            {
                // Unhooks the old enumeration before replacing it and hooks the new one after, so
                // the old one keeps no handler.
                UnsubscribeEnumerationChanged();
                Enumeration = LocalizedEnumeration.Get(Enumeration, paramDescr);
                SubscribeEnumerationChanged();
            }

            // Units from the descriptor win. The lock is dropped first so the Units setter accepts
            // the new text, then set from whether the descriptor has units. With lock on, current
            // "in" and descriptor "mm", the setter would otherwise throw. With empty descriptor
            // units the current units stay and the lock turns off.
            var isUnitsSetBySid = !string.IsNullOrEmpty(paramDescr.Units);
            if (isUnitsSetBySid)
            {
                _isUnitsSetBySid = false;
                Units = new LocalizedString(paramDescr.Units);
            }
            _isUnitsSetBySid = isUnitsSetBySid;

            // A read-only descriptor forces the view read-only; a writable one leaves the current
            // setting alone.
            if (paramDescr.IsReadOnly)
                ReadOnly = true;
        }

        #endregion Non-public member functions

        #region IControlDescriptor Implementation

        public IControlDescriptor DeepCopy()
        {
            // Goes through the private copy constructor.
            return new EnumerationViewDescriptor(this);
        }

        public IControlDescriptor DeepCopy(Control control)
        {
            throw new NotImplementedException();
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            throw new NotImplementedException();
        }

        #endregion IControlDescriptor Implementation
        #region IExportable Implementation

        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter,
            CultureInfo cultureInfo)
        {
            // Exports only when the document has the parameter and it is not read-restricted. The
            // identifier is appended to hierarchicalName, which is changed in place. The raw value
            // string is mapped through the enumeration to its display value before rendering with
            // the units.
            var parameter = paramDoc.Parameter(_toolParameterName.ParameterName);
            if (parameter != null && !parameter.IsReadRestricted)
            {
                hierarchicalName.AddSubordinate(Identifier.ToString());
                var value = _enumeration.GetDisplayValue(parameter.ValueAsString(cultureInfo: cultureInfo));
                formatter.RenderBasicParameter(hierarchicalName, value.ToString(), Units.ToString());
            }
        }

        #endregion IExportable Implementation
        #region ISpecificationChangeListener Implementation

        public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport,
            ISynchronizeInvoke synchronizingObject)
        {
            // Re-applies the refreshed descriptor so enumeration, units and read-only follow the
            // new specification; if the parameter is not found, nothing changes.
            var paramDesc = deviceApplications.ParameterDescriptor(_toolParameterName);
            if (paramDesc != null)
                SetParameterDescriptor(paramDesc);
        }

        #endregion ISpecificationChangeListener Implementation
        #region ISearchable Implementation

        public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            // Checks the identifier text, the units text and, through the parameter document, this
            // parameter's values; each match adds its own item, so one view can give several
            // results.
            var result = new List<SearchResultItem>();
            if (Identifier != null && Regex.IsMatch(Identifier.ToString(), searchExpression, options))
                result.Add(new SearchResultItem(false, Identifier.ToString()));

            if (Units != null && Regex.IsMatch(Units.ToString(), searchExpression, options))
                result.Add(new SearchResultItem(false, Units.ToString()));

            foreach (var value in parameterDocument.SearchValue(searchExpression, options, _toolParameterName.ParameterName))
            {
                result.Add(new SearchResultItem(false, value));
            }
            return result;
        }
        #endregion ISearchable Implementation

        #region Localizable Implementation

        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Adds the identifier's and units' indices, then those held by the enumeration.
            indices.Add(Identifier.LocalizationIndex);
            indices.Add(Units.LocalizationIndex);
            _enumeration.AddLocalizationIndicesTo(indices);
        }

        public void AssignLocalizationIndices()
        {
            // Indices come from the parameter name path plus each default text and go through the
            // public setters, so changes are recorded and signalled. The DefaultText is kept, so
            // the units lock does not reject them.
            Identifier = new LocalizedString(Identifier.DefaultText,
                LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray,
                    Identifier.DefaultText));
            Units = new LocalizedString(Units.DefaultText,
                LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray,
                    Units.DefaultText));

            _enumeration.AssignLocalizationIndices();
        }

        public void ClearLocalizationIndices()
        {
            // Rebuilds each string from its default text alone, dropping the index.
            Identifier = new LocalizedString(Identifier.DefaultText);
            Units = new LocalizedString(Units.DefaultText);
            _enumeration.ClearLocalizationIndicies();
        }

        #endregion Localizable Implementation

        private void EnumerationChanged(LocalizedEnumeration sender)
        {
            // Turns any edit inside the enumeration into a change of the Enumeration property.
            SignalPropertyChanged(@"Enumeration");
        }

        private void SubscribeEnumerationChanged()
        {
            // Both helpers do nothing when there is no enumeration.
            if (_enumeration != null)
                _enumeration.Changed += EnumerationChanged;
        }

        private void UnsubscribeEnumerationChanged()
        {
            if (_enumeration != null)
                _enumeration.Changed -= EnumerationChanged;
        }
    }
}
