// Module-wide parts of the A2L object model: MOD_COMMON, MOD_PAR, AXIS_DESCR, IF_DATA and the XCP protocol blocks.
using System;
using System.Collections.Generic;
using ObdaFen.Core.XCP;

namespace ObdaFen.Protocols.Xcp
{
    [Serializable]
    public struct ModCom
    {
        public string Comment { get; private set; }
        public string SRecordLayout { get; set; }
        public DEPOSIT Deposit { get; set; }
        public BYTE_ORDER ByteOrder { get; set; }
        public int DataSize { get; set; }
        public int AlignmentByte { get; set; }
        public int AlignmentWord { get; set; }
        public int AlignmentLong { get; set; }
        public int AlignmentFloat32IEEE { get; set; }
        public int AlignmentFloat64IEEE { get; set; }

        public ModCom(string comment) : this() { Comment = comment; }
    }

    [Serializable]
    public sealed class ModPar
    {
        public string Comment { get; private set; }
        public string Version { get; set; }
        public string EPK { get; set; }
        public string Supplier { get; set; }
        public string Customer { get; set; }
        public string CustomerNumber { get; set; }
        public string User { get; set; }
        public string PhoneNumber { get; set; }
        public string ECU { get; set; }
        public string CPU { get; set; }
        public int AddressEPK { get; set; }
        public int NumberOfInterfaces { get; set; }
        public int ECUCalibrationOffset { get; set; }
        public List<MemorySegment> MemorySegments { get; private set; }
        public List<SystemConstant> SystemConstants { get; private set; }
        public bool HasMemorySegments { get { return MemorySegments.Count > 0; } }

        public ModPar(string comment)
        {
            Comment = comment;
            MemorySegments = new List<MemorySegment>();
            SystemConstants = new List<SystemConstant>();
        }
    }

    [Serializable]
    public struct AxisDescription
    {
        public AXIS_ATTRIBUTE AxisAttribute { get; private set; }
        public string InputQuantity { get; private set; }
        public string Conversion { get; private set; }
        public int MaxAxisPoints { get; private set; }
        public float LowerLimit { get; private set; }
        public float UpperLimit { get; private set; }
        public bool IsReadOnly { get; set; }
        public string Format { get; set; }
        public Annotation? Annotation { get; set; }
        public string AxisPointsReference { get; set; }
        public float? MaxGradient { get; set; }
        public MOTOTONY? Monotony { get; set; }
        public BYTE_ORDER? ByteOrder { get; set; }
        public FixAxisPar? FixAxisPar { get; set; }
        public FixAxisParDist? FixAxisParDist { get; set; }
        public FixAxisParList? FixAxisParList { get; set; }
        public DEPOSIT? Deposit { get; set; }
        public ExtendedLimits? ExtendedLimits { get; set; }
        public string CurveAxisReference { get; set; }

        public AxisDescription(AXIS_ATTRIBUTE attribute, string inputquantity, string conversion, int maxpoints, float lowerlimit, float upperlimit) : this()
        {
            AxisAttribute = attribute; InputQuantity = inputquantity; Conversion = conversion;
            MaxAxisPoints = maxpoints; LowerLimit = lowerlimit; UpperLimit = upperlimit;
        }
    }

    [Serializable]
    public struct IfDataMeasurement
    {
    }

    [Serializable]
    public sealed class CommunicationModeSupported
    {
        public bool IsSlaveBlockModeSupported { get; set; }
        public bool IsMasterBlockModeSupported { get; set; }
        public byte MaxBS { get; set; }
        public byte MinST { get; set; }

        public CommunicationModeSupported(bool isSlaveBlockModeSupported, bool isMasterBlockModeSupported)
        {
            IsSlaveBlockModeSupported = isSlaveBlockModeSupported; IsMasterBlockModeSupported = isMasterBlockModeSupported;
        }
    }

