// A Servlink connection over TCP/IP: one message exchange at a time, each request in a Packet and its reply
// read by the Reader; a reply that does not come in time fails the connection.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Sockets;
using Obtanix.DataAccess;
using Obtanix.Utility;

namespace Obtanix.Servlink.Tcp
{
    internal sealed class Connection : IConnection, Reader.IListener
    {
        private const int TimeoutMilliseconds = 3000;
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private readonly Reader _reader;
        private readonly Queue<SentMessageExchange> _pending = new Queue<SentMessageExchange>();
        private readonly Dictionary<SentMessageExchange, IMessageExchange> _exchanges = new Dictionary<SentMessageExchange, IMessageExchange>();
        private readonly System.Timers.Timer _timeoutTimer = new System.Timers.Timer(250);
        private SentMessageExchange _current;
        private bool _isDisposed;

        public event Action CommunicationFailed;
        public event Action ReconnectionStarted;

        public Connection(TcpClient client, int requestByteCountLimit, int replyByteCountLimit, ISynchronizeInvoke synchronizingObject)
        {
            _client = client;
            _stream = client.GetStream();
            RequestByteCountLimit = requestByteCountLimit;
            ReplyByteCountLimit = replyByteCountLimit;
            _synchronizingObject = synchronizingObject;
            _timeoutTimer.SynchronizingObject = synchronizingObject;
            _timeoutTimer.Elapsed += (sender, e) => { if (_current != null && _current.IsTimedout) Fail(); };
            _timeoutTimer.Start();
            _reader = new Reader(_stream, this);
        }

        public int RequestByteCountLimit { get; private set; }
        public int ReplyByteCountLimit { get; private set; }
        public bool AllowSlowReplies { get; set; }
        public string CommunicationStatistics { get { return string.Empty; } }
        public int TotalErrorCount { get { return 0; } }
        public bool IsOwner { get { return true; } }
        public bool HasPendingExchanges { get { return _current != null || _pending.Count > 0; } }

        public void Send(IMessageExchange exchange)
        {
            Send(exchange, UpdateGroup.DefaultPriority);
        }

        public void Send(IMessageExchange exchange, int priority)
        {
            if (_isDisposed)
                return;
            var sent = new SentMessageExchange(exchange, AllowSlowReplies ? int.MaxValue / 2 : TimeoutMilliseconds);
            _exchanges[sent] = exchange;
            _pending.Enqueue(sent);
            SendNext();
        }

        public void AbortMessageExchange(IMessageExchange exchange)
        {
            if (!exchange.IsFinished)
                exchange.Abort();
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
            _timeoutTimer.Dispose();
            _reader.Dispose();
            _client.Close();
            _pending.Clear();
            _exchanges.Clear();
            _current = null;
            CommunicationFailed = null;
            ReconnectionStarted = null;
        }

        public void AcceptConnect(DataStream serviceData)
        {
        }

        public void AcceptMessage(DataStream serviceData)
        {
            _synchronizingObject.BeginInvoke(new Action(() =>
            {
                var current = _current;
                if (_isDisposed || current == null)
                    return;
                _current = null;
                _exchanges.Remove(current);
                current.StoreReply(serviceData);
                current.DeliverReply();
                if (!_isDisposed)
                    SendNext();
            }), null);
        }

        public void AcceptTransportError()
        {
            _synchronizingObject.BeginInvoke(new Action(Fail), null);
        }

        /// <summary>Sends the next pending exchange, unless one is still waiting for its reply.</summary>
        private void SendNext()
        {
            while (_current == null && _pending.Count > 0)
            {
                var next = _pending.Dequeue();
                if (_exchanges[next].Aborted)
                {
                    _exchanges.Remove(next);
                    continue;
                }
                _current = next;
                try
                {
                    next.Send(_stream);
                }
                catch (Exception)
                {
                    Fail();
                }
                return;
            }
        }

        private void Fail()
        {
            if (_isDisposed)
                return;
            var failed = CommunicationFailed;
            Dispose();
            if (failed != null)
                failed();
        }
    }
}
