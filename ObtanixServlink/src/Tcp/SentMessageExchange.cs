#region Using directives

using System;
using System.Diagnostics;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.Utility;

#endregion

namespace Obtanix.Servlink.Tcp
{
    /// <summary>
    /// An instance of this class represents a transmision of a Message Exchange and receipt of its corresponding reply.
    /// </summary>
    public sealed class SentMessageExchange
    {
        private readonly int _timeoutDuration;
        private readonly IMessageExchange _exchange;
        private readonly Packet _outPacket;
        private DateTime _timeoutTime;
        private DataStream? _replyDataStream;

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="exchange">The <see cref="IMessageExchange"/> being processed.</param>
        /// <param name="timeoutDuration">The maximum time, in milliseconds, allowed to await completion of this exchange.</param>
        public SentMessageExchange(IMessageExchange exchange, int timeoutDuration)
        {
            _exchange = exchange;
            _timeoutDuration = timeoutDuration;
            // The request is encoded once here; later resends reuse the same bytes.
            _outPacket = Packet.CreateMessage(ExchangeRequestAsByteArray);
        }

        /// <summary>
        /// Gets whether the timeout for this instance has expired.
        /// </summary>
        public bool IsTimedout
        {
            // Once a reply is stored the exchange never counts as timed out; before the first Send
            // the deadline is the default DateTime, so this is already true.
            get { return (_replyDataStream is null) && DateTime.Now.CompareTo(_timeoutTime) >= 0; }
        }

        /// <summary>
        /// Transmits this instance to the specified output stream.
        /// </summary>
        /// <param name="output">The output stream.</param>
        /// <exception cref="IOException">if a transport error occurred while writing the message.</exception>
        public void Send(Stream output)
        {
            try
            {
                _outPacket.WriteTo(output);
                // The deadline is set only after a successful write, so time spent writing is not
                // counted.
                _timeoutTime = DateTime.Now.AddMilliseconds(_timeoutDuration);
            }
            catch (IOException ex)
            {
                // The original IOException is kept as the inner exception.
                throw new IOException(GetType() + ".send( ) failure", ex);
            }
        }

        /// <summary>
        /// When the corresponding reply has been received, store the reply reader until it can be delivered to the
        /// requesting exchange.
        /// </summary>
        /// <param name="replyDataStream">The reply data stream.</param>
        public void StoreReply(DataStream replyDataStream)
        {
            _replyDataStream = replyDataStream;
        }

        /// <summary>
        /// Deliveries the reply by instructing the <see cref="IMessageExchange"/> instance to read the reply.
        /// </summary>
        /// <exception cref="Exception">if a problem arose while reading the reply data.</exception>
        public void DeliverReply()
        {
            // Aborted exchanges drop their reply without reading it.
            if (_exchange.Aborted)
                return;
            _exchange.ReadReplyFrom(_replyDataStream);
            // Bytes left after the exchange has read its reply are only traced, not treated as an
            // error.
            if (_replyDataStream.Length > _replyDataStream.Position)
            {
                Trace.WriteLine("Reply was longer than expected");
            }
        }

        public override string ToString()
        {
            return _exchange.ToString();
        }

        private byte[] ExchangeRequestAsByteArray
        {
            get
            {
                MemoryDataStream requestData = new MemoryDataStream(false, true);
                _exchange.WriteRequestTo(requestData);
                return requestData.EncodedData;
            }
        }
    }
}
