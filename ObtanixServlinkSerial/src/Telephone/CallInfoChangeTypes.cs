/*
 * Flag bits that say which parts of a call's information changed, matching the TAPI
 * LINECALLINFOSTATE constants named beside each member; one value can combine several bits.
 */
using System;

namespace Obtanix.Servlink.Telephone
{
    /// <summary>
    /// Combined values format as a list of names; for example, 0xC (BearerMode with DataRate)
    /// prints both names.
    /// </summary>
    [Flags]
    public enum CallInfoChangeTypes
    {
        AppSpecificData = 0x00000020, // LINECALLINFOSTATE_APPSPECIFIC 
        BearerMode = 0x00000004, // LINECALLINFOSTATE_BEARERMODE 
        /// <summary>
        /// The highest bit in use; the sign bit 0x80000000 is unused, so every combination is a
        /// non-negative int.
        /// </summary>
        CallData = 0x40000000, // LINECALLINFOSTATE_CALLDATA 
        CalledId = 0x00010000, // LINECALLINFOSTATE_CALLEDID 
        CallerId = 0x00008000, // LINECALLINFOSTATE_CALLERID 
        CallOrigin = 0x00000100, // LINECALLINFOSTATE_CALLORIGIN 
        /// <summary>
        /// The member name differs from its constant, as with DataRate and RelatedId; search by the
        /// constant.
        /// </summary>
        CallReason = 0x00000200, // LINECALLINFOSTATE_REASON 
        CallTreatment = 0x10000000, // LINECALLINFOSTATE_CALLTREATMENT 
        ChargingInfo = 0x01000000, // LINECALLINFOSTATE_CHARGINGINFO 
        CompletionId = 0x00000400, // LINECALLINFOSTATE_COMPLETIONID 
        ConnectedId = 0x00020000, // LINECALLINFOSTATE_CONNECTEDID 
        DataRate = 0x00000008, // LINECALLINFOSTATE_RATE 
        DeviceSpecificData = 0x00000002, // LINECALLINFOSTATE_DEVSPECIFIC 
        DialingParameters = 0x04000000, // LINECALLINFOSTATE_DIALPARAMS 
        Display = 0x00100000, // LINECALLINFOSTATE_DISPLAY 
        HighLevelCompatibilityInfo = 0x00400000, // LINECALLINFOSTATE_HIGHLEVELCOMP 
        Id = 0x00000040, // LINECALLINFOSTATE_ID 
        LowLevelCompatibilityInfo = 0x00800000, // LINECALLINFOSTATE_LOWLEVELCOMP 
        MediaMode = 0x00000010, // LINECALLINFOSTATE_MEDIAMODE 
        MonitorModes = 0x08000000, // LINECALLINFOSTATE_MONITORMODES 
        NumberOfMonitors = 0x00002000, // LINECALLINFOSTATE_NUMMONITORS 
        Other = 0x00000001, // LINECALLINFOSTATE_OTHER 
        OwnerDecrement = 0x00001000, // LINECALLINFOSTATE_OWNERDEC 
        OwnerIncrement = 0x00000800, // LINECALLINFOSTATE_OWNERINC 
        QualityOfService = 0x20000000, // LINECALLINFOSTATE_QOS 
        RedirectingId = 0x00080000, // LINECALLINFOSTATE_REDIRECTINGID 
        RedirectionId = 0x00040000, // LINECALLINFOSTATE_REDIRECTIONID 
        RelatedId = 0x00000080, // LINECALLINFOSTATE_RELATEDCALLID 
        Terminal = 0x02000000, // LINECALLINFOSTATE_TERMINAL 
        TrunkId = 0x00004000, // LINECALLINFOSTATE_TRUNK 
        /// <summary>
        /// Zero, so HasFlag(Unknown) is true for every value; test for it with == instead.
        /// </summary>
        Unknown = 0x00000000,
        UserUserInfo = 0x00200000, // LINECALLINFOSTATE_USERUSERINFO 
    }
}
