/*
 * Describes one check-box row of a tool layout: the parameter it edits, its caption, bounds,
 * reverse-logic and continuous-update flags, and which side the caption sits on. The
 * deserialization constructor reads several stream layouts, chosen by key presence and document
 * version, and GetObjectData always writes the newest one. CreateControl builds a CheckBoxRow from
 * the fields and, in design mode, binds it so that edits made through the control reach the
 * setters below. Each setter passes an edit operation with the old and new value to
 * SignalPropertyChanged. Export, search, localization and graph rendering read the same fields.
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
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    [Serializable]
    public class CheckBoxViewDescriptor : Node, IControlDescriptor
    {
        public const Int32 DefaultNonGroupedHeight = 19;
        public const Int32 DefaultWidth = 400;
        /// <summary>
        /// Used only for the starting bounds, so a new row is 400 by 26 at the origin.
        /// </summary>
        private const Int32 DefaultRowHeight = 26;

        #region Member Variables
        /// <summary>
        /// One entry per design-mode control made by CreateControl. AddBindings adds it, and
        /// RemoveBindings, the control's Disposed event or Dispose take it out again.
        /// </summary>
        private readonly Dictionary<Control, BindingCollection> _bindings = new Dictionary<Control, BindingCollection>();

        private Rectangle _bounds = new Rectangle(0, 0, DefaultWidth, DefaultRowHeight);
        private LocalizedString _identifier;
        private ToolParameterName _toolParameterName;
        private Boolean _updateContinuously;
        private Boolean _reverseLogic;
        private ToolControlViewModelBase.IdentifierPosition _identifierPosition =
            ToolControlViewModelBase.IdentifierPosition.Right;
        #endregion

        #region Constructors
        /// <summary>
        /// Used by both DeepCopy overloads. Bindings are not copied. The parameter name gets its
        /// own instance because the ParameterName and DeviceName setters change it in place, and a
        /// shared instance would carry one descriptor's edits into the other.
        /// </summary>
        private CheckBoxViewDescriptor(CheckBoxViewDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            _identifier = new LocalizedString(descriptor._identifier);
            _toolParameterName = new ToolParameterName(descriptor._toolParameterName);
            _updateContinuously = descriptor._updateContinuously;
            _reverseLogic = descriptor._reverseLogic;
            _identifierPosition = descriptor._identifierPosition;
        }

        /// <summary>
        /// The given name object is stored as is. The caption comes from the application's default
        /// identifier for that parameter, the bounds stay at the 400 by 26 default and the caption
        /// position stays Right.
        /// </summary>
        public CheckBoxViewDescriptor(ToolParameterName toolParameterName)
        {
            _toolParameterName = toolParameterName;
            _identifier = ApplicationProperties.Singleton.DefaultParameterIdentifier(_toolParameterName);
        }

        protected CheckBoxViewDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            var docContext = context.Context as DocumentSerializationContext;

            // Older streams stored a bare ParameterName under this key. That form is wrapped with
            // a null device name.
            if(info.CanGetValue("_paramName", typeof(ToolParameterName)))
            {
                _toolParameterName = info.Get<ToolParameterName>("_paramName");
            }
            else
            {
                _toolParameterName = new ToolParameterName(null, info.Get<ParameterName>("_paramName"));
            }

            _updateContinuously = info.GetBoolean("_updateContinuously");
            _bounds = info.Get<Rectangle>("Bounds");
            // Without a document context the newest format is assumed. For versions below 23 the
            // flag is not read and stays false.
            if(docContext == null || docContext.Version >= 23)
            {
                _reverseLogic = info.GetBoolean("_reverseLogic");
            }
            // Version 31 and later, or no context, read the LocalizedString. Version 30 or earlier
            // rebuilds the caption from the plain string stored under the old check-box text key.
            _identifier = docContext == null || docContext.Version > 30 ? info.Get<LocalizedString>("_identifier") : new LocalizedString(info.GetString("_checkBox.Text"));
            // A stream without this value gets Left, while a newly constructed descriptor defaults
            // to Right.
            _identifierPosition = info.CanGetValue("_identifierPosition", typeof(ToolControlViewModelBase.IdentifierPosition))
                ? info.Get<ToolControlViewModelBase.IdentifierPosition>("_identifierPosition")
                : ToolControlViewModelBase.IdentifierPosition.Left;
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Key names must match those the deserialization constructor reads. Because "_paramName"
        /// is written as a ToolParameterName, reading it back takes the first branch.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("_paramName", _toolParameterName);
            info.AddValue("_identifier", _identifier);
            info.AddValue("_updateContinuously", _updateContinuously);
            info.AddValue("_reverseLogic", _reverseLogic);
            info.AddValue("Bounds", _bounds);
            info.AddValue("_identifierPosition", _identifierPosition);
        }
        #endregion

        #region IDisposable Implementation
        /// <summary>
        /// The Disposed handler is detached before each collection is disposed, so a control
        /// disposed later no longer calls RemoveBindings on the emptied dictionary. Clear runs
        /// after the loop because the dictionary cannot change while it is enumerated.
        /// </summary>
        public override void Dispose()
        {
            foreach(var bindingCollection in _bindings)
            {
                bindingCollection.Key.Disposed -= CheckBoxRow_Disposed;
                bindingCollection.Value.Dispose();
            }
            _bindings.Clear();

            base.Dispose();
        }
        #endregion

        #region Public Properties
        public LocalizedString Identifier
        {
            get { return _identifier; }
            set
            {
                // The edit operation is built before the assignment so it captures the previous
                // caption.
                var editOperation = new EditOperation<LocalizedString>(this, "Identifier", _identifier, value);
                _identifier = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public Point Location
        {
            get { return _bounds.Location; }
            set
            {
                // The new bounds combine the new location with the current Size, so the operation
                // holds the full old and new rectangles. Size does the same with the current
                // Location.
                var editOperation = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set
            {
                var editOperation = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, value));
                _bounds.Size = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public ParameterName ParameterName
        {
            get { return _toolParameterName.ParameterName; }
            set
            {
                // Setting the same name does nothing: no edit operation and no change signal.
                if(_toolParameterName.ParameterName.Equals(value)) return;

                var newName = new ToolParameterName(_toolParameterName.DeviceName, value);
                // Needs a DeviceApplications service. The new name, combined with the current
                // device, must resolve to a parameter descriptor, otherwise an ArgumentException
                // is thrown and nothing changes.
                if(((DeviceApplications)GetService(typeof(DeviceApplications))).ParameterDescriptor(newName) == null)
                {
                    throw new ArgumentException("Invalid ParameterName");
                }

                var editOperation = new EditOperation<ParameterName>(this, "ParameterName", 
                    _toolParameterName.ParameterName, value);
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public DeviceName DeviceName
        {
            get { return _toolParameterName.DeviceName; }
            set
            {
                // Unlike ParameterName, there is no equality check or validation, so setting the
                // same device still records an edit and signals a change.
                var editOperation = new EditOperation<DeviceName>(this, "DeviceName", 
                    _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public Boolean ReverseLogic
        {
            get { return _reverseLogic;  }
            set
            {
                var editOperation = new EditOperation<Boolean>(this, "ReverseLogic", _reverseLogic, value);
                _reverseLogic = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public Boolean UpdateContinuously
        {
            get { return _updateContinuously; }
            set
            {
                var editOperation = new EditOperation<Boolean>(this, "UpdateContinuously", _updateContinuously, value);
                _updateContinuously = value;
                SignalPropertyChanged(editOperation);
            }
        }

        public ToolControlViewModelBase.IdentifierPosition IdentifierPosition
        {
            get { return _identifierPosition;  }
            set
            {
                var editOperation = new EditOperation<ToolControlViewModelBase.IdentifierPosition>(this, "IdentifierPosition", _identifierPosition, value);
                _identifierPosition = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary>
        /// Hidden from property grids. It limits selectable parameters to those whose data type
        /// descriptor is a BooleanDescriptor.
        /// </summary>
        [Browsable(false)]
        public Func<IParameterDescriptor, Boolean> CompatibleDescriptorFilter
        {
            get
            {
                return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(
                    typeof(BooleanDescriptor));
            }
        }
        #endregion Public Properties

        #region DeepCopy
        public IControlDescriptor DeepCopy()
        {
            return new CheckBoxViewDescriptor(this);
        }

        /// <summary>
        /// When the control is bound to this descriptor, its binding moves to the copy, so later
        /// edits through that control change the copy and no longer change this descriptor.
        /// </summary>
        public IControlDescriptor DeepCopy(Control control)
        {
            var descriptor = new CheckBoxViewDescriptor(this);
            if(_bindings.ContainsKey(control))
            {
                RemoveBindings(control as CheckBoxRow);
                descriptor.AddBindings(control as CheckBoxRow);
            }
            return descriptor;
        }
        #endregion DeepCopy

        #region Rendering
        public Control CreateControl(Boolean isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            // Tag points back to this descriptor, and the control starts from the current field
            // values.
            var checkBoxRow = new CheckBoxRow { Tag = this, Bounds = _bounds, Identifier = _identifier, UpdateContinuously = _updateContinuously, ReverseLogic = _reverseLogic, ParameterName = _toolParameterName.ParameterName, DeviceName = _toolParameterName.DeviceName };

            // Only design-mode controls are bound and tracked. Runtime controls get no bindings
            // and no Disposed handler.
            if(isInDesignMode) AddBindings(checkBoxRow);

            return checkBoxRow;
        }

        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo)
        {
            // Nothing is exported when the parameter is missing or read-restricted.
            var parameter = paramDoc.Parameter(_toolParameterName.ParameterName);

            if(parameter != null && !parameter.IsReadRestricted)
            {
                // The caption is appended to the caller's hierarchical name, and the value is
                // rendered as a string in the given culture.
                hierarchicalName.AddSubordinate(Identifier.ToString());
                formatter.RenderBasicParameter(hierarchicalName, parameter.ValueAsString(null, cultureInfo));
            }
        }
        #endregion

        #region Binding
        private void AddBindings(CheckBoxRow checkBoxRow)
        {
            checkBoxRow.Disposed += CheckBoxRow_Disposed;

            // These property names are the ones the collection links between this descriptor and
            // the control. Adding the same control twice throws, because Dictionary.Add rejects
            // duplicate keys.
            _bindings.Add(checkBoxRow, new BindingCollection(this, checkBoxRow, "Identifier", "Location", "Size", "ParameterName", "DeviceName", "ReverseLogic", "UpdateContinuously"));
        }

        private void RemoveBindings(CheckBoxRow checkBoxRow)
        {
            checkBoxRow.Disposed -= CheckBoxRow_Disposed;

            // The indexer throws KeyNotFoundException when the control was never bound.
            _bindings[checkBoxRow].Dispose();
            _bindings.Remove(checkBoxRow);
        }

        private void CheckBoxRow_Disposed(object sender, EventArgs e)
        {
            // Runs when a bound control is disposed, so its bindings do not outlive it.
            RemoveBindings(sender as CheckBoxRow);
        }
        #endregion

        #region ISpecificationChangeListener Members
        /// <summary>
        /// This descriptor does nothing when the specification changes.
        /// </summary>
        public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, ISynchronizeInvoke synchronizingObject)
        {
        }
        #endregion

        #region ISearchable Members
        public List<SearchResultItem> SearchText(String searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            var results = new List<SearchResultItem>();
            // A null caption gives an empty list. Otherwise the pattern is tested against the
            // caption text with the caller's options, and a match adds one result holding that
            // text.
            if(Identifier != null && Regex.IsMatch(Identifier.ToString(), searchExpression, options))
            {
                results.Add(new SearchResultItem(false, Identifier.ToString()));
            }

            return results;
        }
        #endregion

        #region ILocalizable Members
        public void AddLocalizationIndicesTo(ICollection<String> indices)
        {
            // Each descriptor contributes exactly one index: that of its caption.
            indices.Add(Identifier.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Goes through the Identifier setter, so the change is recorded and signalled. The
            // index is derived from the parameter name's path array and the default caption text.
            Identifier = new LocalizedString(Identifier.DefaultText, 
                LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Identifier.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Keeps the default text but drops the localization index, again through the setter.
            Identifier = new LocalizedString(Identifier.DefaultText);
        }
        #endregion

        public override void Specify(IGraphRenderer formatter)
        {
            // IsShared comes from the Node base class. Everything else passed is this descriptor's
            // own state.
            formatter.RenderCheckBox(_toolParameterName, Identifier, ReverseLogic, UpdateContinuously, Location, Size, IsShared);
        }
    }
}
