/*
 * Holds a CANopen baud rate and a transaction timeout. The constructor rejects an undefined
 * BaudRateMode and turns seconds into a TimeSpan, and ConfigureNetwork writes both into the
 * network's CAN properties.
 */
using System;

using Obtanix.Can;
using Obtanix.DataAccess;

namespace Obtanix.Automation
{
    internal class CanOpenConfig : INetworkConfiguration
    {
        private BaudRateMode _baudRate;
        private TimeSpan _timeout;

        public CanOpenConfig(BaudRateMode baudRate, float timeoutSeconds)
        {
            if (!Enum.IsDefined(typeof(BaudRateMode), baudRate))
            {
                throw new Exception("Baud rate is invalid");
            }

            _baudRate = baudRate;
            _timeout = TimeSpan.FromSeconds(timeoutSeconds);
        }

        public void ConfigureNetwork(INetwork network)
        {
            // Properties of any other type throw InvalidCastException.
            Obtanix.Can.CanNetwork.NetworkProperties networkProperties = (Obtanix.Can.CanNetwork.NetworkProperties)network.Properties;
            networkProperties.BaudRate = _baudRate;
            networkProperties.CurrentProtocol = new CanOpenProtocolProperties(_timeout);
        }
    }
}
