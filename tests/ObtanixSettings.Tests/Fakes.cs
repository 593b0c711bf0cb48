using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Settings;
using Obtanix.SettingsConversion;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace ObtanixSettings.Tests
{
    internal static class Sids
    {
        public static SidDocument Build(string specification, string body)
        {
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<ServiceInterfaceDefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"Sid22.xsd\" " +
                "Specification=\"" + specification + "\" Identifier=\"" + specification + " 1.0\" ApplicationDescription=\"Test application\">" +
                body + "</ServiceInterfaceDefinition>";
            return new SidDocument(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }

        public static string Integer(string name, int handle, int initialValue)
        {
            return string.Format("<DataItem Name=\"{0}\" Handle=\"{1}\" Access=\"ReadWrite\"><Integer Size=\"16\" IsSigned=\"true\"/>" +
                "<InitialValue>{2}</InitialValue><Minimum>0</Minimum><Maximum>1000</Maximum></DataItem>", name, handle, initialValue);
        }

        public static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wset");
        }
    }

    /// <summary>
    /// Runs everything at once on the calling thread.
    /// </summary>
    internal sealed class InlineSynchronizer : ISynchronizeInvoke
    {
        public bool InvokeRequired { get { return false; } }
        public IAsyncResult BeginInvoke(Delegate method, object[] args) { method.DynamicInvoke(args); return null; }
        public object EndInvoke(IAsyncResult result) { return null; }
        public object Invoke(Delegate method, object[] args) { return method.DynamicInvoke(args); }
    }

    internal sealed class Messages : IUserMessages
    {
        public readonly StringBuilder Text = new StringBuilder();
        public void AddError(string error) { Text.AppendLine("Error: " + error); }
        public void AddWarning(string warning) { Text.AppendLine("Warning: " + warning); }
        public void AddInformation(string information) { Text.AppendLine(information); }
        public void ClearMessages() { Text.Clear(); }
    }

    /// <summary>
    /// A device value: reads report DeviceValue at once (an unknown value when ReadFails), writes set it.
    /// </summary>
    internal sealed class DeviceCache : BasicParameterValueCache
    {
        public TextValue DeviceValue;
        public bool ReadFails;

        public DeviceCache(ISession session, ParameterDescriptor descriptor) : base(session, descriptor) { DeviceValue = descriptor.InitialValue; }

        public override IBasicParameterValueCache Clone() { return this; }
        public override void UpdateValue(int priority) { ReadValueFinished(!ReadFails, DeviceValue); }
        public override void AbortReadRequest() { }
        public override bool IsWriting { get { return false; } }
        protected override void AbortWrite() { }

        protected override void BeginWrite(TextValue value, int priority, object writeLock = null)
        {
            DeviceValue = value;
            WriteOperationFinished(true, value);
        }
    }

    /// <summary>
    /// A device array: reads report DeviceValue at once, writes replace its elements.
    /// </summary>
    internal sealed class DeviceArrayCache : IArrayParameterValueCache
    {
        public TextValue DeviceValue;

        public DeviceArrayCache(ISession session, ParameterDescriptor descriptor) { Session = session; DeviceValue = descriptor.InitialValue; }

        public event Action<IUpdateValue> ValueUpdated;
        public event Action Changed { add { } remove { } }
        public void SubscribeValueUpdatedNoImmediateCallback(Action<IUpdateValue> valueUpdated) { ValueUpdated += valueUpdated; }
        public void UpdateValue(int priority) { TextValue = DeviceValue; if (ValueUpdated != null) ValueUpdated(this); }
        public DateTime ValueUpdatedTime { get; set; }
        public ISession Session { get; private set; }
        public TextValue TextValue { get; private set; }
        public bool IsValued { get { return TextValue != null; } }
        public bool IsWriting { get { return false; } }
        public bool IsReadRestricted { get { return false; } }
        public bool IsWriteRestricted { get { return false; } }
        public bool IsMultiParameterArray { get { return false; } }
        public bool HasChanges { get { return false; } }
        public void ClearChanges() { }
        public TextValue GetElementValue(uint index) { return TextValue.Elements[index]; }
        public void BeUnvalued() { TextValue = null; }
        public void UpdateValue() { UpdateValue(0); }
        public void AbortReadRequest() { }
        public void AbortWriteRequest() { }

        public void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            TextValue[] elements = DeviceValue.Elements.ToArray();
            newValues.CopyTo(elements, beginIndex);
            DeviceValue = new TextValue(elements);
            UpdateValue(priority);
            if (writeFinished != null) writeFinished(true);
        }

        public void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null)
        {
            WriteValues(beginIndex, newValues, writeFinished, priority, writeLock);
        }
    }

    internal sealed class Device : IParameterBuilder, IApplicationProtocolFactory
    {
        public readonly Hashtable Caches = new Hashtable();

        public Device(SidDocument sid)
        {
            Session = new FakeSession(sid);
            var application = new DesignedDeviceApplication(new DeviceName("Engine"), new SidDescription(sid.Specification, sid.Identifier.ToString()));
            Document = new ParameterDocument(application, Session, this, CreateDeviceSettings, new ChangeStatus());
        }

        public FakeSession Session { get; private set; }
        public ParameterDocument Document { get; private set; }

        public DeviceCache Cache(string name) { return (DeviceCache)Caches[name]; }
        public DeviceArrayCache ArrayCache(string name) { return (DeviceArrayCache)Caches[name]; }

        public IBasicParameter Parameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            var cache = new DeviceCache(session, descriptor);
            Caches[descriptor.Name.ToString()] = cache;
            return new BasicParameter(cache, descriptor, paramDocument);
        }

        public IArrayParameter ArrayParameter(ParameterDescriptor descriptor, ISession session, IParameterDocument paramDocument)
        {
            var cache = new DeviceArrayCache(session, descriptor);
            Caches[descriptor.Name.ToString()] = cache;
            return new ArrayParameter(cache, descriptor, paramDocument);
        }

        public IEventStatusParameter EventStatusParameter(EventStatusDescriptor descriptor, ISession session) { return null; }
        public bool IsCompatibleWithSession(ISession session) { return true; }
        public IParameterBuilder ParameterBuilder { get { return this; } }
        public bool IsCompatible(IProtocolProperties protocolProperties) { return true; }

        public IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds, Action saveFinishedDelegate,
            SaveFailedDelegate saveFailedDelegate, ISession session, ISynchronizeInvoke synchronizeObject) { return null; }

        public IUpdateGroup CreateUpdateGroup(ISession session, int priority, Action<IUpdateGroup> updated) { return new UpdateGroup(priority, updated); }

        private IDeviceSettings CreateDeviceSettings(IParameterDocument parameterDocument, IDictionary parameters, IDictionary arrayParameters,
            IDictionary lookupTableParameters, IDictionary logicManagerParameters, IDictionary structureParameters, ISidDocument sidDocument, ISession session)
        {
            var saver = new SettingsSaver(parameters.Values, arrayParameters.Values, lookupTableParameters.Values, logicManagerParameters.Values,
                structureParameters.Values, session, this);
            return new DeviceSettings(parameterDocument, parameters, arrayParameters, lookupTableParameters, logicManagerParameters, structureParameters, sidDocument, saver);
        }
    }

    /// <summary>
    /// A connected session without lock I/O, saving values or reset; a test drops and connects it.
    /// </summary>
    internal sealed class FakeSession : ISession
    {
        public FakeSession(ISidDocument sid) { SidDocument = sid; IsConnected = true; }

        public event SessionConnectedDelegate Connected;
        public event Action<ISession> Reconnecting;
        public event Action<ISession> SidRequested { add { } remove { } }
        public event Action<ISession> IdentifyingDevice { add { } remove { } }
        public event Action<ISession> Disposed { add { } remove { } }
        public event Action<ISession> Aborted { add { } remove { } }
        public event Action<ISession> DeviceIdentityChanged { add { } remove { } }
        public event SessionCredentialsRequiredDelegate CredentialsRequested { add { } remove { } }

        public string Identifier { get { return "Engine"; } }
        public bool IsConnected { get; set; }
        public bool IsDisposed { get { return false; } }
        public bool IsLoggedInWithCredentials { get { return false; } }
        public string DeviceId { get { return "1"; } }
        public string DeviceNetworkId { get { return "1"; } }
        public ApplicationIdentifier ApplicationId { get { return SidDocument.Identifier; } }
        public ISidDocument SidDocument { get; set; }
        public ISecurity Security { get; set; }
        public void CreateSecurity() { }
        public ISynchronizeInvoke SynchronizingObject { get { return new InlineSynchronizer(); } }
        public string CommunicationStatistics { get { return string.Empty; } }
        public Status Status { get { return new Status(Status.SessionStatus.Connected); } }
        public IDisposable LockIO(Action lockIOFinished, Action<string> lockIOFailed) { throw new NotSupportedException(); }
        public IDisposable SaveValues(Action saveFinished, Action<string> saveFailed) { throw new NotSupportedException(); }
        public void Reset(Action<SessionRequestResult> resetFinished) { resetFinished(SessionRequestResult.Unsupported); }
        public void GetRunStatus(GetRunStatusResult getRunStatusFinished) { getRunStatusFinished(SessionRequestResult.Unsupported, false); }
        public bool SupportsSecurityLogIn { get { return false; } }
        public bool SupportsSaveValues { get { return false; } }
        public bool SupportsLockIO { get { return false; } }
        public bool AuthorizedAt(int level) { return true; }
        public bool GetSidFromDevice(ISidDocumentProvider sidProvider, Action<string> failed) { return false; }
        public bool IsSymbolTableSupported { get { return false; } }
        public bool IsSidAvailable { get { return true; } }
        public void Dispose() { }
        public void Drop() { IsConnected = false; if (Reconnecting != null) Reconnecting(this); }
        public void Connect(bool reconnected) { IsConnected = true; if (Connected != null) Connected(this, reconnected); }
    }
}