    [Serializable]
    public sealed class ProtocolLayer
    {
        public uint Version { get; private set; }
        public uint T1 { get; private set; }
        public uint T2 { get; private set; }
        public uint T3 { get; private set; }
        public uint T4 { get; private set; }
        public uint T5 { get; private set; }
        public uint T6 { get; private set; }
        public uint T7 { get; private set; }
        public byte MaxCto { get; private set; }
        public ushort MaxDto { get; private set; }
        public PROTOCOL_LAYER_BYTE_ORDER ByteOrder { get; private set; }
        public ADDRESS_GRANULARITY AddressGranularity { get; private set; }
        public List<XCP_COMMANDS> OptionalSupportedCommands { get; private set; }
        public CommunicationModeSupported CommunicationModeSupported { get; set; }
        public string SeedAndKeyExternalFunction { get; set; }
        public byte? InterleavedQueueSize { get; set; }

        public ProtocolLayer(uint version, uint t1, uint t2, uint t3, uint t4, uint t5, uint t6, uint t7, byte maxCto, ushort maxDto,
            PROTOCOL_LAYER_BYTE_ORDER byteOrder, ADDRESS_GRANULARITY addressGranularity)
        {
            Version = version; T1 = t1; T2 = t2; T3 = t3; T4 = t4; T5 = t5; T6 = t6; T7 = t7;
            MaxCto = maxCto; MaxDto = maxDto; ByteOrder = byteOrder; AddressGranularity = addressGranularity;
            OptionalSupportedCommands = new List<XCP_COMMANDS>();
        }
    }

    [Serializable]
    public sealed class DAQ
    {
        public DAQ_CONFIG_TYPE ConfigType { get; private set; }
        public ushort MaxDAQ { get; private set; }
        public ushort MaxEventChannel { get; private set; }
        public byte MinDAQ { get; private set; }
        public OPTIMISATION_TYPE OptimisationType { get; private set; }
        public ADDRESS_EXTENSION AddressExtension { get; private set; }
        public IDENTIFICATION_FIELD IdentificationField { get; private set; }
        public GRANULARITY_ODT_ENTRY_SIZE_DAQ GranularityOdtEntrySizeDaq { get; private set; }
        public byte MaxOdtEntrySizeDaq { get; private set; }
        public OVERLOAD_INDICATION OverloadIndication { get; private set; }
        public List<DAQList> DAQLists { get; private set; }
        public List<EventChannel> Events { get; private set; }

        public DAQ(DAQ_CONFIG_TYPE configType, ushort maxDaq, ushort maxEventChannel, byte minDaq, OPTIMISATION_TYPE optimisationType,
            ADDRESS_EXTENSION addressExtension, IDENTIFICATION_FIELD identificationField, GRANULARITY_ODT_ENTRY_SIZE_DAQ granularity,
            byte maxOdtEntrySize, OVERLOAD_INDICATION overload)
        {
            ConfigType = configType; MaxDAQ = maxDaq; MaxEventChannel = maxEventChannel; MinDAQ = minDaq;
            OptimisationType = optimisationType; AddressExtension = addressExtension; IdentificationField = identificationField;
            GranularityOdtEntrySizeDaq = granularity; MaxOdtEntrySizeDaq = maxOdtEntrySize; OverloadIndication = overload;
            DAQLists = new List<DAQList>();
            Events = new List<EventChannel>();
        }
    }

    [Serializable]
    public sealed class DAQList
    {
        public int ListNumber { get; private set; }
        public DAQ_LIST_TYPE DAQListType { get; private set; }
        public int MaxODT { get; private set; }
        public int MaxODTEntries { get; private set; }
        public int FirstPID { get; private set; }
        public ushort? EventFixed { get; set; }

        public DAQList(int listNumber, DAQ_LIST_TYPE daqListType, int maxOdt, int maxOdtEntries, int firstPid)
        {
            ListNumber = listNumber; DAQListType = daqListType; MaxODT = maxOdt; MaxODTEntries = maxOdtEntries; FirstPID = firstPid;
        }
    }
}
