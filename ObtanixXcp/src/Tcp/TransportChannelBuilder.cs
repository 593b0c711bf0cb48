// Opens the TCP connection to one XCP device; a refused or unreachable device is reported as a connect failure.
using System;
using System.ComponentModel;
using System.Net.Sockets;

namespace Obtanix.Xcp.Tcp
{
    internal sealed class TransportChannelBuilder : ITransportChannelBuilder
    {
        private readonly string _host;
        private readonly int _port;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private readonly Action<Exception> _connectFailed;
        private TcpClient _client;

        public TransportChannelBuilder(string host, int port, ISynchronizeInvoke synchronizingObject, Action<Exception> connectFailed)
        {
            _host = host;
            _port = port;
            _synchronizingObject = synchronizingObject;
            _connectFailed = connectFailed;
        }

        public string Identifer { get { return _host; } }

        public void CreateChannel(Action<ITransportChannel> finished)
        {
            var client = _client = new TcpClient();
            client.BeginConnect(_host, _port, result =>
            {
                Exception failure = null;
                try
                {
                    client.EndConnect(result);
                    client.NoDelay = true;
                }
                catch (Exception e)
                {
                    failure = e;
                }
                _synchronizingObject.BeginInvoke(new Action(() =>
                {
                    if (_client != client)
                        client.Close();
                    else if (failure != null)
                        _connectFailed(failure);
                    else
                        finished(new TransportChannel(client, _host, _synchronizingObject));
                }), null);
            }, null);
        }

        public void Abort()
        {
            _client = null;
        }
    }
}
