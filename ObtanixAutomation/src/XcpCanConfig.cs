/*
 * Sets up a CAN network for XCP by applying a baud rate and the single command/response identifier
 * pair to use for the device.
 */
using System;
using Obtanix.DataAccess;

namespace Obtanix.Automation
{
    class XcpCanConfig : INetworkConfiguration
    {
        Can.BaudRateMode _baudRate;
        Can.CanIdentifier _commandId;
        Can.CanIdentifier _responseId;

        public XcpCanConfig(Can.BaudRateMode baudRate, Can.CanIdentifier commandId, Can.CanIdentifier responseId)
        {
            // The baud rate is checked once here, so ConfigureNetwork never applies an undefined
            // enum value.
            if (!Enum.IsDefined(typeof(Can.BaudRateMode), baudRate))
            {
                throw new Exception("Baud rate is invalid");
            }

            _baudRate = baudRate;
            _commandId = commandId;
            _responseId = responseId;
        }

        public void ConfigureNetwork(INetwork network)
        {
            var properties = (Can.CanNetwork.NetworkProperties) network.Properties;
            properties.BaudRate = _baudRate; // CAN protocol
            // A new XcpProtocolProperties replaces the network's current protocol, so any earlier
            // protocol settings are dropped.
            Obtanix.Can.XcpProtocolProperties xcpProperties = new Can.XcpProtocolProperties();
            xcpProperties.LastConnectedDeviceIdentifiers =
                new Can.XcpProtocolProperties.DeviceIdentifier[] { new Can.XcpProtocolProperties.DeviceIdentifier(_commandId, _responseId, _commandId.ToString()) };
            properties.CurrentProtocol = xcpProperties;             // XCP protocol
        }
    }
}
