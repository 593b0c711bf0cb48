using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.Utility;
using static Obtanix.DataAccess.Status;

namespace Obtanix.Servlink.Tests
{
    /// <summary>
    /// A device answering Servlink requests: each request is answered on the session's thread with
    /// the reply its handler gives, or "unsupported" when it has none.
    /// </summary>
    internal sealed class MessageDevice : IConnection, IConnectionBuilder
    {
        private readonly SynchronizationContext _context;

        public MessageDevice(SynchronizationContext context)
        {
            _context = context;
            Replies[82] = request => Ascii("DEV1");
            Replies[84] = request => Ascii("APP1");
            Replies[53] = request => new byte[] { 0 };
            Replies[33] = request => new byte[] { 0, 0, 0 };
            Replies[1] = request => new byte[] { 0, 0x11, 35, 37 };
        }

        public readonly Dictionary<byte, Func<byte[], byte[]>> Replies = new Dictionary<byte, Func<byte[], byte[]>>();
        public readonly ConcurrentQueue<byte[]> Requests = new ConcurrentQueue<byte[]>();

        public static byte[] Ascii(string text)
        {
            var reply = new List<byte> { 0 };
            reply.AddRange(System.Text.Encoding.ASCII.GetBytes(text));
            reply.Add(0);
            return reply.ToArray();
        }

        public void Send(IMessageExchange exchange) => Send(exchange, 250);

        public void Send(IMessageExchange exchange, int priority)
        {
            var request = new MemoryDataStream(false, true);
            exchange.WriteRequestTo(request);
            byte[] bytes = request.EncodedData;
            Requests.Enqueue(bytes);
            Func<byte[], byte[]> answer;
            byte[] reply = Replies.TryGetValue(bytes[0], out answer) ? answer(bytes) : new byte[] { 0xFF };
            _context.Post(s =>
            {
                if (!exchange.Aborted) exchange.ReadReplyFrom(new DataStream(new MemoryStream(reply), false, true));
            }, null);
        }

        public void AbortMessageExchange(IMessageExchange exchange) => exchange.Abort();
        public event Action CommunicationFailed;
        public event Action ReconnectionStarted;
        public int RequestByteCountLimit => 200;
        public int ReplyByteCountLimit => 200;
        public bool AllowSlowReplies { get; set; }
        public string CommunicationStatistics => string.Empty;
        public int TotalErrorCount => 0;
        public bool IsOwner => true;
        public bool HasPendingExchanges => false;
        public void Dispose() { }

        public void CreateConnection(Action<IConnection> finished, CredentialsRequiredDelegate credentialsRequired, Action<SessionStatus> statusChanged) =>
            _context.Post(s => finished(this), null);
        public void Reconnect(Action<IConnection> finished, Action<SessionStatus> statusChanged) => _context.Post(s => finished(this), null);
        public void WaitForReconnect(Action<IConnection> finished, Action<SessionStatus> statusChanged) { }
        public ISynchronizeInvoke SynchronizingObject => null;
        public string ConnectionIdentifier => "loopback";
        public object Credentials => null;
    }

    internal sealed class PropertiesStore : INetworkPropertiesStore
    {
        public INetworkProperties GetNetworkProperties(string key, INetworkProperties defaultProperties) => defaultProperties;
    }
}
