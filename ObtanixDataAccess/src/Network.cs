// Network model: a medium (CAN adapter, serial port, TCP/IP) holding sessions, their devices and parameter documents.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.Sid;

namespace Obtanix.DataAccess
{
    public interface INetworkProperties
    {
        event Action NetworkPropertyChanged;
        bool AreValid { get; }
    }

    public interface INetworkPropertiesStore
    {
        /// <summary>
        /// Returns the properties saved under the key, or stores and returns the default when none are saved.
        /// </summary>
        INetworkProperties GetNetworkProperties(string key, INetworkProperties defaultProperties);
    }

    public interface IProtocolProperties
    {
        bool AreValid { get; }
        bool SupportsLoadingApplication { get; }
    }

    public delegate void SaveFailedDelegate(string reason);

    public interface IApplicationProtocolFactory
    {
        IParameterBuilder ParameterBuilder { get; }
        bool IsCompatible(IProtocolProperties protocolProperties);
        IDisposable CreateSaveValuesOperation(IParameterDocument paramDocument, uint[] groupIds, Action saveFinishedDelegate,
            SaveFailedDelegate saveFailedDelegate, ISession session, ISynchronizeInvoke synchronizeObject);
        IUpdateGroup CreateUpdateGroup(ISession session, int priority, Action<IUpdateGroup> updated);
    }

    public interface IParameterDocumentBuilder
    {
        IParameterDocument CreateParameterDocument(ISession session, DesignedDeviceApplication designedDeviceApplication);
    }

    public interface INetwork : IDisposable
    {
        event Action<ISession> SessionCreated;
        event Action<Device> DeviceCreated;
        event Action<INetwork> StatusChanged;
        event Action<INetwork> Disconnected;
        event Action<INetwork> Disposed;

        ISession[] Sessions { get; }
        Device[] Devices { get; }
        INetworkProperties Properties { get; }
        IApplicationProtocolFactory ApplicationProtocolFactory { get; }
        bool CanConnect { get; }
        bool IsSingleDeviceNetwork { get; }
        int ConnectedDeviceCount { get; }
        int ReconnectingDeviceCount { get; }

        void Connect(bool interfaceDescriptoinRequired, Action<string> connectFailed);
        void Disconnect();
        void Disconnect(ISession[] sessions);
        bool OwnsSession(ISession session);
        ISession GetSession(string sessionId);
        Device CreateDevice(DeviceBinding binding);
        Device GetDevice(ISession session);
        Device GetDevice(DeviceBinding binding);
        void DestroyDevice(ISession session);
        IParameterPollingGroup CreatePollingGroup();
        IParameterDocument[] GetParameterDocumentsWithUnsavedChanges();
        void SuspendCommunications();
        void RestoreCommunications();
    }

    /// <summary>
    /// Holds the parameter document built for each bound session, so one device has one document.
    /// </summary>
    public sealed class ParameterDocumentCache
    {
        private readonly Dictionary<ISession, IParameterDocument> _documents = new Dictionary<ISession, IParameterDocument>();

        public ParameterDocumentCache(IParameterDocumentBuilder parameterDocumentBuilder)
        {
            ParameterDocumentBuilder = parameterDocumentBuilder;
        }

        public IParameterDocumentBuilder ParameterDocumentBuilder { get; private set; }

        public IParameterDocument GetParameterDocument(ISession session, DesignedDeviceApplication designedDeviceApplication)
        {
            IParameterDocument document;
            if (!_documents.TryGetValue(session, out document))
            {
                document = ParameterDocumentBuilder.CreateParameterDocument(session, designedDeviceApplication);
                _documents.Add(session, document);
            }
            return document;
        }

        public IParameterDocument[] Documents { get { return _documents.Values.ToArray(); } }

        public void Remove(ISession session)
        {
            IParameterDocument document;
            if (_documents.TryGetValue(session, out document))
            {
                _documents.Remove(session);
                document.Dispose();
            }
        }
    }

    /// <summary>
    /// Common part of every network: the session list, the devices bound to sessions, and the change events.
    /// Derived networks connect (building sessions) and supply properties and the protocol factory.
    /// </summary>
    public abstract class NetworkBase : INetwork
    {
        private readonly List<ISession> _sessions = new List<ISession>();
        private readonly Dictionary<ISession, Device> _devices = new Dictionary<ISession, Device>();

        public event Action<ISession> SessionCreated;
        private Action<Device> _deviceCreated;
        public event Action<INetwork> StatusChanged;
        public event Action<INetwork> Disconnected;
        public event Action<INetwork> Disposed;

        protected NetworkBase(ISynchronizeInvoke synchronizingObject, IParameterDocumentBuilder parameterDocumentBuilder, INetworkPropertiesStore propertiesStore)
        {
            SynchronizingObject = synchronizingObject;
            PropertiesStore = propertiesStore;
            ParameterDocumentCache = new ParameterDocumentCache(parameterDocumentBuilder);
        }

