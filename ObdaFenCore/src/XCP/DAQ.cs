using System;
using System.Collections.Generic;

namespace ObdaFen.Core.XCP
{
    /// <summary>DAQ of the XCP IF_DATA: the slave's DAQ processor properties with its predefined DAQ lists and event channels.</summary>
    [Serializable]
    public class DAQ
    {
        public DAQ_CONFIG_TYPE ConfigType { get; private set; }
        public ushort MaxDAQ { get; private set; }
        public ushort MaxEventChannel { get; private set; }
        public byte MinDAQ { get; private set; }
        public OPTIMISATION_TYPE OptimisationType { get; private set; }
        public ADDRESS_EXTENSION AddressExtension { get; private set; }
        public IDENTIFICATION_FIELD IdentificationField { get; private set; }
        public GRANULARITY_ODT_ENTRY_SIZE_DAQ GranularityOdtEntrySizeDaq { get; private set; }
        public byte MaxOdtEntrySize { get; private set; }
        public OVERLOAD_INDICATION OverloadIndication { get; private set; }
        public List<DAQList> DAQLists { get; private set; }
        public List<EventChannel> Events { get; private set; }
        public int DAQListCount { get { return DAQLists.Count; } }
        public bool DAQListsAvailable { get { return DAQLists.Count > 0; } }

        public DAQ(DAQ_CONFIG_TYPE configType, ushort maxDaq, ushort maxEventChannel, byte minDaq, OPTIMISATION_TYPE optimisationType,
            ADDRESS_EXTENSION addressExtension, IDENTIFICATION_FIELD identificationField, GRANULARITY_ODT_ENTRY_SIZE_DAQ granularityOdtEntrySizeDaq,
            byte maxOdtEntrySize, OVERLOAD_INDICATION overloadIndication)
        {
            ConfigType = configType;
            MaxDAQ = maxDaq;
            MaxEventChannel = maxEventChannel;
            MinDAQ = minDaq;
            OptimisationType = optimisationType;
            AddressExtension = addressExtension;
            IdentificationField = identificationField;
            GranularityOdtEntrySizeDaq = granularityOdtEntrySizeDaq;
            MaxOdtEntrySize = maxOdtEntrySize;
            OverloadIndication = overloadIndication;
            DAQLists = new List<DAQList>();
            Events = new List<EventChannel>();
        }
    }

    /// <summary>DAQ_LIST of a DAQ block: list number, type, ODT limits, first PID and an optional fixed event channel.</summary>
    [Serializable]
    public class DAQList
    {
        public ushort ListNumber { get; private set; }
        public DAQ_LIST_TYPE ListType { get; private set; }
        public byte MaxODT { get; private set; }
        public byte MaxODTEntries { get; private set; }
        public byte FirstPID { get; private set; }
        public ushort? EventFixed { get; set; }

        public DAQList(ushort listNumber, DAQ_LIST_TYPE listType, byte maxOdt, byte maxOdtEntries, byte firstPid)
        {
            ListNumber = listNumber;
            ListType = listType;
            MaxODT = maxOdt;
            MaxODTEntries = maxOdtEntries;
            FirstPID = firstPid;
        }
    }
}
