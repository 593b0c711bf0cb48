/*
 * Telephony message ids and the callback that receives them.
 */
using System;

namespace Obtanix.Servlink.Telephone
{
    /// <summary>
    /// Same parameters as LINEMESSAGE without the device handle and callback instance.
    /// </summary>
    internal delegate void TapiEventCallback(TapiEvent dwMessage, IntPtr dwParam1, IntPtr dwParam2, IntPtr dwParam3);

    /// <summary>
    /// Values are implicit, from 0 in declaration order, and LINEMESSAGE reads dwMessageID straight
    /// into this type; inserting or reordering a member shifts every later value.
    /// </summary>
    internal enum TapiEvent
    {
        LINE_ADDRESSSTATE,
        LINE_CALLINFO,
        LINE_CALLSTATE,
        LINE_CLOSE,
        LINE_DEVSPECIFIC,
        LINE_DEVSPECIFICFEATURE,
        LINE_GATHERDIGITS,
        LINE_GENERATE,
        LINE_LINEDEVSTATE,
        LINE_MONITORDIGITS,
        LINE_MONITORMEDIA,
        LINE_MONITORTONE,
        LINE_REPLY,
        LINE_REQUEST,
        PHONE_BUTTON,
        PHONE_CLOSE,
        PHONE_DEVSPECIFIC,
        PHONE_REPLY,
        PHONE_STATE,
        LINE_CREATE,
        PHONE_CREATE,
        LINE_AGENTSPECIFIC,
        LINE_AGENTSTATUS,
        LINE_APPNEWCALL,
        LINE_PROXYREQUEST,
        LINE_REMOVE,
        PHONE_REMOVE,
        LINE_AGENTSESSIONSTATUS,
        LINE_QUEUESTATUS,
        LINE_AGENTSTATUSEX,
        LINE_GROUPSTATUS,
        LINE_PROXYSTATUS,
        LINE_APPNEWCALLHUB,
        LINE_CALLHUBCLOSE,
        LINE_DEVSPECIFICEX,
    }
}
