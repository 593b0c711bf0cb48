using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// CAN transport settings. This is a class, not a struct, so copies share state. Every nullable
    /// member stays null until it is set.
    /// </summary>
    [Serializable]
    public class XCPOnCAN : ISerializable
    {
        private ushort mVersion;
        private uint? mCANIDBroadcast;
        private uint? mMasterID;
        private uint? mSlaveID;
        private uint? mBaudRateHz;
        private byte? mSamplePoint;
        private CAN_SAMPLE_RATE? mSampleRate;
        private byte? mBtlCycles;
        private byte? mSJW;
        private CAN_SYNC_EDGE? mSyncEdge;
        private bool mIsMaxDLCRequired;
        private List<DAQListCANID> mDAQListCANIDs;
        private bool mIsExtendedIdentifiers;
        private DAQ mDaq;
        private ProtocolLayer mProtocolLayer;
        private string mTransportLayerInstance;

        /// <summary>
        /// The version of the XCPonCAN.
        /// </summary>
        public ushort Version { get { return mVersion; } }

        /// <summary>
        /// The CAN broadcast ID.
        /// </summary>
        public uint? CANIDBroadcast { get { return mCANIDBroadcast; } set { mCANIDBroadcast = value; } }

        /// <summary>
        /// The master ID.
        /// </summary>
        public uint? MasterID { get { return mMasterID; } set { mMasterID = value; } }

        /// <summary>
        /// The slave ID.
        /// </summary>
        public uint? SlaveID { get { return mSlaveID; } set { mSlaveID = value; } }

        /// <summary>
        /// The baud rate in Hz.
        /// </summary>
        public uint? BaudRate { get { return mBaudRateHz; } set { mBaudRateHz = value; } }

        /// <summary>
        /// The percentage of the bit at which to sample.
        /// </summary>
        public byte? SamplePoint { get { return mSamplePoint; } set { mSamplePoint = value; } }

        /// <summary>
        /// The sample rate used.
        /// </summary>
        public CAN_SAMPLE_RATE? SampleRate { get { return mSampleRate; } set { mSampleRate = value; } }

        /// <summary>
        /// The number of min time quanta periods in a bit cell.
        /// </summary>
        public byte? BTLCycles { get { return mBtlCycles; } set { mBtlCycles = value; } }

        /// <summary>
        /// The number of time quanta in a resynchronization jump width.
        /// </summary>
        public byte? SJW { get { return mSJW; } set { mSJW = value; } }

        /// <summary>
        /// The requirement of syncing on a specific edge.
        /// </summary>
        public CAN_SYNC_EDGE? SyncEdge { get { return mSyncEdge; } set { mSyncEdge = value; } }

        /// <summary>
        /// Is set, the slave device uses the maximum DLC value for the DAQ lists. If not set, the slave may choose to use the actual DLC value needed.
        /// </summary>
        public bool IsMaxDLCRequired { get { return mIsMaxDLCRequired; } set { mIsMaxDLCRequired = value; } }

        /// <summary>
        /// The CAN IDs assigned to the DAQ lists.
        /// </summary>
        public List<DAQListCANID> DAQListCANID { get { return mDAQListCANIDs; } }

        /// <summary>
        /// Is set, the slave device uses the extended identifiers (29 bits). Can be set if one is used. If not set, the slave device uses the standard identifiers (11 bits). Can be unset if one is used.
        /// </summary>
        public bool IsExtendedIdentifiers { get { return mIsExtendedIdentifiers; } set { mIsExtendedIdentifiers = value; } }

        /// <summary>
        /// The DAQ as defined within the XCPOnCAN if defined. 
        /// </summary>
        public DAQ Daq { get { return mDaq; } set { mDaq = value; } }

        /// <summary>
        /// Whether or not the XCPOnCAN overrides the DAQ region.
        /// </summary>
        public bool OverridesDAQ { get { return mDaq != null; } }

        /// <summary>
        /// The XCP Protocol layer. 
        /// </summary>
        public ProtocolLayer ProtocolLayer { get { return mProtocolLayer; } set { mProtocolLayer = value; } }

        /// <summary>
        /// Whether or not the XCPOnCAN overrides the ProtocolLayer region.
        /// </summary>
        public bool OverridesProtocolLayer { get { return mProtocolLayer != null; } }

        /// <summary>
        /// The XCP TransportLayer instance.
        /// </summary>
        public string TransportLayerInstance { get { return mTransportLayerInstance; } set { mTransportLayerInstance = value; } }

        /// <summary>
        /// The default constructor for XCPonCAN.
        /// </summary>
        /// <param name="version">The version of the XCPonCAN.</param>
        public XCPOnCAN(ushort version)
        {
            mVersion = version;
            mCANIDBroadcast = null;
            mMasterID = null;
            mSlaveID = null;
            mBaudRateHz = null;
            mSamplePoint = null;
            mSampleRate = null;
            mBtlCycles = null;
            mSJW = null;
            mSyncEdge = null;
            mIsMaxDLCRequired = false;
            // The list starts empty rather than null, so callers can add entries without checking
            // for null.
            mDAQListCANIDs = new List<DAQListCANID>();
            // New instances default to extended identifiers. Clear this flag for standard
            // identifiers.
            mIsExtendedIdentifiers = true;
            mDaq = null;
            mProtocolLayer = null;
            mTransportLayerInstance = null;
        }

        /// <summary>
        /// The primary constructor for XCPonCAN from a SerializationInfo object.
        /// </summary>
        /// <param name="info">The info object that contains all the desired parameters.</param>
        /// <param name="context">The context that dictates who is asking for this object.</param>
        public XCPOnCAN(SerializationInfo info, StreamingContext context)
        {
            mVersion = info.GetUInt16("Version");
            mCANIDBroadcast = (uint?)info.GetValue("CANIDBroadcast", typeof(uint?));
            mMasterID = (uint?)info.GetValue("MasterID", typeof(uint?));
            mSlaveID = (uint?)info.GetValue("SlaveID", typeof(uint?));
            mBaudRateHz = (uint?)info.GetValue("BaudRate", typeof(uint?));
            mSamplePoint = (byte?)info.GetValue("SamplePoint", typeof(byte?));
            mSampleRate = (CAN_SAMPLE_RATE?)info.GetValue("SampleRate", typeof(CAN_SAMPLE_RATE?));
            mBtlCycles = (byte?)info.GetValue("BTLCycles", typeof(byte?));
            mSJW = (byte?)info.GetValue("SJW", typeof(byte?));
            mSyncEdge = (CAN_SYNC_EDGE?)info.GetValue("SyncEdge", typeof(CAN_SYNC_EDGE?));
            mIsMaxDLCRequired = info.GetBoolean("IsMaxDLCRequired");
            mDAQListCANIDs = (List<DAQListCANID>)info.GetValue("DAQListCANID", typeof(List<DAQListCANID>));
            mIsExtendedIdentifiers = info.GetBoolean("IsExtendedIdentifiers");
            // DAQ and ProtocolLayer share one try block. If either key is missing, both are reset
            // to null, even when DAQ itself was read. This lets data saved without these keys
            // still load.
            try
            {
                // The key is "DAQ" here, while XCPOnTcpIp uses "Daq". Each pair must stay
                // consistent only with its own class's GetObjectData.
                mDaq = (DAQ)info.GetValue("DAQ", typeof(DAQ));
                mProtocolLayer = (ProtocolLayer)info.GetValue("ProtocolLayer", typeof(ProtocolLayer));
            }
            catch
            {
                mDaq = null;
                mProtocolLayer = null;
            }
            // A stored value that is missing or unreadable becomes null. An empty string that was
            // actually stored stays empty.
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
            info.AddValue("CANIDBroadcast", CANIDBroadcast);
            info.AddValue("MasterID", MasterID);
            info.AddValue("SlaveID", SlaveID);
            info.AddValue("BaudRate", BaudRate);
            info.AddValue("SamplePoint", SamplePoint);
            info.AddValue("SampleRate", SampleRate);
            info.AddValue("BTLCycles", BTLCycles);
            info.AddValue("SJW", SJW);
            info.AddValue("SyncEdge", SyncEdge);
            info.AddValue("IsMaxDLCRequired", IsMaxDLCRequired);
            // The list reference is saved as it is, and on load the restored list replaces the one
            // the constructor would have created.
            info.AddValue("DAQListCANID", DAQListCANID);
            info.AddValue("IsExtendedIdentifiers", IsExtendedIdentifiers);
            // The fields are written directly. Null values are allowed and come back as null,
            // which makes OverridesDAQ and OverridesProtocolLayer false.
            info.AddValue("DAQ", mDaq);
            info.AddValue("ProtocolLayer", mProtocolLayer);
            // A null instance is saved as an empty string and restored as an empty string, not as
            // null. The value therefore does not round-trip exactly.
            info.AddValue("TransportLayerInstance", mTransportLayerInstance ?? string.Empty);
        }
    }
}