        /// <summary>
        /// A subscriber learns at once of the devices already created, so that it never waits for the next one.
        /// </summary>
        public event Action<Device> DeviceCreated
        {
            add
            {
                _deviceCreated += value;
                foreach (Device device in Devices) value(device);
            }
            remove { _deviceCreated -= value; }
        }

        public ISynchronizeInvoke SynchronizingObject { get; private set; }
        public INetworkPropertiesStore PropertiesStore { get; private set; }
        public ParameterDocumentCache ParameterDocumentCache { get; private set; }
        public bool IsDisposed { get; private set; }

        public abstract INetworkProperties Properties { get; }
        public abstract IApplicationProtocolFactory ApplicationProtocolFactory { get; }
        public abstract void Connect(bool interfaceDescriptoinRequired, Action<string> connectFailed);
        public abstract IParameterPollingGroup CreatePollingGroup();

        public virtual bool CanConnect { get { return !IsDisposed && _sessions.Count == 0; } }
        public virtual bool IsSingleDeviceNetwork { get { return false; } }

        public ISession[] Sessions { get { return _sessions.ToArray(); } }
        public Device[] Devices { get { return _devices.Values.ToArray(); } }
        public int ConnectedDeviceCount { get { return _sessions.Count(s => s.IsConnected); } }
        public int ReconnectingDeviceCount { get { return _sessions.Count(s => s.Status != null && s.Status.IsReconnectingStatus); } }

        public virtual void Dispose()
        {
            if (IsDisposed) return;
            Disconnect();
            IsDisposed = true;
            if (Disposed != null) Disposed(this);
        }

        public bool ContainsSession(string sessionId)
        {
            return _sessions.Any(s => s.Identifier == sessionId);
        }

        public bool OwnsSession(ISession session)
        {
            return _sessions.Contains(session);
        }

        public ISession GetSession(string sessionId)
        {
            return _sessions.FirstOrDefault(s => s.Identifier == sessionId);
        }

        /// <summary>
        /// Takes a newly built session into the network; it leaves again when it is disposed or aborted.
        /// </summary>
        protected void AddSession(ISession session)
        {
            if (IsDisposed)
            {
                session.Dispose();
                return;
            }
            _sessions.Add(session);
            session.Disposed += SessionDisposed;
            if (SessionCreated != null) SessionCreated(session);
            SignalStatusChanged();
        }

        private void SessionDisposed(ISession session)
        {
            if (!_sessions.Remove(session)) return;
            RemoveDevice(session);
            if (_sessions.Count == 0) SignalDisconnected();
            SignalStatusChanged();
        }

        public void Disconnect()
        {
            Disconnect(Sessions);
        }

        public virtual void Disconnect(ISession[] sessions)
        {
            foreach (ISession session in sessions)
            {
                if (!_sessions.Remove(session)) continue;
                session.Disposed -= SessionDisposed;
                RemoveDevice(session);
                session.Dispose();
            }
            if (sessions.Length > 0 && _sessions.Count == 0) SignalDisconnected();
            SignalStatusChanged();
        }

        public Device CreateDevice(DeviceBinding binding)
        {
            Device device;
            if (_devices.TryGetValue(binding.Session, out device))
                return device;
            if (binding.Session.Security == null)
                binding.Session.CreateSecurity();
            device = new Device(binding, ParameterDocumentCache);
            _devices.Add(binding.Session, device);
            if (_deviceCreated != null) _deviceCreated(device);
            return device;
        }

        public Device GetDevice(ISession session)
        {
            Device device;
            return session != null && _devices.TryGetValue(session, out device) ? device : null;
        }

        public Device GetDevice(DeviceBinding binding)
        {
            return binding == null ? null : GetDevice(binding.Session);
        }

        public void DestroyDevice(ISession session)
        {
            RemoveDevice(session);
        }

        private void RemoveDevice(ISession session)
        {
            Device device;
            if (_devices.TryGetValue(session, out device))
            {
                _devices.Remove(session);
                device.Dispose();
            }
            ParameterDocumentCache.Remove(session);
        }

        public IParameterDocument[] GetParameterDocumentsWithUnsavedChanges()
        {
            return ParameterDocumentCache.Documents.Where(d => d.HasChanged).ToArray();
        }

        public virtual void SuspendCommunications()
        {
        }

        public virtual void RestoreCommunications()
        {
        }

        protected void SignalStatusChanged()
        {
            if (StatusChanged != null) StatusChanged(this);
        }

        protected void SignalDisconnected()
        {
            if (Disconnected != null) Disconnected(this);
        }

        protected void Properties_PropertyChanged()
        {
            SignalStatusChanged();
        }
    }
}
