// Opens the TCP connection of a Servlink device: the connect packet gives the buffer sizes, the device's
// connect reply gives its own, which limit the requests and replies.
using System;
using System.ComponentModel;
using System.Net.Sockets;
using Obtanix.Utility;
using static Obtanix.DataAccess.Status;

namespace Obtanix.Servlink.Tcp
{
    internal sealed class ConnectionBuilder : IConnectionBuilder, Reader.IListener
    {
        private const int BufferSize = 1024;
        private const int PacketOverhead = 3;
        private readonly string _host;
        private readonly int _port;
        private readonly Action<Exception> _connectFailed;
        private TcpClient _client;
        private Reader _reader;
        private Action<IConnection> _finished;

        public ConnectionBuilder(string host, int port, ISynchronizeInvoke synchronizingObject, Action<Exception> connectFailed)
        {
            _host = host;
            _port = port;
            SynchronizingObject = synchronizingObject;
            _connectFailed = connectFailed;
        }

        public ISynchronizeInvoke SynchronizingObject { get; private set; }
        public string ConnectionIdentifier { get { return _host; } }
        public object Credentials { get { return null; } }

        public void CreateConnection(Action<IConnection> finished, CredentialsRequiredDelegate credentialsRequired, Action<SessionStatus> statusChanged)
        {
            Open(finished);
        }

        public void Reconnect(Action<IConnection> finished, Action<SessionStatus> statusChanged)
        {
            Open(finished);
        }

        public void WaitForReconnect(Action<IConnection> finished, Action<SessionStatus> statusChanged)
        {
            _finished = finished;
        }

        public void Dispose()
        {
            _finished = null;
            if (_reader != null)
                _reader.Dispose();
            if (_client != null && _reader != null)
                _client.Close();
        }

        private void Open(Action<IConnection> finished)
        {
            _finished = finished;
            var client = _client = new TcpClient();
            client.BeginConnect(_host, _port, result =>
            {
                try
                {
                    client.EndConnect(result);
                    client.NoDelay = true;
                    _reader = new Reader(client.GetStream(), this);
                    Packet.CreateConnect(BufferSize, BufferSize).WriteTo(client.GetStream());
                }
                catch (Exception e)
                {
                    client.Close();
                    SynchronizingObject.BeginInvoke(_connectFailed, new object[] { e });
                }
            }, null);
        }

        public void AcceptConnect(DataStream serviceData)
        {
            int inBufferSize = serviceData.ReadUInt8() << 8 | serviceData.ReadUInt8();
            int outBufferSize = serviceData.ReadUInt8() << 8 | serviceData.ReadUInt8();
            _reader.Dispose();
            SynchronizingObject.BeginInvoke(new Action(() =>
            {
                var finished = _finished;
                if (finished == null)
                    return;
                finished(new Connection(_client, Math.Min(BufferSize, inBufferSize) - PacketOverhead, Math.Min(BufferSize, outBufferSize) - PacketOverhead, SynchronizingObject));
            }), null);
        }

        public void AcceptMessage(DataStream serviceData)
        {
        }

        public void AcceptTransportError()
        {
        }
    }
}
