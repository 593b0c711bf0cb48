using System;

namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// Represents the a2ml file's BLOCK_SELECT enum.
    /// </summary>
    public enum BLOCK
    {
        /// <summary>
        /// Block is a slave.
        /// </summary>
        SLAVE,

        /// <summary>
        /// Block is a master.
        /// </summary>
        MASTER
    }

    /// <summary>
    /// Represents the a2ml file's CHECKSUM enum.
    /// </summary>
    public enum CHECKSUM
    {
        /// <summary>
        /// XCP Byte Level checksum calculation
        /// </summary>
        XCP_ADD_11 = 1,

        /// <summary>
        /// XCP Byte Level checksum calculation
        /// </summary>
        XCP_ADD_12,

        /// <summary>
        /// XCP Byte Level checksum calculation
        /// </summary>
        XCP_ADD_14,

        /// <summary>
        /// XCP Word Level checksum calculation.
        /// </summary>
        XCP_ADD_22,

        /// <summary>
        /// XCP Word Level checksum calculation.
        /// </summary>
        XCP_ADD_24,

        /// <summary>
        /// XCP Dword Level checksum calculation.
        /// </summary>
        XCP_ADD_44,

        /// <summary>
        /// XCP CRC-16 checksum.
        /// </summary>
        XCP_CRC_16,

        /// <summary>
        /// XCP CRC-16 CCITT Checksum.
        /// </summary>
        XCP_CRC_16_CITT,

        /// <summary>
        /// XCP CRC-32 checksum.
        /// </summary>
        XCP_CRC_32,

        /// <summary>
        /// User Defined Algorithm by means of MAC_CHECKSUM_ADDR.
        /// </summary>
        XCP_USER_DEFINED = 255
    }

    /// <summary>
    /// Represents the a2ml file's DATATYPE enum.
    /// </summary>
    public enum DATATYPE
    {
        /// <summary>
        /// Value type UNT8.
        /// </summary>
        UBYTE,

        /// <summary>
        /// Value type INT8.
        /// </summary>
        SBYTE,

        /// <summary>
        /// Value type UINT16.
        /// </summary>
        UWORD,

        /// <summary>
        /// Value type INT16.
        /// </summary>
        SWORD,

        /// <summary>
        /// Value type UINT32.
        /// </summary>
        ULONG,

        /// <summary>
        /// Value type INT32.
        /// </summary>
        SLONG,

        /// <summary>
        /// Value type FLOAT32_IEEE
        /// </summary>
        FLOAT32_IEEE,

        /// <summary>
        /// Value type FLOAT64_IEEE.
        /// </summary>
        FLOAT64_IEEE
    }

    /// <summary>
    /// Represents the a2ml file's DEPOSIT enum.
    /// </summary>
    public enum DEPOSIT
    {
        /// <summary>
        /// ABSOLUTE is a fixed point in the memory map of target system.
        /// </summary>
        ABSOLUTE,

        /// <summary>
        /// DIFFERENCE is an address difference - the page number is added to addresses
        /// within the same MEMORY_SEGMENT to compute the actual memory location depending
        /// on the current page number.
        /// </summary>
        DIFFERENCE
    }
    /// <summary>
    /// Represents the a2ml file's ADDRESS_TYPE enum.
    /// </summary>
    public enum ECU_ACCESS_TYPE
    {
        /// <summary>
        /// ECU_ACCESS_NOT_ALLOWED.
        /// </summary>
        ECU_ACCESS_NOT_ALLOWED,

        /// <summary>
        /// ECU_ACCESS_WITHOUT_XCP_ONLY.
        /// </summary>
        ECU_ACCESS_WITHOUT_XCP_ONLY,

        /// <summary>
        /// ECU_ACCESS_WITH_XCP_ONLY.
        /// </summary>
        ECU_ACCESS_WITH_XCP_ONLY,

        /// <summary>
        /// ECU_ACCESS_DONT_CARE.
        /// </summary>
        ECU_ACCESS_DONT_CARE,
    }
    /// <summary>
    /// Represents the a2ml file's EVENT_CHANNEL_DIRECTION enum.
    /// </summary>
    public enum EVENT_CHANNEL_DIRECTION
    {
        /// <summary>
        /// DIRECTION_DAQ.
        /// </summary>
        DAQ = 1,

        /// <summary>
        /// DIRECTION_STIM.
        /// </summary>
        STIM,

        /// <summary>
        /// DIRECTION_DAQ_STIM.
        /// </summary>
        DAQ_STIM,
    }
    /// <summary>
    /// Represents the a2ml file's GRANULARITY_ODT_ENTRY_SIZE_DAQ enum.
    /// </summary>
    public enum GRANULARITY_ODT_ENTRY_SIZE_DAQ
    {
        /// <summary>
        /// Values equal the entry size in bytes, so a member can be cast to int and used directly
        /// as a byte count.
        /// </summary>
        GRANULARITY_ODT_ENTRY_SIZE_DAQ_BYTE = 1,

        GRANULARITY_ODT_ENTRY_SIZE_DAQ_WORD = 2,

        GRANULARITY_ODT_ENTRY_SIZE_DAQ_DWORD = 4,

        GRANULARITY_ODT_ENTRY_SIZE_DAQ_DLONG = 8,

    }

    /// <summary>
    /// Represents the a2ml file's GRANULARITY_ODT_ENTRY_SIZE_STIM enum.
    /// </summary>
    public enum GRANULARITY_ODT_ENTRY_SIZE_STIM
    {
        /// <summary>
        /// Values equal the entry size in bytes, matching the DAQ granularity enum member for
        /// member.
        /// </summary>
        GRANULARITY_ODT_ENTRY_SIZE_STIM_BYTE = 1,

        GRANULARITY_ODT_ENTRY_SIZE_STIM_WORD = 2,

        GRANULARITY_ODT_ENTRY_SIZE_STIM_DWORD = 4,

        GRANULARITY_ODT_ENTRY_SIZE_STIM_DLONG = 8,

    }

    /// <summary>
    /// Represents the a2ml file's IDENTIFICATION_FIELD enum.
    /// </summary>
    public enum IDENTIFICATION_FIELD
    {
        /// <summary>
        /// No explicit values are set, so the members take the implicit values 0 to 3 in
        /// declaration order; reordering them changes every stored or cast value.
        /// </summary>
        IDENTIFICATION_FIELD_TYPE_ABSOLUTE,
        IDENTIFICATION_FIELD_TYPE_RELATIVE_BYTE,
        IDENTIFICATION_FIELD_TYPE_RELATIVE_WORD,
        IDENTIFICATION_FIELD_TYPE_RELATIVE_WORD_ALIGNED
    }

    /// <summary>
    /// Represents the a2ml file's INDEX_MODE enum.
    /// </summary>
    public enum INDEX_MODE
    {
        /// <summary>
        /// Members take implicit values from 0 in declaration order; inserting a member shifts
        /// every later value.
        /// </summary>
        COLUMN_DIR,

        ROW_DIR,

        ALTERNATE_WITH_X,

        ALTERNATE_WITH_Y,

        ALTERNATE_CURVES,
    }

    /// <summary>
    /// Represents the a2ml file's INDEX_ORDER enum.
    /// </summary>
    public enum INDEX_ORDER
    {
        /// <summary>
        /// INDEX_INCR is the default value 0, so an unset field of this type reads as increasing
        /// order.
        /// </summary>
        INDEX_INCR,
        INDEX_DECR,
    }

    /// <summary>
    /// Represents the a2ml file's MEMORY_TYPE enum.
    /// </summary>
    public enum MEMORY_TYPE
    {
        /// <summary>
        /// RAM is the default value 0, so an uninitialised field of this type reads as RAM.
        /// </summary>
        RAM,
        EEPROM,
        EPROM,
        ROM,
        REGISTER,
        FLASH
    }

    /// <summary>
    /// Represents the a2ml file's MOTOTONY enum.
    /// </summary>
    public enum MOTOTONY
    {
        /// <summary>
        /// Members take implicit values from 0; MON_INCREASE is the default for an unset field.
        /// </summary>
        MON_INCREASE,
        MON_DECREASE,
        STRICT_INCREASE,
        STRICT_DECREASE
    }

    /// <summary>
    /// Represents a bitwise version of pgm capabilities
    /// </summary>
    public enum PGM_MODE
    {
        /// <summary>
        /// Pgm in absolute mode available
        /// </summary>
        PGM_MODE_ABSOLUTE = 1,

        /// <summary>
        /// Pgm in functional mode available
        /// </summary>
        PGM_MODE_FUNCTIONAL = 2,

        /// <summary>
        /// Both available
        /// </summary>
        PGM_MODE_ABSOLUTE_AND_FUNCTIONAL = 3
    }

    /// <summary>
    /// Represents the a2ml file's PROGRAM_TYPE enum.
    /// </summary>
    public enum PROGRAM_TYPE
    {
        /// <summary>
        /// Any kind of code, bootloader excluded.
        /// </summary>
        CODE,

        /// <summary>
        /// Temporary data, reinitialized after reset or power cycle.
        /// </summary>
        DATA,

        /// <summary>
        /// Non-volatile data, stored in Flash. Not available during runtime.
        /// </summary>
        OFFLINE_DATA,

        /// <summary>
        /// Temporary variables, reinitialized after reset or power cycle.
        /// </summary>
        VARIABLES,

        /// <summary>
        /// Shadow RAM. Used for binary compatibility.
        /// </summary>
        SERAM,

        /// <summary>
        /// Reserved Flash area. Used for future extensions, not erased during PROGRAM or PROGRAM_CLEAR.
        /// </summary>
        RESERVED,

        /// <summary>
        /// Calibration variables, initial value taken from Flash.
        /// </summary>
        CALIBRATION_VARIABLES,

        /// <summary>
        /// Exclude Flash area from PROGRAM_CLEAR
        /// </summary>
        EXCLUDE_FROM_FLASH,
    }

    /// <summary>
    /// Represents the a2ml file's PROTOCOL_LAYER_BYTE_ORDER enum.
    /// </summary>
    public enum PROTOCOL_LAYER_BYTE_ORDER
    {
        /// <summary>
        /// Byte-Order MSB_LAST
        /// </summary>
        BYTE_ORDER_MSB_LAST = 0,

        /// <summary>
        /// Byte-Order MSB_FIRST
        /// </summary>
        BYTE_ORDER_MSB_FIRST = 1,
    }

    /// <summary>
    /// Represents the a2ml file's ATTRIBUTE enum.
    /// </summary>
    public enum ATTRIBUTE
    {
        /// <summary>
        /// INTERN is the default value 0.
        /// </summary>
        INTERN,

        EXTERN
    }

    /// <summary>
    /// Members take implicit values from 0 in declaration order.
    /// </summary>
    public enum AXIS_ATTRIBUTE
    {
        STD_AXIS,

        FIX_AXIS,

        COM_AXIS,

        RES_AXIS,

        CURVE_AXIS
    }

    /// <summary>
    /// Represents the a2ml file's BYTE_ORDER enum.
    /// </summary>
    public enum BYTE_ORDER
    {
        /// <summary>
        /// MSB_FIRST and BIG_ENDIAN are listed separately, as are MSB_LAST and LITTLE_ENDIAN; code
        /// that tests byte order has to handle both members of each pair.
        /// </summary>
        MSB_FIRST,

        MSB_LAST,

        LITTLE_ENDIAN,

        BIG_ENDIAN
    }

    /// <summary>
    /// CALIBRATION is the default value 0, so an unset field of this type reads as calibratable.
    /// </summary>
    public enum CALIBRATION_ACCESS
    {
        CALIBRATION,

        NO_CALIBRATION,

        NOT_IN_MCD_SYSTEM,

        OFFLINE_CALIBRATION
    }

    /// <summary>
    /// VALUE is the default value 0.
    /// </summary>
    public enum CHARACTERISTIC_TYPE
    {
        VALUE,

        CURVE,

        MAP,

        CUBOID,

        VAL_BLK,

        ASCII
    }

    /// <summary>
    /// Represents the a2ml file's CONVERSION_TYPE enum.
    /// </summary>
    public enum CONVERSION_TYPE
    {
        /// <summary>
        /// NONE is the default value 0, so an unset conversion type means no conversion.
        /// </summary>
        NONE,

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
    /// Members take implicit values 0 to 2, not byte sizes; do not use them as byte counts.
    /// </summary>
    public enum DATASIZE
    {
        BYTE,

        WORD,

        LONG
    }

    /// <summary>
    /// OPTIMISATION_TYPE_DEFAULT is the default value 0.
    /// </summary>
    public enum OPTIMISATION_TYPE
    {
        OPTIMISATION_TYPE_DEFAULT,

        OPTIMISATION_TYPE_ODT_TYPE_16,

        OPTIMISATION_TYPE_ODT_TYPE_32,

        OPTIMISATION_TYPE_ODT_TYPE_64,

        OPTIMISATION_TYPE_ODT_TYPE_ALIGNMENT,

        OPTIMISATION_TYPE_MAX_ENTRY_SIZE,
    }

    /// <summary>
    /// Represents the a2ml file's OVERLOAD_INDICATION enum.
    /// </summary>
    public enum OVERLOAD_INDICATION
    {
        /// <summary>
        /// NO_OVERLOAD_INDICATION is the default value 0.
        /// </summary>
        NO_OVERLOAD_INDICATION,

        OVERLOAD_INDICATION_PID,

        OVERLOAD_INDICATION_EVENT
    }

    /// <summary>
    /// STATIC is the default value 0.
    /// </summary>
    public enum DAQ_CONFIG_TYPE
    {
        STATIC,

        DYNAMIC
    }
    /// <summary>
    /// Represents the a2ml file's DAQ_LIST_TYPE enum.
    /// </summary>
    public enum DAQ_LIST_TYPE
    {
        /// <summary>
        /// Represents the DAQ enum.
        /// </summary>
        DAQ = 1,

        /// <summary>
        /// Represents the STIM enum.
        /// </summary>
        STIM,

        /// <summary>
        /// Represents the DAQ_STIM enum.
        /// </summary>
        DAQ_STIM
    }

    /// <summary>
    /// Represents the a2ml file's TIMESTAMP_RESOLUTION enum.
    /// </summary>
    public enum TIMESTAMP_RESOLUTION
    {
        /// <summary>
        /// TIMESTAMP_RESOLUTION 1ns.
        /// </summary>
        UNIT_1NS,

        /// <summary>
        /// TIMESTAMP_RESOLUTION 10ns.
        /// </summary>
        UNIT_10NS,

        /// <summary>
        /// TIMESTAMP_RESOLUTION 100ns.
        /// </summary>
        UNIT_100NS,

        /// <summary>
        /// TIMESTAMP_RESOLUTION 1us.
        /// </summary>
        UNIT_1US,

        /// <summary>
        /// TIMESTAMP_RESOLUTION 10us.
        /// </summary>
        UNIT_10US,

        /// <summary>
        /// TIMESTAMP_RESOLUTION 100us.
        /// </summary>
        UNIT_100US,

        /// <summary>
        /// TIMESTAMP_RESOLUTION 1ms.
        /// </summary>
        UNIT_1MS,

        /// <summary>
        /// TIMESTAMP_RESOLUTION 10ms.
        /// </summary>
        UNIT_10MS,

        /// <summary>
        /// TIMESTAMP_RESOLUTION 100ms.
        /// </summary>
        UNIT_100MS,

        /// <summary>
        /// TIMESTAMP_RESOLUTION 1s.
        /// </summary>
        UNIT_1S
    }

    /// <summary>
    /// Represents the a2ml file's TIMESTAMP_SIZE enum.
    /// </summary>
    public enum TIMESTAMP_SIZE
    {
        /// <summary>
        /// No TIMESTAMP.
        /// </summary>
        NO_TIME_STAMP,

        /// <summary>
        /// SIZE 1.
        /// </summary>
        SIZE_BYTE,

        /// <summary>
        /// SIZE 2.
        /// </summary>
        SIZE_WORD,

        /// <summary>
        /// SIZE 4.
        /// </summary>
        SIZE_DWORD
    }

    /// <summary>
    /// Modes in which a bindable message is transferred.
    /// </summary>
    public enum BindableMessageMode
    {
        /// <summary>
        /// OnDemand is the default value 0.
        /// </summary>
        OnDemand,

        DAQ,

        Stimulation
    }

    /// <summary>
    /// Number of samples taken per CAN bit.
    /// </summary>
    public enum CAN_SAMPLE_RATE : byte
    {
        /// <summary>
        /// The byte value is the number of samples per bit, so a member can be used directly as a
        /// count.
        /// </summary>
        SINGLE = 1,

        TRIPLE = 3
    }

    /// <summary>
    /// CAN synchronisation edge.
    /// </summary>
    public enum CAN_SYNC_EDGE : byte
    {
        /// <summary>
        /// The byte value is the number of edges used.
        /// </summary>
        SINGLE = 1,

        DUAL = 2
    }

    /// <summary>
    /// Communication models supported by the XCP slave.
    /// </summary>
    public enum XCPCommunicationModel
    {
        /// <summary>
        /// Standard is the default value 0.
        /// </summary>
        Standard,

        Block,

        Interleaved
    }

    /// <summary>
    /// Members take implicit values from 0 in declaration order; reordering or inserting a member
    /// changes every later value.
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
}
