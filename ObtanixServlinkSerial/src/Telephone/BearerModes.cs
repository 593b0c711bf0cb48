/*
 * Flag bits for call bearer modes, matching the TAPI LINEBEARERMODE constants named beside them.
 */
using System;

namespace Obtanix.Servlink.Telephone
{
    [Flags]
    public enum BearerModes
    {
        AlternateSpeechData = 0x00000010, // LINEBEARERMODE_ALTSPEECHDATA 
        Data = 0x00000008, // LINEBEARERMODE_DATA 
        MultiUse = 0x00000004, // LINEBEARERMODE_MULTIUSE 
        NonCallSignaling = 0x00000020, // LINEBEARERMODE_NONCALLSIGNALING 
        /// <summary>
        /// Zero, so HasFlag(None) is true for every value; compare with == instead.
        /// </summary>
        None = 0x00000000, // LINEBEARERMODE_NONE 
        Passthrough = 0x00000040, // LINEBEARERMODE_PASSTHROUGH 
        RestrictedData = 0x00000080, // LINEBEARERMODE_RESTRICTEDDATA 
        Speech = 0x00000002, // LINEBEARERMODE_SPEECH 
        Voice = 0x00000001, // LINEBEARERMODE_VOICE 
    }
}
