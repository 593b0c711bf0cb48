// The J1939 states and formats that messages, identifiers and request items report.
namespace ObdaFen.Protocols.J1939
{
    public enum J1939PduFormat
    {
        PDU1,
        PDU2
    }

    public enum J1939MessageStatus
    {
        Offline,
        Online
    }

    public enum J1939RequestState
    {
        OnDemand,
        GlobalOneTime,
        DirectOneTime,
        DirectRepeating,
        BAM,
        RTSCTS
    }

    public enum J1939RequestStatus
    {
        Valid,
        NoResponsePending,
        RequestDenied,
        CannotRespond,
        Timeout,
        ConnectionAborted
    }
}
