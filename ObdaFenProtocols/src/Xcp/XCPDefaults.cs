/*
 * Shared vocabulary for the XCP layer, with no behaviour of its own. It holds enums for A2ML and
 * ASAP2 keyword tokens and attribute values, the XCP wire codes (commands, response PIDs, error
 * codes, privileges), and DAQ bookkeeping states. It also declares the delegate shapes used to
 * convert raw values through rational functions, tables, verbal tables and formulas. Most enums
 * take implicit values from declaration order. Reordering or inserting a member therefore
 * renumbers everything after it, which changes any value that is stored or sent as a number. Enums
 * with a byte underlying type cast directly to one wire byte.
 */
#region

using System;
using System.Collections.Generic;
using ObdaFen.Common;

#endregion

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// Member names are spelled as the A2ML keywords themselves, so a token can map to a member by
    /// name. IF_DATA is 0 here but 80 in ASAP2_KEYWORDS, so a keyword present in both enums must be
    /// matched by name, not by number.
    /// </summary>
    public enum A2ML_KEYWORDS
    {
        IF_DATA,
        PROTOCOL_LAYER,
        DAQ,
        STIM,
        TIMESTAMP_SUPPORTED,
        EVENT,
        PAG,
        SECTOR,
        XCP_ON_UDP_IP,
        XCP_ON_TCP_IP,
        XCP_ON_CAN,
        DAQ_LIST_CAN_ID,
        DAQ_LIST,
        PREDEFINED,
        COMMUNICATION_MODE_SUPPORTED,
        BLOCK,
        INTERLEAVED,
        SEED_AND_KEY_EXTERNAL_FUNCTION,
        OPTIONAL_CMD,
        MASTER,
        SLAVE,
        DAQ_LIST_TYPE,
        MAX_ODT,
        MAX_ODT_ENTRIES,
        FIRST_PID,
        EVENT_FIXED,
        ODT,
        ODT_ENTRY,
        BIT_OFFSET,
        FREEZE_SUPPORTED,
        DAQ_EVENT,
        PGM,
        CAN_ID_BROADCAST,
        CAN_ID_MASTER,
        CAN_ID_SLAVE,
        BAUDRATE,
        SAMPLE_RATE,
        SAMPLE_POINT,
        BTL_CYCLES,
        SJW,
        SYNC_EDGE,
        MAX_DLC_REQUIRED,
        TRANSPORT_LAYER_INSTANCE
    }

    /// <summary>
    /// ADDRESS_EXTENSION_ODT takes 1 implicitly and ADDRESS_EXTENSION_DAQ is pinned to 3, so the
    /// value 2 has no name and Enum.IsDefined returns false for it.
    /// </summary>
    public enum ADDRESS_EXTENSION
    {
        ADDRESS_EXTENSION_FREE = 0,
        ADDRESS_EXTENSION_ODT,
        ADDRESS_EXTENSION_DAQ = 3
    }

    /// <summary>
    /// Values run 0 to 3 in order, so each fits the two-bit ByteAddressGranularity field of
    /// XCPConnectionResponseFlag. Masking with 0x6 and shifting right by one gives a number in this
    /// range.
    /// </summary>
    public enum ADDRESS_GRANULARITY
    {
        ADDRESS_GRANULARITY_BYTE = 0,
        ADDRESS_GRANULARITY_WORD,
        ADDRESS_GRANULARITY_DWORD,
        ADDRESS_GRANULARITY_RESERVED
    }

    /// <summary>
    /// For the three pointer members the value n gives a width of 2^n bytes: PBYTE 0 gives 1, PWORD
    /// 1 gives 2, and PLONG 2 gives 4.
    /// </summary>
    public enum ADDRESS_TYPE
    {
        PBYTE = 0,
        PWORD,
        PLONG,
        DIRECT
    }

    /// <summary>
    /// The 161 members take values 0 to 160 in declaration order. Inserting one renumbers every
    /// later member, for example IF_DATA, currently 80.
    /// </summary>
    public enum ASAP2_KEYWORDS
    {
        A2ML,
        A2ML_VERSION,
        ADDR_EPK,
        ADDRESS_MAPPING,
        ALIGNMENT_BYTE,
        ALIGNMENT_FLOAT32_IEEE,
        ALIGNMENT_FLOAT64_IEEE,
        ALIGNMENT_LONG,
        ALIGNMENT_WORD,
        ANNOTATION,
        ANNOTATION_LABEL,
        ANNOTATION_ORIGIN,
        ANNOTATION_TEXT,
        ARRAY_SIZE,
        ASAP2_VERSION,
        AXIS_DESCR,
        AXIS_PTS,
        AXIS_PTS_REF,
        AXIS_PTS_X,
        AXIS_PTS_Y,
        AXIS_PTS_Z,
        AXIS_RESCALE_X,
        AXIS_RESCALE_Y,
        AXIS_RESCALE_Z,
        BIT_MASK,
        BIT_OPERATION,
        BYTE_ORDER,
        CALIBRATION_ACCESS,
        CALIBRATION_HANDLE,
        CALIBRATION_METHOD,
        CHARACTERISTIC,
        CHECKSUM,
        COEFFS,
        COMPARISON_QUANTITY,
        COMPU_METHOD,
        COMPU_TAB,
        COMPU_TAB_REF,
        COMPU_VTAB,
        COMPU_VTAB_RANGE,
        CPU_TYPE,
        CURVE_AXIS_REF,
        CUSTOMER,
        CUSTOMER_NO,
        DATA_SIZE,
        DEF_CHARACTERISTIC,
        DEFAULT_VALUE,
        DEPENDENT_CHARACTERISTIC,
        DEPOSIT,
        DISPLAY_IDENTIFIER,
        DIST_OP_X,
        DIST_OP_Y,
        DIST_OP_Z,
        ECU,
        ECU_ADDRESS,
        ECU_ADDRESS_EXTENSION,
        ECU_CALIBRATION_OFFSET,
        EPK,
        ERROR_MASK,
        EVENT_GROUP,
        EXTENDED_LIMITS,
        EXTERNAL_FUNCTION,
        FIX_AXIS_PAR,
        FIX_AXIS_PAR_DIST,
        FIX_AXIS_PAR_LIST,
        FIX_NO_AXIS_PTS_X,
        FIX_NO_AXIS_PTS_Y,
        FIX_NO_AXIS_PTS_Z,
        FNC_VALUES,
        FORMAT,
        FORMULA,
        FORMULA_INV,
        FRAME,
        FRAME_MEASUREMENT,
        FUNCTION,
        FUNCTION_LIST,
        FUNCTION_VERSION,
        GROUP,
        GUARD_RAILS,
        HEADER,
        IDENTIFICATION,
        IF_DATA,
        IN_MEASUREMENT,
        LEFT_SHIFT,
        LOC_MEASUREMENT,
        MAP_LIST,
        MATRIX_DIM,
        MAX_BLOCK_SIZE,
        MAX_GRAD,
        MAX_REFRESH,
        MEASUREMENT,
        MEMORY_LAYOUT,
        MEMORY_SEGMENT,
        MODULE,
        MOD_COMMON,
        MOD_PAR,
        MONOTONY,
        MULTIPLEX,
        NO_AXIS_PTS_X,
        NO_AXIS_PTS_Y,
        NO_AXIS_PTS_Z,
        NO_OF_INTERFACES,
        NO_RESCALE_X,
        NO_RESCALE_Y,
        NO_RESCALE_Z,
        NUMBER,
        OFFSET_X,
        OFFSET_Y,
        OFFSET_Z,
        OUT_MEASUREMENT,
        PAGE,
        PHONE_NO,
        PROJECT,
        PROJECT_NO,
        RASTER,
        READ_ONLY,
        READ_WRITE,
        RECORD_LAYOUT,
        REF_CHARACTERISTIC,
        REF_GROUP,
        REF_MEASUREMENT,
        REF_MEMORY_SEGMENT,
        REF_UNIT,
        RESERVED,
        RIGHT_SHIFT,
        RIP_ADDR_X,
        RIP_ADDR_Y,
        RIP_ADDR_Z,
        RIP_ADDR_W,
        ROOT,
        SEED_KEY,
        SEGMENT,
        SIGN_EXTEND,
        SHIFT_OP_X,
        SHIFT_OP_Y,
        SHIFT_OP_Z,
        SI_EXPONENTS,
        SOURCE,
        SRC_ADDR_X,
        SRC_ADDR_Y,
        SRC_ADDR_Z,
        SUB_FUNCTION,
        SUB_GROUP,
        SUPPLIER,
        SYSTEM_CONSTANT,
        S_REC_LAYOUT,
        UNIT,
        UNIT_CONVERSION,
        USER,
        USER_RIGHTS,
        VARIANT_CODING,
        VAR_ADDRESS,
        VAR_CHARACTERISTIC,
        VAR_CRITERION,
        VAR_FORBIDDEN_COMB,
        VAR_SELECTION_CHARACTERISTIC,
        VAR_MEASUREMENT,
        VAR_NAMING,
        VAR_SEPARATOR,
        VERSION,
        VIRTUAL,
        VIRTUAL_CHARACTERISTIC
    }

    public enum ATTRIBUTE
    {
        INTERN,
        EXTERN
    }

    public enum AXIS_ATTRIBUTE
    {
        STD_AXIS,
        FIX_AXIS,
        COM_AXIS,
        RES_AXIS,
        CURVE_AXIS
    }

    public enum BLOCK
    {
        SLAVE = 0,
        MASTER
    }

    /// <summary>
    /// MSB_FIRST and BIG_ENDIAN name the same byte order, as do MSB_LAST and LITTLE_ENDIAN, yet all
    /// four have distinct values 0 to 3. An endianness test must therefore accept both members of a
    /// pair.
    /// </summary>
    public enum BYTE_ORDER
    {
        MSB_FIRST,
        MSB_LAST,
        LITTLE_ENDIAN,
        BIG_ENDIAN
    }

    /// <summary>
    /// CALIBRATION is 0, so an unassigned field of this type reads as CALIBRATION.
    /// </summary>
    public enum CALIBRATION_ACCESS
    {
        CALIBRATION = 0,
        NO_CALIBRATION,
        NOT_IN_MCD_SYSTEM,
        OFFLINE_CALIBRATION
    }

    /// <summary>
    /// The byte values equal the samples taken per bit, 1 or 3, so the raw byte is the count
    /// itself.
    /// </summary>
    public enum CAN_SAMPLE_RATE : byte
    {
        SINGLE = 1,
        TRIPLE = 3
    }

    /// <summary>
    /// DUAL takes 2 implicitly, so both values equal their edge count.
    /// </summary>
    public enum CAN_SYNC_EDGE : byte
    {
        SINGLE = 1,
        DUAL
    }

    public enum CHARACTERISTIC_TYPE
    {
        VALUE = 0,
        CURVE,
        MAP,
        CUBOID,
        VAL_BLK,
        ASCII
    }

    /// <summary>
    /// Codes run 0x01 to 0x09 in declaration order, with XCP_USER_DEFINED at 0xFF. No member is 0,
    /// so a zero-initialised field holds an unnamed value.
    /// </summary>
    public enum CHECKSUM
    {
        XCP_ADD_11 = 0x01,
        XCP_ADD_12 = 0x02,
        XCP_ADD_14 = 0x03,
        XCP_ADD_22 = 0x04,
        XCP_ADD_24 = 0x05,
        XCP_ADD_44 = 0x06,
        XCP_CRC_16 = 0x07,
        XCP_CRC_16_CITT = 0x08,
        XCP_CRC_32 = 0x09,
        XCP_USER_DEFINED = 0xFF
    }

    /// <summary>
    /// NONE is 0, so a default-initialised field means no conversion. The remaining kinds take 1 to
    /// 8 in order.
    /// </summary>
    public enum CONVERSION_TYPE
    {
        NONE = 0,
        TAB_INTP,
        TAB_NOINTP,
        TAB_VERB,
        RAT_FUNC,
        FORM,
        GAIN_ONLY,
        OFFSET_ONLY,
        GAINOFFSET_ONLY
    }

    /// <summary>
    /// The conversion delegates share one try shape: the bool reports success and the converted
    /// value leaves through the out parameter. C# requires every implementation to assign that
    /// parameter on every path, including when it returns false.
    /// </summary>
    public delegate bool ConvertRationalFunctionHandler(Coefficients coefficents, double value, out double result);

    public delegate bool ConvertTableHandler(CompuTab table, double value, out double result);

    /// <summary>
    /// The input is an int key, and the result pairs that key with its text entry from the table.
    /// </summary>
    public delegate bool ConvertVerbalTableHandler(CompuVerbalTab table, int value,
        out KeyValuePair<int, string> result);

    /// <summary>
    /// This is the only delegate that produces raw bytes. It takes the target DATATYPE and a byte
    /// order, and littleEndian is true whenever a caller omits it.
    /// </summary>
    public delegate bool ConvertBackRationalFunctionHandler(Coefficients coefficients, DATATYPE datatype, double value,
        out byte[] result, bool littleEndian = true);

    public delegate bool ConvertFormulaHandler(Formula formula, double value, out double result);

    public enum DAQListChangeFailure
    {
        NoAvailableODTEntry,
        ElementTooLarge
    }

    /// <summary>
    /// DAQ is 0 and STIM is 2, so the value 1 has no name.
    /// </summary>
    public enum DAQListDirection
    {
        DAQ,
        STIM = 2
    }

    /// <summary>
    /// Status of a DAQ list in terms of its history of data collection / output
    /// </summary>
    public enum DAQListStatus
    {
        /// <summary>
        /// DAQ list has not received/transmitted data yet
        /// </summary>
        Inactive,
        /// <summary>
        /// DAQ list is actively receiving/transmitting data
        /// </summary>
        Active,
        /// <summary>
        /// DAQ list was formerly active but has been flushed
        /// </summary>
        Empty
    }

    public enum DAQQueueFlushState
    {
        Flushing,
        FlushComplete,
        FlushError
    }

    public enum DAQ_CONFIG_TYPE
    {
        STATIC = 0,
        DYNAMIC
    }

    /// <summary>
    /// DAQ_STIM equals DAQ | STIM (0x01 | 0x02 = 0x03), so a single direction can be tested with a
    /// bitwise AND: (DAQ_STIM &amp; STIM) != 0 is true. No member is 0.
    /// </summary>
    public enum DAQ_LIST_TYPE
    {
        DAQ = 0x01,
        STIM = 0x02,
        DAQ_STIM = 0x03
    }

    /// <summary>
    /// BYTE 0, WORD 1 and LONG 2 give 2^value bytes: 1, 2 and 4.
    /// </summary>
    public enum DATASIZE
    {
        BYTE = 0,
        WORD,
        LONG
    }

    /// <summary>
    /// Integer members come in unsigned/signed pairs per width, so for them value / 2 equals the
    /// matching DATASIZE member: SWORD is 3, 3 / 2 = 1, which is DATASIZE.WORD. FLOAT32_IEEE (6)
    /// and FLOAT64_IEEE (7) fall outside that mapping.
    /// </summary>
    public enum DATATYPE
    {
        UBYTE = 0,
        SBYTE,
        UWORD,
        SWORD,
        ULONG,
        SLONG,
        FLOAT32_IEEE,
        FLOAT64_IEEE
    }

    public enum DEPOSIT
    {
        ABSOLUTE = 0,
        DIFFERENCE
    }

    /// <summary>
    /// ECU_ACCESS_TYPE, XCP_READ_ACCESS_TYPE and XCP_WRITE_ACCESS_TYPE list the same four cases in
    /// the same order: not allowed, without-only, with-only, don't care. A number therefore means
    /// the same position in all three.
    /// </summary>
    public enum ECU_ACCESS_TYPE
    {
        ECU_ACCESS_NOT_ALLOWED = 0,
        ECU_ACCESS_WITHOUT_XCP_ONLY,
        ECU_ACCESS_WITH_XCP_ONLY,
        ECU_ACCESS_DONT_CARE
    }

    /// <summary>
    /// As with DAQ_LIST_TYPE, DAQ_STIM 0x03 is the OR of the DAQ and STIM bits.
    /// </summary>
    public enum EVENT_CHANNEL_DIRECTION
    {
        DAQ = 0x01,
        STIM = 0x02,
        DAQ_STIM = 0x03
    }

    /// <summary>
    /// Each value is the entry size in bytes, 1, 2, 4 or 8, so casting to int yields the byte count
    /// directly. For example, the DWORD member gives 4.
    /// </summary>
    public enum GRANULARITY_ODT_ENTRY_SIZE_DAQ
    {
        GRANULARITY_ODT_ENTRY_SIZE_DAQ_BYTE = 1,
        GRANULARITY_ODT_ENTRY_SIZE_DAQ_WORD = 2,
        GRANULARITY_ODT_ENTRY_SIZE_DAQ_DWORD = 4,
        GRANULARITY_ODT_ENTRY_SIZE_DAQ_DLONG = 8
    }

    /// <summary>
    /// Values match the DAQ granularity member for member, so either enum converts to the same byte
    /// count.
    /// </summary>
    public enum GRANULARITY_ODT_ENTRY_SIZE_STIM
    {
        GRANULARITY_ODT_ENTRY_SIZE_STIM_BYTE = 1,
        GRANULARITY_ODT_ENTRY_SIZE_STIM_WORD = 2,
        GRANULARITY_ODT_ENTRY_SIZE_STIM_DWORD = 4,
        GRANULARITY_ODT_ENTRY_SIZE_STIM_DLONG = 8
    }

    public enum IDENTIFICATION_FIELD
    {
        IDENTIFICATION_FIELD_TYPE_ABSOLUTE = 0,
        IDENTIFICATION_FIELD_TYPE_RELATIVE_BYTE,
        IDENTIFICATION_FIELD_TYPE_RELATIVE_WORD,
        IDENTIFICATION_FIELD_TYPE_RELATIVE_WORD_ALIGNED
    }

    public enum INDEX_MODE
    {
        COLUMN_DIR = 0,
        ROW_DIR,
        ALTERNATE_WITH_X,
        ALTERNATE_WITH_Y,
        ALTERNATE_CURVES
    }

    /// <summary>
    /// INDEX_INCR is 0 and thus the default order.
    /// </summary>
    public enum INDEX_ORDER
    {
        INDEX_INCR = 0,
        INDEX_DECR
    }

    public enum MEMORY_TYPE
    {
        RAM = 0,
        EEPROM,
        EPROM,
        ROM,
        REGISTER,
        FLASH
    }

    /// <summary>
    /// The MON_ members hold 0 and 1, and the STRICT_ members 2 and 3.
    /// </summary>
    public enum MOTOTONY
    {
        MON_INCREASE = 0,
        MON_DECREASE,
        STRICT_INCREASE,
        STRICT_DECREASE
    }

    public enum OPTIMISATION_TYPE
    {
        OPTIMISATION_TYPE_DEFAULT = 0,
        OPTIMISATION_TYPE_ODT_TYPE_16,
        OPTIMISATION_TYPE_ODT_TYPE_32,
        OPTIMISATION_TYPE_ODT_TYPE_64,
        OPTIMISATION_TYPE_ODT_TYPE_ALIGNMENT,
        OPTIMISATION_TYPE_MAX_ENTRY_SIZE
    }

    public enum OVERLOAD_INDICATION
    {
        NO_OVERLOAD_INDICATION = 0,
        OVERLOAD_INDICATION_PID,
        OVERLOAD_INDICATION_EVENT
    }

    /// <summary>
    /// PGM_MODE_ABSOLUTE_AND_FUNCTIONAL 0x03 is the OR of the other two bits, 0x01 | 0x02.
    /// </summary>
    public enum PGM_MODE
    {
        PGM_MODE_ABSOLUTE = 0x01,
        PGM_MODE_FUNCTIONAL = 0x02,
        PGM_MODE_ABSOLUTE_AND_FUNCTIONAL = 0x03
    }

    public enum PROGRAM_TYPE
    {
        CODE = 0,
        DATA,
        OFFLINE_DATA,
        VARIABLES,
        SERAM,
        RESERVED,
        CALIBRATION_VARIABLES,
        EXCLUDE_FROM_FLASH
    }

    /// <summary>
    /// The numbering is the reverse of BYTE_ORDER, where MSB_FIRST is 0 and MSB_LAST is 1. Casting
    /// one enum to the other by value swaps the meaning, so map them by name.
    /// </summary>
    public enum PROTOCOL_LAYER_BYTE_ORDER
    {
        BYTE_ORDER_MSB_LAST = 0,
        BYTE_ORDER_MSB_FIRST = 1
    }

    /// <summary>
    /// Value n stands for 10^n nanoseconds: UNIT_1MS is 6, and 10^6 ns is 1 ms. UNIT_1S is 9.
    /// </summary>
    public enum TIMESTAMP_RESOLUTION
    {
        UNIT_1NS = 0,
        UNIT_10NS,
        UNIT_100NS,
        UNIT_1US,
        UNIT_10US,
        UNIT_100US,
        UNIT_1MS,
        UNIT_10MS,
        UNIT_100MS,
        UNIT_1S
    }

    /// <summary>
    /// These are ordinals, not byte counts: SIZE_DWORD is 3 while
    /// GRANULARITY_ODT_ENTRY_SIZE_DAQ_DWORD is 4. NO_TIME_STAMP is 0, the default.
    /// </summary>
    public enum TIMESTAMP_SIZE
    {
        NO_TIME_STAMP = 0,
        SIZE_BYTE,
        SIZE_WORD,
        SIZE_DWORD,
    }

    /// <summary>
    /// Flags lets privileges combine with OR: Cal | Daq | Stim | Pgm = 0x1D, and ToString lists
    /// each set name. The byte base keeps any combination in one byte.
    /// </summary>
    [Flags]
    public enum XCPSecurityPrivilege : byte
    {
        None = 0x0, // No privileges, unlock protection is on for all commands
        Cal = 0x1, // Unlock calibration commands
        Daq = 0x4, // Unlock DAQ list commands
        Stim = 0x8, // Unlock stimulation commands
        Pgm = 0x10, // Unlock flash programming commands
    }

    /// <summary>
    /// The 56 members cover every code from 0xC8 to 0xFF exactly once, declared in groups rather
    /// than numeric order. Any received byte in that range therefore names a command, and casting a
    /// member to byte gives its wire code.
    /// </summary>
    public enum XCP_COMMANDS : byte
    {
        CONNECT = 0xFF,
        DISCONNECT = 0xFE,
        GET_STATUS = 0xFD,
        SYNCH = 0xFC,

        DOWNLOAD = 0xF0,
        SET_CAL_PAGE = 0xEB,
        GET_CAL_PAGE = 0xEA,
        CLEAR_DAQ_LIST = 0xE3,
        SET_DAQ_PTR = 0xE2,
        WRITE_DAQ = 0xE1,
        SET_DAQ_LIST_MODE = 0xE0,
        GET_DAQ_LIST_MODE = 0xDF,
        START_STOP_DAQ_LIST = 0xDE,
        START_STOP_SYNCH = 0xDD,

        PROGRAM_START = 0xD2,
        PROGRAM_CLEAR = 0xD1,
        PROGRAM = 0xD0,
        PROGRAM_RESET = 0xCF,

        GET_COMM_MODE_INFO = 0xFB,
        GET_ID = 0xFA,
        SET_REQUEST = 0xF9,
        GET_SEED = 0xF8,
        UNLOCK = 0xF7,
        SET_MTA = 0xF6,
        UPLOAD = 0xF5,
        SHORT_UPLOAD = 0xF4,
        BUILD_CHECKSUM = 0xF3,
        TRANSPORT_LAYER_CMD = 0xF2,
        USER_CMD = 0xF1,
        DOWNLOAD_NEXT = 0xEF,
        DOWNLOAD_MAX = 0xEE,
        SHORT_DOWNLOAD = 0xED,
        MODIFY_BITS = 0xEC,

        GET_PAG_PROCESSOR_INFO = 0xE9,
        GET_SEGMENT_INFO = 0xE8,
        GET_PAGE_INFO = 0xE7,
        SET_SEGMENT_MODE = 0xE6,
        GET_SEGMENT_MODE = 0xE5,
        COPY_CAL_PAGE = 0xE4,

        GET_DAQ_CLOCK = 0xDC,
        READ_DAQ = 0xDB,
        GET_DAQ_PROCESSOR_INFO = 0xDA,
        GET_DAQ_RESOLUTION_INFO = 0xD9,
        GET_DAQ_LIST_INFO = 0xD8,
        GET_DAQ_EVENT_INFO = 0xD7,
        FREE_DAQ = 0xD6,
        ALLOC_DAQ = 0xD5,
        ALLOC_ODT = 0xD4,
        ALLOC_ODT_ENTRY = 0xD3,

        GET_PGM_PROCESSOR_INFO = 0xCE,
        GET_SECTOR_INFO = 0xCD,
        PROGRAM_PREPARE = 0xCC,
        PROGRAM_FORMAT = 0xCB,
        PROGRAM_NEXT = 0xCA,
        PROGRAM_MAX = 0xC9,
        PROGRAM_VERIFY = 0xC8
    };

    public enum XCP_CONNECTION_MODE : byte
    {
        NORMAL = 0x00,
        USER_DEFINED = 0x01
    }

    /// <summary>
    /// Codes are grouped by high nibble, 0x0 to 0x3, with ERR_TIMEOUT set apart at 0xFF.
    /// </summary>
    public enum XCP_ERROR_CODES : byte
    {
        ERR_CMD_SYNCH = 0x00, //command processor synchronisation

        ERR_CMD_BUSY = 0x10, //command was not executed
        ERR_DAQ_ACTIVE = 0x11, //command rejected because DAQ is running 
        ERR_PGM_ACTIVE = 0x12, //command rejected because PGM is running 

        ERR_CMD_UNKNOWN = 0x20, //unknown command or not implemented 
        ERR_CMD_SYNTAX = 0x21, //command syntax invalid 

        ERR_OUT_OF_RANGE = 0x22, //command syntax valid but command parameter(s) out of range 
        ERR_WRITE_PROTECTED = 0x23, //the memory location is write protected
        ERR_ACCESS_DENIED = 0x24, //the memory location is not accessible
        ERR_ACCESS_LOCKED = 0x25, //Access denied, Seed & Key is required
        ERR_PAGE_NOT_VALID = 0x26, //Selected page not available
        ERR_MODE_NOT_VALID = 0x27, //Selected page mode not available
        ERR_SEGMENT_NOT_VALID = 0x28, //Selected segment not valid
        ERR_SEQUENCE = 0x29, //sequence error 
        ERR_DAQ_CONFIG = 0x2A, //DAQ configuration not valid 

        ERR_MEMORY_OVERFLOW = 0x30, //memory overflow error 
        ERR_GENERIC = 0x31, //generic error 
        ERR_VERIFY = 0x32, //the slave internal program verify routine detects an error 

        ERR_TIMEOUT = 0xFF //Timeout
    }

    public enum XCP_READ_ACCESS_TYPE
    {
        XCP_READ_ACCESS_NOT_ALLOWED = 0,
        XCP_READ_ACCESS_WITHOUT_ECU_ONLY,
        XCP_READ_ACCESS_WITH_ECU_ONLY,
        XCP_READ_ACCESS_DONT_CARE
    }

    /// <summary>
    /// The four packet identifiers hold the top byte values, 0xFC to 0xFF, and are compared against
    /// a packet's first byte.
    /// </summary>
    public enum XCP_RESPONSE_PIDS : byte
    {
        RES = 0xFF,
        ERR = 0xFE,
        EV = 0xFD,
        SERV = 0xFC
    }

    public enum XCP_WRITE_ACCESS_TYPE
    {
        XCP_WRITE_ACCESS_NOT_ALLOWED = 0,
        XCP_WRITE_ACCESS_WITHOUT_ECU_ONLY,
        XCP_WRITE_ACCESS_WITH_ECU_ONLY,
        XCP_WRITE_ACCESS_DONT_CARE
    }

    /// <summary>
    /// Flags of the XCP connection response
    /// </summary>
    public enum XCPConnectionResponseFlag : ushort
    {
        /// <summary>
        /// Set means programming available
        /// </summary>
        ProgrammingAvailable = 1 << 12,
        /// <summary>
        /// Set means DAQ lists available
        /// </summary>
        DAQListsAvailable = 1 << 10,
        /// <summary>
        /// Set means stimulation available
        /// </summary>
        StimulationAvailable = 1 << 11,
        /// <summary>
        /// Set means calibration paging available
        /// </summary>
        CalibrationPagingAvailable = 1 << 8,
        /// <summary>
        /// Set means slave block mode available
        /// </summary>
        SlaveBlockModeAvailable = 1 << 6,
        /// <summary>
        /// Set means optional command available
        /// </summary>
        OptionalFlagAvailable = 1 << 7,
        /// <summary>
        /// Set means big endian, cleared means little endian
        /// </summary>
        ByteOrder = 1 << 0,
        /// <summary>
        /// Bits holding the address granularity
        /// </summary>
        ByteAddressGranularity = 1 << 1 | 1 << 2,
    }

    /// <summary>
    /// CAN is 0, so a default-initialised field of this type selects CAN.
    /// </summary>
    public enum XCPInstanceType
    {
        CAN,
        TcpIp
    }
}
