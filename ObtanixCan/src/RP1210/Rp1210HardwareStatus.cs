/*
 * Bit flags for an RP1210 hardware status byte, which may combine.
 */
using System;

namespace Obtanix.Can.RP1210
{
    [Flags]
    enum RP1210HardwareStatus : byte
    {
        Hardware_Located = 1,
        Internal_Device = 2,
        External_Device = 4,
    }
}
