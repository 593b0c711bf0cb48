/*
 * Kinds of diagnostic event that SharedSerial forwards to clients through the callback contract.
 */
namespace Obtanix.Servlink.Serial
{
    public enum DiagnosticEventEnum
    {
        Resend,
        CorruptMessage,
        DeviceInitiatedResend,
        FramingError,
        UnexpectedMessage,
        Debugging,
        EventLogAndDebug,
        ConnectionFailedTimeout
    }
}
