/*
 * Models a reference line on a tool graph whose value is either a fixed constant or a live numeric
 * device parameter. Serialization writes only the fields the current Type needs, and the
 * deserializing constructor reads back the same subset, converting older stored name and colour
 * formats. For parameter lines, Register hands the node to a parameter-document registry.
 * ParametersAvailable then looks up and checks the parameter, SecurityLevelChanged subscribes to
 * its updates (polled or read once), and ValueUpdated parses each new reading into _value.
 * Property setters create an EditOperation holding the old and new value, raise
 * ReferenceLineChanged and then forward the change to the Node base.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid.Descriptors;
using Obtanix.Sid;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool.ReferenceLine
{
    [Serializable, TypeConverter(typeof(ExpandableObjectConverter))]
    public class ReferenceLine : Node, ISerializable, IParameterDocumentUser, IParameterDocumentUserRegistryUser, ISpecificationChangeListener, IParameterAssociate, IDeviceAssociate, INotifyPropertyChanged, ICompatibleTypesFilterProvider
    {
        #region Interface

        /// <summary>
        /// Raised for every change made through the property setters, and once when a bound
        /// parameter first becomes valued after being bound; subscribers receive this line.
        /// </summary>
        public event Action<ReferenceLine> ReferenceLineChanged;

        /// <summary>
        /// Leaves the field defaults: a Constant line with value 0, a white colour and no parameter
        /// name.
        /// </summary>
        internal ReferenceLine()
        {
        }

        /// <summary>
        /// The copy gets the type, constant, a separate ToolParameterName, the update flag and the
        /// colour; the bound parameter, the last parsed value and the error flags stay at their
        /// defaults, so the copy shows no live value until it is bound again.
        /// </summary>
        public ReferenceLine DeepCopy()
        {
            return new ReferenceLine(this);
        }

        /// <summary>
        /// Reads exactly the key set GetObjectData writes: _constantValue for Constant lines, or
        /// the parameter name and update flag for Parameter lines, plus the colour in every case.
        /// </summary>
        public ReferenceLine(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // When the context object is absent or of another type, this is null and the current
            // colour format is assumed.
            var deepCopyContext = context.Context as DocumentSerializationContext;
            _referenceLineType = info.Get<ReferenceLineType>("_referenceLineType");
            if(_referenceLineType.Equals(ReferenceLineType.Constant))
            {
                _constantValue = info.GetSingle("_constantValue");
            }
            else
            {
                // Backwards-compatibility support for ToolParameterName
                if (info.CanGetValue<ToolParameterName>("_parameterName"))
                {
                    _toolParameterName = info.Get<ToolParameterName>("_parameterName");
                }
                else
                {
                    // Older data held a bare ParameterName under this key, which is wrapped in a
                    // ToolParameterName with null as its first argument.
                    _toolParameterName = new ToolParameterName(null, info.Get<ParameterName>("_parameterName"));
                }

                _updateContinuously = info.GetBoolean("_updateContinuously");
            }
            
            // Data from document version 43 onward stores a SerializableColor; older documents
            // stored a System.Drawing.Color under the same key.
            if(deepCopyContext == null || deepCopyContext.Version >= 43)
            {
                _referenceLineColor = info.Get<SerializableColor>("_referenceLineColor");
            }
            else
            {
                var color = info.Get<Color>("_referenceLineColor");
                // ToArgb gives a signed int that the cast reinterprets bit for bit; opaque white,
                // for example, is -1 as int and 0xFFFFFFFF as UInt32.
                _referenceLineColor = new SerializableColor((UInt32)color.ToArgb());
            }
        }

        /// <summary>
        /// Only the active branch is written, so saving after switching Type drops the other
        /// branch's values; on reload they take their field defaults.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("_referenceLineType", _referenceLineType);
            if (_referenceLineType.Equals(ReferenceLineType.Constant))
            {
                info.AddValue("_constantValue", _constantValue);
            }
            else
            {
                info.AddValue("_parameterName", _toolParameterName);
                info.AddValue("_updateContinuously", _updateContinuously);
            }

            info.AddValue("_referenceLineColor", _referenceLineColor);
        }

        [Description("If the type of the reference line is a constant then this value is used to define the reference line value, otherwise it is ignored.")]
        [Category("Data")] [DefaultValue(0.0)]
        public float? ConstantValue
        {
            get
            {
                // Parameter lines report no constant, so Specify passes null for them.
                if(!Type.Equals(ReferenceLineType.Constant))
                {
                    return null;
                }

                return _constantValue;
            }

            // A value is required, because value.Value is read unconditionally. The EditOperation
            // is built before the assignment so it captures the previous constant.
            set
            {
                var operation = new EditOperation<float?>(this, "ConstantValue", _constantValue, value);
                _constantValue = value.Value;
                SignalPropertyChanged(operation);
            }
        }

        #endregion

        #region IReferenceLine

        [Browsable(false)]
        public float Value
        {
            // Parameter lines return the last successfully parsed reading; this is 0 until the
            // first parse and keeps its old value after a parse failure or an unbind.
            get
            {
                if (_referenceLineType.Equals(ReferenceLineType.Constant))
                {
                    return _constantValue;
                }

                return _value;
            }
        }

        [Browsable(false)]
        public string Label
        {
            get
            {
                // Constant lines use the float's current-culture text; parameter lines use the
                // parameter name's text.
                if(_referenceLineType.Equals(ReferenceLineType.Constant))
                {
                    return ConstantValue.ToString();
                }

                return ParameterName.ToString();
            }
        }

        #endregion

        #region IPublicReferenceLineFields

        public enum ReferenceLineType
        {
            Constant,
            Parameter
        }

        [Description("What type of a value is used, either a parameter driven value, or a constant value.")]
        [DisplayName("Reference Line Type")]
        [Category("Data")]
        public ReferenceLineType Type
        {
            get { return _referenceLineType; }
            // Uses the label variant because Label depends on Type. Register and Unregister test
            // the current Type, so a line registered as Parameter must still be Parameter when it
            // is unregistered.
            set
            {
                var operation = new EditOperation<ReferenceLineType>(this, "Type", _referenceLineType, value);
                _referenceLineType = value;
                SignaLabelPropertyChanged(operation);
            }
        }

        [Category("Behavior"), DisplayName("Update Continuously"), Description("If set to True, causes the parameter value to be updated at a predefined rate.")]
        public bool UpdateContinuously
        {
            get { return _updateContinuously; }
            // Read only in SecurityLevelChanged, so a change here takes effect the next time that
            // method runs.
            set
            {
                var operation = new EditOperation<bool>(this, "UpdateContinuously", _updateContinuously, value);
                _updateContinuously = value;
                SignalPropertyChanged(operation);
            }
        }

        [Description("Reference line color.")]
        [DisplayName("Reference Line Color")]
        [Category("Appearance")]
        public SerializableColor ReferenceLineColor
        { 
            get { return _referenceLineColor; }
            set
            {
                var operation = new EditOperation<SerializableColor>(this, "ReferenceLineColor", _referenceLineColor, value);
                _referenceLineColor = value;
                SignalPropertyChanged(operation);
            }
        }
        #endregion

        #region Parameter

        [Browsable(false)]
        public bool IsValued
        {
            // With no bound parameter, Constant lines count as valued and Parameter lines do not;
            // a bound parameter decides on its own.
            get
            {
                if (_parameter == null)
                {
                    if(Type.Equals(ReferenceLineType.Constant))
                    {
                        return true;
                    }

                    return false;
                }
                return _parameter.IsValued;
            }
        }

        [Browsable(false)]
        public bool ParameterDoesNotExist
        {
            get
            {
                // The flag is set by ParametersAvailable and cleared by ParametersUnavailable, and
                // is only reported for Parameter lines.
                return Type != ReferenceLineType.Constant && _parameterDoesNotExist;
            }
        }

        [Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application."), DisplayName("Parameter Name"), Editor(typeof(FilteredParameterDescriptorEditor), typeof(System.Drawing.Design.UITypeEditor)), Category("Data")]
        public ParameterName ParameterName
        {
            get
            {
                if (_toolParameterName != null)
                {
                    return _toolParameterName.ParameterName;
                }
                return null;
            }
            set
            {
                // Creates a holder on demand, so the EditOperation records NullParameterName
                // rather than null as the old name.
                if(_toolParameterName == null)
                {
                    _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
                }

                var operation = new EditOperation<ParameterName>(this, "ParameterName", _toolParameterName.ParameterName, value);
                // Changes the name in place without rebinding; the live parameter follows only on
                // the next ParametersAvailable call.
                _toolParameterName.ParameterName = value;
                SignaLabelPropertyChanged(operation);
            }
        }

        [DisplayName("Device"), Description("The name of the device that provides the parameter."), Category("Data"), Editor(typeof(DeviceNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public DeviceName DeviceName
        {
            get
            {
                if (_toolParameterName != null)
                {
                    return _toolParameterName.DeviceName;
                }
                return null;
            }
            // Same on-demand holder as ParameterName; plain notification is enough because Label
            // does not use the device.
            set
            {
                if(_toolParameterName == null)
                {
                    _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
                }

                var operation = new EditOperation<DeviceName>(this, "DeviceName", _toolParameterName.DeviceName, value);
                _toolParameterName.DeviceName = value;
                SignalPropertyChanged(operation);
            }
        }

        [Browsable(false)]
        public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
        {
            // Accepts the same three descriptor types that ParameterIsCompatible checks, so the
            // editor offers only parameters that binding will accept; the two lists must change
            // together.
            get
            {
                return CompatibleParameterDescriptorsProvider.FilterOnDataTypeDescriptor(
                    typeof(FloatDescriptor),
                    typeof(IntegerDescriptor),
                    typeof(FixedRealDescriptor)
                    );
            }
        }

        #endregion

        #region Private Methods
        
        /// <summary>
        /// Needs a non-null _toolParameterName and looks the parameter up by its ParameterName part
        /// alone. Missing, incompatible or hidden parameters put the line in error state; otherwise
        /// SecurityLevelChanged attaches it.
        /// </summary>
        public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            _parameter = paramDocument.Parameter(_toolParameterName.ParameterName);
            // The || order matters: ParameterIsCompatible dereferences _parameter, so it is only
            // evaluated once the null test has failed.
            _parameterDoesNotExist = _parameter == null || !ParameterIsCompatible || _parameter.IsHidden;
            if (_parameterDoesNotExist)
            {
                SetInErrorState();
            }
            else
            {
                SecurityLevelChanged(pollingGroup);
            }
        }

        /// <summary>
        /// Detaches from the polling group and the update event before dropping the binding.
        /// Resetting the valued flag lets the next bind raise ReferenceLineChanged again on its
        /// first valued update.
        /// </summary>
        public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            if (_parameter != null)
            {
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter = null;
            }

            _previousParameterValueState = false;
            _parameterDoesNotExist = false;
        }

        /// <summary>
        /// Read-restricted parameters are unsubscribed and leave polling. Otherwise the line
        /// subscribes and then either joins the polling group (continuous) or asks for one single
        /// update.
        /// </summary>
        public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
        {
            if(_parameter == null)
            {
                return;
            }

            if (_parameter.IsReadRestricted)
            {
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.RemoveFromPollingGroup(pollingGroup, this);
            }
            else
            {
                // The handler is removed first, so repeated calls while not restricted subscribe
                // it only once.
                _parameter.ValueUpdated -= ValueUpdated;
                _parameter.ValueUpdated += ValueUpdated;
                if(_updateContinuously)
                {
                    _parameter.AddToPollingGroup(pollingGroup, this);
                }
                else
                {
                    _parameter.UpdateValue();
                }
            }
        }

        /// <summary>
        /// Only Parameter lines are registered; Constant lines need no parameter document.
        /// </summary>
        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            if(Type.Equals(ReferenceLineType.Parameter))
            {
                registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
            }
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            if (Type.Equals(ReferenceLineType.Parameter))
            {
                registrationService.UnregisterParameterDocumentUser(this);
            }
        }

        /// <summary>
        /// Precondition: _parameter is non-null.
        /// </summary>
        private bool ParameterIsCompatible
        {
            get { return _parameter.Descriptor.DataTypeDescriptor is FloatDescriptor || _parameter.Descriptor.DataTypeDescriptor is IntegerDescriptor || _parameter.Descriptor.DataTypeDescriptor is FixedRealDescriptor; }
        }

        /// <summary>
        /// Clearing the binding makes IsValued false for Parameter lines and makes ValueUpdated
        /// ignore any update still queued.
        /// </summary>
        private void SetInErrorState()
        {
            _parameter = null;
        }

        private void NotifyReferenceLineChanged()
        {
            if(ReferenceLineChanged != null)
            {
                ReferenceLineChanged(this);
            }
        }

        /// <summary>
        /// The first valued update raises ReferenceLineChanged before parsing, so listeners see the
        /// previous Value at that moment. Both the formatting and the parse use the current
        /// culture, so "12,5" under a comma-decimal culture becomes 12.5. Unparsable text keeps the
        /// previous _value.
        /// </summary>
        private void ValueUpdated(IUpdateValue parameter)
        {
            if(_parameter == null)
            {
                return;
            }

            if(!_previousParameterValueState && _parameter.IsValued)
            {
                NotifyReferenceLineChanged();
                _previousParameterValueState = true;
            }

            try
            {
                if(_parameter.IsValued)
                {
                    string str = _parameter.ValueAsString(null, CultureInfo.CurrentCulture);
                    _value = float.Parse(str, NumberFormatInfo.CurrentInfo);
                }
            }
            catch (FormatException)
            {
            }
        }
        #endregion

        #region Copy Constructor

        private ReferenceLine(ReferenceLine referenceLine)
        {
            _referenceLineType = referenceLine._referenceLineType;
            _constantValue = referenceLine._constantValue;
            // A new ToolParameterName is made so that editing the copy's name or device leaves the
            // source's unchanged.
            _toolParameterName = referenceLine._toolParameterName == null ? null : new ToolParameterName(referenceLine._toolParameterName);
            _updateContinuously = referenceLine._updateContinuously;
            _referenceLineColor = referenceLine._referenceLineColor;
        }

        #endregion

        #region SpecificationChangeListener

        /// <summary>
        /// Does nothing; a specification change does not affect this line.
        /// </summary>
        public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, System.ComponentModel.ISynchronizeInvoke synchronizingObject)
        { }

        #endregion

        #region Graph Node

        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderReferenceLine(_toolParameterName, ConstantValue, Type, ReferenceLineColor.DrawingColor, UpdateContinuously);
        }

        /// <summary>
        /// ReferenceLineChanged fires before the base node's property notification.
        /// </summary>
        private void SignalPropertyChanged<T>(EditOperation<T> operation)
        {
            NotifyReferenceLineChanged();
            base.SignalPropertyChanged(operation);
        }

        /// <summary>
        /// Label is computed, so it gets its own change notification by name after the edited
        /// property's.
        /// </summary>
        private void SignaLabelPropertyChanged<T>(EditOperation<T> operation)
        {
            SignalPropertyChanged(operation);
            base.SignalPropertyChanged("Label");
        }

        #endregion

        #region Private Data Members

        /// <summary>
        /// Null while unbound, in error state or after ParametersUnavailable.
        /// </summary>
        private IBasicParameter _parameter;
        private ToolParameterName _toolParameterName;
        /// <summary>
        /// Last reading parsed from the parameter; only Value reads it.
        /// </summary>
        private float _value;

        private float _constantValue = 0.0f;
        private bool _parameterDoesNotExist;
        private ReferenceLineType _referenceLineType = ReferenceLineType.Constant;
        /// <summary>
        /// True once ReferenceLineChanged has fired for the first valued update since the last
        /// bind.
        /// </summary>
        private bool _previousParameterValueState;
        private bool _updateContinuously;
        private SerializableColor _referenceLineColor = new SerializableColor(Color.White);

        #endregion
    }
}
