using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Linq;
using Obtanix.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Servlink.Serial;

namespace Obtanix.Automation
{
    /// <summary>
    /// Represents a device network.
    /// </summary>
    public abstract class Network : IDisposable
    {
        private readonly IServiceProvider _serviceProvider;
        private NetworkCollection _networks;
        private SharedSerialClient _sharedSerialClient;
        private Form _dispatcher;

        /// <summary>
        /// Configures the network.
        /// </summary>
        /// <param name="network">The network to be configured.</param>
        protected abstract void ConfigureNetwork(INetwork network);

        /// <summary>
        /// Creates a new instance of the <see cref="Network"/>.
        /// </summary>
        /// <param name="serviceProvider">Queries objects at runtime. Can be null.</param>
        public Network(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Closes this network.
        /// </summary>
        public void Dispose()
        {
            if (_dispatcher != null)
            {
                _dispatcher.Close();
            }

            if (_sharedSerialClient != null)
            {
                _sharedSerialClient.Close();
            }

            if (_networks != null)
            {
                foreach (INetwork network in _networks)
                {
                    network.Dispose();
                }
            }
        }

        private NetworkCollection GetNetworks(ISynchronizeInvoke synchronizingObject)
        {
            if (_networks == null)
            {
                _networks = NetworkCollection.CreateNetworks(synchronizingObject, _sharedSerialClient, _serviceProvider);
            }
            return _networks;
        }

        private INetwork GetNetwork(string networkName, ISynchronizeInvoke synchronizingObject)
        {
            // Serial port names need the shared serial host started before the network collection
            // is first built, since that collection captures _sharedSerialClient.
            if (SerialPort.GetPortNames().Contains(networkName))
            {
                var hadSerialClient = _sharedSerialClient != null;
                _sharedSerialClient = Servlink.Serial.SharedSerialHostActivation.ActivateHostSync(synchronizingObject);
                if (!hadSerialClient && _networks != null)
                {
                    _networks.RefreshSerialPorts(synchronizingObject, _sharedSerialClient);
                }
            }

            // A collection built before the serial client became active gets its serial networks
            // added above.
            var network = GetNetworks(synchronizingObject)[networkName];

            // Networks that are missing or can't connect are both reported as ArgumentException.
            if (network == null || !network.CanConnect)
            {
                throw new ArgumentException("The specified network is not available", "networkName=" + networkName);
            }

            return network;
        }

        /// <summary>
        /// A hidden, minimized form gives the sessions a message-loop object for
        /// ISynchronizeInvoke; it is created on first use and closed in Dispose.
        /// </summary>
        private Form Dispatcher
        {
            get
            {
                if (_dispatcher == null)
                {
                    _dispatcher = new Form();
                    _dispatcher.ShowInTaskbar = false;
                    _dispatcher.WindowState = FormWindowState.Minimized;
                    _dispatcher.Show();
                }
                return _dispatcher;
            }
        }

         /// <summary>
        /// Creates a session on the network.
        /// </summary>
        /// <param name="deviceId">Unused.</param>
        /// <param name="sidPath">The path to the SID file or folder connected to the device.</param>
        /// <param name="networkName">The name of the selected network.</param>
        /// <param name="securityCredentials">The security credentials.</param>
        /// <returns>A new session on the network.</returns>
        protected Session CreateSession(string deviceId, string sidPath, string networkName, object securityCredentials)
        {
            // A ".wstool" path (case-sensitive) is opened as a sealed tool; any other path must be
            // an existing folder.
            var sidDocumentProvider = IsSealedToolPath(sidPath) ? SidProviderFromSealedTool(sidPath) : SidProviderFromFolder(sidPath);

            return CreateSession(deviceId, sidDocumentProvider, networkName, securityCredentials);
        }

        /// <summary>
        /// Creates a session on the network.
        /// </summary>
        /// <param name="deviceId">Unused.</param>
        /// <param name="sidDocumentProvider">The library of SID files.</param>
        /// <param name="networkName">The name of the selected network.</param>
        /// <param name="securityCredentials">The security credentials.</param>
        /// <returns>A new session on the network.</returns>
        /// <exception cref="System.ArgumentException">If the <paramref name="networkName"/> cannot be found or an available network cannot be found.</exception>
        /// <exception cref="System.Exception">If the session cannot be established.</exception>
        protected Session CreateSession(string deviceId, ISidDocumentProvider sidDocumentProvider, string networkName, object securityCredentials)
        {
            var network = GetNetwork(networkName, Dispatcher);

            // Runs before the session is built so the subclass's address, port or baud rate
            // applies to this connection.
            ConfigureNetwork(network);

            var session = new Session(network, deviceId, sidDocumentProvider, securityCredentials, Dispatcher, _serviceProvider);

            // The constructor reports failure through Exception instead of throwing, so it is
            // rethrown here.
            if (session.Exception != null)
            {
                throw session.Exception;
            }

            return session;
        }

        static bool IsSealedToolPath(string sidFilePath)
        {
            // Ordinal, case-sensitive comparison: ".WSTOOL" is handled as a folder path.
            return Path.HasExtension(sidFilePath) && Path.GetExtension(sidFilePath).Equals(".wstool");
        }

        static ISidDocumentProvider SidProviderFromFolder(string sidFilePath)
        {
            if (!Directory.Exists(sidFilePath))
            {
                throw new ArgumentException("Invalid SID folder path: " + sidFilePath);
            }

            return new SidFileStore(null, new string[] { sidFilePath });
        }

        static ISidDocumentProvider SidProviderFromSealedTool(string sidFilePath)
        {
            if (!File.Exists(sidFilePath))
            {
                throw new ArgumentException("Invalid sealed tool path: " + sidFilePath);
            }

            return SealedToolDocument.Open(sidFilePath,
                                           Path.GetFileNameWithoutExtension(sidFilePath),
                                           version => new LegacySerializationBinder(version),
                                           version => new DocumentSerializationContext(version));
        }
    }
}
