/*
 * Drives the toolkit's wizard device builder without a dialog, answering each of its requests from
 * values given up front. The constructor stores those values, attaches handlers to the builder's
 * device-selection, SID-document, credential and security-login requests, and starts Build. Each
 * handler either calls the builder's matching Continue method so the build can go on, or reports a
 * failure. Builder reasons, lookup misses and login errors are all wrapped in an Exception and
 * passed to the failed callback. Dispose detaches the handlers and disposes the builder.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Wizard;

#endregion

namespace Obtanix.Automation
{
    /// <summary>
    /// Must be disposed to detach its four handlers from the wrapped builder and to dispose that
    /// builder.
    /// </summary>
    internal class DeviceBuilder : IDisposable
    {
        #region Private Member

        /// <summary>
        /// Raises the requests handled below; it is null after Dispose.
        /// </summary>
        private Obtanix.ToolKit.Wizard.DeviceBuilder _deviceBuilder;
        /// <summary>
        /// Receives the failures this class reports, each wrapped in an Exception with a message
        /// saying which step failed.
        /// </summary>
        private Action<Exception> _failed;
        private Action<ISession> _sessionSelected;
        /// <summary>
        /// Device to connect to, compared with session identifiers; null or empty means take the
        /// first session and accept any session's SID request.
        /// </summary>
        private readonly string _deviceId;
        private readonly Sid.ISidDocumentProvider _sidDoucmentProvider;
        /// <summary>
        /// Passed on unchanged: cast to account-based credentials when the builder asks, and
        /// checked by the device before a security login.
        /// </summary>
        private readonly object _securityCredentials;
        /// <summary>
        /// Given to the builder, and used to run the security login on its thread through
        /// BeginInvoke.
        /// </summary>
        private readonly ISynchronizeInvoke _synchronizingObject;
        private readonly INetwork _network;


        #endregion

        #region Constructors

        /// <summary>
        /// This constructor should only be used to finish a wizard select device dialog.
        /// </summary>
        internal DeviceBuilder
        (
            INetwork network,
            string deviceId,
            Sid.ISidDocumentProvider sidDoucmentProvider,
            object securityCredentials,
            Obtanix.ToolKit.Wizard.DeviceBuilder.DeviceBuilderFinishedDelegate finished,
            Action<Exception> failed,
            Action<ISession> sessionSelected,
            ISynchronizeInvoke synchronizingObject,
            System.IServiceProvider serviceProvider)
        {
            // Fields are set before the builder is created and started because the handlers read
            // them once Build begins raising requests.
            _deviceId = deviceId;
            _sidDoucmentProvider = sidDoucmentProvider;
            _securityCredentials = securityCredentials;
            _sessionSelected = sessionSelected;
            _failed = failed;
            _synchronizingObject = synchronizingObject;
            _network = network;

            // Failures go through DeviceBuilderFailed so the builder's string reason reaches
            // _failed as an Exception.
            _deviceBuilder = new Obtanix.ToolKit.Wizard.DeviceBuilder
                (
                    network,
                    _sidDoucmentProvider != null,  // Indicates whether to use an existing SID or open the SID off the device
                    finished,
                    DeviceBuilderFailed,    //failed
                    serviceProvider,
                    _synchronizingObject    // isynchronize object
                );

            // Handlers are attached before Build so no request raised by it is missed.
            _deviceBuilder.CredentialsRequested += this.CredentialsRequested;
            _deviceBuilder.RequestForSidDocument += this.RequestForSidDocument;
            _deviceBuilder.RequestToSelectDevice += this.RequestToSelectDevice;
            _deviceBuilder.RequestForSecurityLogin += this.RequestForSecurityLogin;

            Trace("StartingBuilder");
            // Build starts inside the constructor, so callbacks can arrive before the constructor
            // returns, and PreviouslyUsedDeviceNetworkId can only be set after the build has
            // begun.
            _deviceBuilder.Build();
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // The null check makes a second call do nothing; unhooking first keeps the builder
            // from calling back into this object while it is disposed.
            if (_deviceBuilder != null)
            {
                _deviceBuilder.CredentialsRequested -= this.CredentialsRequested;
                _deviceBuilder.RequestForSidDocument -= this.RequestForSidDocument;
                _deviceBuilder.RequestToSelectDevice -= this.RequestToSelectDevice;
                _deviceBuilder.RequestForSecurityLogin -= this.RequestForSecurityLogin;

                _deviceBuilder.Dispose();
                _deviceBuilder = null;
            }
            _sessionSelected = null;
        }

        #endregion

        /// <summary>
        /// Forwards to the wrapped builder, so it works only until Dispose sets that builder to
        /// null.
        /// </summary>
        public string PreviouslyUsedDeviceNetworkId
        {
            get
            {
                return _deviceBuilder.PreviouslyUsedDeviceNetworkId;
            }
            set
            {
                _deviceBuilder.PreviouslyUsedDeviceNetworkId = value;
            }
        }

        #region Private Methods

        /// <summary>
        /// Matches the builder's string-based failure callback and prefixes the reason, so
        /// "timeout" becomes "Failed to connect: timeout".
        /// </summary>
        private void DeviceBuilderFailed(string reason)
        {
            _failed(new Exception("Failed to connect: " + reason));
        }

        // When security login is required, this method will get invoked.
        private void CredentialsRequested(ISession session, Action<DataAccess.Security.AccountBasedSecurityCredentials> CredentialsSupplied)
        {
            // The stored object is cast on every request; an object of another type throws
            // InvalidCastException here, while null is passed on as null.
            CredentialsSupplied((DataAccess.Security.AccountBasedSecurityCredentials)_securityCredentials);
        }

        private void RequestForSidDocument(ISession session)
        {
            try
            {
                // With no device id every session is accepted. Otherwise a session with a
                // different identifier, say "B" when _deviceId is "A", is skipped without
                // continuing the builder, and the mismatch is reported as a failure only on a
                // single-device network.
                if (!string.IsNullOrEmpty(_deviceId) && !_deviceId.Equals(session.Identifier))
                {
                    Trace("Detected and skipped device - " + session.DeviceNetworkId);
                    if (_network.IsSingleDeviceNetwork)
                    {
                        _failed(
                            new Exception(
                                string.Format("DeviceID's do not match: {0}, {1}", _deviceId, session.Identifier)));
                    }
                    return;
                }

                // The SID is looked up by the session's application id; a null result ends the
                // build as a failure rather than a skip.
                Sid.ISidDocument sidDocument = _sidDoucmentProvider.GetSidDocument(session.ApplicationId);
                if (sidDocument != null)
                {
                    Trace("Connected to device - " + session.DeviceNetworkId);
                    _deviceBuilder.ContinueWithSidDocument(sidDocument);
                }
                else
                {
                    _failed(new Exception("Failed to find SID: " + session.ApplicationId));
                }
            }
            catch (FormatException ex)
            {
                // Only a FormatException is turned into a failure here; other exceptions leave
                // this handler.
                _failed(new Exception("Failed to open interface to device (SID).", ex));
            }
        }

        private void RequestToSelectDevice(INetwork network)
        {
            // An empty id takes the first listed session; otherwise the session is looked up by
            // id, and a null result ends the build through _failed.
            ISession session = string.IsNullOrEmpty(_deviceId) ? network.Sessions[0] : network.GetSession(_deviceId);
            if (session == null)
            {
                _failed(new ArgumentException("Failed to find device: " + _deviceId));
                return;
            }

            // The caller receives the chosen session before the builder continues with it.
            _sessionSelected(session);

            // This is a bit of a cheat.  When we are done with a dialog, there is nothing to reflect that.  However, DeviceBuilder has a state
            // such that we need to call SelectDevice once the dialog is done. 
            _deviceBuilder.ContinueWithDevice(new DeviceBinding(session, new DesignedDeviceApplication(
                                                                             new DeviceName("toolDeviceName"),
                                                                             session.SidDocument)));
        }

        private void RequestForSecurityLogin(Device device)
        {
            // When the device rejects the stored credentials as invalid, the login is skipped and
            // the builder continues as if security were done.
            if (!device.Security.IsValidCredentials(_securityCredentials))
            {
                Trace("Skipping security login due to invalid security argument values.");
                _deviceBuilder.ContinueWithSecurity();
                return;
            }

            Trace("Security login required; logging in");
            // The login is started on the synchronizing object's thread; exceptions while starting
            // it go to _failed, and its outcome comes back through LogInSucceeded or LogInFailed.
            _synchronizingObject.BeginInvoke((Action)delegate()
            {
                try
                {
                    // A single entry, keyed by this device's identifier and SID specification,
                    // carries the stored credentials.
                    Dictionary<DeviceIdAndSidSpecification, object> credentialsBySpecification = new Dictionary<DeviceIdAndSidSpecification, object>();
                    DeviceIdAndSidSpecification deviceIdAndSidSpecification = new DeviceIdAndSidSpecification(device.Identifier, device.Session.SidDocument.Specification);
                    credentialsBySpecification.Add(deviceIdAndSidSpecification, _securityCredentials);
                    device.Security.LogIn(credentialsBySpecification, LogInSucceeded, LogInFailed);
                }
                catch (Exception ex)
                {
                    _failed(new Exception("Security login failed", ex));
                }
            }, null);

        }

        private void LogInFailed(string failure)
        {
            _failed(new Exception("Security login failed : " + failure));
        }

        private void LogInSucceeded()
        {
            Trace("Security login succeeded");
            // A successful login resumes the builder with the same call as the skipped-login path.
            _deviceBuilder.ContinueWithSecurity();
        }

        private void Trace(string msg)
        {
            // The category is the runtime type's full name, so trace output can be filtered by
            // class.
            System.Diagnostics.Trace.WriteLine(msg, GetType().FullName);
        }
        #endregion
    }
}
