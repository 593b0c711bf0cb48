using System;
using Obtanix.DataAccess;

namespace Obtanix.Automation
{
    /// <summary>
    /// This class provides access to internal services.
    /// </summary>
    class ServiceProvider : IServiceProvider, INetworkPropertiesStore
    {
        /// <summary>
        /// Lazily created without locking; two threads on first access may each build an instance.
        /// </summary>
        private static ServiceProvider _singleton = null;

        private ServiceProvider()
        {
        }

        /// <summary>
        /// Get singleton object of this class.
        /// </summary>
        public static ServiceProvider Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new ServiceProvider();
                }
                return _singleton;
            }
        }

        /// <summary>
        /// Gets the service object of the specified type.
        /// </summary>
        /// <param name="serviceType">An object that specifies the type of service object to get.</param>
        /// <returns>A service object of type <paramref name="serviceType"/> or null if there is no service object of type <paramref name="serviceType"/>.</returns>
        public object GetService(Type serviceType)
        {
            // Only the network properties store is offered; every other type returns null.
            if (serviceType == typeof(INetworkPropertiesStore))
            {
                return this;
            }
            return null;
        }

        /// <summary>
        /// Gets network properties.
        /// </summary>
        /// <param name="networkName">The unique name that identifies a network.</param>
        /// <param name="defaultProperties">Default network properties.</param>
        /// <returns>Network properties.</returns>
        public INetworkProperties GetNetworkProperties(string networkName, INetworkProperties defaultProperties)
        {
            // Nothing is persisted, so the caller's defaults always come back unchanged.
            return defaultProperties;
        }

        /// <summary>
        /// Saves network properties.
        /// </summary>
        /// <param name="networkName">The unique name that identifies a network.</param>
        /// <param name="properties">Network properties</param>
        public void SaveNetworkProperties(string networkName, INetworkProperties properties)
        {
            //do nothing
        }
    }
}
