/*
 * Holds a CAN channel, device identifier and synchronizing object so that a TransportChannel can
 * be created on demand. CreateChannel builds the channel at once and invokes the callback
 * synchronously, so Abort has nothing to cancel.
 */
using System;
using Obtanix.Can;
using System.ComponentModel;

namespace Obtanix.Xcp.Can
{
    internal class TransportChannelBuilder : ITransportChannelBuilder
    {
        private readonly ICanChannel _channel;
        private readonly XcpProtocolProperties.DeviceIdentifier _deviceId;
        private readonly ISynchronizeInvoke _synchronizingObject;

        public TransportChannelBuilder(ICanChannel channel, 
            XcpProtocolProperties.DeviceIdentifier deviceId, ISynchronizeInvoke synchronizingObject)
        {
            _channel = channel;
            _deviceId = deviceId;
            _synchronizingObject = synchronizingObject;
        }

        public void CreateChannel(System.Action<ITransportChannel> finished)
        {
            finished(new TransportChannel(_channel, _deviceId, _synchronizingObject));
        }
        public void Abort()
        {
            // Nothing to do.
        }

        public string Identifer
        {
            get
            {
                // Matches the text ApplicationProtocolFactory.GetIdentiferAsString gives for this
                // device.
                return _deviceId.CommandId.ToString();
            }
        }
    }
}
