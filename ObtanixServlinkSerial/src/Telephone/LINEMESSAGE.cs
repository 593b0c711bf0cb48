/*
 * Managed form of a TAPI line message: a device handle, a TapiEvent id and three pointer-sized
 * parameters.
 */
using System.Runtime.InteropServices;
using System;

namespace Obtanix.Servlink.Telephone
{
    [StructLayout(LayoutKind.Sequential,CharSet=CharSet.Auto, Pack = 4)]
    internal struct LINEMESSAGE
    {
        internal IntPtr hDevice;    // ...call, phone, or line
        internal TapiEvent dwMessageID;
        internal IntPtr dwCallbackInstance;
        internal IntPtr dwParam1;
        internal IntPtr dwParam2;
        internal IntPtr dwParam3;
    }
}
