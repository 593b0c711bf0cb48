/*
 * A plot point whose X and Y each come from an IDataValue. Text that parses as a double becomes a
 * constant; other text becomes a variable value built with the device-applications service. The
 * point re-raises its values' ValueChanged as its own event and turns their StatusChanged into a
 * "Status" property change. Listeners are wired by the two public constructors, and after
 * deserialization by OnDeserialization, because the serialization constructor only restores the
 * two values. Register stores the registry and polling-group delegate and passes them to each
 * value that is a registry user, and the XValue and YValue setters move that registration when
 * they swap a value.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.PlottingData
{
    [Serializable]
    public class DataPoint : Node, ISerializable, INotifyPropertyChanged, IDeserializationCallback
    {
        private IDataValue _xDataValue;
        private IDataValue _yDataValue;
        private ParameterDocumentUserRegistry _parameterDocumentRegistrationService;
        private ParameterDocumentUserRegistry.PollingGroupProviderDelegate _pollingGroupProviderDelegate;

        public event System.Action ValueChanged;

        public DataPoint(double x, double y)
        {
            // The inner constant is only copied from, so the stored value is a fresh constant
            // holding x.
            _xDataValue = new ConstantDataValue(new ConstantDataValue(x));
            _yDataValue = new ConstantDataValue(new ConstantDataValue(y));
            InitializeValueChangedListeners();
            InitializeStatusChangedListeners();
        }

        public DataPoint(DataPoint dataPoint)
        {
            // Clone gives the copy its own value objects, so events on the copy's values do not
            // reach the source point.
            _xDataValue = dataPoint._xDataValue.Clone();
            _yDataValue = dataPoint._yDataValue.Clone();
            InitializeValueChangedListeners();
            InitializeStatusChangedListeners();
        }

        /// <summary>
        /// No listeners are hooked here; OnDeserialization wires them once the object graph is
        /// complete.
        /// </summary>
        internal DataPoint(SerializationInfo info, StreamingContext context)
            :base(info, context)
        {
            _xDataValue = info.Get<IDataValue>("_xDataValue");
            _yDataValue = info.Get<IDataValue>("_yDataValue");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_xDataValue", _xDataValue);
            info.AddValue("_yDataValue", _yDataValue);
        }

        public void OnDeserialization(object sender)
        {
            InitializeValueChangedListeners();
            InitializeStatusChangedListeners();
        }

        public double X
        {
            // The nullable cast throws InvalidOperationException when X has no value, so callers
            // should check IsValued first.
            get { return (double)_xDataValue.Value; }
        }

        public double Y
        {
            get { return (double)_yDataValue.Value; }
        }

        public bool IsValued
        {
            get { return (_xDataValue.Value != null && _yDataValue.Value != null); }
        }

        public ParameterStatus Status
        {
            get
            {
                // Flags of both values are combined and then reduced to one by a fixed priority:
                // Adjusting, Loading, OutOfRange, Invalid, Minimum, Maximum. For example, X
                // Minimum and Y Loading gives Loading.
                ParameterStatus status = _xDataValue.Status | _yDataValue.Status;

                if (status.HasFlag(ParameterStatus.Adjusting))
                    return ParameterStatus.Adjusting;
                if (status.HasFlag(ParameterStatus.Loading))
                    return ParameterStatus.Loading;
                if (status.HasFlag(ParameterStatus.OutOfRange))
                    return ParameterStatus.OutOfRange;
                if (status.HasFlag(ParameterStatus.Invalid))
                    return ParameterStatus.Invalid;
                if (status.HasFlag(ParameterStatus.Minimum))
                    return ParameterStatus.Minimum;
                if (status.HasFlag(ParameterStatus.Maximum))
                    return ParameterStatus.Maximum;

                return ParameterStatus.None;
            }
        }


        public string XValue
        {
            get { return _xDataValue.ToString(); }
            set
            {
                // The edit operation is built before anything changes, so it keeps the old text
                // next to the new one.
                IEditOperation<string> editOperation = new EditOperation<string>(this, "XValue", _xDataValue?.ToString(), value);
                // Blank text gives null, which leaves the current value in place, yet the edit is
                // still recorded and Status still signalled below.
                IDataValue newValue = GetDataValue(value);
                if (newValue != null)
                {
                    // The old value is detached from events and the registry before the swap, so
                    // it no longer raises changes into this point.
                    _xDataValue.ValueChanged -= SignalDataValueChanged;
                    _xDataValue.StatusChanged -= SignalStatusChanged;
                    UnregisterDataValue(_xDataValue);
                    _xDataValue = newValue;
                    _xDataValue.ValueChanged += SignalDataValueChanged;
                    _xDataValue.StatusChanged += SignalStatusChanged;
                    // Passes whatever registry is stored, which is null until Register has been
                    // called.
                    RegisterDataValue(_xDataValue);
                    SignalDataValueChanged();
                }
                SignalPropertyChanged(editOperation);
                SignalStatusChanged();
            }
        }

        public string YValue
        {
            get { return _yDataValue.ToString(); }
            set
            {
                // The same swap sequence as XValue, applied to the Y value.
                IEditOperation<string> editOperation = new EditOperation<string>(this, "YValue", _yDataValue?.ToString(), value);
                IDataValue newValue = GetDataValue(value);
                if (newValue != null)
                {
                    _yDataValue.ValueChanged -= SignalDataValueChanged;
                    _yDataValue.StatusChanged -= SignalStatusChanged;
                    UnregisterDataValue(_yDataValue);
                    _yDataValue = newValue;
                    _yDataValue.ValueChanged += SignalDataValueChanged;
                    _yDataValue.StatusChanged += SignalStatusChanged;
                    RegisterDataValue(_yDataValue);
                    SignalDataValueChanged();
                }
                SignalPropertyChanged(editOperation);
                SignalStatusChanged();
            }
        }

        /// <summary>
        /// Turns entered text into a value. For example, "12.5" becomes a constant 12.5 (parsed
        /// with the current culture), and non-numeric text goes to VariableDataValue. Any exception
        /// from that construction is replaced by an ArgumentException with the expected name
        /// format.
        /// </summary>
        private IDataValue GetDataValue(string valueString)
        {
            if (string.IsNullOrWhiteSpace(valueString))
                return null;

            double dValue;
            if (double.TryParse(valueString, out dValue))
                return new ConstantDataValue(dValue);

            try
            {
                // The provider is looked up through this node's own GetService.
                return new VariableDataValue(valueString, (IDeviceApplicationsProvider)GetService(typeof(IDeviceApplicationsProvider)));
            }
            catch (Exception)
            {
                throw new ArgumentException("DataPoint name must be in the format DeviceName.ParameterName");
            }
        }

        private void RegisterDataValue(IDataValue dataValue)
        {
            // Only values that are registry users take part; any other value is skipped.
            var unregisteredValue = dataValue as IParameterDocumentUserRegistryUser;
            if (unregisteredValue != null)
                unregisteredValue.Register(_parameterDocumentRegistrationService, _pollingGroupProviderDelegate);
        }

        private void UnregisterDataValue(IDataValue dataValue)
        {
            var registeredValue = dataValue as IParameterDocumentUserRegistryUser;
            if (registeredValue != null)
                registeredValue.Unregister(_parameterDocumentRegistrationService);
        }

        private void SignalDataValueChanged()
        {
            System.Action handler = ValueChanged;
            if (handler != null)
                handler();
        }

        private void SignalStatusChanged()
        {
            SignalPropertyChanged("Status");
        }
        #region IParameterDocumentUserRegistryUser Members

        /// <summary>
        /// The registry and delegate are stored so that values assigned later through XValue or
        /// YValue can be registered as well.
        /// </summary>
        public void Register(ParameterDocumentUserRegistry registrationService, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
        {
            _parameterDocumentRegistrationService = registrationService;
            _pollingGroupProviderDelegate = pollingGroupProvider;

            RegisterDataValue(_xDataValue);
            RegisterDataValue(_yDataValue);
        }

        public void Unregister(ParameterDocumentUserRegistry registrationService)
        {
            // Does nothing unless registered, and it unregisters from the stored registry rather
            // than from the argument.
            if (_parameterDocumentRegistrationService != null)
            {
                UnregisterDataValue(_xDataValue);
                UnregisterDataValue(_yDataValue);
                _parameterDocumentRegistrationService = null;
                _pollingGroupProviderDelegate = null;
            }
        }

        #endregion


        /// <summary>
        /// Each call adds another subscription, so it is made exactly once per construction path.
        /// </summary>
        private void InitializeValueChangedListeners()
        {
            _xDataValue.ValueChanged += SignalDataValueChanged;
            _yDataValue.ValueChanged += SignalDataValueChanged;
        }

        private void InitializeStatusChangedListeners()
        {
            _xDataValue.StatusChanged += SignalStatusChanged;
            _yDataValue.StatusChanged += SignalStatusChanged;
        }

        #region Format

        public override void Specify(IGraphRenderer formatter)
        {
            // The renderer receives the text forms, so variable values appear by their entered
            // names.
            formatter.RenderDataPoint(XValue, YValue);
        }

        #endregion
    }
}
