/*
 * Sequential interop layout of four ints for dialing parameters; with Pack 4 it takes 16 bytes.
 */
using System.Runtime.InteropServices;

namespace Obtanix.Servlink.Telephone
{
    [StructLayout(LayoutKind.Sequential,CharSet = CharSet.Auto, Pack = 4)]
    internal struct LINEDIALPARAMS
    {
        internal int dwDialPause;
        internal int dwDialSpeed;
        internal int dwDigitDuration;
        internal int dwWaitForDialtone;
    } 
}
