/*
 * Media mode bits matching the TAPI LINEMEDIAMODE constants named beside each member.
 */
using System;

namespace Obtanix.Servlink.Telephone
{
    [Flags]
    public enum MediaModes
    {
        ADSI = 0x00002000, // LINEMEDIAMODE_ADSI 
        /// <summary>
        /// Sets every bit from 0x2 to 0x8000, so it contains each listed mode; bit 0x1 is left out.
        /// </summary>
        All = 0x0000fffe,
        AutomatedVoice = 0x00000008, // LINEMEDIAMODE_AUTOMATEDVOICE 
        DataModem = 0x00000010, // LINEMEDIAMODE_DATAMODEM 
        DigitalData = 0x00000100, // LINEMEDIAMODE_DIGITALDATA 
        Group3Fax = 0x00000020, // LINEMEDIAMODE_G3FAX 
        Group4Fax = 0x00000080, // LINEMEDIAMODE_G4FAX 
        InteractiveVoice = 0x00000004, // LINEMEDIAMODE_INTERACTIVEVOICE 
        Mixed = 0x00001000, // LINEMEDIAMODE_MIXED 
        /// <summary>
        /// Zero, so HasFlag(None) is true for every value.
        /// </summary>
        None = 0x00000000,
        TDD = 0x00000040, // LINEMEDIAMODE_TDD 
        Teletex = 0x00000200, // LINEMEDIAMODE_TELETEX 
        Telex = 0x00000800, // LINEMEDIAMODE_TELEX 
        Unknown = 0x00000002, // LINEMEDIAMODE_UNKNOWN 
        Video = 0x00008000, // LINEMEDIAMODE_VIDEO 
        Videotex = 0x00000400, // LINEMEDIAMODE_VIDEOTEX 
        VoiceView = 0x00004000, // LINEMEDIAMODE_VOICEVIEW 
    }
}
