using System;
using System.Collections.Generic;
using System.Net;
using ObdaFen.Protocols.Xcp;

namespace ObdaFen.Core.XCP
{
    /// <summary>XCP_ON_CAN of the XCP IF_DATA: identifiers, bit timing and the DAQ/protocol layer overrides of the CAN transport.</summary>
    [Serializable]
    public class XCPOnCAN
    {
        public ushort Version { get; private set; }
        public uint? CANIDBroadcast { get; set; }
        public uint? MasterID { get; set; }
        public uint? SlaveID { get; set; }
        public uint? BaudRate { get; set; }
        public byte? SamplePoint { get; set; }
        public CAN_SAMPLE_RATE? SampleRate { get; set; }
        public byte? BTLCycles { get; set; }
        public byte? SJW { get; set; }
        public CAN_SYNC_EDGE? SyncEdge { get; set; }
        public bool IsMaxDLCRequired { get; set; }
        public bool IsExtendedIdentifiers { get; set; }
        public List<DAQListCANID> DAQListCANID { get; private set; }
        public DAQ Daq { get; set; }
        public bool OverridesDAQ { get { return Daq != null; } }
        public ProtocolLayer ProtocolLayer { get; set; }
        public bool OverridesProtocolLayer { get { return ProtocolLayer != null; } }
        public string TransportLayerInstance { get; set; }

        public XCPOnCAN(ushort version)
        {
            Version = version;
            DAQListCANID = new List<DAQListCANID>();
        }
    }

    /// <summary>XCP_ON_TCP_IP of the XCP IF_DATA: port and host of the slave with the DAQ/protocol layer overrides.</summary>
    [Serializable]
    public class XCPOnTcpIp
    {
        public ushort Version { get; private set; }
        public int Port { get; private set; }
        public IPAddress Address { get; private set; }
        public string HostName { get; private set; }
        public DAQ Daq { get; set; }
        public bool OverridesDAQ { get { return Daq != null; } }
        public ProtocolLayer ProtocolLayer { get; set; }
        public bool OverridesProtocolLayer { get { return ProtocolLayer != null; } }
        public string TransportLayerInstance { get; set; }

        public XCPOnTcpIp(ushort version, int port, IPAddress address, string hostName)
        {
            Version = version;
            Port = port;
            Address = address;
            HostName = hostName;
        }
    }
}
