using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Runtime.Serialization;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// TCP/IP transport settings. The address and host name are both optional and are fixed at
    /// construction.
    /// </summary>
    [Serializable]
    public class XCPOnTcpIp : ISerializable
    {
        private ushort mVersion;
        private int mPort;
        private IPAddress mIPAddress;
        private string mHostName;
        private DAQ mDaq;
        private ProtocolLayer mProtocolLayer;
        private string mTransportLayerInstance;

        public ushort Version { get { return mVersion; } }
        public int Port { get { return mPort; } }
        public IPAddress Address { get { return mIPAddress; } }
        /// <summary>
        /// This is true whenever an address was supplied, whatever that address is.
        /// </summary>
        public bool HasDefaultIPAddress { get { return mIPAddress != null; } }
        public string HostName { get { return mHostName; } }
        /// <summary>
        /// A host name made only of whitespace counts as absent.
        /// </summary>
        public bool HasHostName { get { return !(string.IsNullOrWhiteSpace(mHostName)); } }
        public DAQ Daq { get { return mDaq; } set { mDaq = value; } }
        public bool OverridesDAQ { get { return mDaq != null; } }
        public ProtocolLayer ProtocolLayer { get { return mProtocolLayer; } set { mProtocolLayer = value; } }
        public bool OverridesProtocolLayer { get { return mProtocolLayer != null; } }
        public string TransportLayerInstance { get { return mTransportLayerInstance; } set { mTransportLayerInstance = value; } }

        /// <summary>
        /// The default constructor for XCPonTcpIp.
        /// </summary>
        /// <param name="version">The version of the XCPonTcpIp.</param>
        public XCPOnTcpIp(ushort version, int port, IPAddress address = null, string hostName = null)
        {
            mVersion = version;
            mPort = port;
            mIPAddress = address;
            mHostName = hostName;
            mProtocolLayer = null;
            mDaq = null;
            mTransportLayerInstance = null;
        }

        /// <summary>
        /// The primary constructor for XCPonTcpIp from a SerializationInfo object.
        /// </summary>
        /// <param name="info">The info object that contains all the desired parameters.</param>
        /// <param name="context">The context that dictates who is asking for this object.</param>
        public XCPOnTcpIp(SerializationInfo info, StreamingContext context)
        {
            mVersion = info.GetUInt16("Version");
            mPort = info.GetInt32("Port");
            // IPAddress is itself serializable, so a null address round-trips as null.
            mIPAddress = (IPAddress)info.GetValue("Address", typeof(IPAddress));
            mHostName = info.GetString("HostName");
            // Unlike in XCPOnCAN, these reads are not guarded. Data without the "Daq" or
            // "ProtocolLayer" keys throws here.
            mDaq = (DAQ)info.GetValue("Daq", typeof(DAQ));
            mProtocolLayer = (ProtocolLayer)info.GetValue("ProtocolLayer", typeof(ProtocolLayer));
            // Data saved without this key still loads, with a null instance.
            try
            {
                mTransportLayerInstance = info.GetString("TransportLayerInstance");
            }
            catch
            {
                mTransportLayerInstance = null;
            }
        }

        /// <summary>
        /// Saves the object from a ISerializable object.
        /// </summary>
        /// <param name="info">The info object that will save out all of the object's data.</param>
        /// <param name="context">The context that dictates who is asking for this object.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", Version);
            info.AddValue("Port", Port);
            info.AddValue("Address", Address);
            info.AddValue("HostName", HostName);
            info.AddValue("Daq", Daq);
            info.AddValue("ProtocolLayer", ProtocolLayer);
            // Null is stored as an empty string, so after a reload the value is an empty string
            // rather than null.
            info.AddValue("TransportLayerInstance", mTransportLayerInstance ?? string.Empty);
        }
    }
}
