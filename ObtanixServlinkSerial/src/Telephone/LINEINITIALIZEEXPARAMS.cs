/*
 * Interop layout for line initialization options; hEvent is pointer-sized, so the struct takes 24
 * bytes in 32-bit and 28 in 64-bit processes.
 */
using System.Runtime.InteropServices;
using System;

namespace Obtanix.Servlink.Telephone
{
    [StructLayout(LayoutKind.Sequential,CharSet = CharSet.Auto, Pack = 4)]
    internal struct LINEINITIALIZEEXPARAMS
    {
        internal int dwTotalSize;
        internal int dwNeededSize;
        internal int dwUsedSize;
        internal int dwOptions;
        internal IntPtr hEvent;
        internal int dwCompletionKey;
    } 
}
