/*
 * Carries XCP packets for one device over a shared CAN channel. Outgoing data is padded to an
 * 8-byte frame and sent on the device's command identifier. Incoming frames are filtered by the
 * response identifier and raised as MessageReceived on the synchronizing object's thread. The
 * handler attached in the constructor stays subscribed until Dispose.
 */
using System;
using System.ComponentModel;
using Obtanix.Can;

namespace Obtanix.Xcp.Can
{
    internal sealed class TransportChannel : ITransportChannel
    {
        private const int CanPacketByteCount = 8;

        private readonly Obtanix.Can.XcpProtocolProperties.DeviceIdentifier _deviceIdentifer;
        private readonly ICanChannel _canChannel;
        private readonly ISynchronizeInvoke _synchronizingObject;

        public TransportChannel(Obtanix.Can.ICanChannel channel, Obtanix.Can.XcpProtocolProperties.DeviceIdentifier deviceIdentifier, ISynchronizeInvoke synchronizingObject)
        {
            _canChannel = channel;
            _canChannel.MessageReceived += CanMessageReceived;

            _deviceIdentifer = deviceIdentifier;

            _synchronizingObject = synchronizingObject;
        }

        public void Dispose()
        {
            _canChannel.MessageReceived -= CanMessageReceived;
        }

        public event TransportMessageReceived MessageReceived;

        public void Send(byte[] data)
        {
            // Shorter data is zero-padded; for example, 3 bytes are sent followed by 5 zeros. Data
            // longer than 8 bytes makes BlockCopy throw.
            byte[] dataToSend = new byte[CanPacketByteCount];
            System.Buffer.BlockCopy(data, 0, dataToSend, 0, data.Length);

            _canChannel.Send(_deviceIdentifer.CommandId, dataToSend);
        }

        public string Identifer
        {
            get
            {
                return _deviceIdentifer.CommandId.ToString();
            }
        }

        public void Clear()
        {
            _canChannel.Clear();
        }

        private void CanMessageReceived(ICanChannel channel, ReceivedFrameInfo canFrameInfo)
        {
            // Frames for other devices on the same channel are ignored.
            if (_deviceIdentifer.ResponseId.Equals(canFrameInfo.Identifier))
            {
                // BeginInvoke posts the handler, so subscribers run later on the synchronizing
                // thread rather than inside the channel's event.
                _synchronizingObject.BeginInvoke(new Action<byte[]>(IndicateMessageReceived), new object[] { canFrameInfo.Data });
            }
        }

        private void IndicateMessageReceived(byte[] messageData)
        {
            if (MessageReceived != null)
            {
                MessageReceived(this, messageData);
            }
        }
    }
}
