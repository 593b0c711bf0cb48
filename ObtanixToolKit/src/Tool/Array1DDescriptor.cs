/*
 * Array1DDescriptor holds the saved settings of a one-dimensional array display on a tool screen
 * (parameter and device name, identifier, units, element count, number format, highlight color,
 * orientation and bounds) and turns them into an Array1D control through CreateControl. Each
 * public setter builds an edit operation from the old and new value, assigns the field and then
 * passes that operation to SignalPropertyChanged. In design mode each created control is kept in
 * _bindings, and the descriptor registers as an extender provider that supplies the control's
 * Units property; the entry is dropped when the control is disposed. State round-trips through
 * GetObjectData and the serialization constructor, and SpecificationChanged or a new ParameterName
 * replaces the parameter descriptor, whose non-empty units then overwrite Units. Array1DDesigner
 * narrows and orders the properties the designer shows and offers a smart-tag list for the
 * identifier, parameter name, update mode and sharing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// <para>
    /// The Array1D Component displays a one-dimensional array of value elements.
    /// It is typically used for arrays of application parameters such as the curve tables for engine contents or maximums.
    /// </para>
    /// <para>
    /// Note: If you add a graph to a view in the toolkit, the graph must contain an array of values.
    /// </para>
    /// <para>
    /// This component is drawn on diagram and saved to file as part of screens (views) in the document configuration
    /// file.  Each instance of this component is serialized to XML under the parent "Elements" tag.
    /// </para>
    /// <para>Example XML for an Array 1D Display:
    /// <code>
    /// &lt;ToolKit_Array1DDescriptor_Animation_Settings_Port_ONE_Trip_Ramp&gt;
    /// &lt;Bounds IsEmpty="False" X="533" Y="407" Width="333" Height="110" /&gt;
    /// &lt;AnimationSetting_0&gt;1.0bool&lt;/AnimationSetting_0&gt;
    /// &lt;AnimationSetting_1&gt;0.0bool&lt;/AnimationSetting_1&gt;
    /// &lt;AnimationSetting_2&gt;0.0bool&lt;/AnimationSetting_2&gt;
    /// &lt;AnimationSetting_3&gt;0.0bool&lt;/AnimationSetting_3&gt;
    /// &lt;DeviceName_Host&gt;&lt;/DeviceName_Host&gt;
    /// &lt;FaceplateName&gt;&lt;/FaceplateName&gt;
    /// &lt;Identifier&gt;Ramp Time&lt;/Identifier&gt;
    /// &lt;ParamName&gt;-scope TknParameterScope_Custom_Device    TurbineFront\Servlink 1 Primary AppUnit.OilShutoffControl.TRPRate&lt;/ParamName&gt;
    /// &lt;Units&gt;Min&lt;/Units&gt;
    /// &lt;Elements&gt;10&lt;/Elements&gt;
    /// &lt;UpdateContinuously&gt;True&lt;/UpdateContinuously&gt;
    /// &lt;/ToolKit_Array1DDescriptor_Animation_Settings_Port_ONE_Trip_Ramp&gt;
    /// </code></para>
    /// <para>Example XML for an Array 1D Combo Box:
    /// <code>
    /// &lt;ToolKit_Array1DDescriptor_Tool_Screen_1__1_&gt;
    /// &lt;Bounds IsEmpty="False" X="533" Y="69" Width="333" Height="475" /&gt;
    /// &lt;DeviceName_Host&gt;&lt;/DeviceName_Host&gt;
    /// &lt;FaceplateName&gt;&lt;/FaceplateName&gt;
    /// &lt;HighlightColor IsEmpty="False" Alpha="255" Red="176" Green="196" Blue="222" /&gt;
    /// &lt;Identifier /&gt;
    /// &lt;NumberFormat&gt;&lt;Format&gt; 0.0;-0.0;0.0&lt;/Format&gt;&lt;/NumberFormat&gt;
    /// &lt;ParamName&gt;-scope TknParameterScope_Custom_Device    Valve1\Servlink 1 Primary AppUnit.GovernorPrimary.FuelValveLagRA.LastElemRA&lt;/ParamName&gt;
    /// &lt;Units /&gt;
    /// &lt;Elements&gt;10&lt;/Elements&gt;
    /// &lt;UpdateContinuously&gt;False&lt;/UpdateContinuously&gt;
    /// &lt;Orientation&gt;Vertical&lt;/Orientation&gt;
    /// &lt;/ToolKit_Array1DDescriptor_Tool_Screen_1__1_&gt;
    /// </code>
    /// </para>
    /// </summary>
    [Serializable]
    [ProvideProperty("Units", typeof(Array1D))]
    public class Array1DDescriptor : ToolGraph.Node, IControlDescriptor, ISerializable, IExportable, ISpecificationChangeListener, IParameterAssociate, IDeviceAssociate, ISearchable, ILocalizable, IExtenderProvider, ICompatibleTypesFilterProvider
    {
        /// <summary>
        /// Width given to each element in the default horizontal layout;
        /// DefaultHorizontalLayoutSize multiplies it by _elements.
        /// </summary>
        private const int DefaultColumnWidth = 68;
        /// <summary/>
        public const int DefaultRowHeight = 19;
        /// <summary/>
        public const int DefaultLabelHeight = 30;
        /// <summary/>
        public const int TopLeftMargin = 1;
        /// <summary/>
        public const int RightBottomMargin = 2;
        /// <summary/>
        public const int LabelLeftRightMargin = 3;
        /// <summary/>
        public const int LabelTopMargin = 1;
        /// <summary/>
        public const int LabelToArrayGridPadding = 4;
        /// <summary/>
        public const int ArrayGridBorderWidth = 2;
        /// <summary/>
        public const int MinimumColumnWidth = 18;
        /// <summary>
        /// Fixed height of the default horizontal layout, whatever the element count.
        /// </summary>
        private const int HorizontalLayoutHeight = 57;
        /// <summary>
        /// Fixed width of the default vertical layout, whatever the element count.
        /// </summary>
        private const int VerticalLayoutWidth = 75;

        /// <summary>
        /// Creates an instance of the <see cref="Array1DDescriptor"/> class.
        /// </summary>
        /// <param name="toolParameterName"/>
        /// <param name="parameterDescriptor"/>
        public Array1DDescriptor(ToolParameterName toolParameterName, ParameterDescriptor parameterDescriptor)
        {
            _toolParameterName = toolParameterName;
            // Descriptor must be assigned before _elements and _updateContinuously, because both
            // read _parameterDescriptor. Its setter also copies non-empty SID units into Units.
            Descriptor = parameterDescriptor;
            _identifier = ApplicationProperties.Singleton.DefaultParameterIdentifier(toolParameterName);
            // The parameter's data type descriptor must implement IArrayDescriptor, or this cast
            // throws InvalidCastException. The element count starts as the array's declared size.
            _elements = ((IArrayDescriptor)_parameterDescriptor.DataTypeDescriptor).Size;
            // Read-only parameters default to continuous updating, and writable ones default to
            // not updating.
            _updateContinuously = _parameterDescriptor.IsReadOnly;

            // This must follow the _elements assignment, since the default size is computed from
            // it. With 10 elements the size is 687 by 57. _boundsInitialized stays false, so the
            // first CreateControl replaces _bounds with the new control's own bounds.
            _bounds.Size = DefaultHorizontalLayoutSize;
        }

        /// <summary>
        /// Copy constructor used by both DeepCopy overloads. The copy starts with an empty
        /// _bindings, so it is bound to no control until AddBindings is called on it.
        /// </summary>
        private Array1DDescriptor(Array1DDescriptor descriptor)
        {
            _bounds = descriptor._bounds;
            _boundsInitialized = descriptor._boundsInitialized;
            // Identifier, units and tool parameter name are rebuilt through their constructors.
            // The ParameterName and DeviceName setters change _toolParameterName in place, so a
            // separate instance keeps edits on the copy from reaching the original.
            _identifier = new LocalizedString(descriptor._identifier);
            _units = new LocalizedString(descriptor._units);
            _elements = descriptor._elements;
            _updateContinuously = descriptor._updateContinuously;
            _toolParameterName = new ToolParameterName(descriptor._toolParameterName);
            // The parameter descriptor, number format and highlight color are assigned directly
            // rather than rebuilt.
            _parameterDescriptor = descriptor._parameterDescriptor;
            _numberFormat = descriptor._numberFormat;
            _highlightColor = descriptor._highlightColor;
            _orientation = descriptor._orientation;
        }

        #region IDisposable

        /// <summary/>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "ArgumentNullException removed for HelpProvider.")]
        public override void Dispose()
        {
            // For every bound control, this unhooks the Disposed handler so that disposing the
            // control later does not call RemoveBindings on a disposed descriptor, and it disposes
            // that control's binding collection.
            foreach (KeyValuePair<System.Windows.Forms.Control, BindingCollection> binding in _bindings)
            {
                binding.Key.Disposed -= Array1D_Disposed;
                binding.Value.Dispose();
            }
            // The descriptor is registered with the extender provider service only when a binding
            // was added, so it is removed only when there were bindings.
            if (_bindings.Count > 0)
            {
                ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
            }
            _bindings.Clear();
            base.Dispose();
        }
        #endregion

        #region ISerializable

        /// <summary>
        /// Initializes a new instance of the <see cref="Array1DDescriptor"/> class.
        /// Deserializes the <see cref="Array1DDescriptor"/> using the specified <paramref name="info"/> parameter.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> containing the data to deserialize the Array1DDescriptor with.</param>
        /// <param name="context">The <see cref="StreamingContext"/> object that indicates from where and to where this Array1DDescriptor is serialized or deserialized.</param>
        protected Array1DDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The context object is null when the stream was not written with a
            // DocumentSerializationContext; the version check below treats that case as the
            // current format.
            DocumentSerializationContext serializationContext = context.Context as DocumentSerializationContext;
            _toolParameterName = info.Get<ToolParameterName>("_paramName");
            _identifier = info.Get<LocalizedString>("Identifier");
            _units = info.Get<LocalizedString>("Units");
            _bounds = info.Get<Rectangle>("Bounds");
            _elements = info.GetInt32("Elements");
            _updateContinuously = info.GetBoolean("UpdateContinuously");
            _numberFormat = info.Get<NumberFormat>("NumberFormat");
            // A loaded descriptor always has saved bounds, so CreateControl applies them to the
            // control instead of adopting the control's default bounds. _parameterDescriptor is
            // not restored here and stays null until SpecificationChanged or the ParameterName
            // setter assigns it.
            _boundsInitialized = true;

            // The highlight color format depends on the document version. At version 42 the value
            // is read as a Color and converted through its ARGB value. At 43 or above, or with no
            // document context, it is read directly as a SerializableColor.
            if (serializationContext == null || serializationContext.Version >= 43)
            {
                _highlightColor = info.Get<SerializableColor>("HighlightColor");
            }
            else
            {
                Color color = info.Get<Color>("HighlightColor");
                _highlightColor = new SerializableColor((uint)color.ToArgb());
            }
            // Orientation is optional in the stream. When it is absent, _orientation keeps its
            // default of Horizontal, the enum's first member.
            if (info.CanGetValue("Orientation", typeof(ArrayOrientation)))
            {
                _orientation = (ArrayOrientation)info.GetValue("Orientation", typeof(ArrayOrientation));
            }
        }

        /// <summary/>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These key names must match the ones the serialization constructor reads. The
            // parameter name is stored under "_paramName" rather than "ParamName".
            base.GetObjectData(info, context);

            info.AddValue("_paramName", _toolParameterName);
            info.AddValue("Bounds", _bounds);
            info.AddValue("Identifier", _identifier);
            info.AddValue("Units", _units);
            info.AddValue("Elements", _elements);
            info.AddValue("UpdateContinuously", _updateContinuously);
            info.AddValue("NumberFormat", _numberFormat);
            info.AddValue("HighlightColor", _highlightColor);
            info.AddValue("Orientation", _orientation);
        }
        #endregion

        #region Properties

        /// <summary/>
        public SerializableColor HighlightColor
        {
            get
            {
                return _highlightColor;
            }
            set
            {
                // The edit operation is built before the field is overwritten, so it captures the
                // old value. Every setter below follows the same capture, assign, signal order.
                EditOperation<SerializableColor> editOperation = new EditOperation<SerializableColor>(this, "HighlightColor", _highlightColor, value);
                _highlightColor = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary/>
        public NumberFormat NumberFormat
        {
            get
            {
                return _numberFormat;
            }
            set
            {
                EditOperation<NumberFormat> editOperation = new EditOperation<NumberFormat>(this, "NumberFormat", _numberFormat, value);
                _numberFormat = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary>
        /// Gets / sets a value indicating whether parameter values are updated continuously.
        /// </summary>
        public bool UpdateContinuously
        {
            get
            {
                return _updateContinuously;
            }
            set
            {
                EditOperation<bool> editOperation = new EditOperation<bool>(this, "UpdateContinuously", _updateContinuously, value);
                _updateContinuously = value;
                SignalPropertyChanged(editOperation);
            }
        }
        /// <summary/>
        public ParameterName ParameterName
        {
            get
            {
                return _toolParameterName.ParameterName;
            }
            set
            {
                // Assigning the current name returns early, with no descriptor lookup and no edit
                // operation.
                if (_toolParameterName.ParameterName.Equals(value))
                {
                    return;
                }

                // The new name keeps the current device, so the lookup is for the same device's
                // parameter.
                ToolParameterName newToolParameterName = new ToolParameterName(DeviceName, value);
                DeviceApplications deviceApplications = (DeviceApplications)GetService(typeof(DeviceApplications));
                // If no array descriptor exists for the new name, this throws before
                // _toolParameterName changes. When the lookup succeeds, the Descriptor setter may
                // already have changed Units, with its own edit operation, before the
                // ParameterName edit operation is recorded.
                Descriptor = deviceApplications.ArrayDescriptor(newToolParameterName) ?? throw new ArgumentException("Invalid ParameterName");

                EditOperation<ParameterName> editOperation = new EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName, value);
                _toolParameterName.ParameterName = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary/>
        public DeviceName DeviceName
        {
            get
            {
                return _toolParameterName.DeviceName;
            }
            set
            {
                // Unlike ParameterName, a device change performs no descriptor lookup and no
                // equality check, so assigning the same device still records an edit operation.
                EditOperation<DeviceName> editOperation = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary/>
        public LocalizedString Identifier
        {
            get
            {
                return _identifier;
            }
            set
            {
                EditOperation<LocalizedString> editOperation = new EditOperation<LocalizedString>(this, "Identifier", _identifier, value);
                _identifier = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary/>
        public LocalizedString Units
        {
            get
            {
                return _units;
            }
            set
            {
                // The units are locked only when the current SID descriptor defines non-empty
                // units. For example, with SID units "Min", the value "Sec" throws and "Min" is
                // accepted. With no descriptor, or empty SID units, any value is accepted.
                if (_parameterDescriptor != null && !String.IsNullOrEmpty(_parameterDescriptor.Units) && !value.DefaultText.Equals(_parameterDescriptor.Units))
                {
                    throw new ArgumentException("The units are assigned in the SID and cannot be changed.");
                }
                EditOperation<LocalizedString> editOperation = new EditOperation<LocalizedString>(this, "Units", _units, value);
                _units = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary/>
        public int Elements
        {
            get
            {
                return _elements;
            }
            set
            {
                // Changing the element count does not resize _bounds; only the Orientation setter
                // recomputes the default size from _elements.
                EditOperation<int> editOperation = new EditOperation<int>(this, "Elements", _elements, value);
                _elements = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary/>
        public Point Location
        {
            get
            {
                return _bounds.Location;
            }
            set
            {
                // The bounds edit operation stores the whole old rectangle and a new rectangle
                // that keeps the current Size.
                EditBoundsOperation editOperation = new EditBoundsOperation(this, "Location", _bounds, new Rectangle(value, Size));
                _bounds.Location = value;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary/>
        public Size Size
        {
            get
            {
                return _bounds.Size;
            }
            set
            {
                // Only the width can be changed, because the height comes from the layout. For
                // example, from 687 by 57, setting 500 by 100 gives 500 by 57, while setting 687
                // by 100 returns without any change or notification.
                if (_bounds.Size.Width == value.Width)
                {
                    return;
                }
                Size newSize = new Size(value.Width, _bounds.Size.Height);
                EditBoundsOperation editOperation = new EditBoundsOperation(this, "Size", _bounds, new Rectangle(Location, newSize));
                _bounds.Size = newSize;
                SignalPropertyChanged(editOperation);
            }
        }

        /// <summary/>
        public ArrayOrientation Orientation
        {
            get
            {
                return _orientation;
            }
            set
            {
                EditOperation<ArrayOrientation> editOperation = new EditOperation<ArrayOrientation>(this, "Orientation", _orientation, value);
                _orientation = value;
                // Changing orientation discards any custom size and applies the default for the
                // new orientation using the current _elements. With 10 elements, Vertical gives 75
                // by 229.
                _bounds.Size = _orientation == ArrayOrientation.Horizontal ? DefaultHorizontalLayoutSize : DefaultVerticalLayoutSize;
                SignalPropertyChanged(editOperation);
                // The size change has no edit operation of its own, so a separate Size
                // notification follows the orientation one.
                SignalPropertyChanged(nameof(Size));
            }
        }

        /// <summary>
        /// Private setter used by the constructor, ParameterName and SpecificationChanged. The
        /// value must not be null, because its Units is read immediately.
        /// </summary>
        private ParameterDescriptor Descriptor
        {
            get
            {
                return _parameterDescriptor;
            }
            set
            {
                // The field is set before Units is assigned, so the Units setter compares against
                // this new descriptor and accepts the SID text instead of throwing.
                _parameterDescriptor = value;
                if (!String.IsNullOrEmpty(_parameterDescriptor.Units))
                {
                    Units = new LocalizedString(_parameterDescriptor.Units);
                }
            }
        }
        private Size DefaultHorizontalLayoutSize
        {
            get
            {
                // Width is _elements * 68 + 4 + 1 + 2, so 10 elements give 687. The height is
                // fixed at 57.
                return new Size(_elements * DefaultColumnWidth + LabelToArrayGridPadding + TopLeftMargin + RightBottomMargin, HorizontalLayoutHeight);
            }
        }
        private Size DefaultVerticalLayoutSize
        {
            get
            {
                // Height is _elements * 19 + 2 + 30 + 4 + 1 + 2, so 10 elements give 190 + 39 =
                // 229. The width is fixed at 75.
                return new Size(VerticalLayoutWidth, _elements * DefaultRowHeight + RightBottomMargin + DefaultLabelHeight + LabelToArrayGridPadding + LabelTopMargin + ArrayGridBorderWidth);
            }
        }
        #endregion

        /// <summary>
        /// Access the <see cref="ParameterDescriptor"/>s that are of the same type as the
        /// <see cref="Array1DDescriptor"/> parameter descriptor.
        /// </summary>
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            get
            {
                // The filter depends only on typeof(ArrayDescriptor), so every instance produces
                // the same filter, whatever its current parameter.
                return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(typeof(ArrayDescriptor));
            }
        }

        #region IControlDescriptor
        /// <summary/>
        public IControlDescriptor DeepCopy()
        {
            // The copy is not bound to any control.
            return new Array1DDescriptor(this);
        }
        /// <summary/>
        public IControlDescriptor DeepCopy(System.Windows.Forms.Control control)
        {
            Array1DDescriptor copy = new Array1DDescriptor(this);
            // When the control is bound to this descriptor, its binding moves to the copy. It is
            // removed here first, so that if this was the last binding this descriptor leaves the
            // extender provider service, and then the copy registers itself.
            if (_bindings.ContainsKey(control))
            {
                RemoveBindings(control as Array1D);
                copy.AddBindings(control as Array1D);
            }
            return copy;
        }

        /// <summary/>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Control added to the form in CreateScreen.")]
        public System.Windows.Forms.Control CreateControl(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            Array1D array1DDisplay = new Array1D();
            // Tag links the control back to the descriptor that created it.
            array1DDisplay.Tag = this;
            array1DDisplay.Identifier = _identifier;
            array1DDisplay.UnitsText = _units;
            array1DDisplay.Elements = _elements;
            array1DDisplay.UpdateContinuously = _updateContinuously;
            array1DDisplay.ParameterName = _toolParameterName.ParameterName;
            array1DDisplay.DeviceName = _toolParameterName.DeviceName;
            array1DDisplay.NumberFormat = _numberFormat;
            array1DDisplay.HighlightColor = _highlightColor;
            // Saved or previously adopted bounds are applied to the control. Otherwise the
            // descriptor takes the control's default bounds once, and later controls reuse them.
            if (_boundsInitialized)
            {
                array1DDisplay.Bounds = _bounds;
            }
            else
            {
                _bounds = array1DDisplay.Bounds;
                _boundsInitialized = true;
            }

            // Bindings and the extender registration exist only for design-mode controls; runtime
            // controls are not tracked in _bindings.
            if (isInDesignMode)
            {
                AddBindings(array1DDisplay);
            }

            return array1DDisplay;
        }

        /// <summary/>
        public void Export(IParameterDocument paramDoc, ParameterName hierarchicalName, IExportFormatter formatter, CultureInfo cultureInfo)
        {
            IArrayParameter arrayParameter = paramDoc.GetArrayParameter(_toolParameterName.ParameterName);
            // Parameters that cannot be found, or whose reads are restricted, are left out of the
            // export without error.
            if (arrayParameter != null && !arrayParameter.IsReadRestricted && !arrayParameter.IsReadRestricted)
            {
                // The hierarchical name is cloned, so adding the identifier does not change the
                // caller's name.
                ParameterName name = hierarchicalName.Clone();
                name.AddSubordinate(Identifier.ToString());
                // The values are formatted with this descriptor's number format string and the
                // caller's culture, and the units are passed as display text.
                formatter.RenderArrayParameter(name, arrayParameter.FormattedValues(NumberFormat.ToString(), cultureInfo), Units.ToString());
            }
        }

        #endregion

        #region ExtenderProvider

        /// <summary/>
        public bool CanExtend(object extendee)
        {
            // Only Array1D controls that this descriptor created in design mode, and that are
            // still bound, get the provided Units property.
            return extendee is Array1D && _bindings.ContainsKey(extendee as Array1D);
        }
        #endregion

        #region Provided Properties

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "This is the name of the provided property (i.e. the extended property)."), SuppressMessage("Semiodesk.CSharpMustUnderstandExtenderProvidedPropertiesRuleID", "CSSM1001:CSharpMustUnderstandExtenderProvidedPropertiesRuleName", Justification = "Matches pattern in .Net FCL. If change needed, replace pattern in .Net FCL.")]
        public void SetUnits(System.Windows.Forms.Control array1D, LocalizedString value)
        {
            // The value goes through the Units setter first, so a change rejected by the SID units
            // throws before the control's text changes.
            Units = value;
            ((Array1D)array1D).UnitsText = Units;
        }

        /// <summary/>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "This is the name of the provided property (i.e. the extended property)."), SuppressMessage("Semiodesk.CSharpMustUnderstandExtenderProvidedPropertiesRuleID", "CSSM1001:CSharpMustUnderstandExtenderProvidedPropertiesRuleName", Justification = "Matches pattern in .Net FCL. If change needed, replace pattern in .Net FCL."), Category("Appearance")]
        public LocalizedString GetUnits(System.Windows.Forms.Control array1D)
        {
            return Units;
        }
        #endregion

        #region Extender Support

        /// <summary>
        /// Adds one design-time binding for a control. Dictionary.Add throws if the control is
        /// already bound, which makes a second call for the same control fail.
        /// </summary>
        private void AddBindings(Array1D array1D)
        {
            // The Disposed handler lets the binding remove itself when the designer disposes the
            // control.
            array1D.Disposed += Array1D_Disposed;
            ExtenderProviderService.Singleton.AddExtenderProvider(this);
            // The property names given here are descriptor properties; Units is not among them
            // because it is supplied through SetUnits and GetUnits.
            _bindings.Add(array1D, new BindingCollection(this, array1D,
                "Location",
                "Size",
                "ParameterName",
                "DeviceName",
                "Identifier",
                "NumberFormat",
                "UpdateContinuously",
                "HighlightColor"));
        }

        /// <summary>
        /// Reverses AddBindings. The control must be bound, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        private void RemoveBindings(Array1D array1D)
        {
            array1D.Disposed -= Array1D_Disposed;
            _bindings[array1D].Dispose();
            _bindings.Remove(array1D);
            // The extender provider registration is dropped only when the last bound control is
            // removed.
            if (_bindings.Count == 0)
            {
                ExtenderProviderService.Singleton.RemoveExtenderProvider(this);
            }
        }

        private void Array1D_Disposed(object sender, EventArgs e)
        {
            // Called only for controls hooked in AddBindings, so the sender is a bound Array1D.
            RemoveBindings(sender as Array1D);
        }

        #endregion

        #region ISpecificationChangeListener

        /// <summary/>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "deviceApplications inaccessible due to protection level.")]
        public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, System.ComponentModel.ISynchronizeInvoke synchronizingObject)
        {
            // The lookup uses the full tool parameter name, including the device. A null result
            // keeps the current descriptor. The Equals check avoids re-running the Descriptor
            // setter, and so re-applying the SID units, when nothing changed.
            ParameterDescriptor newParameterDescriptor = deviceApplications.ParameterDescriptor(_toolParameterName);
            if (newParameterDescriptor != null && !newParameterDescriptor.Equals(Descriptor))
            {
                Descriptor = newParameterDescriptor;
            }
        }
        #endregion

        #region ISearchable

        /// <summary/>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Contract established event though Identifier and Units are always assigned.")]
        public List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument)
        {
            // The result holds at most two items: one for a matching identifier and one for
            // matching units. The parameter document is not consulted.
            List<SearchResultItem> searchResults = new List<SearchResultItem>();
            // Regex.IsMatch throws ArgumentException when searchExpression is not a valid pattern.
            if (Identifier != null && Regex.IsMatch(Identifier.ToString(), searchExpression, options))
            {
                searchResults.Add(new SearchResultItem(false, Identifier.ToString()));
            }
            if (Units != null && Regex.IsMatch(Units.ToString(), searchExpression, options))
            {
                searchResults.Add(new SearchResultItem(false, Units.ToString()));
            }
            return searchResults;
        }
        #endregion

        #region ILocalizable

        /// <summary/>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Contract established event through LocalizedString's LocalizationIndex property.")]
        public void AddLocalizationIndicesTo(ICollection<string> indices)
        {
            // Both indices are added even when a string has no localization index assigned.
            indices.Add(Identifier.LocalizationIndex);
            indices.Add(Units.LocalizationIndex);
        }

        /// <summary/>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", Justification = "Return value is used after if-then-else statement.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Identifier and Units guaranteed to be assigned by constructors.")]
        public void AssignLocalizationIndices()
        {
            // The index is keyed by the parameter name's parts and the default text. Going through
            // the setters gives each replacement its own edit operation, and the units still pass
            // the SID check.
            Identifier = new LocalizedString(Identifier.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Identifier.DefaultText));
            Units = new LocalizedString(Units.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Units.DefaultText));
        }

        /// <summary/>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Identifier and Units guaranteed to be assigned by constructors.")]
        public void ClearLocalizationIndices()
        {
            // Rebuilding from the default text alone drops the localization indices but keeps the
            // visible text.
            Identifier = new LocalizedString(Identifier.DefaultText);
            Units = new LocalizedString(Units.DefaultText);
        }
        #endregion

        #region Formatting

        /// <summary/>
        public override void Specify(IGraphRenderer formatter)
        {
            // The renderer receives the drawing color rather than the serializable wrapper, along
            // with the shared flag from the base node. Orientation is not passed.
            formatter.RenderArray1D(_toolParameterName, Identifier, NumberFormat, Units, UpdateContinuously, HighlightColor.DrawingColor, Location, Size, IsShared);
        }

        #endregion

        #region Private Fields

        private Rectangle _bounds;
        private ToolParameterName _toolParameterName;
        private ParameterDescriptor _parameterDescriptor;
        private LocalizedString _identifier;
        /// <summary>
        /// Starting as an empty LocalizedString keeps Units non-null for newly constructed
        /// descriptors that get no SID units.
        /// </summary>
        private LocalizedString _units = new LocalizedString(String.Empty);
        private int _elements;
        private bool _updateContinuously;
        private NumberFormat _numberFormat = new NumberFormat();
        /// <summary>
        /// Default highlight color given as alpha, red, green and blue. Documents that store a
        /// HighlightColor override it.
        /// </summary>
        private SerializableColor _highlightColor = new SerializableColor(255, 176, 196, 222);
        /// <summary>
        /// Defaults to Horizontal, which matches the horizontal default size set by the public
        /// constructor.
        /// </summary>
        private ArrayOrientation _orientation;
        /// <summary>
        /// False until bounds come from a saved document or from the first created control;
        /// CreateControl reads it to decide which way bounds are copied.
        /// </summary>
        private bool _boundsInitialized;

        /// <summary/>
        public enum ArrayOrientation
        {
            /// <summary/>
            Horizontal,
            /// <summary/>
            Vertical
        }
        #endregion

        /// <summary>
        /// Maps each bound design-mode control to its binding collection. It is filled by
        /// AddBindings and emptied by RemoveBindings and Dispose.
        /// </summary>
        private readonly Dictionary<System.Windows.Forms.Control, BindingCollection> _bindings = new Dictionary<System.Windows.Forms.Control, BindingCollection>();
    }

    /// <summary>
    /// Designer for Array1D controls that turns off drag and drop, shows only a fixed list of
    /// properties and provides the smart-tag action list.
    /// </summary>
    internal class Array1DDesigner : ShareableControlDesigner
    {
        private DesignerActionListCollection _actionLists;

        public Array1DDesigner()
        { }

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            // Called after base initialization so that drag and drop is disabled for every Array1D
            // component.
            EnableDragDrop(false);
        }

        public override DesignerActionListCollection ActionLists
        {
            get
            {
                // The action list is built once, on first request, and reused for every later
                // request.
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new Array1DActionList(Component));
                }
                return _actionLists;
            }
        }

        protected override void PostFilterProperties(IDictionary properties)
        {
            // These names are kept in this order when the dictionary is rebuilt, and every other
            // property is removed from the designer's view.
            string[] propertiesToMove =
            {
                "Size",
                "Location",
                "ParameterName",
                "DeviceName",
                "Identifier",
                "NumberFormat",
                "UpdateContinuously",
                "HighlightColor",
                "Units",
                "Width",
                "Height",
                "Top",
                "Left"
            };

            // All descriptors are read out before the dictionary is cleared; clearing first would
            // lose them.
            PropertyDescriptor[] propertyDescriptors = new PropertyDescriptor[propertiesToMove.Length];
            for (int i = 0; i < propertiesToMove.Length; ++i)
            {
                propertyDescriptors[i] = (PropertyDescriptor)properties[propertiesToMove[i]];
            }

            properties.Clear();
            for (int i = 0; i < propertiesToMove.Length; ++i)
            {
                // Reinserting by name restores only the listed properties before the base class
                // applies its own filtering.
                properties[propertiesToMove[i]] = propertyDescriptors[i];
            }
            base.PostFilterProperties(properties);
        }
        private class Array1DActionList : ParameterNameShareableDesignerActionList
        {
            /// <summary>
            /// The action list reads and writes the control directly; _array1D is null when the
            /// component is not an Array1D.
            /// </summary>
            public Array1DActionList(IComponent component) : base(component)
            {
                _array1D = component as Array1D;
            }

            public override DesignerActionItemCollection GetSortedActionItems()
            {
                DesignerActionItemCollection items = new DesignerActionItemCollection();
                // The identifier can be edited from the smart tag only while it has no
                // localization index, so localized identifiers are not replaced here.
                if (String.IsNullOrEmpty(_array1D.Identifier.LocalizationIndex))
                {
                    items.Add(new DesignerActionPropertyItem("Identifier", "Identifier", "Appearance"));
                }
                items.Add(new DesignerActionPropertyItem("ParameterName", "Parameter Name", "Data"));
                items.Add(new DesignerActionPropertyItem("UpdateContinuously", "Update Continuously", "Behavior"));

                // The designer calls the method named "ShareControl" on this action list when the
                // user picks "Sharing...".
                items.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));
                return items;
            }

            #region Properties

            public bool UpdateContinuously
            {
                get
                {
                    return _array1D.UpdateContinuously;
                }
                set
                {
                    _array1D.UpdateContinuously = value;
                }
            }

            public String Identifier
            {
                get
                {
                    return _array1D.Identifier.ToString();
                }
                set
                {
                    // The new text is wrapped in a LocalizedString without a localization index,
                    // so any index on the previous identifier is dropped.
                    _array1D.Identifier = new LocalizedString(value);
                }
            }

            [Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
            public ParameterName ParameterName
            {
                get
                {
                    return _array1D.ParameterName;
                }
                set
                {
                    _array1D.ParameterName = value;
                }
            }
            #endregion

            #region Private Fields

            private Array1D _array1D;

            #endregion
        }
    }
}
