#region Using directives

using System.IO;

#endregion

namespace Obtanix.Servlink.Tcp
{
    /// <summary>
    /// A packet to be sent from client to server or server to client.
    /// </summary>
    public sealed class Packet
    {
        /// <summary>
        /// The type of a packet.
        /// </summary>
        /// <remarks>There are two types of packets: request and connect.</remarks>
        public enum TypeId
        {
            /// <summary>
            /// A connect packet.
            /// </summary>
            Connect,
            /// <summary>
            /// A message request packet.
            /// </summary>
            Request
        }

        /// <summary>
        /// The minimum size, in bytes, of a request packet.
        /// </summary>
        /// <seealso cref="Reader.MinimumReplyPacketSize"/>
        public const int MinimumRequestPacketSize = 3;
        private readonly TypeId _channelId;
        private readonly byte[] _serviceData;

        /// <summary>
        /// Initializes an instance of this class.
        /// </summary>
        /// <param name="channelId">The channel ID.</param>
        /// <param name="serviceData">The service data.</param>
        /// <seealso cref="TypeId"/>
        private Packet(TypeId channelId, byte[] serviceData)
        {
            _channelId = channelId;
            _serviceData = serviceData;
        }

        /// <summary>
        /// Creates a new packet of the <see cref="Packet.TypeId.Connect" />.
        /// </summary>
        /// <param name="inBufferSize">Size of the in buffer.</param>
        /// <param name="outBufferSize">Size of the out buffer.</param>
        /// <returns></returns>
        public static Packet CreateConnect(int inBufferSize, int outBufferSize)
        {
            // The payload is four bytes: in-buffer size then out-buffer size, each big-endian in
            // two bytes. Example: inBufferSize 1024 gives 0x04, 0x00. Values above 65535 lose
            // their high bits.
            byte[] bufferSizes = new byte[4];
            bufferSizes[0] = (byte)(inBufferSize >> 8);
            bufferSizes[1] = (byte)(inBufferSize & 0xff);
            bufferSizes[2] = (byte)(outBufferSize >> 8);
            bufferSizes[3] = (byte)(outBufferSize & 0xff);

            return new Packet(TypeId.Connect, bufferSizes);
        }

        /// <summary>
        /// Creates a new message request packet.
        /// </summary>
        /// <param name="serviceData">The message exchange request to transmit.</param>
        /// <returns></returns>
        public static Packet CreateMessage(byte[] serviceData)
        {
            return new Packet(TypeId.Request, serviceData);
        }

        /// <summary>
        /// Writes this packet to the specified stream.
        /// </summary>
        /// <param name="outStream">The output stream.</param>
        /// <exception cref="IOException">thrown if a problem exists writing the packet's data.</exception>
        public void WriteTo(Stream outStream)
        {
            // Wire layout is one type byte, a two-byte big-endian length, then the data, so even
            // an empty payload gives the 3-byte minimum.
            outStream.WriteByte((byte)_channelId);
            WriteDataSize(outStream);
            outStream.Write(_serviceData, 0, _serviceData.Length);
            // Flushing here pushes the whole packet out as one unit instead of leaving it
            // buffered.
            outStream.Flush();
        }

        /// <summary>
        /// Writes the data size.
        /// </summary>
        /// <param name="outStream">The out stream.</param>
        private void WriteDataSize(Stream outStream)
        {
            // The length is written high byte first; data longer than 65535 bytes would have its
            // length truncated, so callers must keep payloads within 16 bits.
            outStream.WriteByte((byte)(_serviceData.Length >> 8));
            outStream.WriteByte((byte)(_serviceData.Length & 0xff));
        }
    }
}
