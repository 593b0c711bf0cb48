using System;
using System.Collections.Generic;

namespace Obtanix.Xcp
{
    /// <summary>
    /// List of all the error codes supported by the XCP protocol.
    /// </summary>
    public enum ErrorCode : byte
    {
        /// <summary>
        /// Command processor synchronization.
        /// </summary>
        ErrCmdSynch = 0x00,

        /// <summary>
        /// Command was not executed.
        /// </summary>
        ErrCmdBusy = 0x10,

        /// <summary>
        /// Command rejected because DAQ is running.
        /// </summary>
        ErrDaqActive = 0x11,

        /// <summary>
        /// Command rejected because PGM is running.
        /// </summary>
        ErrPgmActive = 0x12,

        /// <summary>
        /// Unknown command or not implemented optional command.
        /// </summary>
        ErrCmdUnknown = 0x20,

        /// <summary>
        /// Command syntax invalid.
        /// </summary>
        ErrCmdSyntax = 0x21,

        /// <summary>
        /// Command syntax valid but command parameter(s) out of range.
        /// </summary>
        ErrOutOfRange = 0x22,

        /// <summary>
        /// The memory location is write protected.
        /// </summary>
        ErrWriteProtected = 0x23,

        /// <summary>
        /// The memory location is not accessible.
        /// </summary>
        ErrAccessDenied = 0x24,

        /// <summary>
        /// Access denied, Seed & Key is required.
        /// </summary>
        ErrAccessLocked = 0x25,

        /// <summary>
        /// Selected page not available.
        /// </summary>
        ErrPageNotValid = 0x26,

        /// <summary>
        /// Selected page mode not available.
        /// </summary>
        ErrModeNotValid = 0x27,

        /// <summary>
        /// Selected segment not valid.
        /// </summary>
        ErrSegmentNotValid = 0x28,

        /// <summary>
        /// Sequence error.
        /// </summary>
        ErrSequence = 0x29,

        /// <summary>
        /// DAQ configuration not valid.
        /// </summary>
        ErrDaqConfig = 0x2A,

        /// <summary>
        /// Memory overflow error.
        /// </summary>
        ErrMemoryOverflow = 0x30,

        /// <summary>
        /// Generic error.
        /// </summary>
        ErrGeneric = 0x31,

        /// <summary>
        ///Flash verify error.
        /// </summary>
        ErrVerify = 0x32,

        /// <summary>
        /// No Error.
        /// </summary>
        None = 0xFF
    }
}
