namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// Keywords recognised in A2ML descriptions of XCP setups, numbered consecutively from 0 to 42
    /// with no gaps.
    /// </summary>
    public enum A2ML_KEYWORDS
    {
        IF_DATA = 0,
        PROTOCOL_LAYER = 1,
        DAQ = 2,
        STIM = 3,
        TIMESTAMP_SUPPORTED = 4,
        EVENT = 5,
        PAG = 6,
        SECTOR = 7,
        /// <summary>
        /// Transport layer keywords for UDP, TCP and CAN sit at 8 to 10, while CAN identifier and
        /// bit timing keywords follow later, at 32 to 41.
        /// </summary>
        XCP_ON_UDP_IP = 8,
        XCP_ON_TCP_IP = 9,
        XCP_ON_CAN = 10,
        DAQ_LIST_CAN_ID = 11,
        DAQ_LIST = 12,
        PREDEFINED = 13,
        COMMUNICATION_MODE_SUPPORTED = 14,
        BLOCK = 15,
        INTERLEAVED = 16,
        SEED_AND_KEY_EXTERNAL_FUNCTION = 17,
        OPTIONAL_CMD = 18,
        MASTER = 19,
        SLAVE = 20,
        DAQ_LIST_TYPE = 21,
        MAX_ODT = 22,
        MAX_ODT_ENTRIES = 23,
        FIRST_PID = 24,
        EVENT_FIXED = 25,
        ODT = 26,
        ODT_ENTRY = 27,
        BIT_OFFSET = 28,
        FREEZE_SUPPORTED = 29,
        DAQ_EVENT = 30,
        PGM = 31,
        CAN_ID_BROADCAST = 32,
        CAN_ID_MASTER = 33,
        CAN_ID_SLAVE = 34,
        BAUDRATE = 35,
        SAMPLE_RATE = 36,
        SAMPLE_POINT = 37,
        BTL_CYCLES = 38,
        SJW = 39,
        SYNC_EDGE = 40,
        MAX_DLC_REQUIRED = 41,
        TRANSPORT_LAYER_INSTANCE = 42
    }
}
