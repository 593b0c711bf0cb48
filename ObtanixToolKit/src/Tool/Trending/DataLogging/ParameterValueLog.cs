using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms.Design;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Sid.Descriptors.Editing;
using Obtanix.Utility;
using Obtanix.ToolKit.Design.ToolSpecification;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool.UndoRedo;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
	/// <summary>
	/// This class collects the values of a parameter over time and stores them in a buffer for eventual
	/// record logging. 
	/// </summary>
	[Serializable]
	public class ParameterValueLog : Node, IParameterDocumentUser, IParameterDocumentUserRegistryUser, ISerializable, ISpecificationChangeListener, IParameterAssociate,
		IDeviceAssociate, ILocalizable, ICompatibleTypesFilterProvider
	{
		#region ParameterValueLogState enum
		public enum ParameterValueLogState
		{
			Enabled,
		    Disabled,
			Error,
            NotAuthorized
		}
		#endregion

		#region members
		/// <summary>
		/// The state is runtime-only and is not serialized, so a deserialized log starts Disabled
		/// until ParametersAvailable runs.
		/// </summary>
		[NonSerialized]
		private ParameterValueLogState _currentState = ParameterValueLogState.Disabled;
        public event Action<ParameterValueLogState> StateChanged;
		/// <summary>
		/// The live parameter is a clone taken from the current parameter document and is dropped
		/// on deserialization; it is set again only through ParametersAvailable.
		/// </summary>
		[NonSerialized]
		private IBasicParameter _parameter = null;
		private ParameterDescriptor _descriptor;
		private LocalizedString _label;
		private ToolParameterName _toolParameterName = new ToolParameterName(null, ParameterName.NullParameterName);
		private LocalizedString _units = new LocalizedString(String.Empty);
		private LocalizedEnumeration _enumeration = LocalizedEnumeration.NullLocalizedEnumeration;
		[NonSerialized]
		private DataLogBuffer _dataLogBuffer;
		#endregion

		public ParameterValueLog(ToolParameterName toolParameterName, LocalizedString label, LocalizedString units,
			ParameterDescriptor paramDescriptor, LocalizedEnumeration enumeration)
		{
			_toolParameterName = toolParameterName;
			_label = label;
			_units = units;
			_descriptor = paramDescriptor;
			_enumeration = enumeration;
		}

		/// <summary>
		/// The label and units are copied into new LocalizedString instances, so editing the copy's
		/// text leaves the source log unchanged. The descriptor, name and enumeration stay shared.
		/// </summary>
		public ParameterValueLog(ParameterValueLog other)
		{
			_toolParameterName = other._toolParameterName;
			_descriptor = other._descriptor;
			_label = new LocalizedString(other._label);
			_units = new LocalizedString(other._units);
			_enumeration = other._enumeration;
		}

		public ParameterValueLog(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DocumentSerializationContext docContext = context.Context as DocumentSerializationContext;

			_descriptor = info.Get<ParameterDescriptor>("_descriptor");
			_label = info.Get<LocalizedString>("_label");
			// When an older stream has no units, they default to the descriptor's units, or to an
			// empty string when there is no descriptor or it has no units.
			_units = info.Get<LocalizedString>("_units") ?? new LocalizedString(_descriptor == null || _descriptor.Units == null ? string.Empty : _descriptor.Units);
			_toolParameterName = info.Get<ToolParameterName>("_parameterName");

			// Streams from document version 36 onward carry an enumeration. Older ones get the
			// null enumeration. A missing document context is treated as current.
			if (docContext == null || docContext.Version >= 36)
			{
				_enumeration = info.Get<LocalizedEnumeration>("_enumeration");
			}
			else
			{
				_enumeration = LocalizedEnumeration.NullLocalizedEnumeration;
			}
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The name is stored under the key "_parameterName", not "_toolParameterName". The
			// deserializing constructor reads the same key, so both must change together.
			info.AddValue("_parameterName", _toolParameterName);
			info.AddValue("_label", _label);
			info.AddValue("_units", _units);
			info.AddValue("_descriptor", _descriptor);
			info.AddValue("_enumeration", _enumeration);
		}

		public ParameterValueLogState State
		{
			get { return _currentState; }
		}

		/// <summary>
		/// The descriptor for the associated parameter. This provides access to the information described in the
		/// Ss1SpecificationDocument (SID) for the parameter.
		/// </summary>
		public ParameterDescriptor ParameterDescriptor
		{
			get { return _descriptor; }
		}

		/// <summary>
		/// This registers the parameter with the buffer right away, so it must be called before any
		/// value or event can be stored. StoreValue and LogEvent assume the buffer is set.
		/// </summary>
		public void SetDataLogBuffer(DataLogBuffer dataLogBuffer)
		{
			_dataLogBuffer = dataLogBuffer;
			_dataLogBuffer.Add(_toolParameterName, ParameterDescriptor);
		}

		/// <summary>
		/// Remove the log from the polling group and unregister from receiving parameter documents.
		/// </summary>
		/// <param name="pollingGroup"></param>
		/// <param name="parameterDocumentUserRegistry"></param>
		public void Deactivate(IParameterPollingGroup pollingGroup, ParameterDocumentUserRegistry parameterDocumentUserRegistry)
		{
			ParametersUnavailable(pollingGroup);
			Unregister(parameterDocumentUserRegistry);
		}

		public string CurrentValueAsString
		{
			get
			{
				if (_parameter == null || !_parameter.IsValued) return string.Empty;
				return _enumeration.GetDisplayString(_parameter.TextValue.AsString());
			}
		}

		#region properties
		/// <summary>
		/// The name of this parameter. This is a hierarchical name where each part of the name is separated with a '.'
		/// character.  If there is a '.' within a name part it is replaced with two periods ('..').  Parameter names
		/// are specified in the device application. See the Subject Identifier Descriptions (SID) documents.
		/// </summary>
		[Category("Data"), DisplayName("Parameter Name")]
		[ReadOnly(true)]
		[Editor(typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor))]
		[Description("The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.")]
		public ParameterName ParameterName
		{
			get { return _toolParameterName.ParameterName; }
			// The property stays settable only so the designer can attach its editor. Any
			// assignment throws.
			set { throw new NotSupportedException("A plot cannot be changed to work with a different parameter."); }
		}

		/// <summary>
		/// The name of the device that hosts this parameter. This is the same as the device name the document is assigned to
		/// in the design or runtime shell.
		/// </summary>
		[DisplayName("Device"), Description("The name of the device that provides the parameter."), Category("Data"), ReadOnly(true)]
		public DeviceName DeviceName
		{
			get { return _toolParameterName.DeviceName; }
			set
			{
				// This compares the whole tool parameter name against a device name, not the
				// current device name, so the early return depends on that Equals overload.
				if (_toolParameterName != null && _toolParameterName.Equals(value)) return;
				_toolParameterName.DeviceName = value;
				SignalPropertyChanged("DeviceName");
			}
		}

		/// <summary>
		/// The label text. This is a special string type that supports localization.
		/// </summary>
		[Description("Text that describes the plot."), Category("Appearance")]
		public LocalizedString Label
		{
			get { return _label; }
			set
			{
				if (ReferenceEquals(_label, value)) return;
				EditOperation<LocalizedString> op = new EditOperation<LocalizedString>(this, "Label", _label, value);
				_label = value;
				SignalPropertyChanged(op);
			}
		}

		/// <summary>
		/// The units text. This is a special string type that supports localization.
		/// </summary>
		[Description("Text that describes the plot's units."), Category("Appearance")]
		public LocalizedString Units
		{
			get { return _units; }
			set
			{
				// Units defined by the descriptor are fixed. Only a value whose default text
				// matches them is accepted, and null is let through.
				if (_descriptor != null && _descriptor.Units != null && value != null && !value.DefaultText.Equals(_descriptor.Units))
				{
					throw new ArgumentException(string.Format("The units for {0} are assigned in the SID and cannot be changed.", _descriptor.Name.DisplayName));
				}
				if (Equals(_units, value)) return;
				EditOperation<LocalizedString> op = new EditOperation<LocalizedString>(this, "Units", _units, value);
				_units = value;
				SignalPropertyChanged(op);
			}
		}

		/// <summary>
		/// The enumeration that can be used to convert the values of the parameter to localized strings.
		/// </summary>
		public LocalizedEnumeration Enumeration
		{
			get { return _enumeration; }
		}

		/// <summary>
		/// Only numeric and boolean parameters can be logged. This matches the check in
		/// ParameterIsCompatible.
		/// </summary>
		[Browsable(false)]
		public Func<IParameterDescriptor, bool> CompatibleDescriptorFilter
		{
			get
			{
				return CompatibleParameterDescriptorsProvider
					.FilterOnDataTypeDescriptor(typeof(INumericDescriptor), typeof(BooleanDescriptor));
			}
		}
		#endregion

		#region ParameterDocument handling
		/// <summary>
		/// Set this instance of IParameterDocumentUser to use this parameter document
		/// </summary>
		/// <param name="paramDocument">The parameter document to switch on</param>
		/// <param name="pollingGroup">The polling group to use to add parameters to, returned
		///                            from the delegate provided with the registration process</param>
		public void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
		{
			IBasicParameter parameter = paramDocument.Parameter(_toolParameterName.ParameterName);
            // A parameter that is missing, hidden or incompatible puts the log in the Error state
            // without subscribing or polling.
            if (parameter == null || parameter.IsHidden || !ParameterIsCompatible(parameter))
            {
                SetInErrorState();
				return;
            }
		    _parameter = parameter.Clone();
		    // SecurityLevelChanged decides whether to subscribe and poll, depending on read
		    // access.
		    SecurityLevelChanged(pollingGroup);
		}

		/// <summary>
		/// Set this instance of IParameterDocumentUser to not use any parameter document as its associated parameters
		/// is no longer available.
		/// </summary>
		/// <param name="pollingGroup">The polling group that the parameter clients were assigned to using
		///                            AddToPollingGroup</param>
		/// <remarks>This method will only be called after a call of ParametersAvailable, when the associated
		///          parameter is no longer available.</remarks>
		public void ParametersUnavailable(IParameterPollingGroup pollingGroup)
		{
			// Logging a NaN sample marks a gap in the trend where the parameter went away. It is
			// written only if a parameter was active, and it needs the buffer to be set.
			SetState(ParameterValueLogState.Disabled);
			if (_parameter != null)
			{
				_parameter.RemoveFromPollingGroup(pollingGroup, this);
				_parameter.ValueUpdated -= ValueUpdated;
				_parameter = null;
				var sample = new ParameterValueSample(DateTime.Now, double.NaN);
				_dataLogBuffer.StoreValue(_toolParameterName, sample);
				SignalValueLogged(sample);
			}
		}

		public event Action<ParameterValueSample> ValueLogged;

		/// <summary>
		/// Adjust this instance to match the current state of the associated parameter. This will adjust the
		/// state between enabled and disabled depending on the security access currently granted.
		/// </summary>
		/// <param name="pollingGroup">The polling group that the parameter clients were assigned to using
		///                            AddToPollingGroup</param>
		/// <remarks>This method will only be called after a call of ParametersAvailable, when the IParameter
		///          associated with this ParameterWriteUser instance has its security level changed.</remarks>
		public void SecurityLevelChanged(IParameterPollingGroup pollingGroup)
		{
			if (_parameter == null) return;

			// A read-restricted parameter is unsubscribed and removed from polling, and a security
			// lockout event is logged. Repeated calls with access granted keep a single
			// subscription of the handler.
			if (_parameter.IsReadRestricted)
			{
				_parameter.ValueUpdated -= ValueUpdated;
				_parameter.RemoveFromPollingGroup(pollingGroup, this);
				SetState(ParameterValueLogState.NotAuthorized);
                _dataLogBuffer.LogEvent(new DataLogBuffer.EventInstance(DataLogBuffer.Event.SecurityLockout, DateTime.Now));
			}
			else
			{
				SetState(ParameterValueLogState.Enabled);
				_parameter.ValueUpdated -= ValueUpdated;
				_parameter.ValueUpdated += ValueUpdated;
				_parameter.AddToPollingGroup(pollingGroup, this);
			}
		}

		/// <summary>
		/// Register the instance to recieve calls to update or remove the ParameterDocument
		/// </summary>
		/// <param name="registrationService">The registration service to register unregister</param>
		public void Register(ParameterDocumentUserRegistry registrationService,
			ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider)
		{
			registrationService.RegisterParameterDocumentUser(this, pollingGroupProvider);
		}

		/// <summary>
		/// Unregister the instance to revice calls to update or remove the ParameterDocument
		/// </summary>
		/// <param name="registrationService">The registration service to unregister the document
		///                                  retrieval service</param>
		public void Unregister(ParameterDocumentUserRegistry registrationService)
		{
			registrationService.UnregisterParameterDocumentUser(this);
		}

		#endregion

		internal string GetValueName(double value)
		{
			if (_descriptor != null)
			{
				if (_descriptor.DataTypeDescriptor is BooleanDescriptor)
				{
					// Booleans are logged as 0 or 1 (see ValueUpdated), so any non-zero value
					// reads as true.
					return value == 0 ? bool.FalseString : bool.TrueString;
				}
				if (_descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor)
				{
					// The double is truncated to int before lookup, so 2.7 looks up the name of 2.
					return ((EnumeratedIntegerDescriptor)_descriptor.DataTypeDescriptor).Enumeration.GetName((int)value, System.Globalization.CultureInfo.CurrentCulture);
				}
			}
			return string.Empty;
		}

		private bool ParameterIsCompatible(IBasicOrArrayParameter parameter)
		{
			IDataTypeDescriptor dataTypeDescriptor = parameter.Descriptor.DataTypeDescriptor;
		    // The parameter's units must match this log's units text, and its type must be numeric
		    // or boolean. When a descriptor is known, the type and units must also equal the
		    // descriptor's.
		    if (parameter.Units != null && !parameter.Units.Equals(Units.DefaultText) ||
		        !(dataTypeDescriptor is INumericDescriptor) && !(dataTypeDescriptor is BooleanDescriptor)
		        ) return false;
		    return _descriptor == null ||
		           dataTypeDescriptor.Equals(_descriptor.DataTypeDescriptor) &&
		           Equals(parameter.Units, _descriptor.Units);
		}

		private void SetInErrorState()
		{
			_parameter = null;
			SetState(ParameterValueLogState.Error);
		}

		[Browsable(false)]
		public ToolParameterName ToolParameterName
		{
			get { return _toolParameterName; }
		}

		private void ValueUpdated(IUpdateValue parameter)
		{
            if (_parameter == null) return;

		    #region handle different data types of parameter

		    // A value that is unvalued, unparseable or not numeric stays NaN, so the sample still
		    // records a gap at the update time.
		    float value = float.NaN;
            if (_parameter.IsValued)
            {
                if (_parameter.Descriptor.DataTypeDescriptor is BooleanDescriptor)
                {
                    value = _parameter.TextValue.AsBoolean() ? 1 : 0;
                }
                else if (_parameter.Descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor &&
                         !(((EnumeratedIntegerDescriptor)_parameter.Descriptor.DataTypeDescriptor).Enumeration.IsAnalog))
                {
                    try
                    {
                        value = ((EnumeratedIntegerDescriptor)_parameter.Descriptor.DataTypeDescriptor).Enumeration.GetValue(_parameter.TextValue);
                    }
                    catch { } // Ignore invalid math values
                }
                else if (_parameter.TextValue.IsNumeric)
                {
                    value = _parameter.TextValue.AsFloat();
                }
            }

		    #endregion

		    var sample = new ParameterValueSample(_parameter.ValueUpdatedTime, value );
            _dataLogBuffer.StoreValue(_toolParameterName, sample);
			SignalValueLogged(sample);
		}

		private void SignalValueLogged(ParameterValueSample sample)
		{
			if (ValueLogged != null) ValueLogged(sample);
		}

		private void SetState(ParameterValueLogState newState)
		{
			_currentState = newState;
            if (StateChanged != null) StateChanged(_currentState);
		}

		private void SetEnumeration(ISidDocument sidDocument)
		{
			ParameterDescriptor descriptorToUse = _descriptor;
			ExpressionDescriptor exprDescriptor = _descriptor.ExpressionDescriptor;
			// When the parameter is defined by an expression whose target is in the SID, the
			// enumeration is taken from that target's descriptor.
			if (exprDescriptor != null && sidDocument.ParameterDescriptors.Contains(exprDescriptor.ParameterName))
			{
				descriptorToUse = (ParameterDescriptor)sidDocument.ParameterDescriptors[exprDescriptor.ParameterName];
			}
			_enumeration = LocalizedEnumeration.Get(_enumeration, descriptorToUse);
		}

		public override string ToString()
		{
			return _toolParameterName.ParameterName.DisplayName;
		}

		#region ISpecificationChangeListener members
		public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, ISynchronizeInvoke synchronizingObject)
		{
			DesignedDeviceApplication deviceApplication = deviceApplications[_toolParameterName.DeviceName];
			if (deviceApplication == null) return;
			ParameterDescriptor currentDescriptor = deviceApplication.ParameterDescriptor(_toolParameterName);
			// The enumeration is rebuilt only when the descriptor actually changed, so existing
			// localization stays intact otherwise.
			if (currentDescriptor != null && !currentDescriptor.Equals(_descriptor))
			{
				_descriptor = currentDescriptor;
				SetEnumeration(deviceApplication.SidDocument);
			}
		}
		#endregion

		#region ILocalizable members
		public void AddLocalizationIndicesTo(ICollection<string> indices)
		{
			indices.Add(Label.LocalizationIndex);
			indices.Add(Units.LocalizationIndex);
			_enumeration.AddLocalizationIndicesTo(indices);
		}

		public void AssignLocalizationIndices()
		{
			// The assignments go through the property setters, so each one records an undo
			// operation and signals a change. Units are still checked against the descriptor.
			Label = new LocalizedString(Label.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Label.DefaultText));
			Units = new LocalizedString(Units.DefaultText, LocalizationProvider.GetLocalizationIndex(_toolParameterName.ParameterName.AsArray, Units.DefaultText));
			_enumeration.AssignLocalizationIndices();
		}

		public void ClearLocalizationIndices()
		{
			Label = new LocalizedString(Label.DefaultText);
			Units = new LocalizedString(Units.DefaultText);
			_enumeration.ClearLocalizationIndicies();
		}
		#endregion

		public override void Specify(IGraphRenderer formatter)
		{
		}

		public bool ExportIncludesValueNames
		{
			get
			{
				if (_descriptor == null) return false;
				return (_descriptor.DataTypeDescriptor is BooleanDescriptor ||
						_descriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor);
			}
		}
	}
}
