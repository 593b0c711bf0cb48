/*
 * Call state bits matching the TAPI LINECALLSTATE constants named beside each member.
 */
using System;

namespace Obtanix.Servlink.Telephone
{
    [Flags]
    public enum CallState
    {
        Accepted = 0x00000004, // LINECALLSTATE_ACCEPTED 
        Busy = 0x00000040, // LINECALLSTATE_BUSY 
        Conferenced = 0x00000800, // LINECALLSTATE_CONFERENCED 
        Connected = 0x00000100, // LINECALLSTATE_CONNECTED 
        Dialing = 0x00000010, // LINECALLSTATE_DIALING 
        Dialtone = 0x00000008, // LINECALLSTATE_DIALTONE 
        Disconnected = 0x00004000, // LINECALLSTATE_DISCONNECTED 
        Idle = 0x00000001, // LINECALLSTATE_IDLE 
        /// <summary>
        /// Zero means no state; HasFlag(None) is true for any value.
        /// </summary>
        None = 0x00000000,
        Offering = 0x00000002, // LINECALLSTATE_OFFERING 
        OnHold = 0x00000400, // LINECALLSTATE_ONHOLD 
        OnHoldPendingConference = 0x00001000, // LINECALLSTATE_ONHOLDPENDCONF 
        OnHoldPendingTransfer = 0x00002000, // LINECALLSTATE_ONHOLDPENDTRANSFER 
        Proceeding = 0x00000200, // LINECALLSTATE_PROCEEDING 
        Ringback = 0x00000020, // LINECALLSTATE_RINGBACK 
        SpecialInfo = 0x00000080, // LINECALLSTATE_SPECIALINFO 
        /// <summary>
        /// Unlike None, this is a real bit (0x8000), so it combines with other states like any
        /// flag.
        /// </summary>
        Unknown = 0x00008000, // LINECALLSTATE_UNKNOWN 
    }
}
