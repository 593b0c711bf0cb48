using System;
using System.Collections.Generic;

namespace ObdaFen.Core.XCP
{
    /// <summary>PROTOCOL_LAYER of the XCP IF_DATA: version, timeouts T1..T7, MAX_CTO/MAX_DTO, byte order and address granularity.</summary>
    [Serializable]
    public class ProtocolLayer
    {
        public uint Version { get; private set; }
        public uint T1 { get; private set; }
        public uint T2 { get; private set; }
        public uint T3 { get; private set; }
        public uint T4 { get; private set; }
        public uint T5 { get; private set; }
        public uint T6 { get; private set; }
        public uint T7 { get; private set; }
        public byte MaxCTO { get; private set; }
        public ushort MaxDTO { get; private set; }
        public PROTOCOL_LAYER_BYTE_ORDER ByteOrder { get; private set; }
        public ADDRESS_GRANULARITY AddressGranularity { get; private set; }
        public List<XCP_COMMANDS> OptionalSupportedCommands { get; private set; }
        public CommunicationModeSupported CommunicationModeSupported { get; set; }
        public string SeedAndKeyExternalFunction { get; set; }
        public byte? InterleavedQueueSize { get; set; }

        /// <summary>Intel order (least significant byte first) is little endian.</summary>
        public bool IsLittleEndian { get { return ByteOrder == PROTOCOL_LAYER_BYTE_ORDER.BYTE_ORDER_MSB_LAST; } }

        public bool IsByteAddressed { get { return AddressGranularity == ADDRESS_GRANULARITY.ADDRESS_GRANULARITY_BYTE; } }

        public ProtocolLayer(uint version, uint t1, uint t2, uint t3, uint t4, uint t5, uint t6, uint t7, byte maxCto, ushort maxDto,
            PROTOCOL_LAYER_BYTE_ORDER byteOrder, ADDRESS_GRANULARITY addressGranularity)
        {
            Version = version;
            T1 = t1; T2 = t2; T3 = t3; T4 = t4; T5 = t5; T6 = t6; T7 = t7;
            MaxCTO = maxCto;
            MaxDTO = maxDto;
            ByteOrder = byteOrder;
            AddressGranularity = addressGranularity;
            OptionalSupportedCommands = new List<XCP_COMMANDS>();
        }
    }

    /// <summary>COMMUNICATION_MODE_SUPPORTED: block modes of master and slave with MAX_BS and MIN_ST.</summary>
    [Serializable]
    public class CommunicationModeSupported
    {
        public bool IsMasterBlockModeSupported { get; set; }
        public bool IsSlaveBlockModeSupported { get; set; }
        public byte MaxBS { get; set; }
        public byte MinST { get; set; }

        public CommunicationModeSupported(bool isMasterBlockModeSupported, bool isSlaveBlockModeSupported)
        {
            IsMasterBlockModeSupported = isMasterBlockModeSupported;
            IsSlaveBlockModeSupported = isSlaveBlockModeSupported;
        }
    }
}
