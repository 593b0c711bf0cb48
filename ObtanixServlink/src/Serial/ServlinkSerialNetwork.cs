#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using Obtanix.DataAccess;

#endregion

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// An instance of the <see cref="Network"/> class for accessing the "local" area network.
    /// </summary>
    /// <remarks>
    /// A serial port can only support <see cref="SingleSessionNetwork">some number of local sessions</see>.
    /// The <see cref="Network.Sessions"/> property makes no check for remote services.
    /// </remarks>
    /// <seealso cref="Network"/>
    /// <seealso cref="Session"/>
    public sealed class ServlinkSerialNetwork : SingleSessionNetwork
    {
        /// <summary>
        /// Describes the parameters used for serial communication.
        /// </summary>
        [Serializable]
        public sealed class NetworkProperties : INetworkProperties
        {
            /// <summary>
            /// The baud rates to attempt to use for serial communications with the external device.
            /// </summary>
            private static readonly int[] AllBaudRates = { 115200, 57600, 38400, 19200, 9600 };
            /// <summary>
            /// Raised when a network property changes.
            /// </summary>
            [field: NonSerialized]
            public event Action? NetworkPropertyChanged;
            private BaudRateMode _baudRateMode;

            /// <summary>
            /// Initializes a new instance of this class.
            /// </summary>
            /// <param name="baudRate">The selected baud rate for the <see cref="ServlinkSerialNetwork"/>.</param>
            public NetworkProperties(BaudRateMode baudRate)
            {
                // The mode is stored without a change event, since no listener exists during
                // construction.
                _baudRateMode = baudRate;
            }

            /// <summary>
            /// Gets and sets the mode for the communications baud rate.
            /// </summary>
            public BaudRateMode BaudRateMode
            {
                get => _baudRateMode;
                set
                {
                    _baudRateMode = value;
                    SignalNetworkPropertyChanged();
                }
            }

            /// <summary>
            /// Gets the baud rates to attempt for opening a serial communications session.
            /// </summary>
            public int[] BaudRates => _baudRateMode != BaudRateMode.AutoDetection ? new[] { (int)_baudRateMode } : AllBaudRates;

            /// <summary>
            /// Verifies the baud rate mode is valid.
            /// </summary>
            public bool AreValid => Enum.IsDefined(typeof(BaudRateMode), _baudRateMode);

            /// <summary>
            /// Raises the <see cref="NetworkPropertyChanged"/> event.
            /// </summary>
            private void SignalNetworkPropertyChanged()
            {
                NetworkPropertyChanged?.Invoke();
            }

        }
        #region Public methods

        private readonly string _portName;
        private readonly SharedSerialClient _sharedSerialClient;
        private NetworkProperties _properties;

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="sharedSerialClient">Servlink serial client interface object.</param>
        /// <param name="portName">The serial port name for the network.</param>
        /// <param name="propertiesStore">A <see cref="INetworkPropertiesStore"/> object to load and store the <see cref="Properties"/>.</param>
        /// <param name="synchronizingObject">The context in which accept will be invoked on.</param>
        public ServlinkSerialNetwork(SharedSerialClient sharedSerialClient, string portName, INetworkPropertiesStore propertiesStore, ISynchronizeInvoke? synchronizingObject) : base(synchronizingObject, propertiesStore)
        {
            _sharedSerialClient = sharedSerialClient;
            _portName = portName;
            // Saved properties are keyed by port name; auto detection is the default when none are
            // stored. The cast needs the store to return this network's own properties type.
            _properties = (NetworkProperties) PropertiesStore.GetNetworkProperties(ToString(), new NetworkProperties(BaudRateMode.AutoDetection));
            _properties.NetworkPropertyChanged += Properties_PropertyChanged;
        }

        public override void Dispose()
        {
            base.Dispose();
            // The handler is removed after the base class is disposed; removing a handler that was
            // never added has no effect.
            _sharedSerialClient.DiagnosticEvent -= DiagnosticEvent;
            _properties.NetworkPropertyChanged -= Properties_PropertyChanged;
        }

        /// <summary>
        /// Returns all computer's serial port resources.
        /// </summary>
        /// <returns>A list of networks representing the available serial port resources.</returns>
        /// <param name="sharedSerialClient">Servlink serial client interface object.</param>
        /// <param name="propertiesStore">An object to store and load properties for the network.</param>
        /// <param name="synchronizingObject">The context in which accept will be invoked on.</param>
        public static IEnumerable<INetwork> CreateNetworks(INetworkPropertiesStore propertiesStore,
            SharedSerialClient sharedSerialClient, ISynchronizeInvoke synchronizingObject)
        {
            // Duplicate port names are removed so no port gets two networks. The query is lazy, so
            // each enumeration builds new networks.
            return SerialPort.GetPortNames().Distinct()
                .Select(portName => new ServlinkSerialNetwork(sharedSerialClient, portName, propertiesStore, synchronizingObject));
        }
        #endregion

        protected override ISession CreateSession(bool interfaceDescriptoinRequired, System.ComponentModel.ISynchronizeInvoke synchronizingObject)
        {
            // Removing before adding keeps one subscription however many sessions are created.
            _sharedSerialClient.DiagnosticEvent -= DiagnosticEvent;
            _sharedSerialClient.DiagnosticEvent += DiagnosticEvent;
            try
            {
                IConnectionBuilder connectionBuilder = new ConnectionBuilder(_sharedSerialClient, _portName, _properties.BaudRates, synchronizingObject);
                return new Session(interfaceDescriptoinRequired, connectionBuilder);
            }
            catch
            {
                // If the session cannot be built the subscription is removed so a failed attempt
                // leaves no handler behind.
                _sharedSerialClient.DiagnosticEvent -= DiagnosticEvent;
                throw;
            }
        }

        /// <summary>
        /// Gets the properties of this network.
        /// </summary>
        [Browsable(false)]
        public override INetworkProperties Properties { get { return _properties; } }

        public override string ToString()
        {
            return _portName;
        }

        private void DiagnosticEvent(DiagnosticEventEnum diagnosticEvent, string message)
        {
            // Only connection timeouts are traced; all other diagnostic events are ignored here.
            if (diagnosticEvent == DiagnosticEventEnum.ConnectionFailedTimeout)
            {
                Trace.WriteLine(message);
            }
        }
    }
}
