/*
 * Receives raw messages from a transport channel and passes each one through BeginInvoke to the
 * synchronizing object, which runs ProcessMessage later. ProcessMessage reads the first byte as
 * the XCP packet identifier and sends the rest to the matching listener method. For error and
 * event packets the second byte must be a defined code, otherwise only a diagnostic is reported.
 * Dispose unhooks the channel and marks the reader as disposed.
 */
using System;
using System.ComponentModel;
using Obtanix.Utility;

namespace Obtanix.Xcp
{
    internal sealed class Reader : IDisposable
    {
        private IReaderListener _listener;
        private readonly ITransportChannel _transportChannel;
        private readonly bool _isLittleEndian;
        /// <summary>
        /// Also serves as the disposed flag: Dispose sets it to null and IsDisposed checks for
        /// null.
        /// </summary>
        private ISynchronizeInvoke _synchronizingObject;

        public Reader(IReaderListener listener, ITransportChannel transportChannel, bool isLittleEndian, ISynchronizeInvoke synchronizingObject)
        {
            _transportChannel = transportChannel;
            _listener = listener;
            _transportChannel.MessageReceived += MessageReceived;
            _isLittleEndian = isLittleEndian;
            _synchronizingObject = synchronizingObject;
        }

        public void Dispose()
        {
            _synchronizingObject = null;
            _transportChannel.MessageReceived -= MessageReceived;
        }

        internal bool IsDisposed
        {
            get
            {
                return _synchronizingObject == null;
            }
        }

        public IReaderListener Listener
        {
            get
            {
                return _listener;
            }
            // Setting null installs a NullReaderListener so dispatch never calls through a null
            // reference. The constructor stores its listener argument without this substitution.
            set
            {
                _listener = (value == null) ? new NullReaderListener() : value;
            }
        }

        public bool IsLittleEndian
        {
            get 
            { 
                return _isLittleEndian; 
            }
        }

        /// <summary>
        /// Runs on whatever thread raises the channel event. Processing is queued asynchronously,
        /// so listener calls happen on the synchronizing object's thread, not here.
        /// </summary>
        private void MessageReceived(ITransportChannel channel, byte[] messageData)
        {
            if (IsDisposed)
            {
                _listener.DiagnosticEventOccurred("Message received on a disposed reader.");
            }
            else
            {
                _synchronizingObject.BeginInvoke(new Action<ITransportChannel,byte[]>(ProcessMessage), new object[]{channel, messageData});
            }
        }

        /// <summary>
        /// Values of the first byte of every incoming message.
        /// </summary>
        enum PacketType
        {
            Response = 0xFF,
            Error = 0xFE,
            Event = 0xFD,
            ServiceRequest = 0xFC
        }

        private void ProcessMessage(ITransportChannel transportChannel, byte[] messageData)
        {
            // Each ReadUInt8 advances the stream. Listeners receive it positioned after the bytes
            // already read: after the identifier for responses, and after the identifier and code
            // byte for error, event and service request packets.
            MemoryDataStream stream = new MemoryDataStream(messageData, _isLittleEndian, true);
            PacketType messageId = (PacketType)stream.ReadUInt8();
            switch (messageId)
            {
                case PacketType.Response:
                    _listener.AcceptResponsePacket(transportChannel, stream);
                    break;

                case PacketType.Error:
                    byte errorCodeAsKey = stream.ReadUInt8();
                    // An error byte outside ErrorCode is reported as a diagnostic, and the packet
                    // is dropped without reaching AcceptErrorPacket.
                    if (!Enum.IsDefined(typeof(ErrorCode), errorCodeAsKey))
                    {
                        _listener.DiagnosticEventOccurred("Unexpected error code received. Packet ID: " + messageId + " Error Code: " + errorCodeAsKey);
                        break;
                    }
                    ErrorCode errorCode = (ErrorCode)errorCodeAsKey;
                    _listener.AcceptErrorPacket(errorCode, stream);
                    break;

                case PacketType.Event:
                    byte eventCodeAsKey = stream.ReadUInt8();
                    if (!Enum.IsDefined(typeof(EventCode), eventCodeAsKey))
                    {
                        _listener.DiagnosticEventOccurred("Unexpected event code received. Packet ID: " + messageId + " Event Code: " + eventCodeAsKey);
                        break;
                    }
                    EventCode eventCode = (EventCode)eventCodeAsKey;
                    _listener.AcceptEventPacket(eventCode, stream);
                    break;

                case PacketType.ServiceRequest:
                    // The service request code is passed on as a raw byte without checking it.
                    _listener.AcceptServiceRequestPacket(stream.ReadUInt8(), stream);
                    break;

                default:
                    // Values outside the enum are formatted as their number, so the diagnostic
                    // shows the identifier that was received.
                    _listener.DiagnosticEventOccurred(String.Format("Message with unexpected packet ID ({0}) received.", messageId));
                    break;
            }
        }
    }
}
