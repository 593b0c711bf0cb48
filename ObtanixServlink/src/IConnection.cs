/*
 * Contract for a disposable connection that sends message exchanges, with or without a priority,
 * and can abort them. It exposes request and reply byte limits, error and statistics readouts, and
 * events for communication failure and reconnection.
 */
using System;

namespace Obtanix.Servlink
{
    public interface IConnection: IDisposable
    {
        event Action CommunicationFailed;
        event Action ReconnectionStarted;
        void Send(DataAccess.IMessageExchange exchange);
        void Send(DataAccess.IMessageExchange exchange, int priority);
        void AbortMessageExchange(DataAccess.IMessageExchange exchange);
        int RequestByteCountLimit
        {
            get;
        }

        int ReplyByteCountLimit
        {
            get;
        }

        bool AllowSlowReplies
        {
            get;
            set;
        }

        string CommunicationStatistics
        {
            get;
        }

        int TotalErrorCount
        {
            get;
        }

        bool IsOwner
        {
            get;
        }

        bool HasPendingExchanges
        {
            get;
        }
    }
}
