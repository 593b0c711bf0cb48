/*
 * Flag bits for line device state changes, matching the TAPI LINEDEVSTATE constants named beside
 * each member.
 */
using System;

namespace Obtanix.Servlink.Telephone
{
    [Flags]
    public enum LineInfoChangeTypes
    {
        Battery = 0x00008000, // LINEDEVSTATE_BATTERY 
        CallCompletionCanceled = 0x00800000, // LINEDEVSTATE_CALLCOMPLCANCEL 
        Capabilities = 0x00100000, // LINEDEVSTATE_CAPSCHANGE 
        Close = 0x00000400, // LINEDEVSTATE_CLOSE 
        Configuration = 0x00200000, // LINEDEVSTATE_CONFIGCHANGE 
        Connected = 0x00000004, // LINEDEVSTATE_CONNECTED 
        DeviceSpecificData = 0x00020000, // LINEDEVSTATE_DEVSPECIFIC 
        Disconnected = 0x00000008, // LINEDEVSTATE_DISCONNECTED 
        InService = 0x00000040, // LINEDEVSTATE_INSERVICE 
        Lock = 0x00080000, // LINEDEVSTATE_LOCK 
        Maintenance = 0x00000100, // LINEDEVSTATE_MAINTENANCE 
        /// <summary>
        /// Two bits (0x10 and 0x20); HasFlag needs both, while (value &amp; MessageWaitingLamp) !=
        /// 0 matches either one.
        /// </summary>
        MessageWaitingLamp = 0x00000030, // LINEDEVSTATE_MSGWAITON & LINEDEVSTATE_MSGWAITOFF 
        NumberOfCallCompletions = 0x00001000, // LINEDEVSTATE_NUMCOMPLETIONS 
        NumberOfCalls = 0x00000800, // LINEDEVSTATE_NUMCALLS 
        Open = 0x00000200, // LINEDEVSTATE_OPEN 
        Other = 0x00000001, // LINEDEVSTATE_OTHER 
        OutOfService = 0x00000080, // LINEDEVSTATE_OUTOFSERVICE 
        /// <summary>
        /// The member names differ from some constants, as with Translate and SignalLevel; search
        /// by the constant.
        /// </summary>
        ReinitRequired = 0x00040000, // LINEDEVSTATE_REINIT 
        Removed = 0x01000000, // LINEDEVSTATE_REMOVED 
        Ringing = 0x00000002, // LINEDEVSTATE_RINGING 
        RoamingMode = 0x00004000, // LINEDEVSTATE_ROAMMODE 
        SignalLevel = 0x00010000, // LINEDEVSTATE_SIGNAL 
        Terminals = 0x00002000, // LINEDEVSTATE_TERMINALS 
        Translate = 0x00400000, // LINEDEVSTATE_TRANSLATECHANGE 
        /// <summary>
        /// Zero, so HasFlag(Unknown) is always true; compare with == instead.
        /// </summary>
        Unknown = 0x00000000,
    }
}
