/*
 * Flag bits for address-state changes, matching the TAPI LINEADDRESSSTATE constants noted beside
 * each member.
 */
using System;

namespace Obtanix.Servlink.Telephone
{
    [Flags]
    public enum AddressInfoChangeTypes
    {
        /// <summary>
        /// Written in decimal; 256 is 0x100, the bit just above Terminals (0x80).
        /// </summary>
        Capabilities = 256, // LINEADDRESSSTATE_CAPSCHANGE 
        DeviceSpecificData = 0x00000002, // LINEADDRESSSTATE_DEVSPECIFIC 
        ForwardingInformation = 0x00000040, // LINEADDRESSSTATE_FORWARD 
        InuseMany = 0x00000010, // LINEADDRESSSTATE_INUSEMANY 
        InuseOne = 0x00000008, // LINEADDRESSSTATE_INUSEONE 
        InuseZero = 0x00000004, // LINEADDRESSSTATE_INUSEZERO 
        NumberOfCalls = 0x00000020,// LINEADDRESSSTATE_NUMCALLS 
        Other = 0x00000001, // LINEADDRESSSTATE_OTHER 
        Terminals = 0x00000080, // LINEADDRESSSTATE_TERMINALS
        Unknown = 0,
    }
}
