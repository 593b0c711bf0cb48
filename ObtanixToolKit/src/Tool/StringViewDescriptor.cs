/*
 * Describes a string row placed on a tool and builds StringRow controls from it. It stores the
 * row's bounds, its identifier text and position, its read-only and continuous-update flags, and
 * the device parameter it shows. Property setters build an undo operation with the old and new
 * values before changing the field, then signal the change. Design-mode controls are tracked with
 * their bindings until the control or the descriptor is disposed. The descriptor also exports the
 * parameter's current value and takes part in text search, localization and graph rendering.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Text;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Runtime.Serialization;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    public class StringViewDescriptor : Node, IControlDescriptor, IExportable, ISpecificationChangeListener, IParameterAssociate, IDeviceAssociate, ISearchable, ILocalizable, ICompatibleTypesFilterProvider
    {
        public const int DefaultNonGroupedHeight = 19;
        public const int DefaultWidth = 400;
        private const int DefaultRowHeight = 26;
        /// <summary>
        /// A new row starts at (0, 0) with width DefaultWidth, 400, and height DefaultRowHeight,
        /// 26.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, DefaultWidth, DefaultRowHeight);
        private LocalizedString _identifier;
        private ToolParameterName _toolParameterName;
        private bool _updateContinuously;
        private bool _readOnly;
        private ToolControlViewModelBase.IdentifierPosition _identifierPosition;
        /// <summary>
        /// Maps each design-mode control from CreateControl to the bindings linking it to this
        /// descriptor. An entry is removed when its control is disposed, when DeepCopy moves it, or
        /// when this descriptor is disposed.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        /// <summary>
        /// Copy constructor used by DeepCopy. The identifier and parameter name are constructed
        /// anew from the source's values, and the flags, bounds and position are assigned directly.
        /// The copy's binding map starts empty.
        /// </summary>
        private StringViewDescriptor(StringViewDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            _identifier = new LocalizedString(descriptor._identifier);
            _toolParameterName = new ToolParameterName(descriptor._toolParameterName);
            _updateContinuously = descriptor._updateContinuously;
            _readOnly = descriptor._readOnly;
            _identifierPosition = descriptor._identifierPosition;
        }

        public StringViewDescriptor(ToolParameterName toolParameterName)
        {
            _toolParameterName = toolParameterName;
            // The identifier starts as the application's default identifier for the parameter, and
            // the position field starts at the enum's default value.
            _identifier = ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName);
        }

        protected StringViewDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // This is null when the stream was not written through a document context. The version
            // check below then reads the current "_identifier" key.
            DocumentSerializationContext serializationContext = context.Context as DocumentSerializationContext;
            _bounds = info.Get<Rectangle>("Bounds");
            // "_paramName" may hold either a full ToolParameterName or a bare ParameterName. A
            // bare name is given a null device name.
            if (info.CanGetValue("_paramName", typeof(ToolParameterName)))
            {
                _toolParameterName = info.Get<ToolParameterName>("_paramName");
            }
            else
            {
                _toolParameterName = new ToolParameterName((DeviceName)null, info.Get<ParameterName>("_paramName"));
            }
            _updateContinuously = info.GetBoolean("_updateContinuously");
            _readOnly = info.GetBoolean("ReadOnly");
            // At version 30 or earlier the identifier was a plain string stored under
            // "_identifierLabel.Text".
            if (serializationContext != null && serializationContext.Version <= 30)
            {
                _identifier = new LocalizedString(info.GetString("_identifierLabel.Text"));
            }
            else
            {
                _identifier = info.Get<LocalizedString>("_identifier");
            }
            // Documents that lack "_identifierPosition" put the identifier on the left.
            if (info.CanGetValue("_identifierPosition", typeof(ToolControlViewModelBase.IdentifierPosition)))
            {
                _identifierPosition = info.Get<ToolControlViewModelBase.IdentifierPosition>("_identifierPosition");
            }
            else
            {
                _identifierPosition = ToolControlViewModelBase.IdentifierPosition.Left;
            }
        }

        /// <summary>
        /// These keys must match the ones the deserializing constructor reads on its current-format
        /// path.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_paramName", _toolParameterName);
            info.AddValue("_identifier", _identifier);
            info.AddValue("ReadOnly", _readOnly);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("_identifierPosition", _identifierPosition);
        }

        public override void Dispose()
        {
            // Detaches each control's Disposed handler, so a later disposal of that control no
            // longer calls RemoveBindings on this descriptor. The map is cleared only after the
            // loop.
            foreach (var binding in _bindings)
            {
                binding.Key.Disposed -= StringRow_Disposed;
                binding.Value.Dispose();
            }
            _bindings.Clear();
            base.Dispose();
        }

        public LocalizedString Identifier
        {
            get { return _identifier; }
            set
            {
                var operation = new EditOperation<LocalizedString>(this, "Identifier", _identifier, value);
                _identifier = value;
                SignalPropertyChanged(operation);
            }
        }

        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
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
                var operation = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(operation);
            }
        }

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // Assigning the current name does nothing. Validation asks DeviceApplications for
                // a parameter descriptor rather than a function descriptor; if none exists,
                // ArgumentException is thrown and the field is left unchanged.
                if (_toolParameterName.ParameterName.Equals(value))
                    return;
                ToolParameterName paramName = new ToolParameterName(_toolParameterName.DeviceName, value);
                var deviceApplications = (DeviceApplications)GetService(typeof(DeviceApplications));
                if (deviceApplications.ParameterDescriptor(paramName) == null)
                    throw new ArgumentException("Invalid ParameterName");
                // Built before the field changes, so the undo entry captures the old name.
                var operation = new EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName, value);
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged(operation);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // Unlike ParameterName, a new device name is not validated.
                var operation = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(operation);
            }
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                var operation = new EditOperation<bool>(this, "ReadOnly", _readOnly, value);
                _readOnly = value;
                SignalPropertyChanged(operation);
            }
        }

        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                var operation = new EditOperation<bool>(this, "UpdateContinuously", _updateContinuously, value);
                _updateContinuously = value;
                SignalPropertyChanged(operation);
            }
        }

        public ToolControlViewModelBase.IdentifierPosition IdentifierPosition
        {
            get { return _identifierPosition; }
            set
            {
                var operation = new EditOperation<ToolControlViewModelBase.IdentifierPosition>(this, "IdentifierPosition", _identifierPosition, value);
                _identifierPosition = value;
                SignalPropertyChanged(operation);
            }
        }

        [Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            // Offers only parameters whose data type descriptor is StringDescriptor.
            get { return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof (StringDescriptor)); }
        }

        #region IControlDescriptor Members

        public IControlDescriptor DeepCopy()
        {
            return new StringViewDescriptor(this);
        }

        /// <summary>
        /// If the control is bound to this descriptor, its bindings and Disposed handler move to
        /// the copy. An unbound control is left alone.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            var stringViewDescriptor = new StringViewDescriptor(this);
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as StringRow);
                stringViewDescriptor.AddBindings(control as StringRow);
            }
            return stringViewDescriptor;
        }

        public Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            // Copies the bounds, identifier, flags and parameter onto a new StringRow, whose Tag
            // points back to this descriptor.
            StringRow sr = new StringRow();
            sr.Tag = this;
            sr.Bounds = _bounds;
            sr.Identifier = _identifier;
            sr.UpdateContinuously = _updateContinuously;
            sr.ReadOnly = _readOnly;
            sr.ParameterName = _toolParameterName.ParameterName;
            sr.DeviceName = _toolParameterName.DeviceName;
            // Only controls created in design mode are bound and tracked in _bindings.
            if (isInDesignMode)
            {
                AddBindings(sr);
            }
            return sr;
        }

        #endregion

        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo)
        {
            IBasicParameter param = paramDoc.Parameter(_toolParameterName.ParameterName);
            // The identifier is appended to the caller's hierarchicalName before the check, so it
            // is added even when nothing is rendered.
            hierarchicalName.AddSubordinate(Identifier.ToString());
            // The value is rendered only when the document has the parameter and it is not
            // read-restricted. It is formatted as a string with cultureInfo.
            if (param != null && !param.IsReadRestricted)
            {
                formatter.RenderBasicParameter(hierarchicalName, param.ValueAsString(null, cultureInfo));
            }
        }

        #region Bindings

        private void AddBindings(StringRow stringRow)
        {
            stringRow.Disposed += StringRow_Disposed;
            // Dictionary.Add throws ArgumentException if the same control is bound twice.
            _bindings.Add(stringRow, new BindingCollection(this, stringRow, "Identifier", "Location", "Size", "ParameterName", "DeviceName", "ReadOnly", "UpdateContinuously"));
        }

        /// <summary>
        /// The control must already be in _bindings; otherwise the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        private void RemoveBindings(StringRow stringRow)
        {
            stringRow.Disposed -= StringRow_Disposed;
            _bindings[stringRow].Dispose();
            _bindings.Remove(stringRow);
        }

        private void StringRow_Disposed(object sender, EventArgs e)
        {
            // Drops the disposed control's bindings, so the map holds no disposed controls.
            RemoveBindings(sender as StringRow);
        }

        #endregion

        public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, ISynchronizeInvoke synchronizingObject)
        {
        }

        public System.Collections.Generic.List<SearchResultItem> SearchText(string searchExpression, System.Text.RegularExpressions.RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            System.Collections.Generic.List<SearchResultItem> result = new System.Collections.Generic.List<SearchResultItem>();

            // The result combines at most one identifier match with every value that the parameter
            // document finds for this parameter.
            if (Identifier != null)
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(Identifier.ToString(), searchExpression, options))
                {
                    result.Add(new SearchResultItem(false, Identifier.ToString()));
                }

            }
            // Unlike the identifier check, this step calls into parameterDocument, so a null
            // document throws NullReferenceException.
            string[] foundValues =
                parameterDocument.SearchValue(searchExpression, options, ParameterName);
            foreach (var foundValue in foundValues)
            {
                result.Add(new SearchResultItem(false, foundValue));
            }

            return result;
        }

        public void AddLocalizationIndicesTo(System.Collections.Generic.ICollection<string> indices)
        {
            indices.Add(Identifier.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Goes through the Identifier setter, so the change is undoable and signalled. The
            // index is looked up from the parameter name's path and the default text.
            Identifier = new LocalizedString(Identifier.DefaultText, 
                LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Identifier.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Keeps only the default text, and also goes through the setter.
            Identifier = new LocalizedString(Identifier.DefaultText); 
        }

        public override void Specify(IGraphRenderer formatter)
        {
            // Passes the full tool parameter name, flags, bounds and shared state to the renderer.
            formatter.RenderStringRow(_toolParameterName, Identifier, ReadOnly, UpdateContinuously, Location, Size, IsShared);
        }
    }
}
