// Added: the properties store of a temporary VxService network: one set of properties, never saved.
namespace Obtanix.VxService
{
    using Obtanix.DataAccess;
    using Obtanix.Tcp;

    internal class VxServiceNetworkPropertiesStore : INetworkPropertiesStore
    {
        private readonly NetworkProperties _networkProperties;

        public VxServiceNetworkPropertiesStore(ITcpApplicationProtocolFactory[] applicationProtocolFactories)
        {
            _networkProperties = new NetworkProperties(applicationProtocolFactories);
        }

        public INetworkProperties GetNetworkProperties(string networkName, INetworkProperties defaultProperties)
        {
            return _networkProperties;
        }
    }
}
