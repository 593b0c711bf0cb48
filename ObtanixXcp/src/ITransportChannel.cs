/*
 * A per-device packet link: Send transmits raw bytes, MessageReceived delivers payloads with their
 * channel, Clear clears the underlying link, and Dispose releases it.
 */
using System;
using Obtanix.Can;

namespace Obtanix.Xcp
{
    internal delegate void TransportMessageReceived(ITransportChannel transportChannel, byte[] messageData);

    internal interface ITransportChannel : IDisposable
    {
        string Identifer { get; }
        event TransportMessageReceived MessageReceived;
        void Send(byte[] data);
        void Clear();
    }
}
