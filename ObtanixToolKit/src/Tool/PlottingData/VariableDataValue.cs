/*
 * Binds a named device parameter to a numeric plot value and tracks whether that parameter can be
 * read. Register hands the object to a ParameterDocumentUserRegistry, and the object then receives
 * the ParametersAvailable, SecurityLevelChanged and ParametersUnavailable callbacks.
 * ParametersAvailable looks the parameter up and checks it. SecurityLevelChanged subscribes and
 * joins the polling group, or withdraws when reads are restricted. ParametersUnavailable tears the
 * binding down. Each transition goes through SetState, which raises StatusChanged, while value
 * updates raise ValueChanged only when the text differs from the last one passed on. Only the tool
 * parameter name survives serialization or cloning, so every copy starts unbound.
 */
using System;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.PlottingData
{
   [Serializable]
   public class VariableDataValue : IDataValue, ISerializable, Obtanix.DataAccess.IParameterDocumentUser, IParameterDocumentUserRegistryUser, IDeviceAssociate, ISpecificationChangeListener
   {
      private IParameterPollingGroup _pollingGroup = Obtanix.DataAccess.NullParameterPollingGroup.Singleton;

      /// <summary>
      /// The only persisted state; the parameter binding, the last reading and the status are
      /// rebuilt at run time.
      /// </summary>
      ToolParameterName _toolParameterName;
      IBasicParameter _parameter;
      /// <summary>
      /// Last text value passed on through ValueChanged; it is cleared whenever the subscription is
      /// rebuilt or dropped, so ValueUpdated has no stale reading to compare against.
      /// </summary>
      TextValue _lastValueRead;

      public event Action ValueChanged;
      public event Action StatusChanged;
      
      /// <summary>
      /// Every constructor chains here, so a new, cloned or deserialized instance starts as
      /// ParametersNotAvailable until a parameter document is offered.
      /// </summary>
      private VariableDataValue()
      {
         Status = ParameterStatus.ParametersNotAvailable;
      }

      public VariableDataValue(string deviceAndParameterName, IDeviceApplicationsProvider deviceApplicationsProvider) : this()
      {
         _toolParameterName = ToolParameterName.CreateToolParameterName(deviceAndParameterName, deviceApplicationsProvider);
      }

      /// <summary>
      /// Copies only the name reference; the clone gets no parameter, subscriptions or event
      /// handlers and starts unbound.
      /// </summary>
      public VariableDataValue(VariableDataValue referenceValue) : this()
      {
         _toolParameterName = referenceValue._toolParameterName;
      }

      protected VariableDataValue(SerializationInfo info, StreamingContext context) : this()
      {
         _toolParameterName = info.Get<ToolParameterName>("_toolParameterName");
      }

      /// <summary>
      /// Writes the name under the key "_toolParameterName", which the deserializing constructor
      /// reads back, so the two keys must stay the same.
      /// </summary>
      public void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         info.AddValue("_toolParameterName", _toolParameterName);
      }

      public ToolParameterName ToolParameterName
      {
         get
         {
            return _toolParameterName;
         }
         set
         {
            if (_toolParameterName != null && _toolParameterName.Equals(value))
               return;

            if (_toolParameterName == null)
               _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
            
            _toolParameterName = value;
         }
      }

      public DeviceName DeviceName
      {
         get { return _toolParameterName != null ? _toolParameterName.DeviceName : null; }
         set
         {
            if (_toolParameterName != null && _toolParameterName.DeviceName != null && _toolParameterName.DeviceName.Equals(value))
               return;

            // With no name yet, a placeholder with a null device and NullParameterName is created
            // so that the device can be set on it.
            if (_toolParameterName == null)
               _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);

            _toolParameterName.DeviceName = value;
         }
      }

      /// <summary>
      /// Null unless a parameter is bound and valued; the text value is converted with AsDouble,
      /// and a binding is only kept for float, integer and fixed-real types (see
      /// ParameterIsCompatible).
      /// </summary>
      public double? Value
      {
         get { return IsValued ? ((IBasicOrArrayParameter)_parameter).TextValue.AsDouble() : (double?)null; }
      }

      public IDataValue Clone()
      {
         return new VariableDataValue(this);
      }

      /// <summary>
      /// ParametersNotAvailable is set at start and when the document is withdrawn.
      /// ParametersUnavailable means the name is missing, hidden or no longer described.
      /// Incompatible and NotAuthorized mark type and read-access failures, and Working means
      /// subscribed.
      /// </summary>
      public ParameterStatus Status { get; private set; }

      private bool IsValued
      {
         get { return _parameter != null && _parameter.IsValued; }
      }

      /// <summary>
      /// The checks run in order: name present, parameter found and not hidden, then numeric type.
      /// The first failure leaves _parameter null with the matching status; on success, the access
      /// check and the subscription are done by SecurityLevelChanged.
      /// </summary>
      public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
      {
        if (_toolParameterName == null)
        {
            SetState(ParameterStatus.ParametersUnavailable);
            return;
        }

        _parameter = paramDocument.Parameter(_toolParameterName.ParameterName);

        if (_parameter == null || _parameter.IsHidden)
        {
            _parameter = null;

            SetState(ParameterStatus.ParametersUnavailable);

            return;
        }

        if (!ParameterIsCompatible(_parameter))
        {
            _parameter = null;

            SetState(ParameterStatus.Incompatible);

            return;
        }

        SecurityLevelChanged(pollingGroup);
      }

      /// <summary>
      /// Leaves the polling group passed in, so the caller must supply the same group the parameter
      /// joined.
      /// </summary>
      public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
      {
         SetState(ParameterStatus.ParametersNotAvailable);

         if (_parameter != null)
         {
            _parameter.ValueUpdated -= ValueUpdated;

            _parameter.RemoveFromPollingGroup(pollingGroup, this);

            _parameter = null;
         }

         _lastValueRead = null;
      }

      /// <summary>
      /// Also the last step of ParametersAvailable. A read-restricted parameter stays referenced
      /// but unsubscribed, so a later call with access restored can resubscribe without a new
      /// lookup.
      /// </summary>
      public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
      {
         if (_parameter == null)
            return;

         _lastValueRead = null;

         if (_parameter.IsReadRestricted)
         {
            _parameter.ValueUpdated -= ValueUpdated;

            _parameter.RemoveFromPollingGroup(pollingGroup, this);

            SetState(ParameterStatus.NotAuthorized);

            return;
         }

         SetState(ParameterStatus.Working);

         // Removing before adding keeps a single subscription from this method when it runs
         // repeatedly for the same parameter.
         _parameter.ValueUpdated -= ValueUpdated;
         _parameter.ValueUpdated += ValueUpdated;

         _parameter.AddToPollingGroup(pollingGroup, this);
      }

      public void Register(ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
      {
         registry.RegisterParameterDocumentUser(this, pollingGroupProvider);
      }

      public void Unregister(ParameterDocumentUserRegistry registry)
      {
         registry.UnregisterParameterDocumentUser(this);
      }

      private bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
      {
         IDataTypeDescriptor dataTypeDescriptor = parameter.Descriptor.DataTypeDescriptor;

         return dataTypeDescriptor is FloatDescriptor ||
            dataTypeDescriptor is IntegerDescriptor ||
            dataTypeDescriptor is FixedRealDescriptor;
      }

      /// <summary>
      /// Raises StatusChanged on every call, even when the status does not change.
      /// </summary>
      private void SetState(ParameterStatus state)
      {
         Status = state;

         if (StatusChanged != null)
            StatusChanged();
      }

      /// <summary>
      /// Skips updates when no one listens, when the parameter has no value, or when the text
      /// equals the last value passed on. For example, two polls that both read 12.5 raise
      /// ValueChanged once.
      /// </summary>
      private void ValueUpdated(IUpdateValue parameter)
      {
         if (!IsValued || ValueChanged == null)
            return;

         if (_parameter.TextValue.Equals(_lastValueRead))
            return;

         _lastValueRead = _parameter.TextValue;

         ValueChanged();
      }

      public override string ToString()
      {
         return ToolParameterName.EscapedName;
      }

      /// <summary>
      /// Marks the value ParametersUnavailable when the device is known but no longer describes
      /// this parameter; an unknown device leaves the status alone. Working is never restored here,
      /// only through ParametersAvailable.
      /// </summary>
      public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, System.ComponentModel.ISynchronizeInvoke synchronizingObject)
      {
         DesignedDeviceApplication deviceApplication = deviceApplications[_toolParameterName.DeviceName];

         if (deviceApplication == null)
            return;

         if (deviceApplication.ParameterDescriptor(_toolParameterName) == null)
         {
            SetState(ParameterStatus.ParametersUnavailable);
         }
      }
   }
}
