/*
 * Callbacks for each kind of incoming XCP packet (response, error, event and service request),
 * plus a text channel for diagnostics; only responses also get the transport channel they arrived
 * on.
 */
using Obtanix.Utility;

namespace Obtanix.Xcp
{
    internal interface IReaderListener
    {
        void AcceptResponsePacket(ITransportChannel transportChannel, DataStream responseData);
        void AcceptErrorPacket(ErrorCode errorCode, DataStream errorInformation);
        void AcceptEventPacket(EventCode eventCode, DataStream eventData);
        void AcceptServiceRequestPacket(byte serviceReqCode, DataStream serviceReqData);
        void DiagnosticEventOccurred(string message);
    }
}
