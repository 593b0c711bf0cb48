// A CAN bus interface channel as a network; its sessions come from the protocol (CANopen or XCP) selected in its properties.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Updating;

namespace Obtanix.Can
{
    public class CanNetwork : NetworkBase
    {
        /// <summary>
        /// The baud rate and the protocols of a CAN network; CurrentProtocol is always one of Protocols.
        /// </summary>
        [Serializable]
        public class NetworkProperties : INetworkProperties
        {
            private BaudRateMode _baudRate;
            private IProtocolProperties[] _protocols;
            private int _currentProtocolIndex;

            [field: NonSerialized]
            public event Action NetworkPropertyChanged;

            public NetworkProperties()
            {
                _baudRate = BaudRateMode.AutoDetection;
                _protocols = new IProtocolProperties[] { new CanOpenProtocolProperties(), new XcpProtocolProperties() };
            }

            public BaudRateMode BaudRate
            {
                get { return _baudRate; }
                set { _baudRate = value; SignalNetworkPropertyChanged(); }
            }

            public IProtocolProperties[] Protocols
            {
                get { return _protocols; }
            }

            /// <summary>
            /// Setting a protocol that is not in the list replaces the listed protocol of the same kind.
            /// </summary>
            public IProtocolProperties CurrentProtocol
            {
                get { return _protocols[_currentProtocolIndex]; }
                set
                {
                    int index = Array.IndexOf(_protocols, value);
                    if (index < 0)
                    {
                        index = Array.FindIndex(_protocols, protocol => protocol.GetType() == value.GetType());
                        if (index < 0)
                        {
                            _protocols = _protocols.Concat(new[] { value }).ToArray();
                            index = _protocols.Length - 1;
                        }
                        _protocols[index] = value;
                    }
                    _currentProtocolIndex = index;
                    SignalNetworkPropertyChanged();
                }
            }

            public bool AreValid
            {
                get { return Enum.IsDefined(typeof(BaudRateMode), _baudRate) && CurrentProtocol.AreValid; }
            }

            private void SignalNetworkPropertyChanged()
            {
                if (NetworkPropertyChanged != null) NetworkPropertyChanged();
            }
        }

        private readonly ICanChannelBuilder _channelBuilder;
        private readonly ICanApplicationProtocolFactory[] _applicationProtocolFactories;
        private readonly NetworkProperties _properties;
        private ICanApplicationProtocolFactory _applicationProtocolFactory;
        private ICanChannel _channel;
        private Action<string> _connectFailed;

        public CanNetwork(ICanChannelBuilder channelBuilder, INetworkPropertiesStore propertiesStore, ISynchronizeInvoke synchronizingObject,
                          ICanApplicationProtocolFactory[] applicationProtocolFactories)
            : base(synchronizingObject, new ParameterDocumentBuilder(), propertiesStore)
        {
            _channelBuilder = channelBuilder;
            _applicationProtocolFactories = applicationProtocolFactories;
            _properties = (NetworkProperties)PropertiesStore.GetNetworkProperties(ToString(), new NetworkProperties());
            _properties.NetworkPropertyChanged += Properties_PropertyChanged;
        }

        /// <summary>
        /// One network for each channel of every Ixxat, Kvaser and RP1210 interface found.
        /// </summary>
        public static INetwork[] CreateNetworks(INetworkPropertiesStore propertiesStore, ISynchronizeInvoke synchronizingObject,
                                                ICanApplicationProtocolFactory[] applicationProtocolFactories)
        {
            var builders = new List<ICanChannelBuilder>();
            builders.AddRange(Ixxat.IxxatCanChannelBuilder.CreateChannelBuilders(synchronizingObject));
            builders.AddRange(Kvaser.KvaserCanChannelBuilder.CreateChannelBuilders(synchronizingObject));
            builders.AddRange(RP1210.Rp1210CanChannelBuilder.CreateChannelBuilders(synchronizingObject));
            return builders.Select(builder => (INetwork)new CanNetwork(builder, propertiesStore, synchronizingObject, applicationProtocolFactories)).ToArray();
        }

        public override string ToString()
        {
            return _channelBuilder.CanChannelIdentifier;
        }

        public override INetworkProperties Properties { get { return _properties; } }

        /// <summary>
        /// The factory of the protocol selected in the properties.
        /// </summary>
        public override IApplicationProtocolFactory ApplicationProtocolFactory
        {
            get { return _applicationProtocolFactory ?? FindApplicationProtocolFactory(); }
        }

        public override bool CanConnect
        {
            get { return base.CanConnect && _channel == null; }
        }

        /// <summary>
        /// Opens the channel and lets the selected protocol listen on it for devices; each device found becomes a session.
        /// </summary>
        public override void Connect(bool interfaceDescriptoinRequired, Action<string> connectFailed)
        {
            _connectFailed = connectFailed;
            _applicationProtocolFactory = FindApplicationProtocolFactory();
            if (_applicationProtocolFactory == null)
            {
                connectFailed("No protocol found for: " + _properties.CurrentProtocol);
                return;
            }
            ((ParameterDocumentBuilder)ParameterDocumentCache.ParameterDocumentBuilder).ApplicationProtocolFactory = _applicationProtocolFactory;
            try
            {
                _channel = _channelBuilder.CreateChannel(_applicationProtocolFactory, _properties.BaudRate);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Unable to open: " + ToString() + "\n" + e, "Can");
                connectFailed(e.Message);
                return;
            }
            _channel.UnrecoverableError += ChannelUnrecoverableError;
            _applicationProtocolFactory.ConfigureMessageFilter(_channel);
            _applicationProtocolFactory.BuildSessions(_channel, _properties.CurrentProtocol, interfaceDescriptoinRequired,
                ConnectRequestFailed, AddSession, ContainsSession);
            SignalStatusChanged();
        }

        /// <summary>
        /// The channel stays open while any session uses it.
        /// </summary>
        public override void Disconnect(ISession[] sessions)
        {
            base.Disconnect(sessions);
            if (Sessions.Length == 0) CloseChannel();
        }

        public override void Dispose()
        {
            base.Dispose();
            CloseChannel();
            _properties.NetworkPropertyChanged -= Properties_PropertyChanged;
        }

        public override IParameterPollingGroup CreatePollingGroup()
        {
            return new ParameterPollingGroup(ApplicationProtocolFactory, SynchronizingObject);
        }

        private ICanApplicationProtocolFactory FindApplicationProtocolFactory()
        {
            return _applicationProtocolFactories.FirstOrDefault(factory => factory.IsCompatible(_properties.CurrentProtocol));
        }

        private void ConnectRequestFailed(Exception e)
        {
            if (IsDisposed) return;
            System.Diagnostics.Trace.WriteLine("Unable to connect to: " + ToString() + "\n" + e, "Can");
            if (_connectFailed != null) _connectFailed(e.Message);
            SignalStatusChanged();
        }

        private void ChannelUnrecoverableError(string message)
        {
            System.Diagnostics.Trace.WriteLine(ToString() + ": " + message, "Can");
            Disconnect();
        }

        private void CloseChannel()
        {
            if (_channel == null) return;
            if (_applicationProtocolFactory != null) _applicationProtocolFactory.AbortBuildingSessions();
            _channel.UnrecoverableError -= ChannelUnrecoverableError;
            _channel.Dispose();
            _channel = null;
            SignalStatusChanged();
        }
    }
}
