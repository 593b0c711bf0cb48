using System;
using Obtanix.DataAccess;
using Obtanix.Sid;

namespace Obtanix.Automation
{
    /// <summary>
    /// Represents an IP network.
    /// </summary>
    public class IpNetwork : Network
    {
        /// <summary>
        /// State set by each Create/Program call and read back later in ConfigureNetwork, so one
        /// IpNetwork instance should not be used from two threads at once.
        /// </summary>
        string _hostAddress;
        /// <summary>
        /// Default port for the Servlink overloads, which don't set one; an earlier XCP call's port
        /// stays in effect afterwards.
        /// </summary>
        int _port = 666;
        Type _protocol;

        internal IpNetwork(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {

        }

        /// <summary>
        /// Creates a session on the network that communicates through ServLink with account based security.
        /// </summary>
        /// <param name="hostAddress">The hostname or IP address of the device.</param>
        /// <param name="sidLocation">The folder path or file path to obtain SID files from.</param>
        /// <param name="accountName">The user account to be used for authentication.</param>
        /// <param name="password">The password associated with the user account.</param>
        /// <returns>A session on the network.</returns>
        /// <exception cref="System.ArgumentException">If an available network cannot be found.</exception>
        /// <remarks>The Connect method of the returned session needs not to be called.</remarks>
        public Session CreateServlinkTcpSession(string hostAddress, string sidLocation, string accountName, string password)
        {
            _hostAddress = hostAddress;
            // ConfigureNetwork picks the network's protocol whose exact runtime type matches this
            // one.
            _protocol = typeof(Servlink.Tcp.ApplicationProtocolFactory);
            return CreateSession(string.Empty,
                                 sidLocation,
                                 "TCP/IP",
                                 new DataAccess.Security.AccountBasedSecurityCredentials(accountName, password));
        }

        /// <summary>
        /// Creates a session on the network that communicates through ServLink with legacy security.
        /// </summary>
        /// <param name="hostAddress">The hostname or IP address of the device.</param>
        /// <param name="sidLocation">The folder path or file path to obtain SID files from.</param>
        /// <param name="password">The full access password.</param>
        /// <param name="securityLevel">The security level to be granted access to.</param>
        /// <returns>A session on the network.</returns>
        /// <exception cref="System.ArgumentException">If an available network cannot be found.</exception>
        public Session CreateServlinkTcpSession(string hostAddress, string sidLocation, string password, int securityLevel)
        {
            _hostAddress = hostAddress;
            _protocol = typeof(Servlink.Tcp.ApplicationProtocolFactory);
            return CreateSession(string.Empty,
                                 sidLocation,
                                 "TCP/IP",
                                 new DataAccess.Security.SecurityCredentials(securityLevel, password));
        }

        /// <summary>
        /// Creates a session on the network that communicates through XCP over TCP/IP.
        /// </summary>
        /// <param name="hostAddress">The hostname or IP address of the device.</param>
        /// <param name="port">The port to use to communicate with the device.</param>
        /// <param name="sidPath">The folder path or file path to obtain SID files from.</param>
        /// <returns>A session on the network.</returns>
        /// <exception cref="System.ArgumentNullException">If one of the arguments is null.</exception>
        /// <exception cref="System.ArgumentException">If an available network cannot be found.</exception>
        /// <remarks>The Connect method of the returned session needs not to be called.</remarks>
        public Session CreateXcpTcpSession(string hostAddress, int port, string sidPath)
        {
            _hostAddress = hostAddress;
            _port = port;
            // The XCP overload without a password passes null credentials, so no authentication
            // data is sent.
            _protocol = typeof(Xcp.Tcp.ApplicationProtocolFactory); ;

            return CreateSession(string.Empty,
                                 sidPath,
                                 "TCP/IP",
                                 null);
        }

        /// <summary>
        /// Creates a session on the network that communicates through XCP over TCP/IP.
        /// </summary>
        /// <param name="hostAddress">The hostname or IP address of the device.</param>
        /// <param name="port">The port to use to communicate with the device.</param>
        /// <param name="sidPath">The folder path or file path to obtain SID files from.</param>
        /// <param name="password">The password to be sent in GetSeed when authenticating.</param>
        /// <param name="securityLevel">The security level to be sent in GetSeed when authenticating.</param>
        /// <returns>A session on the network.</returns>
        /// <exception cref="System.ArgumentNullException">If one of the arguments other than password is null.</exception>
        /// <exception cref="System.ArgumentException">If an available network cannot be found.</exception>
        /// <remarks>This constructor assumes that the devices connected to in this way can communicate with no protocol of addressing (such as CAN IDs).  In practice, this should only be used with the direct-to-ethernet communication modules (1768-ENBT and 5013-USBH), which can bridge XCP traffic over Ethernet to a connected XCP device.</remarks>
        public Session CreateXcpTcpSession(string hostAddress, int port, string sidPath, string password, int securityLevel)
        {
            _hostAddress = hostAddress;
            _port = port;
            _protocol = typeof(Xcp.Tcp.ApplicationProtocolFactory); ;

            return CreateSession(string.Empty,
                                 sidPath,
                                 "TCP/IP",
                                 new DataAccess.Security.SecurityCredentials(securityLevel, password));
        }

        /// <summary>
        /// Programs a device with a file over XCP/TCP
        /// </summary>
        /// <param name="filePath">The path to the application file to be sent.</param>
        /// <param name="hostAddress">The host address of the device.</param>
        /// <param name="port">The port to use to communicate with the device.</param>
        /// <param name="progressUpdated">The callback called as the file is downloaded.</param>
        /// <param name="securityDllPath">The path to the Security.dll to be used to authenticate with the device.</param>
        public void ProgramDeviceXcp(string filePath,
            string hostAddress,
            int port,
            System.Action<Progress> progressUpdated,
            string securityDllPath)
        {
            _hostAddress = hostAddress;
            _port = port;
            // The host, port and protocol must be set before CreateSession, because CreateSession
            // calls ConfigureNetwork, which reads them.
            _protocol = typeof(Obtanix.Xcp.Tcp.ApplicationProtocolFactory);
            //Open session as simple port
            using (Session session = CreateSession(string.Empty,
                                 (ISidDocumentProvider)null,
                                 "TCP/IP",
                                 null))
            {
                //Send SID/APP to device
                session.LoadApplication(filePath, securityDllPath, progressUpdated);
            }
        }

        /// <summary>
        /// Programs a device with a file over XCP/TCP
        /// </summary>
        /// <param name="filePath">The path to the application file to be sent</param>
        /// <param name="hostAddress">The host address of the device.</param>
        /// <param name="port">The port to use to communicate with the device.</param>
        /// <param name="progressUpdated">The callback called as the file is downloaded</param>
        /// <param name="securityDllPath">The path to the Security.dll to be used to generate a security response.</param>
        /// <param name="password">The password associated with the download, if any required.</param>
        public void ProgramDeviceXcp(string filePath,
            string hostAddress,
            int port,
            Action<Progress> progressUpdated,
            string securityDllPath,
            string password)
        {
            _hostAddress = hostAddress;
            _port = port;
            _protocol = typeof(Obtanix.Xcp.Tcp.ApplicationProtocolFactory);

            //Open session as simple port
            using (Session session = CreateSession(string.Empty,
                                 (ISidDocumentProvider)null,
                                 "TCP/IP",
                                 null))
            {
                //Send SID/APP to device
                session.LoadApplication(filePath, securityDllPath, password, progressUpdated);
            }
        }

        /// <summary>
        /// Programs a device with a file over XCP/TCP
        /// </summary>
        /// <param name="filePath">The path to the application file to be sent</param>
        /// <param name="hostAddress">The host address of the device.</param>
        /// <param name="port">The port to use to communicate with the device.</param>
        /// <param name="progressAdapter">The progress adapter with event for notification as the file is uploaded.</param>
        /// <param name="securityDllPath">The path to the Security.dll to be used to authenticate with the device.</param>
        public void ProgramDeviceXcp(string filePath, string hostAddress, int port, ProgressAdapter progressAdapter, string securityDllPath)
        {
            // A null adapter forwards a null callback, and no progress is reported.
            ProgramDeviceXcp(filePath, hostAddress, port, progressAdapter?.ProgressAction, securityDllPath);
        }

        /// <summary>
        /// Programs a device with a file over XCP/TCP
        /// </summary>
        /// <param name="filePath">The path to the application file to be sent</param>
        /// <param name="hostAddress">The host address of the device.</param>
        /// <param name="port">The port to use to communicate with the device.</param>
        /// <param name="progressAdapter">The progress adapter with event for notification as the file is uploaded.</param>
        /// <param name="securityDllPath">The path to the Security.dll to be used to generate a security response.</param>
        /// <param name="password">The password associated with the download, if any required.</param>
        public void ProgramDeviceXcp(string filePath, string hostAddress, int port, ProgressAdapter progressAdapter, string securityDllPath, string password)
        {
            ProgramDeviceXcp(filePath, hostAddress, port, progressAdapter?.ProgressAction, securityDllPath, password);
        }

        [Obsolete("This method is deprecated and will be removed in a future version. Please use the other IpNetwork.ProgramDeviceXcp method.")]
        public void ProgramDeviceXcp(string filePath, string hostAddress, int port, System.Action<Progress> progressUpdated)
        {
            // Passes a null security DLL path; the cast picks the overload that takes an Action
            // and a string.
            ProgramDeviceXcp(filePath, hostAddress, port, progressUpdated, (string)null);
        }

        /// <summary>
        /// Points the TCP network at the single stored host and port and selects the matching
        /// protocol; if none matches, the selection is left as it was.
        /// </summary>
        protected override void ConfigureNetwork(INetwork network)
        {
            var properties = (Tcp.NetworkProperties)network.Properties;
            ((Tcp.NetworkProperties)network.Properties).LastConnectedDeviceIdsForSelectedProtocol =
                new Obtanix.Tcp.NetworkProperties.DeviceIdentifier[]
                {
                    new Obtanix.Tcp.NetworkProperties.DeviceIdentifier(_hostAddress, _port)
                };

            foreach (var protocol in properties.Protocols)
            {
                // Exact type equality, so subclasses of the factory type are not selected.
                if (protocol.GetType().Equals(_protocol))
                {
                    properties.SelectedProtocol = protocol;
                    break;
                }
            }
        }

        private enum SupportedProtocols
        {
            Servlink,
            XCP
        }
    }
}
