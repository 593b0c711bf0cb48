/*
 * Reads the selected parameters from a connected session and adds their values to a settings file,
 * one kind after another, as a resumable state machine. The caller calls SaveNextSetting
 * repeatedly, and each call runs the current step. A step starts asynchronous reads and returns
 * true, returns true while reads are still pending, or moves straight on to the next step. The
 * order is non-derived basic parameters with structures, then derived basic parameters, arrays,
 * lookup tables and logic managers. Each finished read decrements a shared pending counter and
 * reports success and the parameter name to the latest delegate; false means the session is down
 * or all steps are done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings {
	public class SettingsSaver {
	    private SaveSettingDelegate _settingSaved;
	    private readonly ICollection _logicManagerParameters;
	    private readonly ICollection _lookupTableParameters;
	    private readonly ICollection _parameters;
	    private readonly ICollection _arrayParameters;
	    private readonly ICollection _structureParameters;
	    /// <summary>
	    /// Reads started by the current step that have not yet called back; each end step waits for
	    /// it to reach zero before moving on.
	    /// </summary>
	    private int _pendingUpdatesCount;
	    private ISettingsFile _settingsFile;
	    private readonly IUpdateGroup _updateGroup;
	    private readonly ISession _session;
		/// <summary>
		/// Empty means every parameter is included; otherwise only parameters that some group
		/// includes.
		/// </summary>
		private ICollection<GroupDescriptor> _saveSettingsGroups = new List<GroupDescriptor>();
		private readonly List<ReadLookupTableOperation> _lookupTableOperations = new List<ReadLookupTableOperation>();
		/// <summary>
		/// The step the next SaveNextSetting call runs; each step points it at the following one
		/// before starting reads.
		/// </summary>
		private StepActionDelegate _currentStepAction;

		public SettingsSaver(ICollection parameters, ICollection arrayParameters, ICollection lookupTableParameters,
					ICollection logicManagerParameters, ICollection structureParameters, ISession session, 
					IApplicationProtocolFactory appProtocolFactory) {
			_parameters = parameters;
			_arrayParameters = arrayParameters;
			_lookupTableParameters = lookupTableParameters;
			_logicManagerParameters = logicManagerParameters;
			_structureParameters = structureParameters;
			_session = session;
			_updateGroup = appProtocolFactory.CreateUpdateGroup(_session, 50, null);
			_currentStepAction = Step1_BeginSaveBasicParametersAndStructures;
		}

		public ISettingsFile File {
			get { return _settingsFile; }
			set { _settingsFile = value; }
		}

		public ICollection<GroupDescriptor> SaveSettingsGroups {
			get { return _saveSettingsGroups; }
			set { _saveSettingsGroups = value; }
		}

		/// <summary>
		/// Becomes true on the first failed save and is never reset by this class.
		/// </summary>
		public bool ReadFailed { get; private set; }

		/// <summary>
		/// The number of settings that the chosen groups save, one for each report to the delegate.
		/// </summary>
		public int SaveCount {
			get {
				// A parameter matched by two groups is counted twice, because GetIncludeParameters
				// returns it once per matching group.
				return GetIncludeParameters(_parameters).Length + GetIncludeParameters(_arrayParameters).Length + GetIncludeParameters(_lookupTableParameters).Length
					+ GetIncludeParameters(_logicManagerParameters).Length + GetIncludeParameters(_structureParameters).Length;
			}
		}

		/// <summary>
		/// Drops queued basic and structure reads and aborts lookup table reads; the current step
		/// and pending count are left as they were.
		/// </summary>
		public void Abort() {
			_updateGroup.Clear();
			foreach (var operation in _lookupTableOperations) {
				operation.Abort();
			}
			_lookupTableOperations.Clear();
		}

		public bool SaveNextSetting(SaveSettingDelegate saveSettingDelegate) {
			// The delegate is replaced on each call, so later completions report to the most
			// recent one.
			_settingSaved = saveSettingDelegate;
			return _currentStepAction();
		}

		bool Step1_BeginSaveBasicParametersAndStructures() {
			if (!_session.IsConnected)
				return false;
			_updateGroup.Clear();
			_currentStepAction = Step2_EndSaveBasicParametersAndStructures;
			var includeParameters = GetIncludeParameters(_parameters);
			var includeStructures = GetIncludeParameters(_structureParameters);
            // All is true for an empty list, so with only derived parameters and no structures the
            // step goes straight to Step2 in the same call.
            if (includeParameters.All(param => ((IBasicParameter)param).IsDerived) && includeStructures.Length == 0)
                return Step2_EndSaveBasicParametersAndStructures();
			var parameters = includeParameters.Where(param => !((IBasicParameter)param).IsDerived);
			foreach (IUpdateValue parameter in parameters) {
				// Subscribed before UpdateParameters so each completion reaches ParameterUpdated,
				// which unsubscribes again.
				parameter.SubscribeValueUpdatedNoImmediateCallback(BasicOrArrayParameterUpdated);
				_updateGroup.Add(parameter, this);
			}
			foreach (IUpdateValue parameter in includeStructures) {
				parameter.SubscribeValueUpdatedNoImmediateCallback(StructureParameterUpdated);
				_updateGroup.Add(parameter, this);
			}
			// For example, three included basic parameters with one derived, plus two structures,
			// give 2 + 2 = 4 pending reads.
			_pendingUpdatesCount = parameters.Count() + includeStructures.Length;
			_updateGroup.UpdateParameters();
			return true;
		}

		bool Step2_EndSaveBasicParametersAndStructures() {
			// Still waiting for reads, so the caller must call again later.
			if (_pendingUpdatesCount > 0)
				return true;
			// If a delegate call made during the derived save reenters SaveNextSetting, Step3 just
			// returns true.
			_currentStepAction = Step3_SaveDerivedParameters;
			SaveDerivedBasicParameters();
			_currentStepAction = Step4_BeginArrays;
			return Step4_BeginArrays();
		}

		bool Step3_SaveDerivedParameters() {			
			return true;
		}

		bool Step4_BeginArrays() {
			if (!_session.IsConnected)
				return false;
			var parameters = GetIncludeParameters(_arrayParameters);
			// Set before any UpdateValue call, so a callback that completes at once still
			// decrements the right count.
			_pendingUpdatesCount = parameters.Length;
			_currentStepAction = Step5_EndArrays;
			foreach (IParameter parameter in parameters) {
				var updateParameter = (IUpdateValue)(IArrayParameter)parameter;
				updateParameter.SubscribeValueUpdatedNoImmediateCallback(BasicOrArrayParameterUpdated);
				updateParameter.UpdateValue(50);
			}
			// With no arrays included, the step falls through to Step5 in the same call.
			return _pendingUpdatesCount != 0 || Step5_EndArrays();
		}

		bool Step5_EndArrays() {
			if (_pendingUpdatesCount > 0)
				return true;
			_currentStepAction = Step6_BeginLookupTables;
			return Step6_BeginLookupTables();
		}

		bool Step6_BeginLookupTables() {
			if (!_session.IsConnected)
				return false;
			_currentStepAction = Step7_EndLookupTables;
			// Unlike the array step this one adds to the counter, which is zero here because Step5
			// only advances once it is.
			foreach (LookupTableParameter parameter in GetIncludeParameters(_lookupTableParameters)) {
				// The operation reports back through LookupTableReadFinished, which removes it
				// from the list that Abort walks.
				_lookupTableOperations.Add(new ReadLookupTableOperation(_settingsFile, parameter, 50, LookupTableReadFinished));
				_pendingUpdatesCount++;
			}
			return _pendingUpdatesCount != 0 || Step7_EndLookupTables();
		}

		bool Step7_EndLookupTables() {
			if (_pendingUpdatesCount > 0)
				return true;
			_currentStepAction = Step8_BeginLogicManagers;
			return Step8_BeginLogicManagers();
		}

		bool Step8_BeginLogicManagers() {
			if (!_session.IsConnected)
				return false;
			_currentStepAction = Step9_EndLogicManagers;
			foreach (ILogicManagerParameter parameter in GetIncludeParameters(_logicManagerParameters)) {
				parameter.SubscribeValueUpdatedNoImmediateCallback(LogicManagerValueUpdated);
				parameter.UpdateValue(50);
				_pendingUpdatesCount++;
			}
			return _pendingUpdatesCount != 0 || Step9_EndLogicManagers();
		}

		bool Step9_EndLogicManagers() {
			// False here is the normal end: every logic manager read has reported.
			return _pendingUpdatesCount > 0;
		}

		IParameter[] GetIncludeParameters(ICollection parameters) {
			// Without groups, all parameters are copied in collection order.
			if (_saveSettingsGroups.Count == 0) {
				var parameterArray = new IParameter[parameters.Count];
				parameters.CopyTo(parameterArray, 0);
				return parameterArray;
			}
			var includeParameters = new List<IParameter>();
			foreach (IParameter parameter in parameters) {
				foreach (GroupDescriptor groupDescriptor in _saveSettingsGroups) {
					// There is no break, so a parameter matched by several groups is added once
					// per group.
					if (groupDescriptor.IncludesParameter(parameter.Name)) {
						includeParameters.Add(parameter);
					}
				}
			}
			return includeParameters.ToArray();
		}

		void BasicOrArrayParameterUpdated(IUpdateValue parameter) {
			ParameterUpdated(parameter, SaveBasicOrArrayParameter, BasicOrArrayParameterUpdated);
		}

		void StructureParameterUpdated(IUpdateValue parameter) {
			ParameterUpdated(parameter, SaveStrucureParameter, StructureParameterUpdated);
		}

		void ParameterUpdated(IUpdateValue parameter, Func<IUpdateValue, bool> saveAction, Action<IUpdateValue> unsubscribeDelegate) {
			// The counter is decremented first; the finally block unsubscribes and reports even if
			// saveAction throws, in which case failure is reported.
			_pendingUpdatesCount--;
			var saveSucceeded = false;
			try {
				saveSucceeded = saveAction(parameter);
			}
			finally {
				parameter.ValueUpdated -= unsubscribeDelegate;
				SignalSettingSaved(saveSucceeded, parameter as IParameter);
			}
		}

		void SaveDerivedBasicParameters() {
			// Runs only after every non-derived read has completed; structure field parameters are
			// saved whether or not they are derived, other basic parameters only when derived.
			var parameters = GetIncludeParameters(_parameters).Cast<IBasicParameter>();
			var structureFields = parameters.Where(param => param is StructureFieldParameter);
			foreach (IBasicParameter parameter in structureFields) {
				var saveDerivedSucceeded = SaveDerivedParameter(parameter);
				SignalSettingSaved(saveDerivedSucceeded, parameter);
			}
			var nonStructureFields = parameters.Where(param => param.IsDerived && !(param is StructureFieldParameter));
			foreach (var parameter in nonStructureFields) {
				var saveDerivedSucceeded = SaveDerivedParameter(parameter);
				SignalSettingSaved(saveDerivedSucceeded, parameter);
			}
		}

		bool SaveBasicOrArrayParameter(IUpdateValue updatedParameter) {
			var param = updatedParameter as IBasicOrArrayParameter;
			try {
				// An unvalued read becomes an exception, so the catch traces it and returns false
				// like any other failure.
				if (!param.IsValued) {
					throw new InvalidOperationException("Read Failed");
				}
				_settingsFile.AddSetting(param.Descriptor, param.TextValue, null);
			}
			catch (Exception ex) {
				DeviceSettings.TraceSaveError(param, param.Descriptor.CommunicationProperties.ToString(), ex.Message);
				return false;
			}
			return true;
		}

		bool SaveDerivedParameter(IUpdateValue updatedParameter) {
			var param = updatedParameter as IBasicParameter;
			try {
				if (!param.IsValued) {
					throw new InvalidOperationException("Read Failed");
				}
				_settingsFile.AddDerivedSettingWithExistingBaseParameter(param.Descriptor);
			}
			catch (Exception ex) {
				DeviceSettings.TraceSaveError(param, param.Descriptor.CommunicationProperties.ToString(), ex.Message);
				return false;
			}
			return true;
		}

		bool SaveStrucureParameter(IUpdateValue parameter) {
			var structureParam = (StructureParameter)parameter;
			try {
				if (!structureParam.IsValued) {
					throw new Exception("Read Failed");
				}
				_settingsFile.AddSetting(structureParam.Descriptor, structureParam.TextValue);
			}
			catch (Exception ex) {
				DeviceSettings.TraceSaveError(structureParam, structureParam.Name.ToString(), ex.Message);
				return false;
			}
			return true;
		}

		void LookupTableReadFinished(ReadLookupTableOperation operation) {
			_pendingUpdatesCount--;
			// Removing it here keeps Abort from aborting operations that have already finished.
			_lookupTableOperations.Remove(operation);
			if (!operation.Successful)
				DeviceSettings.TraceSaveError(operation.Parameter, operation.Parameter.Descriptor.OutputArrayDescriptor.CommunicationProperties.ToString(), "Read Error.");
			SignalSettingSaved(operation.Successful, operation.Parameter);
		}

		void LogicManagerValueUpdated(IUpdateValue updateValue) {
			_pendingUpdatesCount--;
			try {
				var parameter = (ILogicManagerParameter)updateValue;
				var descriptor = parameter.Descriptor;
				try {
					if (!parameter.IsValued) {
						throw new InvalidOperationException("Read Failed");
					}
					// A new setting is added for the descriptor, and the value that was read is
					// assigned to it.
					_settingsFile.AddSetting(descriptor).Value = parameter.Value;
				}
				catch (Exception ex) {
					DeviceSettings.TraceSaveError(parameter, descriptor.CommunicationProperties.ToString(), ex.Message);
					SignalSettingSaved(false, parameter);
					return;
				}
				SignalSettingSaved(true, parameter);
			}
			finally {
				// Unsubscribed in finally, so the handler is removed on every path, including the
				// early return after a failure.
				updateValue.ValueUpdated -= LogicManagerValueUpdated;
			}
		}

		void SignalSettingSaved(bool succeeded, IParameter setting) {
			if (!succeeded)
				ReadFailed = true;
			_settingSaved(succeeded, setting.Name);
		}

		delegate bool StepActionDelegate();
	}
}
