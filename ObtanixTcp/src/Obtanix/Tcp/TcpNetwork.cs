/*
 * Presents TCP/IP as a network. It loads its NetworkProperties from the properties store under the
 * name "TCP/IP" and attaches the available protocol factories. On Connect it hands the last
 * connected device identifiers of the selected protocol to that protocol's factory to build
 * sessions. The factory reports back through ConnectRequestFailed, AddSession and ContainsSession.
 * CreatePollingGroup and ApplicationProtocolFactory use the factory chosen at the latest Connect,
 * so they need a Connect first.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using System.Net.Sockets;

namespace Obtanix.Tcp
{
    public delegate bool ContainsSessionDelegate(string sessionId);

    public class TcpNetwork : NetworkBase
    {
        public const string Name = "TCP/IP";

        NetworkProperties _properties;
        private readonly ITcpApplicationProtocolFactory[] _applicationProtocolFactories;
        private ITcpApplicationProtocolFactory _applicationProtocolFactory;

        /// <summary>
        /// Replaced on every Connect, so failures are reported to the most recent caller.
        /// </summary>
        private System.Action<string> _connectFailed;

        public TcpNetwork(INetworkPropertiesStore propertiesStore, ISynchronizeInvoke synchronizingObject, ITcpApplicationProtocolFactory[] applicationProtocolFactories)
            : base(synchronizingObject, new ParameterDocumentBuilder(), propertiesStore)
        {
            _applicationProtocolFactories = applicationProtocolFactories;

            NetworkProperties properties = new NetworkProperties(_applicationProtocolFactories);
            // The store returns saved properties or the given default under the key from ToString,
            // and the cast requires a NetworkProperties instance.
            _properties = (NetworkProperties)PropertiesStore.GetNetworkProperties(ToString(), properties);

            // Needed after loading because deserialized properties leave Protocols null.
            _properties.Protocols = _applicationProtocolFactories;
            _properties.NetworkPropertyChanged += Properties_PropertyChanged;
        }

        /// <summary>
        /// Reuses the other network's store and synchronizing object, with a new set of protocol
        /// factories.
        /// </summary>
        public TcpNetwork(TcpNetwork network, ITcpApplicationProtocolFactory[] applicationProtocolFactories)
            : this(network.PropertiesStore, network.SynchronizingObject, applicationProtocolFactories)
        { }

        public override void Dispose()
        {
            base.Dispose();
            _properties.NetworkPropertyChanged -= Properties_PropertyChanged;
        }

        public static INetwork[] CreateNetworks(INetworkPropertiesStore propertiesStore, ISynchronizeInvoke synchronizingObject,
                                                ITcpApplicationProtocolFactory[] applicationProtocolFactories)
        {
            try
            {
                // Creating and closing an IPv4 TCP socket probes for socket support; if that
                // throws, no TCP network is offered.
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Close();
                return new INetwork[]  {new TcpNetwork(propertiesStore, synchronizingObject, applicationProtocolFactories)};
            }
            catch (Exception)
            {
                return new INetwork[] {};
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public override void Connect(bool interfaceDescriptoinRequired, Action<string> connectFailed)
        {
            // Returns without building sessions or signaling status when there are no last
            // connected identifiers for the selected protocol.
            if (_properties.LastConnectedDeviceIdsForSelectedProtocol.Length == 0) return;

            _connectFailed = connectFailed;
            // Must run before BuildSessions so the parameter document builder already has the
            // factory when sessions create documents.
            SetApplicationProtocolFactory();

            _applicationProtocolFactory.BuildSessions(_properties.LastConnectedDeviceIdsForSelectedProtocol, interfaceDescriptoinRequired, ConnectRequestFailed, AddSession, ContainsSession);
            SignalStatusChanged();
        }

        private void SetApplicationProtocolFactory()
        {
            if (_properties.SelectedProtocol == null)
                throw new Exception("No compatible protocols found for: " + _properties.SelectedProtocol);

            _applicationProtocolFactory = _properties.SelectedProtocol;
            ((ParameterDocumentBuilder)ParameterDocumentCache.ParameterDocumentBuilder).ApplicationProtocolFactory = _applicationProtocolFactory;
        }

        private void ConnectRequestFailed(Exception e, string sessionId)
        {
            // Failures that arrive after disposal are ignored.
            if (IsDisposed) return;

            System.Diagnostics.Trace.WriteLine("Unable to connect to: " + ToString() + "\n" + e, "Tcp");

            // Any session already registered under the failed id is disconnected before the caller
            // is told.
            if (ContainsSession(sessionId))
                Disconnect(new ISession[] { GetSession(sessionId) });

            _connectFailed(sessionId);
            // Disconnected is signaled only when no sessions remain, so one failed device does not
            // end other open sessions.
            if (Sessions.Length == 0) SignalDisconnected();
            SignalStatusChanged();
        }

        public override IParameterPollingGroup CreatePollingGroup()
        {
            return _applicationProtocolFactory.CreatePollingGroup();
        }

        #region Public Properties

        public override INetworkProperties Properties { get { return _properties; } }

        public override IApplicationProtocolFactory ApplicationProtocolFactory { get { return _applicationProtocolFactory; } }
        
        #endregion
    }
}
