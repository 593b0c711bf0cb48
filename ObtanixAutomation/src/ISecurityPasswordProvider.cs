using System;
using System.Linq;

namespace Obtanix.Automation
{
    /// <summary>
    /// Provides the Security Profile Information for a connection when the
    /// device has security enabled.
    /// </summary>
    public interface ISecurityPasswordProvider
    {
        /// <summary>
        /// Returns the login credentials for the device.
        /// </summary>
        /// <param name="seed">Key seed sent from the device.</param>
        /// <returns>String That is the Login Credentials.</returns>
        string GetLogInCredentials(byte[] seed);
    }    
}
