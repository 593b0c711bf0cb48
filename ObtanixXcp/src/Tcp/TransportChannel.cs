// XCP on TCP/IP: each packet goes with the XCP on Ethernet header, a little-endian length and counter
// of two bytes each; received packets are handed on the synchronizing object's thread.
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Obtanix.Xcp.Tcp
{
    internal sealed class TransportChannel : ITransportChannel
    {
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private ushort _counter;
        private volatile bool _disposed;

        public TransportChannel(TcpClient client, string identifier, ISynchronizeInvoke synchronizingObject)
        {
            _client = client;
            _stream = client.GetStream();
            Identifer = identifier;
            _synchronizingObject = synchronizingObject;
            new Thread(Read) { IsBackground = true, Name = "XCP TCP " + identifier }.Start();
        }

        public string Identifer { get; private set; }

        public event TransportMessageReceived MessageReceived;

        public void Send(byte[] data)
        {
            var packet = new byte[data.Length + 4];
            packet[0] = (byte)data.Length;
            packet[1] = (byte)(data.Length >> 8);
            packet[2] = (byte)_counter;
            packet[3] = (byte)(_counter++ >> 8);
            Buffer.BlockCopy(data, 0, packet, 4, data.Length);
            try
            {
                _stream.Write(packet, 0, packet.Length);
            }
            catch (IOException)
            {
                // A lost connection shows as a timeout of the command that was sent.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Clear()
        {
        }

        public void Dispose()
        {
            _disposed = true;
            MessageReceived = null;
            _client.Close();
        }

        private void Read()
        {
            try
            {
                var header = new byte[4];
                while (!_disposed && ReadFully(header))
                {
                    var data = new byte[header[0] | header[1] << 8];
                    if (!ReadFully(data))
                        return;
                    _synchronizingObject.BeginInvoke(new Action<byte[]>(IndicateMessageReceived), new object[] { data });
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private bool ReadFully(byte[] buffer)
        {
            for (int read = 0, count; read < buffer.Length; read += count)
            {
                count = _stream.Read(buffer, read, buffer.Length - read);
                if (count == 0)
                    return false;
            }
            return true;
        }

        private void IndicateMessageReceived(byte[] data)
        {
            var received = MessageReceived;
            if (!_disposed && received != null)
                received(this, data);
        }
    }
}
