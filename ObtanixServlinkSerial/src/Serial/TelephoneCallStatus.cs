/*
 * Call progress and outcome states reported to clients through TelephoneCallStatusChanged; the
 * values are implicit, from 0 in declaration order.
 */
namespace Obtanix.Servlink.Serial
{
    public enum TelephoneCallStatus
    {
        Idle,
        Dialtone,
        Dialing,
        Proceeding,
        Ringback,
        Busy,
        Connected,
        Disconnected,
        CallInProgress,
        CallNotAnswered,
        CallBusy,
        CallNotOpening,
        CallModemNotFound,
        CallEstablished,
        InitialServerMessageMissing,
        UnexpectedCallDrop
    }
}
