/*
 * Flag bits for number translation, matching the LINETRANSLATEOPTION constants named beside each
 * member.
 */
using System;

namespace Obtanix.Servlink.Telephone
{
    [Flags]
    public enum TranslationOptions
    {
        CancelCallWaiting = 0x00000002, // LINETRANSLATEOPTION_CANCELCALLWAITING 
        ForceLocalCall = 0x00000004, // LINETRANSLATEOPTION_FORCELOCAL 
        ForceLongDistanceCall = 0x00000008, // LINETRANSLATEOPTION_FORCELD 
        None = 0x00000000,
    }
}
