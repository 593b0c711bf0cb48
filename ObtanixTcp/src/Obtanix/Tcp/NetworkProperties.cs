/*
 * Holds the TCP network's selected protocol and two lists of device identifiers, last used and
 * last connected, and persists them through custom ISerializable code. Older serialized data,
 * which stored device names only, is mapped onto the last used identifiers after deserialization.
 * The ForSelectedProtocol properties filter by the selected protocol's default port when its port
 * is not configurable. Their setters merge, so entries on other ports survive. Protocols is not
 * serialized, so it must be assigned before SelectedProtocol or the filtered lists are read. Each
 * setter raises NetworkPropertyChanged.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using System.Security.Permissions;
using System.Runtime.Serialization;
using Obtanix.Utility;
using System.Linq;

namespace Obtanix.Tcp
{
    [Serializable]
    public class NetworkProperties : INetworkProperties, ISerializable
    {
        /// <summary>
        /// A host and port with a display alias; only Host, Port and Alias are serialized, so
        /// Username is always empty after deserialization.
        /// </summary>
        [Serializable]
        public struct DeviceIdentifier : ISerializable
        {
            private const int LegacyDefaultPort = 666;
            public const int SshPort = 22;

            public string Host;
            public int Port;
            public string Alias;
            public string Username;

            public DeviceIdentifier(string host, int port)
            {
                Host = host;
                Port = port;
                Username = string.Empty;
                // For example, host "plc1" and port 8080 give the alias "plc1:8080", which
                // ToString returns.
                Alias = host + ":" + port;
            }

            DeviceIdentifier(SerializationInfo info, StreamingContext context)
            {
                // Older streams carry only a "Name" entry and no port, so they get
                // LegacyDefaultPort.
                if (info.Exists("Name"))
                {
                    Host = info.GetString("Name");
                    Port = LegacyDefaultPort;
                }
                else
                {
                    Host = info.GetString("Host");
                    Port = info.GetInt32("Port");
                }
                Alias = info.GetString("Alias");
                Username = string.Empty;
            }

            [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("Host", Host);
                info.AddValue("Port", Port);
                info.AddValue("Alias", Alias);
            }

            public override string ToString()
            {
                return Alias;
            }
        }

        /// <summary>
        /// Not serialized; stays null until the Protocols setter runs.
        /// </summary>
        ITcpApplicationProtocolFactory[] _protocols;
        List<DeviceIdentifier> _lastUsedDeviceIdentifiers = new List<DeviceIdentifier>();
        List<DeviceIdentifier> _lastConnectedDeviceIds = new List<DeviceIdentifier>();

        // This does not use a List<string> because we need to map the serialized version to LastConnectDevices in OnDesrialized.
        // We have to keep this there anyways because of backwards compatibility with serialization.
        string[] _legacySerializedLastConnectedDeviceNames;

        /// <summary>
        /// -1 means no protocol is selected, and SelectedProtocol then returns null.
        /// </summary>
        int _selectedProtocolIndex = -1;

        public event Action NetworkPropertyChanged;

        public NetworkProperties(ITcpApplicationProtocolFactory[] applicationProtocols)
        {
            _lastUsedDeviceIdentifiers = new List<DeviceIdentifier>();
            _lastConnectedDeviceIds = new List<DeviceIdentifier>();
            
            // Only the selection index is taken here; the array itself is not stored, so Protocols
            // must still be set.
            if (applicationProtocols.Length > 0)
                _selectedProtocolIndex = 0;
        }

        NetworkProperties(SerializationInfo info, StreamingContext context)
        {
            _lastUsedDeviceIdentifiers = (List<DeviceIdentifier>)info.GetValue("_lastUsedDeviceIdentifiers", typeof(List<DeviceIdentifier>));
            // A stream with "_lastConnectedDeviceNames" is the older format: it has no saved
            // index, so the first protocol is selected. _lastConnectedDeviceIds keeps its empty
            // initializer list until OnDeserialized fills it.
            if (info.Exists("_lastConnectedDeviceNames"))
            {
                _legacySerializedLastConnectedDeviceNames = (string[])info.GetValue("_lastConnectedDeviceNames", typeof(string[]));
                _selectedProtocolIndex = 0;
            }
            else
            {
                _lastConnectedDeviceIds = (List<DeviceIdentifier>)info.GetValue("_lastConnectedDeviceIds", typeof(List<DeviceIdentifier>));
                _selectedProtocolIndex = info.GetInt32("_selectedProtocolIndex");
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_lastUsedDeviceIdentifiers", _lastUsedDeviceIdentifiers);
            info.AddValue("_lastConnectedDeviceIds", _lastConnectedDeviceIds);
            info.AddValue("_selectedProtocolIndex", _selectedProtocolIndex);
        }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            // Convert to new version
            if (_legacySerializedLastConnectedDeviceNames != null)
            {
                // Names are matched against Host. A name that matches several used identifiers
                // adds all of them, and a repeated name adds them again.
                foreach (string deviceName in _legacySerializedLastConnectedDeviceNames)
                    foreach (DeviceIdentifier id in _lastUsedDeviceIdentifiers)
                        if (id.Host.Equals(deviceName))
                            _lastConnectedDeviceIds.Add(id);
            }
        }

        public ITcpApplicationProtocolFactory[] Protocols
        {
            get
            {
                return _protocols;
            }
            set
            {
                _protocols = value;
                SignalPropertyChanged();
            }
        }

        public ITcpApplicationProtocolFactory SelectedProtocol
        {
            get
            {
                if (_selectedProtocolIndex == -1) return null;
                return _protocols[_selectedProtocolIndex];
            }
            set
            {
                // A value that is not found in the array gives -1, which makes the getter return
                // null.
                _selectedProtocolIndex = Array.FindIndex(_protocols, item => item.Equals(value));
                SignalPropertyChanged();
            }
        }

        public DeviceIdentifier[] LastUsedDeviceIdsForSelectedProtocol
        {
            get
            {
                return DeviceIdentifiersForSelectedProtocol(_lastUsedDeviceIdentifiers);
            }
            set
            {
                _lastUsedDeviceIdentifiers = MergeDeviceIdentifiers(_lastUsedDeviceIdentifiers, value);
                SignalPropertyChanged();
            }
        }

        public DeviceIdentifier[] LastConnectedDeviceIdsForSelectedProtocol
        {
            get
            {
                return DeviceIdentifiersForSelectedProtocol(_lastConnectedDeviceIds);
            }
            set
            {
                _lastConnectedDeviceIds = MergeDeviceIdentifiers(_lastConnectedDeviceIds, value);
                SignalPropertyChanged();
            }
        }

        public bool AreValid
        {
            // True only when at least one last connected identifier passes the selected protocol's
            // port filter.
            get { return LastConnectedDeviceIdsForSelectedProtocol.Length != 0; }
        }

        /// <summary>
        /// Requires a selected protocol. For example, with default port 22 and a non-configurable
        /// port, host:22 and host:8080 give only host:22. Because DefaultPort is nullable, a null
        /// default matches no port and gives an empty array.
        /// </summary>
        private DeviceIdentifier[] DeviceIdentifiersForSelectedProtocol(IEnumerable<DeviceIdentifier> deviceIdentifiers)
        {
            if (deviceIdentifiers == null) return new DeviceIdentifier[] { };
            
            if (SelectedProtocol.IsPortConfigurable)
            {
                return deviceIdentifiers.ToArray();
            }
            else
            {
                return deviceIdentifiers.Where(delegate(DeviceIdentifier deviceId)
                {
                    return deviceId.Port == SelectedProtocol.DefaultPort;
                }).ToArray();
            }
        }

        private List<DeviceIdentifier> MergeDeviceIdentifiers(IEnumerable<DeviceIdentifier> originalDeviceIdentifiers, IEnumerable<DeviceIdentifier> newDeviceIdentifiers)
        {
            // With a configurable port, the new list replaces the stored one entirely.
            if (SelectedProtocol.IsPortConfigurable)
                return new List<DeviceIdentifier>(newDeviceIdentifiers);

            // Otherwise, stored entries on ports other than the default are kept and the new ones
            // are appended without removing duplicates. For example, stored [a:22, b:8080] with
            // new [c:22] and default 22 gives [b:8080, c:22]. A null DefaultPort keeps every
            // stored entry.
            List<DeviceIdentifier> mergedDeviceIdentifiers = new List<DeviceIdentifier>(originalDeviceIdentifiers.Where(delegate(DeviceIdentifier deviceId)
            {
                return !deviceId.Port.Equals(SelectedProtocol.DefaultPort);
            }));
            mergedDeviceIdentifiers.AddRange(newDeviceIdentifiers);

            return mergedDeviceIdentifiers;
        }

        private void SignalPropertyChanged()
        {
            // With no subscribers nothing is raised.
            if (NetworkPropertyChanged != null) NetworkPropertyChanged();
        }
    }
}
