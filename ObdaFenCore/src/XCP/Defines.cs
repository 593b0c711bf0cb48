using ObdaFen.Core.XCP.CAN;
using ObdaFen.Protocols.Xcp;
using ObdaFen.Protocols.Xcp.Interfaces;
using System;

namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// Class representing the Identification Field of a command from a Master to a Slave.
    /// There are five different ways the field can be encoded.
    /// </summary>
    public enum XCP_GET_ID_TYPES : byte
    {
        /// <summary>
        /// ASCII Type
        /// </summary>
        ASCII,

        /// <summary>
        /// ASAM-MC2 file name without path and extension
        /// </summary>
        ASAM_MC2_FILENAME_WITHOUT_EXT_OR_PATH,

        /// <summary>
        /// ASAM-MC2 file name with path and extension.
        /// </summary>
        ASAM_MC2_FILENAME_WITH_EXT_AND_PATH,

        /// <summary>
        /// URL where file can be found
        /// </summary>
        URL,

        /// <summary>
        /// Actual File
        /// </summary>
        ASAP_FILE,
    }
    /// <summary>
    /// XCP_READ_ACCESS_NOT_ALLOWED is the default value 0, so an unset field of this type denies
    /// read access.
    /// </summary>
    public enum XCP_READ_ACCESS_TYPE
    {
        /// <summary>
        /// XCP_READ_ACCESS_NOT_ALLOWED
        /// </summary>
        XCP_READ_ACCESS_NOT_ALLOWED,

        /// <summary>
        /// XCP_READ_ACCESS_WITHOUT_ECU_ONLY
        /// </summary>
        XCP_READ_ACCESS_WITHOUT_ECU_ONLY,

        /// <summary>
        /// XCP_READ_ACCESS_WITH_ECU_ONLY
        /// </summary>
        XCP_READ_ACCESS_WITH_ECU_ONLY,

        /// <summary>
        /// XCP_READ_ACCESS_DONT_CARE
        /// </summary>
        XCP_READ_ACCESS_DONT_CARE
    }
    /// <summary>
    /// Packet identifiers of the packets sent from the slave to the master.
    /// </summary>
    public enum XCP_RESPONSE_PIDS : byte
    {
        /// <summary>
        /// Command Response
        /// </summary>
        RES = 0xFF,

        /// <summary>
        /// Command Error Response
        /// </summary>
        ERR = 0xFE,

        /// <summary>
        /// Event
        /// </summary>
        EV = 0xFD,

        /// <summary>
        /// Service request
        /// </summary>
        SERV = 0xFC,
    }
    /// <summary>
    /// XCP_WRITE_ACCESS_NOT_ALLOWED is the default value 0, so an unset field of this type denies
    /// write access.
    /// </summary>
    public enum XCP_WRITE_ACCESS_TYPE
    {
        /// <summary>
        /// XCP_WRITE_ACCESS_NOT_ALLOWED
        /// </summary>
        XCP_WRITE_ACCESS_NOT_ALLOWED,

        /// <summary>
        /// XCP_WRITE_ACCESS_WITHOUT_ECU_ONLY
        /// </summary>
        XCP_WRITE_ACCESS_WITHOUT_ECU_ONLY,

        /// <summary>
        /// XCP_WRITE_ACCESS_WITH_ECU_ONLY
        /// </summary>
        XCP_WRITE_ACCESS_WITH_ECU_ONLY,

        /// <summary>
        /// XCP_WRITE_ACCESS_DONT_CARE
        /// </summary>
        XCP_WRITE_ACCESS_DONT_CARE
    }

    /// <summary>
    /// Enum containg all commands.
    /// </summary>
    public enum XCP_COMMANDS : byte
    {
        /// <summary>
        /// CONNECT
        /// </summary>
        CONNECT = 0xFF,

        /// <summary>
        /// DISCONNECT
        /// </summary>
        DISCONNECT = 0xFE,

        /// <summary>
        /// GET_STATUS
        /// </summary>
        GET_STATUS = 0xFD,

        /// <summary>
        /// SYNCH
        /// </summary>
        SYNCH = 0xFC,

        /// <summary>
        /// DOWNLOAD
        /// </summary>
        DOWNLOAD = 0xF0,

        /// <summary>
        /// SET_CAL_PAGE
        /// </summary>
        SET_CAL_PAGE = 0xEB,

        /// <summary>
        /// GET_CAL_PAGE
        /// </summary>
        GET_CAL_PAGE = 0xEA,

        /// <summary>
        /// CLEAR_DAQ_LIST
        /// </summary>
        CLEAR_DAQ_LIST = 0xE3,

        /// <summary>
        /// SET_DAQ_PTR
        /// </summary>
        SET_DAQ_PTR = 0xE2,

        /// <summary>
        /// WRITE_DAQ
        /// </summary>
        WRITE_DAQ = 0xE1,

        /// <summary>
        /// SET_DAQ_LIST_MODE
        /// </summary>
        SET_DAQ_LIST_MODE = 0xE0,

        /// <summary>
        /// GET_DAQ_LIST_MODE
        /// </summary>
        GET_DAQ_LIST_MODE = 0xDF,

        /// <summary>
        /// START_STOP_DAQ_LIST
        /// </summary>
        START_STOP_DAQ_LIST = 0xDE,

        /// <summary>
        /// START_STOP_SYNCH
        /// </summary>
        START_STOP_SYNCH = 0xDD,

        /// <summary>
        /// Command for starting a non-volatile memory programming sequence
        /// </summary>
        PROGRAM_START = 0xD2,

        /// <summary>
        /// Command for erasing the complete FLASH memory
        /// except for boot blocks and reserved areas
        /// </summary>
        PROGRAM_CLEAR = 0xD1,

        /// <summary>
        /// Command for programming data of the specified non-volatile memory area
        /// </summary>
        PROGRAM = 0xD0,

        /// <summary>
        /// Command for generating a reset of the XCP slave after
        /// the successful flash programming
        /// </summary>
        PROGRAM_RESET = 0xCF,

        /// <summary>
        /// GET_COMM_MODE_INFO
        /// </summary>
        GET_COMM_MODE_INFO = 0xFB,

        /// <summary>
        /// Command for requesting the identification of the slave device
        /// </summary>
        GET_ID = 0xFA,

        #region SEED/UNLOCK
        /// <summary>
        /// Command for sending a request to the ECU
        /// </summary>
        SET_REQUEST = 0xF9,

        /// <summary>
        /// Command for requesting seeds from the ECU
        /// </summary>
        GET_SEED = 0xF8,

        /// <summary>
        /// Command for requesting unlocks from the ECU
        /// </summary>
        UNLOCK = 0xF7,
        #endregion

        /// <summary>
        /// Command for setting the Memory transfer address (MTA)
        /// for DOWNLOAD, MODIFY_BITS and UPLOAD commands.
        /// </summary>
        SET_MTA = 0xF6,

        /// <summary>
        /// Command for uploading a certain number of consecutive data elements
        /// in non block mode.
        /// </summary>
        UPLOAD = 0xF5,

        /// <summary>
        /// Command for short upload of a certain number of consecutive data elements.
        /// </summary>
        SHORT_UPLOAD = 0xF4,

        /// <summary>
        /// Command for building a checksum over the given address range.
        /// </summary>
        BUILD_CHECKSUM = 0xF3,

        /// <summary>
        /// Command sent by the master to control a transport layer extension.
        /// </summary>
        TRANSPORT_LAYER_CMD = 0xF2,

        /// <summary>
        /// Command sent by the master to control a user defined functionaliity.
        /// </summary>
        USER_CMD = 0xF1,

        #region DOWNLOAD/SHORT_DOWNLOAD
        /// <summary>
        /// Command for downloading a number of elements
        /// in addition to the already previously downloaded.
        /// </summary>
        DOWNLOAD_NEXT = 0xEF,

        /// <summary>
        /// Command for downloading the maximum number of data elements
        /// in in non block mode and in addition to the already downloaded.
        /// </summary>
        DOWNLOAD_MAX = 0xEE,

        /// <summary>
        /// Command for Short download for transmission of up to
        /// DOWNLOAD_SIZE data elements.
        /// </summary>
        SHORT_DOWNLOAD = 0xED,
        #endregion

        /// <summary>
        /// Command for modifying bits in a byte.
        /// </summary>
        MODIFY_BITS = 0xEC,

        /// <summary>
        /// Command for PAG processor info.
        /// </summary>
        GET_PAG_PROCESSOR_INFO = 0xE9,

        /// <summary>
        /// Command for getting information about a segment.
        /// </summary>
        GET_SEGMENT_INFO = 0xE8,

        /// <summary>
        /// Command for getting information about a page.
        /// </summary>
        GET_PAGE_INFO = 0xE7,

        /// <summary>
        /// Command for setting the segment mode.
        /// </summary>
        SET_SEGMENT_MODE = 0xE6,

        /// <summary>
        /// Command for getting information about the segment mode.
        /// </summary>
        GET_SEGMENT_MODE = 0xE5,

        /// <summary>
        /// Command for copying calibration data from the source page to the destination page
        /// </summary>
        COPY_CAL_PAGE = 0xE4,

        /// <summary>
        /// Command for getting the current timestame of the slave.
        /// </summary>
        GET_DAQ_CLOCK = 0xDC,

        /// <summary>
        /// Command for reading DAQ list configuration stored in non-volatile memory
        /// </summary>
        READ_DAQ = 0xDB,

        /// <summary>
        /// Command for getting information about the DAQ processor
        /// </summary>
        GET_DAQ_PROCESSOR_INFO = 0xDA,

        /// <summary>
        /// Command for getting information about the resolution for DAQ
        /// </summary>
        GET_DAQ_RESOLUTION_INFO = 0xD9,

        /// <summary>
        /// Command for getting information about a specific DAQ list
        /// </summary>
        GET_DAQ_LIST_INFO = 0xD8,

        /// <summary>
        /// Command for getting information about an event channel
        /// </summary>
        GET_DAQ_EVENT_INFO = 0xD7,

        /// <summary>
        /// Command for deallocating all internal DAQ list memory
        /// </summary>
        FREE_DAQ = 0xD6,

        /// <summary>
        /// Command for allocating memory for a dynamic DAQ list configuration
        /// </summary>
        ALLOC_DAQ = 0xD5,

        /// <summary>
        /// Command for allocating ODTs to a specified DAQ list
        /// </summary>
        ALLOC_ODT = 0xD4,

        /// <summary>
        /// Command for allocating ODT entries to a specified ODT
        /// </summary>
        ALLOC_ODT_ENTRY = 0xD3,

        #region PROG_INFO
        /// <summary>
        /// Command for getting information about the PGM processor
        /// </summary>
        GET_PGM_PROCESSOR_INFO = 0xCE,

        /// <summary>
        /// Command for getting information about a sector
        /// </summary>
        GET_SECTOR_INFO = 0xCD,
        #endregion
        #region PROGRAM_ALL
        /// <summary>
        /// Command for preparing a non-volatile memory programming sequence
        /// </summary>
        PROGRAM_PREPARE = 0xCC,

        /// <summary>
        /// Command for generating format information required for self-programming.
        /// </summary>
        PROGRAM_FORMAT = 0xCB,

        /// <summary>
        /// Command for programming exacty MAX_CTO_PGM data elements in consecutive order.
        /// </summary>
        PROGRAM_NEXT = 0xCA,

        /// <summary>
        /// Programs a certain number of elements
        /// </summary>
        PROGRAM_MAX = 0xC9,

        /// <summary>
        /// Command for programming and verifying data.
        /// </summary>
        PROGRAM_VERIFY = 0xC8,
        #endregion

    }

    /// <summary>
    /// Enum containing all types of errors.
    /// </summary>
    public enum XCP_ERROR_CODES : byte
    {
        /// <summary>
        /// Command Processor Synchronisation.
        /// </summary>
        ERR_CMD_SYNCH = 0x00,

        /// <summary>
        /// Command was not executed
        /// </summary>
        ERR_CMD_BUSY = 0x10,

        /// <summary>
        /// Command rejected because DAQ is running
        /// </summary>
        ERR_DAQ_ACTIVE = 0x11,

        /// <summary>
        /// Command rejected because PGM is running
        /// </summary>
        ERR_PGM_ACTIVE = 0x12,

        /// <summary>
        /// Unknown command or not implemented optional command
        /// </summary>
        ERR_CMD_UNKNOWN = 0x20,

        /// <summary>
        /// Command syntax invalid
        /// </summary>
        ERR_CMD_SYNTAX = 0x21,

        /// <summary>
        /// Command syntax out of range
        /// </summary>
        ERR_OUT_OF_RANGE = 0x22,

        /// <summary>
        /// Write to the requested resource not allowed
        /// </summary>
        ERR_WRITE_PROTECTED = 0x23,

        /// <summary>
        /// Tried to access invalid memory location
        /// </summary>
        ERR_ACCESS_DENIED = 0x24,

        /// <summary>
        /// Function not avaialble due to missing resource protection.
        /// </summary>
        ERR_ACCESS_LOCKED = 0x25,

        /// <summary>
        /// Page not valid.
        /// </summary>
        ERR_PAGE_NOT_VALID = 0x26,

        /// <summary>
        /// Mode not valid.
        /// </summary>
        ERR_MODE_NOT_VALID = 0x27,

        /// <summary>
        /// Segment not valid.
        /// </summary>
        ERR_SEGMENT_NOT_VALID = 0x28,

        /// <summary>
        /// Sequence error (for example Get_PGM_processor_info instead of PROGRAM_START, etc.)
        /// </summary>
        ERR_SEQUENCE = 0x29,

        /// <summary>
        /// DAQ configuration not valid (i.e. requested data objects not valid or overload)
        /// </summary>
        ERR_DAQ_CONFIG = 0x2A,

        /// <summary>
        /// Memory overflow error.
        /// </summary>
        ERR_MEMORY_OVERFLOW = 0x30,

        /// <summary>
        /// Generic error.
        /// </summary>
        ERR_GENERIC = 0x31,

        /// <summary>
        /// The slave internal program verify routine detects an error.
        /// Speficic details to be defined in the EPK string.
        /// </summary>
        ERR_VERIFY = 0x32,

        /// <summary>
        /// Slave Timeout Error
        /// </summary>
        ERR_TIMEOUT = 0xFF,
    }

    /// <summary>
    /// Enum containing implementation specific parameters for connection
    /// </summary>
    public enum XCP_CONNECTION_MODE : byte
    {
        /// <summary>
        /// XCP Normal Mode
        /// </summary>
        NORMAL = 0x00,

        /// <summary>
        /// XCP User Defined Mode.
        /// </summary>
        USER_DEFINED = 0x01,
    }

    /// <summary>
    /// Enum containing description of enum values for the supported resources bit mask.
    /// </summary>
    [Flags]
    public enum XCPSecurityPrivilege : byte
    {
        /// <summary>
        /// No privileges
        /// </summary>
        None = 0,

        /// <summary>
        /// Privileges for calibrating data
        /// </summary>
        Cal = 1,

        /// <summary>
        /// Privileges for DAQ Lists
        /// </summary>
        Daq = 4,

        /// <summary>
        /// Privileges for STIM Lists
        /// </summary>
        Stim = 8,

        /// <summary>
        /// Privileges for flashing slave
        /// </summary>
        Pgm = 0x10,
    }

    /// <summary>
    /// Enum containing options for connecting to the ECU.
    /// </summary>
    public enum XCPConnectionResponseFlag : ushort
    {
        /// <summary>
        /// Programming Mode is available on Slave
        /// </summary>
        ProgrammingAvailable = 0x1000,

        /// <summary>
        /// DAQ Lists are available on slave
        /// </summary>
        DAQListsAvailable = 0x0400,

        /// <summary>
        /// STIM Lists are available on slave
        /// </summary>
        StimulationAvailable = 0x0800,

        /// <summary>
        /// Calibration Pages are available on slave
        /// </summary>
        CalibrationPagingAvailable = 0x0100,

        /// <summary>
        /// Slave supports block mode during transaction with master.
        /// </summary>
        SlaveBlockModeAvailable = 0x0040,

        /// <summary>
        /// The slave indicates that is supports optional commands.
        /// </summary>
        OptionalFlagAvailable = 0x0080,

        /// <summary>
        /// The slave indicates what set of byte order to read data.
        /// </summary>
        ByteOrder = 1,

        /// <summary>
        /// The slave indicates the byte address granularity.
        /// </summary>
        ByteAddressGranularity = 4 | 2,
    }
}
