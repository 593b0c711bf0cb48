/*
 * Receives session events; SharedSerial implements it and relays each event to its client callback
 * on a thread-pool task.
 */
using System;
using Obtanix.Servlink.Serial;

namespace Obtanix.Servlink.Serial
{
    internal interface ISessionObserver
    {
        void SessionConnected(Session session);
        void SessionReconnecting(Session session);
        void DiagnosticEvent(DiagnosticEventEnum diagnosticEvent, String message);
        void BaudRateChanged(Int32 baudRate);
        void TelephoneCallStatusChanged(TelephoneCallStatus status);
    }
}
