// Parameter documents: the parameters of one device application, built on demand from its SID document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Creates the protocol's parameter objects for a session.
    /// </summary>
    public interface IParameterBuilder
    {
        IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument);
        IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument);
        IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session);
        bool IsCompatibleWithSession(ISession session);
    }

    public interface IParameterDocument : IDisposable
    {
        ISession Session { get; set; }
        ISidDocument SidDocument { get; }
        DesignedDeviceApplication DesignedDeviceApplication { get; }
        ParameterWriteScheduler ParameterWriteScheduler { get; }
        bool HasChanged { get; }
        bool SupportsLockIO { get; }
        bool SupportsSaveValues { get; }
        string LockIOConfirmationMessage { get; }

        IBasicParameter Parameter(ParameterName paramName);
        IBasicParameter Parameter(ParameterDescriptor paramDesc);
        IBasicParameter FunctionParameter(ParameterName functionName, ParameterName paramName);
        IBasicParameter FunctionParameter(IFunctionDescriptor functionDescriptor, ParameterName paramName);
        IFunctionDescriptor FunctionDescriptor(ParameterName functionName);
        BitFieldParameter GetBitFieldParameter(ParameterDescriptor bitDescriptor, ParameterDescriptor bitVectorDescriptor);
        LookupTableParameter GetTableParameter(ParameterName tableName);
        IArrayParameter GetArrayParameter(ParameterName arrayName);
        IEventStatusParameter GetEventStatusParameter(ParameterName name);
        ILogicManagerParameter GetLogicManagerParameter(ParameterName name);
        StructureParameter GetStructureParameter(ParameterName name);
        bool IsCompatibleWithSession(ISession session);
        ParameterWriter GetParameterWriter(IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed);
        IDeviceSettings GetSettingsForRead();
        IDeviceSettings GetSettingsForWrite();

        void LockIO(Action lockIOCompleted, Action<string> lockIOFailed, Action<string, string, Action> promptToEnableLockIO, Action<string> lockIODisabled);
        void SaveValues(Action saveFinished, Action<string> saveFailed, Action<string, string, Action> promptToEnableSaveValues, Action<string> saveValuesDisabled, ISynchronizeInvoke synchronizeObject);
        void CancelSave();
    }

    public interface ISearchableParameterDocument : IParameterDocument
    {
        string[] SearchValue(string searchExpression, RegexOptions options, ParameterName parameterName);
    }

    public interface IDeviceSettings
    {
    }

    /// <summary>
    /// A document of setting values kept apart from a device (a settings file, a buffer).
    /// </summary>
    public interface ISettingsFile : ISearchableParameterDocument
    {
        IParameter AddSetting(ParameterDescriptor descriptor, TextValue value, ISidDocument sidDocument);
        IParameter AddSetting(StructureParameterDescriptor descriptor, TextValue value);
        ILogicManagerParameter AddSetting(LogicManagerDescriptor descriptor);
        IParameter AddDerivedSettingWithExistingBaseParameter(ParameterDescriptor derivedDescriptor);
        IParameter AddSetting(LookupTableDescriptor descriptor, TextValue outputValue, IList<TextValue> indexValues);
    }

    public delegate IDeviceSettings CreateDeviceSettingsDelegate(IParameterDocument parameterDocument, IDictionary parameters,
        IDictionary arrayParameters, IDictionary lookupTableParameters, IDictionary logicManagerParameters,
        IDictionary structureParameters, ISidDocument sidDocument, ISession session);

    /// <summary>
    /// The parameters of one device application on one session. Parameters are built on first use from
    /// the SID document's descriptors by the protocol's parameter builder, and kept; writes run one at a
    /// time through the document's ParameterWriteScheduler.
    /// </summary>
    public class ParameterDocument : ISearchableParameterDocument
    {
        private readonly IParameterBuilder _parameterBuilder;
        private readonly CreateDeviceSettingsDelegate _createDeviceSettings;
        private readonly IChangeStatus _changeStatus;
        private readonly ParameterWriteScheduler _parameterWriteScheduler = new ParameterWriteScheduler();
        private readonly Hashtable _parameters = new Hashtable();
        private readonly Hashtable _arrayParameters = new Hashtable();
        private readonly Hashtable _lookupTableParameters = new Hashtable();
        private readonly Hashtable _logicManagerParameters = new Hashtable();
        private readonly Hashtable _structureParameters = new Hashtable();
        private readonly Dictionary<ParameterName, IEventStatusParameter> _eventStatusParameters = new Dictionary<ParameterName, IEventStatusParameter>();
        private readonly Dictionary<string, IBasicParameter> _functionParameters = new Dictionary<string, IBasicParameter>();
        private ISession _session;
        private IDisposable _saveOperation;
        private IDisposable _lockIOOperation;

        public ParameterDocument(DesignedDeviceApplication designedDeviceApplication, ISession session, IParameterBuilder parameterBuilder,
            CreateDeviceSettingsDelegate createDeviceSettings, IChangeStatus changeStatus)
        {
            DesignedDeviceApplication = designedDeviceApplication;
            _session = session;
            _parameterBuilder = parameterBuilder;
            _createDeviceSettings = createDeviceSettings;
            _changeStatus = changeStatus ?? NullChangeStatus.SINGLETON;
        }

        public event ChangeStatusEventHandler Changed
        {
            add { _changeStatus.StatusChanged += value; }
            remove { _changeStatus.StatusChanged -= value; }
        }

        public DesignedDeviceApplication DesignedDeviceApplication { get; private set; }
        public ParameterWriteScheduler ParameterWriteScheduler { get { return _parameterWriteScheduler; } }
        public ISidDocument SidDocument { get { return _session == null ? null : _session.SidDocument; } }
        public bool HasChanged { get { return _changeStatus.HasChanges; } }
        public bool SupportsLockIO { get { return _session != null && _session.SupportsLockIO; } }
        public bool SupportsSaveValues { get { return _session != null && _session.SupportsSaveValues; } }
        public string LockIOConfirmationMessage { get { return "The device's outputs will be locked while values are changed. Continue?"; } }

        /// <summary>
        /// A reconnected device brings a new session: the parameters already built move to it.
        /// </summary>
        public ISession Session
        {
            get { return _session; }
            set
            {
                _session = value;
                foreach (object parameter in AllParameters())
                {
                    var basic = parameter as BasicParameter;
                    if (basic != null) basic.Cache.Session = value;
                    var structure = parameter as StructureParameter;
                    if (structure != null) structure.Cache.Session = value;
                    var logicManager = parameter as LogicManagerParameter;
                    if (logicManager != null) logicManager.Cache.Session = value;
                }
            }
        }

        /// <summary>
        /// Forgets the changes of the document and of each of its parameters.
        /// </summary>
        public void ClearChanged()
        {
            foreach (object parameter in AllParameters())
            {
                if (parameter is BasicParameter) ((BasicParameter)parameter).Cache.ClearChanges();
                else if (parameter is ArrayParameter) ((ArrayParameter)parameter).Cache.ClearChanges();
                else if (parameter is StructureParameter) ((StructureParameter)parameter).Cache.ClearChanges();
                else if (parameter is LogicManagerParameter) ((LogicManagerParameter)parameter).Cache.ClearChanges();
            }
            _changeStatus.Reset();
        }

        public IBasicParameter Parameter(ParameterName paramName)
        {
            var parameter = (IBasicParameter)_parameters[paramName];
            if (parameter != null || SidDocument == null) return parameter;
            var descriptor = SidDocument.ParameterDescriptors[paramName] as ParameterDescriptor;
            return descriptor == null ? null : Parameter(descriptor);
        }

        public IBasicParameter Parameter(ParameterDescriptor paramDesc)
        {
            var parameter = (IBasicParameter)_parameters[paramDesc.Name];
            if (parameter != null) return parameter;
            if (paramDesc.IsBitField)
            {
                IBasicParameter baseParameter = Parameter(paramDesc.BitFieldBaseParameterName);
                if (baseParameter == null) return null;
                parameter = new BitFieldParameter(paramDesc, baseParameter);
            }
            else if (paramDesc.IsComputed)
            {
                IBasicParameter baseParameter = Parameter(paramDesc.ComputedBaseParameterName);
                if (baseParameter == null) return null;
                parameter = new ComputedParameter(paramDesc, baseParameter);
            }
            else if (paramDesc is StructureFieldParameterDescriptor && GetStructureParameter(((StructureFieldParameterDescriptor)paramDesc).BaseParameterName) != null)
            {
                // A field is cut from its structure's value, which the device reads and writes as a whole.
                parameter = new StructureFieldParameter((StructureFieldParameterDescriptor)paramDesc, this);
            }
            else
            {
                parameter = _parameterBuilder.Parameter(paramDesc, _session, this);
            }
            if (parameter == null) return null;
            _parameters[paramDesc.Name] = parameter;
            _changeStatus.ListenForChanges(parameter);
            return parameter;
        }

        public IArrayParameter GetArrayParameter(ParameterName arrayName)
        {
            var parameter = (IArrayParameter)_arrayParameters[arrayName];
            if (parameter != null || SidDocument == null) return parameter;
            var descriptor = SidDocument.ArrayDescriptors[arrayName] as ParameterDescriptor;
            return descriptor == null ? null : ArrayParameter(descriptor);
        }

        private IArrayParameter ArrayParameter(ParameterDescriptor descriptor)
        {
            var parameter = (IArrayParameter)_arrayParameters[descriptor.Name];
            if (parameter != null) return parameter;
            parameter = _parameterBuilder.ArrayParameter(descriptor, _session, this);
            if (parameter == null) return null;
            _arrayParameters[descriptor.Name] = parameter;
            _changeStatus.ListenForChanges(parameter);
            return parameter;
        }

        public LookupTableParameter GetTableParameter(ParameterName tableName)
        {
            var parameter = (LookupTableParameter)_lookupTableParameters[tableName];
            if (parameter != null || SidDocument == null) return parameter;
            var descriptor = SidDocument.LookupTableDescriptors[tableName] as LookupTableDescriptor;
            if (descriptor == null) return null;
            IArrayParameter output = ArrayParameter(descriptor.OutputArrayDescriptor);
            IArrayParameter[] indexes = descriptor.IndexArrayDescriptors.Select(ArrayParameter).ToArray();
            if (output == null || indexes.Any(index => index == null)) return null;
            parameter = new LookupTableParameter(descriptor, output, indexes);
            _lookupTableParameters[tableName] = parameter;
            return parameter;
        }

        public BitFieldParameter GetBitFieldParameter(ParameterDescriptor bitDescriptor, ParameterDescriptor bitVectorDescriptor)
        {
            IBasicParameter baseParameter = Parameter(bitVectorDescriptor);
            return baseParameter == null ? null : new BitFieldParameter(bitDescriptor, baseParameter);
        }

        public IEventStatusParameter GetEventStatusParameter(ParameterName name)
        {
            IEventStatusParameter parameter;
            if (_eventStatusParameters.TryGetValue(name, out parameter) || SidDocument == null) return parameter;
            var descriptor = SidDocument.EventStatusDescriptors[name] as EventStatusDescriptor;
            if (descriptor == null) return null;
            parameter = _parameterBuilder.EventStatusParameter(descriptor, _session);
            if (parameter != null) _eventStatusParameters[name] = parameter;
            return parameter;
        }

        public ILogicManagerParameter GetLogicManagerParameter(ParameterName name)
        {
            var parameter = (ILogicManagerParameter)_logicManagerParameters[name];
            if (parameter != null || SidDocument == null) return parameter;
            var descriptor = SidDocument.LogicManagerDescriptors[name] as LogicManagerDescriptor;
            if (descriptor == null) return null;
            parameter = BuildOptional("LogicManagerParameter", descriptor) as ILogicManagerParameter;
            if (parameter == null) return null;
            _logicManagerParameters[name] = parameter;
            _changeStatus.ListenForChanges(parameter);
            return parameter;
        }

        public StructureParameter GetStructureParameter(ParameterName name)
        {
            var parameter = (StructureParameter)_structureParameters[name];
            if (parameter != null || SidDocument == null) return parameter;
            StructureParameterDescriptor descriptor;
            if (!SidDocument.StructureParameterDescriptors.TryGetValue(name, out descriptor)) return null;
            parameter = BuildOptional("StructureParameter", descriptor) as StructureParameter;
            if (parameter == null) return null;
            _structureParameters[name] = parameter;
            _changeStatus.ListenForChanges(parameter);
            return parameter;
        }

        /// <summary>
        /// Logic manager and structure parameters exist only on protocols whose builder offers them.
        /// </summary>
        private object BuildOptional(string builderMethod, object descriptor)
        {
            var method = _parameterBuilder.GetType().GetMethod(builderMethod, new[] { descriptor.GetType(), typeof(ISession), typeof(IParameterDocument) });
            if (method == null) return null;
            try
            {
                return method.Invoke(_parameterBuilder, new[] { descriptor, _session, this });
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
        }

        public IFunctionDescriptor FunctionDescriptor(ParameterName functionName)
        {
            return SidDocument == null ? null : SidDocument.FunctionDescriptors[functionName] as IFunctionDescriptor;
        }

        public IBasicParameter FunctionParameter(ParameterName functionName, ParameterName paramName)
        {
            IFunctionDescriptor function = FunctionDescriptor(functionName);
            return function == null ? null : FunctionParameter(function, paramName);
        }

        /// <summary>
        /// The invoke parameter or one of the arguments of a function.
        /// </summary>
        public IBasicParameter FunctionParameter(IFunctionDescriptor functionDescriptor, ParameterName paramName)
        {
            ParameterDescriptor descriptor = null;
            if (functionDescriptor.InvokeParameterDescriptor != null && functionDescriptor.InvokeParameterDescriptor.Name.Equals(paramName))
                descriptor = functionDescriptor.InvokeParameterDescriptor;
            var function = functionDescriptor as Obtanix.Sid.Descriptors.FunctionDescriptor;
            if (descriptor == null && function != null)
                descriptor = function.ParameterDescriptors.FirstOrDefault(d => d.Name.Equals(paramName));
            if (descriptor == null) return null;
            string key = functionDescriptor.InvokeParameterDescriptor.Name + "/" + paramName;
            IBasicParameter parameter;
            if (!_functionParameters.TryGetValue(key, out parameter))
            {
                parameter = _parameterBuilder.Parameter(descriptor, _session, this);
                _functionParameters[key] = parameter;
            }
            return parameter;
        }

        public bool IsCompatibleWithSession(ISession session)
        {
            return session != null && _parameterBuilder.IsCompatibleWithSession(session)
                && (SidDocument == null || session.SidDocument == null || SidDocument.Identifier.Equals(session.SidDocument.Identifier));
        }

        /// <summary>
        /// The values of the changed parameters of this document (an editing buffer) to write onto the target.
        /// </summary>
        public ParameterWriter GetParameterWriter(IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed)
        {
            IEnumerable<IParameter> changed = AllParameters().OfType<IParameter>().Where(ChangeStatus.HasParameterChanges);
            return new ParameterWriter(changed, targetParameterDocument, writeFinished, writeFailed);
        }

        public IDeviceSettings GetSettingsForRead()
        {
            return BuildDeviceSettings();
        }

        public IDeviceSettings GetSettingsForWrite()
        {
            return BuildDeviceSettings();
        }

        private IDeviceSettings BuildDeviceSettings()
        {
            if (_createDeviceSettings == null || SidDocument == null) return null;
            foreach (IParameterDescriptor setting in SidDocument.Settings)
            {
                if (setting is LookupTableDescriptor) GetTableParameter(setting.Name);
                else if (setting is LogicManagerDescriptor) GetLogicManagerParameter(setting.Name);
                else if (setting is StructureParameterDescriptor) GetStructureParameter(setting.Name);
                else if (setting is ParameterDescriptor && SidDocument.ArrayDescriptors.Contains(setting.Name)) GetArrayParameter(setting.Name);
                else if (setting is ParameterDescriptor) Parameter((ParameterDescriptor)setting);
            }
            // Only the SID's settings are saved and loaded, not every parameter the document has built.
            var settings = new Hashtable();
            foreach (IParameterDescriptor setting in SidDocument.Settings) settings[setting.Name] = setting;
            Hashtable SettingsOf(Hashtable built)
            {
                var result = new Hashtable();
                foreach (DictionaryEntry entry in built) if (settings.ContainsKey(entry.Key)) result.Add(entry.Key, entry.Value);
                return result;
            }
            // A lookup table's arrays are settings of the table only: the table takes its output array's name.
            var arrays = SettingsOf(_arrayParameters);
            foreach (LookupTableDescriptor table in SidDocument.LookupTableDescriptors.Values)
                foreach (ParameterDescriptor array in table.LookupTableArrayDescriptors) arrays.Remove(array.Name);
            return _createDeviceSettings(this, SettingsOf(_parameters), arrays, SettingsOf(_lookupTableParameters),
                SettingsOf(_logicManagerParameters), SettingsOf(_structureParameters), SidDocument, _session);
        }

        public string[] SearchValue(string searchExpression, RegexOptions options, ParameterName parameterName)
        {
            IBasicParameter parameter = Parameter(parameterName);
            if (parameter == null || !parameter.IsValued) return new string[0];
            var regex = new Regex(searchExpression, options);
            return parameter.TextValue.Elements.Select(e => e.AsString()).Where(s => regex.IsMatch(s)).ToArray();
        }

        public void LockIO(Action lockIOCompleted, Action<string> lockIOFailed, Action<string, string, Action> promptToEnableLockIO, Action<string> lockIODisabled)
        {
            if (!SupportsLockIO)
            {
                if (lockIODisabled != null) lockIODisabled("Lock I/O is not supported by " + _session);
                return;
            }
            Action lockIO = () => _lockIOOperation = _session.LockIO(lockIOCompleted, lockIOFailed);
            if (promptToEnableLockIO != null)
                promptToEnableLockIO("Lock I/O", LockIOConfirmationMessage, lockIO);
            else
                lockIO();
        }

        public void SaveValues(Action saveFinished, Action<string> saveFailed, Action<string, string, Action> promptToEnableSaveValues,
            Action<string> saveValuesDisabled, ISynchronizeInvoke synchronizeObject)
        {
            if (!SupportsSaveValues)
            {
                if (saveValuesDisabled != null) saveValuesDisabled("Saving values is not supported by " + _session);
                return;
            }
            CancelSave();
            _saveOperation = _session.SaveValues(() =>
            {
                _saveOperation = null;
                _changeStatus.Reset();
                if (saveFinished != null) saveFinished();
            }, reason =>
            {
                _saveOperation = null;
                if (saveFailed != null) saveFailed(reason);
            });
        }

        public void CancelSave()
        {
            if (_saveOperation == null) return;
            _saveOperation.Dispose();
            _saveOperation = null;
        }

        public void Dispose()
        {
            CancelSave();
            if (_lockIOOperation != null) _lockIOOperation.Dispose();
            _lockIOOperation = null;
            _parameterWriteScheduler.Cancel();
            foreach (object parameter in AllParameters())
            {
                var basic = parameter as BasicParameter;
                if (basic != null) basic.Cache.AbortReadRequest();
                var array = parameter as ArrayParameter;
                if (array != null) array.Cache.AbortReadRequest();
                var disposable = parameter as IDisposable;
                if (disposable != null) disposable.Dispose();
            }
        }

        private IEnumerable<object> AllParameters()
        {
            return _parameters.Values.Cast<object>()
                .Concat(_arrayParameters.Values.Cast<object>())
                .Concat(_logicManagerParameters.Values.Cast<object>())
                .Concat(_structureParameters.Values.Cast<object>())
                .Concat(_functionParameters.Values)
                .ToList();
        }
    }

    /// <summary>
    /// Builds documents for sessions with the protocol factory's parameter builder and the
    /// protocol's device settings.
    /// </summary>
    public class ParameterDocumentBuilder : IParameterDocumentBuilder
    {
        private readonly CreateDeviceSettingsDelegate _createDeviceSettings;

        public ParameterDocumentBuilder(IApplicationProtocolFactory applicationProtocolFactory, CreateDeviceSettingsDelegate createDeviceSettings)
        {
            ApplicationProtocolFactory = applicationProtocolFactory;
            _createDeviceSettings = createDeviceSettings;
        }

        public IApplicationProtocolFactory ApplicationProtocolFactory { get; set; }

        public IParameterDocument CreateParameterDocument(ISession session, DesignedDeviceApplication designedDeviceApplication)
        {
            if (ApplicationProtocolFactory == null)
                throw new InvalidOperationException("No application protocol for " + session);
            return new ParameterDocument(designedDeviceApplication, session, ApplicationProtocolFactory.ParameterBuilder, _createDeviceSettings, new ChangeStatus());
        }
    }

    /// <summary>
    /// Save-values operation for protocols without non-volatile saving: it reports at once that
    /// nothing needs saving.
    /// </summary>
    public sealed class NullSaveValuesOperation : IDisposable
    {
        public static IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds, Action saveFinishedDelegate,
            SaveFailedDelegate saveFailedDelegate, ISession session, ISynchronizeInvoke synchronizeObject)
        {
            if (saveFinishedDelegate != null) saveFinishedDelegate();
            return new NullSaveValuesOperation();
        }

        public void Dispose()
        {
        }
    }
}
