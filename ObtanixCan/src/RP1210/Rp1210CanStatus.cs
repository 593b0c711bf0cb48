/*
 * Bit flags for an RP1210 CAN status byte, which may combine.
 */
using System;

namespace Obtanix.Can.RP1210
{
    [Flags]
    enum Rp1210CanStatus : byte
    {
        CAN_Activated = 0x01,
        Traffic_Detected = 0x02,
        Bus_Off = 0x04,
    }
}
