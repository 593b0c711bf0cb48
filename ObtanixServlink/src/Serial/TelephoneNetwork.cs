using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.Servlink.Telephone;

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// An instance of the <see cref="TelephoneNetwork"/> class for accessing a TAPI modem.
    /// </summary>
    /// <remarks>
    /// A telephone connection can only support <see cref="SingleSessionNetwork">some number of local sessions</see>.
    /// The <see cref="Network.Sessions"/> property makes no check for remote services.
    /// </remarks>
    /// <seealso cref="Network"/>
    /// <seealso cref="Session"/>
    public sealed class TelephoneNetwork : SingleSessionNetwork
    {
        /// <summary>
        /// A property set for a <see cref="TelephoneNetwork"/>.
        /// </summary>
        [Serializable]
        public sealed class NetworkProperties : INetworkProperties
        {
            /// <summary>
            /// Raised when a property changes.
            /// </summary>
            [field: NonSerialized]
            public event Action? NetworkPropertyChanged;
            /// <summary>
            /// Fields start empty instead of null, and the getters still fall back to empty in case
            /// deserialized data leaves them null.
            /// </summary>
            private string[]? _lastUsedPhoneNumbers = new string[0];
            private string? _phoneNumber = string.Empty;

            /// <summary>
            /// Initializes a new instance of this class. Required for serialization.
            /// </summary>
            public NetworkProperties()
            {
            }

            /// <summary>
            /// Initializes a new instance of this class.
            /// </summary>
            /// <param name="phoneNumber">The phone number.</param>
            /// <param name="lastUsedPhoneNumbers">The set of last used phone numbers.</param>
            public NetworkProperties(string phoneNumber, string[] lastUsedPhoneNumbers)
            {
                _lastUsedPhoneNumbers = lastUsedPhoneNumbers;
                _phoneNumber = phoneNumber;
            }

            /// <summary>
            /// Gets and sets the phone number for the modem.
            /// </summary>
            public string PhoneNumber
            {
                // Null is returned as empty, so callers and the validity check never see null.
                get => _phoneNumber ?? string.Empty;
                set
                {
                    _phoneNumber = value;
                    SignalPropertyChanged();
                }
            }

            /// <summary>
            /// Gets and sets the last used phone numbers set.
            /// </summary>
            public string[] LastUsedPhoneNumbers
            {
                get => _lastUsedPhoneNumbers ?? new string[0];
                set
                {
                    _lastUsedPhoneNumbers = value;
                    SignalPropertyChanged();
                }
            }

            /// <summary>
            /// Verifies the set of properties for this instance is valid.
            /// </summary>
            /// <returns><see langword="true"/> if the set of properties is valid; otherwise; <see langword="false"/>.</returns>
            public bool AreValid => PhoneNumber != string.Empty;

            /// <summary>
            /// Raises thie <see cref="NetworkPropertyChanged"/> event.
            /// </summary>
            private void SignalPropertyChanged()
            {
                NetworkPropertyChanged?.Invoke();
            }
        }

        #region Instance variables
        private readonly SharedSerialClient _sharedSerialClient;
        private readonly string _tapiLineName;
        private NetworkProperties _properties;

        #endregion

        private const string TraceCategory = "Servlink Telephone";

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="sharedSerialClient">Servlink serial client interface object.</param>
        /// <param name="tapiLineName">The TAPI device name.</param>
        /// <param name="propertiesStore">A <see cref="INetworkPropertiesStore"/> object to load and store the <see cref="Properties"/>.</param>
        /// <param name="synchronizingObject">The context in which accept will be invoked on.</param>
        public TelephoneNetwork(SharedSerialClient sharedSerialClient, string tapiLineName, INetworkPropertiesStore propertiesStore, ISynchronizeInvoke? synchronizingObject)
            : base(synchronizingObject, propertiesStore)
        {
            _sharedSerialClient = sharedSerialClient;
            _tapiLineName = tapiLineName;
            // Saved properties are keyed by the TAPI line name; empty properties are the default.
            // The cast needs the store to return this class's properties type.
            _properties = (NetworkProperties)PropertiesStore.GetNetworkProperties(ToString(), new NetworkProperties());
            _properties.NetworkPropertyChanged += Properties_PropertyChanged;
        }

        public override void Dispose()
        {
            base.Dispose();
            // The diagnostic handler added by CreateSession is not removed here.
            _properties.NetworkPropertyChanged-=Properties_PropertyChanged;
        }

        /// <summary>
        /// Returns all computer's TAPI modem resources.
        /// </summary>
        /// <param name="propertiesStore">An object to store and load properties for the network.</param>
        /// <param name="sharedSerialClient">Servlink serial client interface object.</param>
        /// <param name="synchronizingObject">The context in which accept will be invoked on.</param>
        /// <returns>A list of networks representing the available TAPI modem resources.</returns>
        public static IList<INetwork> CreateNetworks(INetworkPropertiesStore propertiesStore,
            SharedSerialClient sharedSerialClient, ISynchronizeInvoke synchronizingObject)
        {
            try
            {
                // Any failure listing modem lines is traced and gives an empty list, so the caller
                // sees no modems instead of an exception.
                return Array.ConvertAll(TapiManager.GetDataModemLineNames(),
                    lineName => new TelephoneNetwork(sharedSerialClient, lineName, propertiesStore,
                        synchronizingObject));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex, TraceCategory);
                return new INetwork[0];
            }
        }

        protected override ISession CreateSession(bool interfaceDescriptoinRequired, ISynchronizeInvoke? synchronizingObject)
        {
            // Removing then adding the handler keeps one subscription across repeated sessions.
            _sharedSerialClient.DiagnosticEvent -= DiagnosticEvent;
            _sharedSerialClient.DiagnosticEvent += DiagnosticEvent;
            try
            {
                // The phone number is read when the session is created, so later edits apply only
                // to the next session.
                IConnectionBuilder connectionBuilder = new ConnectionBuilder(_sharedSerialClient, _tapiLineName, _properties.PhoneNumber, synchronizingObject);
                return new Session(interfaceDescriptoinRequired, connectionBuilder);
            }
            catch
            {
                // A failed session leaves no handler attached.
                _sharedSerialClient.DiagnosticEvent -= DiagnosticEvent;
                throw;
            }
        }

        /// <summary>
        /// Gets the properties of this network.
        /// </summary>
        /// <returns></returns>
        [Browsable(false)]
        public override INetworkProperties Properties { get { return _properties; } }

        public override string ToString()
        {
            return _tapiLineName;
        }

        public void DiagnosticEvent(DiagnosticEventEnum diagnosticEvent, string message)
        {
            // Only connection timeouts are traced, under this network's trace category.
            if (diagnosticEvent == DiagnosticEventEnum.ConnectionFailedTimeout)
            {
                System.Diagnostics.Trace.WriteLine(message, TraceCategory);
            }
        }
    }
}
