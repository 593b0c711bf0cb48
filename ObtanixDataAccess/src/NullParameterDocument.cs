// A parameter document with no device behind it: it holds no parameters and finds no values.
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public sealed class NullParameterDocument : ISearchableParameterDocument
    {
        public ISession Session { get; set; }
        public ISidDocument SidDocument { get { return null; } }
        public DesignedDeviceApplication DesignedDeviceApplication { get { return null; } }
        public ParameterWriteScheduler ParameterWriteScheduler { get { return null; } }
        public bool HasChanged { get { return false; } }
        public bool SupportsLockIO { get { return false; } }
        public bool SupportsSaveValues { get { return false; } }
        public string LockIOConfirmationMessage { get { return string.Empty; } }

        public IBasicParameter Parameter(ParameterName paramName) { return null; }
        public IBasicParameter Parameter(ParameterDescriptor paramDesc) { return null; }
        public IBasicParameter FunctionParameter(ParameterName functionName, ParameterName paramName) { return null; }
        public IBasicParameter FunctionParameter(IFunctionDescriptor functionDescriptor, ParameterName paramName) { return null; }
        public IFunctionDescriptor FunctionDescriptor(ParameterName functionName) { return null; }
        public BitFieldParameter GetBitFieldParameter(ParameterDescriptor bitDescriptor, ParameterDescriptor bitVectorDescriptor) { return null; }
        public LookupTableParameter GetTableParameter(ParameterName tableName) { return null; }
        public IArrayParameter GetArrayParameter(ParameterName arrayName) { return null; }
        public IEventStatusParameter GetEventStatusParameter(ParameterName name) { return null; }
        public ILogicManagerParameter GetLogicManagerParameter(ParameterName name) { return null; }
        public StructureParameter GetStructureParameter(ParameterName name) { return null; }
        public bool IsCompatibleWithSession(ISession session) { return false; }
        public ParameterWriter GetParameterWriter(IParameterDocument targetParameterDocument, Action writeFinished, Action<string> writeFailed) { return null; }
        public IDeviceSettings GetSettingsForRead() { return null; }
        public IDeviceSettings GetSettingsForWrite() { return null; }

        public void LockIO(Action lockIOCompleted, Action<string> lockIOFailed, Action<string, string, Action> promptToEnableLockIO, Action<string> lockIODisabled)
        {
            lockIODisabled("No device.");
        }

        public void SaveValues(Action saveFinished, Action<string> saveFailed, Action<string, string, Action> promptToEnableSaveValues, Action<string> saveValuesDisabled, ISynchronizeInvoke synchronizeObject)
        {
            saveValuesDisabled("No device.");
        }

        public void CancelSave() { }

        public string[] SearchValue(string searchExpression, RegexOptions options, ParameterName parameterName)
        {
            return new string[0];
        }

        public void Dispose() { }
    }
}
