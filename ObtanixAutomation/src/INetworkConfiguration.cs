using Obtanix.DataAccess;

namespace Obtanix.Automation
{
    /// <summary>
    /// Configurations in firmware networks can be modified when the firmware is loaded.
    /// </summary>
    public interface INetworkConfiguration
    {

        /// <summary>
        /// Configures the firmware network.
        /// </summary>
        /// <param name="network">firmware network</param>
        void ConfigureNetwork(INetwork network);
    }
}
