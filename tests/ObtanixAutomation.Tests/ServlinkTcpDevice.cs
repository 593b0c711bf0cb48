using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Obtanix.Servlink.Tests;

namespace ObtanixAutomation.Tests
{
    /// <summary>
    /// A Servlink device on 127.0.0.1 port 666: packets are a type byte (0 connect, 1 message), a big-endian length and
    /// the data; each request is answered from the replies of a <see cref="MessageDevice"/>.
    /// </summary>
    internal sealed class ServlinkTcpDevice : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 666);
        private TcpClient _client;

        public ServlinkTcpDevice()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public readonly MessageDevice Device = new MessageDevice(null);
        public readonly ConcurrentQueue<byte[]> Requests = new ConcurrentQueue<byte[]>();

        public void Dispose()
        {
            _listener.Stop();
            if (_client != null) _client.Close();
        }

        private void Serve()
        {
            try
            {
                _client = _listener.AcceptTcpClient();
                var stream = _client.GetStream();
                int type;
                while ((type = stream.ReadByte()) >= 0)
                {
                    var data = new byte[stream.ReadByte() << 8 | stream.ReadByte()];
                    for (int read = 0, n; read < data.Length; read += n)
                        if ((n = stream.Read(data, read, data.Length - read)) == 0) return;
                    byte[] reply;
                    if (type == 0)
                        reply = new byte[] { 4, 0, 4, 0 };
                    else
                    {
                        Requests.Enqueue(data);
                        Func<byte[], byte[]> answer;
                        reply = Device.Replies.TryGetValue(data[0], out answer) ? answer(data) : new byte[] { 0xFF };
                    }
                    stream.WriteByte((byte)type);
                    stream.WriteByte((byte)(reply.Length >> 8));
                    stream.WriteByte((byte)reply.Length);
                    stream.Write(reply, 0, reply.Length);
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }
    }
}
