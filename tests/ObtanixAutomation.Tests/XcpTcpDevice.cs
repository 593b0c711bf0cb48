using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Obtanix.Xcp.Tests;

namespace ObtanixAutomation.Tests
{
    /// <summary>
    /// An XCP slave on 127.0.0.1 speaking XCP on TCP: each packet has a little-endian length and counter of two bytes.
    /// </summary>
    internal sealed class XcpTcpDevice : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private TcpClient _client;

        public XcpTcpDevice()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public readonly XcpSlave Slave = new XcpSlave();

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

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
                ushort counter = 0;
                var header = new byte[4];
                while (Read(stream, header))
                {
                    var request = new byte[Math.Max(8, header[0] | header[1] << 8)];
                    if (!Read(stream, request, header[0] | header[1] << 8)) return;
                    lock (Slave)
                        foreach (var reply in Slave.Answer(XcpSlave.CommandId, request).Select(r => r.Value))
                        {
                            var packet = new byte[] { (byte)reply.Length, (byte)(reply.Length >> 8), (byte)counter, (byte)(counter++ >> 8) }.Concat(reply).ToArray();
                            stream.Write(packet, 0, packet.Length);
                        }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private static bool Read(Stream stream, byte[] buffer, int count = -1)
        {
            count = count < 0 ? buffer.Length : count;
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) == 0) return false;
            return true;
        }
    }
}
