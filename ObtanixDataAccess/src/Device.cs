// Devices: a session bound to one of a tool's device applications, with its parameter document.
using System;
using Obtanix.DataAccess.Security;

namespace Obtanix.DataAccess
{
    [Serializable]
    public class DeviceBinding
    {
        public DeviceBinding(ISession session, DesignedDeviceApplication designedDevice)
        {
            Session = session;
            DesignedDevice = designedDevice;
        }

        public ISession Session { get; private set; }
        public DesignedDeviceApplication DesignedDevice { get; private set; }
    }

    /// <summary>
    /// Opens the parameter document once the session is connected, withdraws it while the session
    /// reconnects, and offers it again when the session is back.
    /// </summary>
    public class Device : IDisposable
    {
        private readonly DeviceBinding _binding;
        private readonly ParameterDocumentCache _documentCache;
        private IParameterDocument _parameterDocument;
        private bool _openRequested;

        private Action<IParameterDocument> _parameterDocumentAvailable;
        public event Action<IParameterDocument> ParameterDocumentUnavailable;
        public event Action<Device> SecurityLevelChanged;
        public event Action<Device> Disposed;
        public event Action<Device> RequestForCredentials;
        public event Action<Device> SecurityReLogInFailed;

        public Device(DeviceBinding binding, ParameterDocumentCache documentCache)
        {
            _binding = binding;
            _documentCache = documentCache;
            Session.Connected += SessionConnected;
            Session.Reconnecting += SessionReconnecting;
        }

        /// <summary>
        /// A subscriber learns at once of a document already offered, so that it never waits for the next offer.
        /// </summary>
        public event Action<IParameterDocument> ParameterDocumentAvailable
        {
            add
            {
                _parameterDocumentAvailable += value;
                if (_parameterDocument != null && !IsDisposed && Session.IsConnected) value(_parameterDocument);
            }
            remove { _parameterDocumentAvailable -= value; }
        }

        public ISession Session { get { return _binding.Session; } }
        public DesignedDeviceApplication DesignedDevice { get { return _binding.DesignedDevice; } }
        public IParameterDocument ParameterDocument { get { return _parameterDocument; } }
        public ISecurity Security { get { return Session.Security; } }
        public bool SupportsSecurity { get { return Session.SupportsSecurityLogIn; } }
        public bool IsBound { get { return _binding.DesignedDevice != null; } }
        public bool IsDisposed { get; private set; }
        public string Identifier { get { return Session.DeviceId; } }

        /// <summary>
        /// Logs in with the operation given and tells the document users the level changed.
        /// </summary>
        public void LogIn(ISecurityLoginOperation loginOperation, Action loggedIn, Action<string> failed)
        {
            Security.LogIn(loginOperation, loggedIn, failed);
        }

        /// <summary>
        /// Logs in again with credentials kept from an earlier login; when that fails, failed gets this device.
        /// </summary>
        public void LogIn(System.Collections.Generic.Dictionary<DeviceIdAndSidSpecification, object> credentials, Action loggedIn, Action<Device> failed)
        {
            Security.LogIn(credentials, loggedIn, reason => { if (failed != null) failed(this); });
        }

        /// <summary>
        /// Logs out of the device's security; loggedOut runs when done, failed gets the reason when it cannot.
        /// </summary>
        public void LogOut(Action loggedOut, Action<string> failed)
        {
            try
            {
                Security.LogOut();
            }
            catch (Exception e)
            {
                if (failed != null) failed(e.Message);
                return;
            }
            if (loggedOut != null) loggedOut();
        }

        public bool BoundTo(DesignedDeviceApplication designedDevice)
        {
            return Equals(_binding.DesignedDevice, designedDevice);
        }

        /// <summary>
        /// Asks for the document: it is offered through ParameterDocumentAvailable now if the session is
        /// connected, else once it connects. A document already offered was given to each subscriber when it
        /// subscribed, so it is not offered twice.
        /// </summary>
        public void OpenParameterDocument()
        {
            if (_openRequested && _parameterDocument != null) return;
            _openRequested = true;
            if (Session.IsConnected) OfferDocument();
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            Session.Connected -= SessionConnected;
            Session.Reconnecting -= SessionReconnecting;
            if (_parameterDocument != null && ParameterDocumentUnavailable != null) ParameterDocumentUnavailable(_parameterDocument);
            if (Disposed != null) Disposed(this);
        }

        /// <summary>
        /// After a reconnect the device has forgotten the login: the last credentials are used again,
        /// and if there are none (or they fail) the user is asked.
        /// </summary>
        private void SessionConnected(ISession session, bool reconnected)
        {
            if (reconnected && Security != null && SupportsSecurity)
            {
                var credentials = Security.LastLoginCredentials;
                if (credentials is AccountBasedSecurityCredentials)
                    Security.LogIn(new AccountBasedSecurityLoginOperation(Session, credentials), null, reason => { if (SecurityReLogInFailed != null) SecurityReLogInFailed(this); });
                else if (RequestForCredentials != null)
                    RequestForCredentials(this);
            }
            if (_openRequested) OfferDocument();
        }

        private void SessionReconnecting(ISession session)
        {
            if (_parameterDocument != null && ParameterDocumentUnavailable != null) ParameterDocumentUnavailable(_parameterDocument);
        }

        private void OfferDocument()
        {
            if (_parameterDocument == null)
            {
                _parameterDocument = _documentCache.GetParameterDocument(Session, DesignedDevice);
                if (Session.Security != null)
                {
                    if (Session.Security is DASecurity) ((DASecurity)Session.Security).ParameterDocument = _parameterDocument;
                    Session.Security.SecurityLevelChanged += SecurityChanged;
                    Session.Security.CredentialsRequested += security => { if (RequestForCredentials != null) RequestForCredentials(this); };
                    if (SupportsSecurity) Session.Security.Authenticate();
                }
            }
            if (_parameterDocumentAvailable != null) _parameterDocumentAvailable(_parameterDocument);
        }

        private void SecurityChanged(ISecurity security)
        {
            if (SecurityLevelChanged != null) SecurityLevelChanged(this);
        }

        public override string ToString()
        {
            return DesignedDevice == null ? Session.ToString() : DesignedDevice.ToString();
        }
    }
}
