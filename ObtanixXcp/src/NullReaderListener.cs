/*
 * Implements the reader listener with empty handlers, so every response, error, event, service
 * request and diagnostic message it receives is ignored.
 */
using Obtanix.Sid;
using Obtanix.Utility;
namespace Obtanix.Xcp
{
    class NullReaderListener : IReaderListener
    {
        public void AcceptResponsePacket(ITransportChannel transportChannel, DataStream responseData)
        {
        }

        public void AcceptErrorPacket(ErrorCode errorCode, DataStream errorInformation)
        {
        }

        public void AcceptEventPacket(EventCode eventCode, DataStream eventData)
        {
        }

        public void AcceptServiceRequestPacket(byte serviceReqCode, DataStream serviceReqData)
        {
        }

        public void DiagnosticEventOccurred(string message)
        {
        }
    }
}
