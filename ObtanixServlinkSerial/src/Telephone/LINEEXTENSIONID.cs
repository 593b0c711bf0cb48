/*
 * Sequential interop layout of four ints forming one 16-byte extension identifier.
 */
using System.Runtime.InteropServices;

namespace Obtanix.Servlink.Telephone
{
    [StructLayout(LayoutKind.Sequential,CharSet = CharSet.Auto, Pack = 4)]
    internal struct LINEEXTENSIONID
    {
        internal int dwExtensionID0;
        internal int dwExtensionID1;
        internal int dwExtensionID2;
        internal int dwExtensionID3;
    } 
}
