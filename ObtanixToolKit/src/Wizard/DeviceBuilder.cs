/*
 * Guides the caller step by step to one connected device session on a network, optionally with its
 * parameter document, and reports the result through the finished or failed callback. Work starts
 * in Build and pauses wherever a choice is needed: it raises an event (network, device, SID
 * document, security login, credentials) and resumes when the caller calls the matching
 * ContinueWith method. Session events drive the rest: connects rerun device selection, and SID
 * requests are served one session at a time from a queue. _currentState gates each step, and
 * Finished or Cancelled stops later events from acting. Dispose detaches every handler and
 * disconnects only a network this builder connected.
 */
namespace Obtanix.ToolKit.Wizard
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Collections.Generic;
    using DataAccess;
    using DataAccess.Security;
    using Obtanix.Sid;
    using Obtanix.Servlink.Serial;

    public class DeviceBuilder : IDisposable
    {
        /// <summary>
        /// SelectionFinished keeps repeat selections out, because DeviceSelected acts only in
        /// WaitForDeviceSelectResponse. Finished makes later parameter-document and security
        /// callbacks return without acting, and Cancelled stops further SID lookups.
        /// </summary>
        private enum State
        {
            WaitForDeviceSelectResponse,
            SelectionFinished,
            WaitForSecurityAuthentication,
            SecurityAuthenticated,
            Cancelled,
            Finished,
        };

        /// <summary>
        /// When true, a selected device gets its parameter document opened before finishing, and
        /// the network connects with parameters; when false, selection alone finishes with a null
        /// document.
        /// </summary>
        private readonly bool _provideParameters;
        private readonly DeviceBuilderFinishedDelegate _finished;
        private readonly Action<string> _failed;
        private readonly ISynchronizeInvoke _synchronizer;
        private readonly IServiceProvider _serviceProvider;

        private INetwork _network;
        private Device _device;
        private State _currentState;
        /// <summary>
        /// Set only in Connect, so a network that already had sessions when passed in is never
        /// disconnected by Dispose and never triggers a security login request.
        /// </summary>
        private bool _connectedNetwork;
        private IParameterDocument _parameterDocument;
        /// <summary>
        /// Sessions whose SID request is still pending. _currentSessionWaitingForSid is the one
        /// being served; while it is non-null, new requests only join the queue.
        /// </summary>
        private Queue<ISession> _sessionsWaitingForSids = new Queue<ISession>();
        private ISession _currentSessionWaitingForSid;
        private NetworkCollection _networks;
        /// <summary>
        /// Lets SelectDevice pick the same device again without asking, for example after a
        /// reconnect; ContinueWithDevice and the single-device case also set it.
        /// </summary>
        private string _previouslyUsedDeviceNetworkId;

        public delegate void DeviceBuilderFinishedDelegate(INetwork network, ISession session, IParameterDocument parameterDocument);

        public DeviceBuilder(INetwork network, bool provideParameters, DeviceBuilderFinishedDelegate finished, Action<string> failed,
            IServiceProvider serviceProvider, ISynchronizeInvoke synchronizer)
        {
            _network = network;
            _provideParameters = provideParameters;
            _finished = finished;
            _failed = failed;
            _serviceProvider = serviceProvider;
            _synchronizer = synchronizer;
        }

        /// <summary>
        /// Device handlers are removed before the network is released, because
        /// RemoveSessionReferences below still reads _network.Sessions.
        /// </summary>
        public void Dispose()
        {
            if (_device != null)
            {
                _device.ParameterDocumentAvailable -= ParameterDocumentAvailable;

                if (_device.Security != null)
                {
                    _device.Security.AutoAuthenticated -= SecurityInitialized;
                    _device.Security.CredentialsRequested -= SecurityCredentialsRequested;
                }

                _device = null;
            }

            if (_network != null)
            {
                RemoveSessionReferences(false);
                _network.SessionCreated -= SessionCreated;

                // The network is disconnected only when this builder connected it and sessions
                // still exist.
                if (_connectedNetwork && _network.Sessions.Length > 0)
                {
                    _network.Disconnect();
                }

                _network = null;
            }
        }

        public event Action<NetworkCollection> RequestForNetworkSelection;
        public event Action<ISession> RequestForSidDocument;
        public event Action<INetwork> RequestToSelectDevice;
        public event Action<INetwork> DeviceReconnecting;
        public event Action<Device> RequestForSecurityLogin;
        public event SessionCredentialsRequiredDelegate CredentialsRequested;

        public void Build()
        {
            StartConnect();
        }

        public string PreviouslyUsedDeviceNetworkId
        {
            get
            {
                return _previouslyUsedDeviceNetworkId;
            }

            set
            {
                _previouslyUsedDeviceNetworkId = value;
            }
        }

        /// <summary>
        /// Unless the build already finished, the sessions are disposed as well as unhooked, which
        /// clears any pending SID work.
        /// </summary>
        public void Cancel()
        {
            if (_currentState != State.Finished)
            {
                RemoveSessionReferences(true);
            }
            
            _currentState = State.Cancelled;
        }

        /// <summary>
        /// Follows one of three paths: an existing network with sessions selects from them straight
        /// away, an existing network without sessions is connected, and a missing network is left
        /// to the caller to choose.
        /// </summary>
        private void StartConnect()
        {
            _currentState = State.WaitForDeviceSelectResponse;

            if (_network != null)
            {
                if (_network.Sessions.Length > 0)
                {
                    // SessionCreated is still hooked here so that sessions added later are watched
                    // too; Connect is skipped, so _connectedNetwork stays false.
                    InitializeNetwork();
                    SelectDevice();
                }
                else
                {
                    Connect(_network);
                }
            }
            else
            {
                SignalRequestForNetworkSelection();
            }
        }

        private void SignalRequestForNetworkSelection()
        {
            // The candidate networks share the serial client taken from the service provider; the
            // caller picks one and calls ContinueWithNetwork.
            _networks = NetworkCollection.CreateNetworks(_synchronizer, (SharedSerialClient)_serviceProvider.GetService(typeof(SharedSerialClient)), _serviceProvider);

            if (RequestForNetworkSelection != null)
            {
                RequestForNetworkSelection(_networks);
            }
        }

        public void ContinueWithNetwork(INetwork network)
        {
            Connect(network);
        }

        private void InitializeNetwork()
        {
            _network.SessionCreated += SessionCreated;
        }

        /// <summary>
        /// A null network is ignored, so no event or callback follows and the builder keeps
        /// waiting.
        /// </summary>
        private void Connect(INetwork network)
        {
            if (network != null)
            {
                _connectedNetwork = true;
                _network = network;
                InitializeNetwork();
                _currentState = State.WaitForDeviceSelectResponse;
                // Connect failures come back through NetworkConnectFailed and end the build with
                // the failed callback.
                _network.Connect(_provideParameters, NetworkConnectFailed);
            }
        }

        /// <summary>
        /// RemoveListenersFrom removes exactly this set of handlers, so a handler added here must
        /// also be removed there.
        /// </summary>
        private void SessionCreated(ISession session)
        {
            session.Connected += SessionConnected;
            session.Aborted += SessionAborted;
            session.Disposed += SessionDisposed;
            session.SidRequested += FindSidFile;
            session.DeviceIdentityChanged += UnexpectedDeviceIdChange;
            session.CredentialsRequested += SignalCredentialsRequested;
        }

        /// <summary>
        /// Every connect, including a reconnect, reruns selection; DeviceSelected ignores it once
        /// the state has moved past WaitForDeviceSelectResponse.
        /// </summary>
        private void SessionConnected(ISession session, bool isReconnecting)
        {
            SelectDevice();
        }

        /// <summary>
        /// If the disposed session was the one being served, the queue moves on to the next
        /// session.
        /// </summary>
        private void SessionDisposed(ISession session)
        {
            RemoveListenersFrom(session);

            if (session == _currentSessionWaitingForSid)
            {
                FindNextSidFile();
            }
        }

        private void SessionAborted(ISession session)
        {
            RemoveListenersFrom(session);
            SignalFailed(string.Format("Failed to connect to {0}. View the Diagnostics Log for more information.", session.DeviceId));
        }

        private void UnexpectedDeviceIdChange(ISession session)
        {
            RemoveListenersFrom(session);
            SignalFailed("Communication with device " + session.DeviceId + " has stopped because the device identity changed.");
        }

        private void SignalCredentialsRequested(ISession session, Action<AccountBasedSecurityCredentials> credentialsSupplied)
        {
            if (CredentialsRequested != null)
            {
                CredentialsRequested(session, credentialsSupplied);
            }
        }

        private void GetSidFromDeviceFailure(string failure)
        {
            SignalFailed(failure);
        }

        /// <summary>
        /// A session already in the queue is skipped. The session being served has already left the
        /// queue, so a repeat request from it is queued again.
        /// </summary>
        private void FindSidFile(ISession session)
        {
            if (_sessionsWaitingForSids.Contains(session))
            {
                return;
            }

            _sessionsWaitingForSids.Enqueue(session);

            if (_currentSessionWaitingForSid != null)
            {
                return;
            }

            FindNextSidFile();
        }

        /// <summary>
        /// Looks for a SID in three places, in order: the provider by ApplicationId, then the
        /// device itself, then the caller through RequestForSidDocument. Each resolved session
        /// moves on to the next by recursion. Example: with A and B queued, the provider finds A,
        /// so the method recurses to B; the provider and the device both fail for B, so the caller
        /// is asked and B stays current until ContinueWithSidDocument.
        /// </summary>
        private void FindNextSidFile()
        {
            _currentSessionWaitingForSid = null;

            if (_currentState == State.Cancelled || _sessionsWaitingForSids.Count == 0)
            {
                return;
            }

            ISidDocument sidDocument = null;

            try
            {
                // Don't dispose the sidDocument because the DeviceBuilder does not own it.
                // The caller owns it, and will be responsible for cleaning it up.
                _currentSessionWaitingForSid = _sessionsWaitingForSids.Dequeue();
                ISidDocumentProvider sidDocumentProvider = GetSidProvider();

                // Without a provider there is nothing to look up or read from the device with, so
                // the caller is asked directly.
                if (sidDocumentProvider == null)
                {
                    SignalRequestForSidDocument(_currentSessionWaitingForSid);
                    return;
                }

                sidDocument = sidDocumentProvider.GetSidDocument(_currentSessionWaitingForSid.ApplicationId);

                if (sidDocument != null)
                {
                    Trace.WriteLine("FoundSidDocument");
                    _currentSessionWaitingForSid.SidDocument = sidDocument;
                    FindNextSidFile();
                    return;
                }

                // A true return counts as handled, so the next session is served; errors from the
                // device read arrive through GetSidFromDeviceFailure and end the build.
                if (_currentSessionWaitingForSid.GetSidFromDevice(sidDocumentProvider, GetSidFromDeviceFailure))
                {
                    FindNextSidFile();
                    return;
                }

                SignalRequestForSidDocument(_currentSessionWaitingForSid);
            }
            catch (Exception ex)
            {
                // Only a document obtained in this call can be non-null here, and it is disposed
                // when a later step throws.
                if (sidDocument != null)
                {
                    sidDocument.Dispose();
                }

                Trace.WriteLine(ex.ToString());
                SignalFailed(ex.Message + "\nApplication ID: " + _currentSessionWaitingForSid.ApplicationId);
            }
        }

        private ISidDocumentProvider GetSidProvider()
        {
            if (_serviceProvider != null)
            {
                return (ISidDocumentProvider)_serviceProvider.GetService(typeof(ISidDocumentProvider));
            }

            return null;
        }

        private void SignalRequestForSidDocument(ISession session)
        {
            if (RequestForSidDocument != null)
            {
                RequestForSidDocument(session);
            }
        }

        /// <summary>
        /// Even when the assignment throws, FindNextSidFile still runs. After a failure the queue
        /// has already been cleared by SignalFailed, so it returns at once.
        /// </summary>
        public void ContinueWithSidDocument(ISidDocument sidDocument)
        {
            try
            {
                // Don't dispose the sidDocument because the DeviceBuilder does not own it.
                // The caller owns it, and will be responsible for cleaning it up.
                _currentSessionWaitingForSid.SidDocument = sidDocument;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                SignalFailed(ex.Message + "\nApplication ID: " + _currentSessionWaitingForSid.ApplicationId);
            }

            FindNextSidFile();
        }

        /// <summary>
        /// Listeners come off before Dispose, so this builder's SessionDisposed handler cannot
        /// react to sessions it disposes itself. The queue and the current session are cleared in
        /// every case.
        /// </summary>
        private void RemoveSessionReferences(bool disposeSessions)
        {
            foreach (ISession session in _network.Sessions)
            {
                RemoveListenersFrom(session);

                if (disposeSessions)
                {
                    session.Dispose();
                }
            }

            _sessionsWaitingForSids.Clear();
            _currentSessionWaitingForSid = null;
        }

        private void RemoveListenersFrom(ISession session)
        {
            session.Connected -= SessionConnected;
            session.Aborted -= SessionAborted;
            session.Disposed -= SessionDisposed;
            session.SidRequested -= FindSidFile;
            session.DeviceIdentityChanged -= UnexpectedDeviceIdChange;
            session.CredentialsRequested -= SignalCredentialsRequested;
        }

        /// <summary>
        /// With a remembered id, the first connected session whose DeviceNetworkId matches is used.
        /// On a single-device network, no match throws. On a multi-device network, no match does
        /// nothing, and a later SessionConnected retries. Without a remembered id, a single-device
        /// network with one session is chosen automatically, and anything else asks the caller.
        /// </summary>
        private void SelectDevice()
        {
            ISession[] sessions = _network.Sessions;

            if (_previouslyUsedDeviceNetworkId != null)
            {
                foreach (ISession session in sessions)
                {
                    if (_previouslyUsedDeviceNetworkId.Equals(session.DeviceNetworkId) && session.IsConnected)
                    {
                        // This device may be replaced in DeviceSelected when parameters are
                        // provided.
                        _device = _network.GetDevice(session);
                        DeviceSelected(new DeviceBinding(session, null));
                        return;
                    }
                }

                if (_network.IsSingleDeviceNetwork)
                {
                    throw new Exception("NetworkWizardUIController.SelectDevice: The DeviceNetworkId " + sessions[0].DeviceNetworkId + " does not match the previously used DeviceNetworkId " + _previouslyUsedDeviceNetworkId + ".  The connection is being closed.");
                }
            }
            else if (sessions.Length == 1 && _network.IsSingleDeviceNetwork)
            {
                _previouslyUsedDeviceNetworkId = sessions[0].DeviceNetworkId;
                DeviceSelected(new DeviceBinding(sessions[0], null));
            }
            else
            {
                SignalRequestToSelectDevice();
            }
        }

        private void SignalRequestToSelectDevice()
        {
            if (RequestToSelectDevice != null)
            {
                RequestToSelectDevice(_network);
            }
        }

        /// <summary>
        /// The id is remembered so that a later reconnect picks this device without asking again.
        /// </summary>
        public void ContinueWithDevice(DeviceBinding deviceBinding)
        {
            _previouslyUsedDeviceNetworkId = deviceBinding.Session.DeviceNetworkId;
            DeviceSelected(deviceBinding);
        }

        private void DeviceSelected(DeviceBinding binding)
        {
            if (_currentState == State.WaitForDeviceSelectResponse)
            {
                // A disconnected session only raises DeviceReconnecting; the state stays
                // WaitForDeviceSelectResponse, so the later SessionConnected selects it again.
                if (binding.Session.IsConnected == false)
                {
                    SignalDeviceReconnecting();
                    return;
                }

                // Moving out of WaitForDeviceSelectResponse here makes later calls, such as
                // further SessionConnected events, return without acting.
                _currentState = State.SelectionFinished;

                if (_provideParameters)
                {
                    try
                    {
                        // An existing device for this binding is used as it is; only a new one is
                        // created and hooked for security.
                        Device existingDevice = _network.GetDevice(binding);
                        _device = existingDevice ?? _network.CreateDevice(binding);

                        if (existingDevice == null && _device.SupportsSecurity)
                        {
                            _currentState = State.WaitForSecurityAuthentication;
                            _device.Security.AutoAuthenticated += SecurityInitialized;
                            _device.Security.CredentialsRequested += SecurityCredentialsRequested;
                        }

                        // The handler is attached before OpenParameterDocument so that a document
                        // delivered during that call is not missed.
                        _device.ParameterDocumentAvailable += ParameterDocumentAvailable;
                        _device.OpenParameterDocument();
                    }
                    catch (FormatException ex)
                    {
                        SignalFailed(ex.Message);
                    }
                }
                else
                {
                    SignalFinished(binding.Session, null);
                }
            }
        }

        private void SignalDeviceReconnecting()
        {
            if (DeviceReconnecting != null)
            {
                DeviceReconnecting(_network);
            }
        }

        /// <summary>
        /// The document is kept in both cases. While security is pending, finishing waits for
        /// ContinueWithSecurity, which then uses the stored document. If security completes first,
        /// the state is SecurityAuthenticated and this call finishes.
        /// </summary>
        private void ParameterDocumentAvailable(IParameterDocument parameterDocument)
        {
            if (_currentState != State.Finished)
            {
                _parameterDocument = parameterDocument;

                if (_currentState != State.WaitForSecurityAuthentication)
                {
                    SignalFinished(parameterDocument.Session, parameterDocument);
                }
            }
        }

        /// <summary>
        /// The continuation runs on the synchronizer through BeginInvoke. Both security handlers
        /// are removed there, so only the first of AutoAuthenticated and CredentialsRequested acts.
        /// </summary>
        private void SecurityInitialized(ISecurity security)
        {
            _synchronizer.BeginInvoke(
                (Action)delegate
                {
                    security.AutoAuthenticated -= SecurityInitialized;
                    security.CredentialsRequested -= SecurityCredentialsRequested;
                    ContinueWithSecurity();
                },
                null);
        }

        /// <summary>
        /// Both handlers are removed as in SecurityInitialized. A login is requested only for a
        /// network this builder connected; otherwise the state stays WaitForSecurityAuthentication
        /// until ContinueWithSecurity is called.
        /// </summary>
        private void SecurityCredentialsRequested(ISecurity security)
        {
            _synchronizer.BeginInvoke(
                (Action)delegate
                {
                    security.AutoAuthenticated -= SecurityInitialized;
                    security.CredentialsRequested -= SecurityCredentialsRequested;

                    if (_connectedNetwork)
                    {
                        SignalRequestForSecurityLogin();
                    }
                },
                null);
        }

        private void SignalRequestForSecurityLogin()
        {
            if (RequestForSecurityLogin != null)
            {
                RequestForSecurityLogin(_device);
            }
        }

        /// <summary>
        /// Called by the caller after a login, or internally after auto-authentication. It finishes
        /// only if the parameter document has already arrived; otherwise ParameterDocumentAvailable
        /// finishes later.
        /// </summary>
        public void ContinueWithSecurity()
        {
            if (_currentState == State.Finished)
            {
                return;
            }

            _currentState = State.SecurityAuthenticated;

            if (_parameterDocument != null)
            {
                SignalFinished(_parameterDocument.Session, _parameterDocument);
            }
        }

        private void NetworkConnectFailed(string deviceId)
        {
            SignalFailed(string.Format("Failed to connect to {0}. View the Diagnostics Log for more information.", deviceId));
        }

        /// <summary>
        /// The state becomes Finished before the callback runs, so later parameter-document or
        /// security events do nothing. Sessions are unhooked but not disposed.
        /// </summary>
        private void SignalFailed(string failure)
        {
            _network.SessionCreated -= SessionCreated;
            RemoveSessionReferences(false);
            _currentState = State.Finished;
            _failed(failure);
        }

        /// <summary>
        /// Sessions stay alive for the caller, who receives the network, the chosen session and the
        /// document, which is null when parameters were not requested. Only this builder's
        /// listeners are removed.
        /// </summary>
        private void SignalFinished(ISession session, IParameterDocument parameterDocument)
        {
            _network.SessionCreated -= SessionCreated;
            RemoveSessionReferences(false);
            _currentState = State.Finished;
            _finished(_network, session, parameterDocument);
        }
    }
}
