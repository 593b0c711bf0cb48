/*
 * Drives a device firmware update as a state machine that the host steers through events and
 * public Continue methods. Start picks a loader factory by trying each known firmware file format
 * in turn, then asks whether settings should be preserved; the factory builds an update loader and
 * hands it back through SetUpdateLoader. With settings preserved, the running application's
 * settings are saved to a file and optionally converted. The firmware is then written, the device
 * is reconnected and the file is loaded back; without preservation only the firmware is written.
 * _currentState gates the steps, and the outcome reaches the host through the finished, failed or
 * cancelled callback given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Firmware;
using Obtanix.Servlink;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Update;
using Obtanix.VxService;
using Obtanix.Xcp;
using ISession = Obtanix.DataAccess.ISession;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// The procedure passes itself as the service provider to whichever loader factory it builds,
    /// together with SetUpdateLoader as the callback that delivers the finished loader.
    /// </summary>
    public class FirmwareUpdateProcedure : IDisposable, IUpdateLoaderFactoryServiceProvider
    {
        public delegate void RequestToConvertSettingsDelegate(SettingsFile settingsFile, ApplicationIdentifier appId);
        /// <summary>
        /// The host loads settingsFile into parameterDocument and must invoke finished for the
        /// procedure to complete; LoadSettings passes LoadSettingsFinished here.
        /// </summary>
        public delegate void RequestToLoadSettingsDelegate(SettingsFile settingsFile, IParameterDocument parameterDocument, Action finished);
        /// <summary>
        /// Consulted only when a session reconnects while settings are being loaded; returning true
        /// treats the reconnect as expected instead of as a lost connection.
        /// </summary>
        public delegate bool ResettingDuringSettingLoadDelegate();

        /// <summary>
        /// Steps roughly in the order they occur; LoadCancelledOrFailed and LoadSucceeded are
        /// terminal, while Initial is re-entered after an invalid or incompatible file so Start can
        /// be called again.
        /// </summary>
        private enum State
        {
            Initial,
            ValidatingFile,
            WaitForPreserveSettingsResponse,
            BuildingUpdateLoader,
            WaitForUpdateNotCompatibleReply,
            WaitForNetworkSelectResponse,
            WaitForNetworkAndSessionSelectResponse,
            WaitForSettingsSaveConnectReply,
            WaitForSettingsSaveParameterDocument,
            WaitForSettingsSaveReply,
            WaitForSettingsConversionReply,
            WaitForFirmwareLoadComplete,
            WaitForSettingsLoadConnectReply,
            WaitForSettingsLoadParameterDocument,
            WaitForSettingsLoadReply,
            LoadCancelledOrFailed,
            LoadSucceeded

        }

        /// <summary>
        /// Marshals work onto the host's thread: it defers the security login and is handed to the
        /// generic update loader factory and to the settings-notes step.
        /// </summary>
        private readonly ISynchronizeInvoke _synchronizer;

        /// <summary>
        /// Set by ContinueLoadWithNetwork or ContinueLoadWithNetworkAndSession and reused after the
        /// firmware write to reconnect for the settings load.
        /// </summary>
        private INetwork _network;
        /// <summary>
        /// First the device for the chosen session, later replaced by a device created on the
        /// reconnected network's first session.
        /// </summary>
        private Device _device;
        /// <summary>
        /// SetSession unsubscribes the previous session's Reconnecting and Aborted handlers before
        /// subscribing the new one.
        /// </summary>
        private ISession _session;
        /// <summary>
        /// File the settings are saved to before the write and loaded from after it;
        /// ContinueLoadWithConvertedSettings may swap in a converted file.
        /// </summary>
        private SettingsFile _settingsFile;
        /// <summary>
        /// Captured from the session before the firmware write, keyed by device id and SID
        /// specification, and replayed by AttemptSecurityLogin after reconnecting.
        /// </summary>
        private Dictionary<DeviceIdAndSidSpecification, object> _securityCredentials;

        private State _currentState = State.Initial;

        /// <summary>
        /// _loadFailed and _loadCancelled are nulled after their first call, so neither reaches the
        /// host twice.
        /// </summary>
        private Action _loadFinished;
        private Action<string> _loadFailed;
        private ResettingDuringSettingLoadDelegate _resettingDuringSettingLoad;
        private Action _loadCancelled;

        private SaveSettingsProcedure _saveSettingsProcedure;
        /// <summary>
        /// The state an asynchronous callback belongs to; SessionCreated and
        /// SettingsOperationParameterDocumentAvailable drop callbacks that arrive after
        /// _currentState has moved on, such as after a failure.
        /// </summary>
        private State _expectedSettingsState;
        /// <summary>
        /// Set by the host's answer to RequestForSettingsPreserve; BeginLoad and
        /// FirmwareLoadFinished use it to choose whether the save and reload steps run, and
        /// GetSessionCredentials uses it to decide whether credentials are kept.
        /// </summary>
        private bool _preserveSettings;

        /// <summary>
        /// Parameter document opened on the reconnected device, handed to the host for the settings
        /// load and cancelled by Dispose.
        /// </summary>
        private IParameterDocument _parameterDocument;

        /// <summary>
        /// The parsed firmware file; TotalUpdateSize feeds GettingProductInformation, and SidId
        /// decides whether the saved settings need conversion.
        /// </summary>
        private IUpdate _update;

        private IUpdateFactory _updateFactory;

        /// <summary>
        /// Delivered by the factory through SetUpdateLoader, which also starts the load.
        /// </summary>
        private IUpdateLoader _updateLoader;

        /// <summary>
        /// One-shot handlers for the reconnected session's Connected and SidRequested events; each
        /// clears itself on first run, so repeated events neither reopen the document nor request a
        /// SID again.
        /// </summary>
        private Action _sessionConnected;
        private Action _sessionSidRequested;

        /// <summary>
        /// Step to run once the reconnected device's parameter document is available and any
        /// security login has finished; FirmwareLoadFinished sets it to LoadSettings.
        /// </summary>
        private Action _settingsOperation;

        /// <summary>
        /// Callback from the factory's GetNetwork or GetNetworkAndSession request; BeginLoad nulls
        /// it, so a session chosen for the settings save goes to SaveSettings instead of back to
        /// the factory.
        /// </summary>
        private Action<INetwork, ISession> _setNetworkAndSession;

        /// <summary>
        /// Continuation the factory supplied with PlatformIdMismatch, run when the host
        /// acknowledges the mismatch.
        /// </summary>
        private Action _continueBuildWithIncompatibleUpdate;

        /// <summary>
        /// Raised before reconnecting for the settings load and also handed to the update loader,
        /// so the host can drop its cached network id for the device.
        /// </summary>
        public event Action ClearCachedDeviceNetworkId;

        public event Action FirmwareFileInvalid;

        public event Action FirmwareFileIncompatible;

        /// <summary>
        /// Answered by ContinueLoadWithSettingsPreserve or ContinueLoadWithoutSettingsPreserve.
        /// </summary>
        public event Action RequestForSettingsPreserve;

        /// <summary>
        /// Answered by ContinueLoadWithNetwork, which hands the network back to the factory.
        /// </summary>
        public event Action RequestForNetwork;

        /// <summary>
        /// Raised by BeginLoad when settings must be saved but no session exists yet; answered by
        /// ContinueLoadWithSession or ContinueLoadWithNetworkAndSession.
        /// </summary>
        public event Action RequestForSession;

        public event Action RequestForNetworkAndSession;

        public event SessionCredentialsRequiredDelegate CredentialsRequested;

        /// <summary>
        /// Carries _update.TotalUpdateSize once a network has been chosen.
        /// </summary>
        public event Action<long> GettingProductInformation;

        /// <summary>
        /// Answered by ContinueLoadAfterProductIdAcknowledge.
        /// </summary>
        public event Action UpdateCompatibilityMismatch;

        /// <summary>
        /// Forwarded from the save procedure; the host answers with ContinueLoadWithGroups.
        /// </summary>
        public event Action<IParameterDocument> ReadyForSettingsGroups;

        public event Action<long> SaveSettingsStarted;

        public event Action<long> SettingRead;

        /// <summary>
        /// Answered by ContinueLoadWithConvertedSettings.
        /// </summary>
        public event RequestToConvertSettingsDelegate RequestToConvertSettings;

        public event Action FirmwareLoadingStarted;

        public event Action<string> FirmwareLoadingStateChange;

        /// <summary>
        /// Passed to the update loader along with the other progress events; the host answers with
        /// ContinueLoadAfterSecurityLogin.
        /// </summary>
        public event Action<IProgrammingSecurityLoginOperationFactory> RequestForProgrammingLogin;

        public event Action<long> FirmwareWrite;

        /// <summary>
        /// Answered by ContinueWithSidDocument.
        /// </summary>
        public event Action<ISession> RequestForSidDocument;

        /// <summary>
        /// Raised when logging in with the stored credentials fails; the host answers with
        /// ContinueWithSecurity.
        /// </summary>
        public event Action<Device> RequestForSecurityLogin;

        public event RequestToLoadSettingsDelegate RequestToLoadSettings;

        /// <summary>
        /// Only stores the outcome callbacks, the reset query and the synchronizer; nothing happens
        /// until Start.
        /// </summary>
        public FirmwareUpdateProcedure(Action loadFinished, Action<string> loadFailed, Action loadCancelled,
                                       ResettingDuringSettingLoadDelegate resettingDuringSettingLoad, ISynchronizeInvoke synchronizer)
        {
            _loadFailed = loadFailed;
            _loadCancelled = loadCancelled;
            _loadFinished = loadFinished;
            _resettingDuringSettingLoad = resettingDuringSettingLoad;

            _synchronizer = synchronizer;
        }

        public void Dispose()
        {
            // Prevent a race condition with trying to load after cancelling
            _currentState = State.LoadCancelledOrFailed;
            // Stops any settings save still running on the parameter document before the
            // connection is dropped.
            if (_parameterDocument != null)
                _parameterDocument.CancelSave();
            // Disconnect has to run before DisposeReferences, because DisposeReferences clears
            // _session before it removes listeners; only this order detaches the session's Aborted
            // and Reconnecting handlers.
            Disconnect();
            DisposeReferences();
        }

        /// <summary>
        /// Releases the loader, the update, the save procedure and the network for this load
        /// attempt, nulling each field so a repeated call skips it.
        /// </summary>
        private void DisposeReferences()
        {
            if (_updateLoader != null)
            {
                _updateLoader.Dispose();
                _updateLoader = null;
            }

            if (_update != null)
            {
                _update.Dispose();
                _update = null;
            }

            _session = null;

            if (_saveSettingsProcedure != null)
            {
                _saveSettingsProcedure.Dispose();
                _saveSettingsProcedure = null;
            }

            if (_network != null)
            {
                RemoveNetworkListeners();
                // The network is disconnected only while it still holds sessions.
                if (_network.Sessions.Length > 0)
                    _network.Disconnect();
                _network = null;
            }

            _settingsFile = null;

            ClearDelegates();
        }

        /// <summary>
        /// Only the events named here lose their subscribers; the others, such as
        /// FirmwareLoadingStarted and CredentialsRequested, keep theirs.
        /// </summary>
        private void ClearDelegates()
        {
            ClearCachedDeviceNetworkId = null;
            FirmwareFileInvalid = null;
            RequestForSettingsPreserve = null;
            GettingProductInformation = null;
            UpdateCompatibilityMismatch = null;
            ReadyForSettingsGroups = null;
            SaveSettingsStarted = null;
            SettingRead = null;
            FirmwareLoadingStateChange = null;
            RequestForProgrammingLogin = null;
            FirmwareWrite = null;
            RequestForSidDocument = null;
            RequestForSecurityLogin = null;
            RequestToLoadSettings = null;
        }

        public AccountBasedSecurityCredentials AccountBasedSecurityCredentials { get; private set; }

        /// <summary>
        /// Valid only in Initial. The file is parsed synchronously, and the result is
        /// FirmwareFileInvalid (back to Initial), RequestForSettingsPreserve, or a failure.
        /// </summary>
        public void Start(string applicationFileName)
        {
            VerifyCurrentStateIs(State.Initial);

            _currentState = State.ValidatingFile;
            BuildUpdateLoaderFactory(applicationFileName);
        }

        private void SignalRequestForSettingsPreserve()
        {
            _currentState = State.WaitForPreserveSettingsResponse;
            if (RequestForSettingsPreserve != null)
                RequestForSettingsPreserve();
        }

        /// <summary>
        /// Both answers only record the choice and ask the factory to build; BeginLoad reads
        /// _preserveSettings once the loader arrives in SetUpdateLoader.
        /// </summary>
        public void ContinueLoadWithSettingsPreserve()
        {
            VerifyCurrentStateIs(State.WaitForPreserveSettingsResponse);

            _preserveSettings = true;

            _updateFactory.Build();
        }

        public void ContinueLoadWithoutSettingsPreserve()
        {
            VerifyCurrentStateIs(State.WaitForPreserveSettingsResponse);

            _preserveSettings = false;

            _updateFactory.Build();
        }

        /// <summary>
        /// Tries three firmware formats in a fixed order and moves on only when a parser throws
        /// FormatException: ScpFirmware with the Servlink factory, then the firmware inside a
        /// WAppDocument with the Xcp factory, then ImmutableUpdateInfo with the generic factory. If
        /// all three reject the file, it is reported invalid; any other exception from a parser or
        /// factory becomes a load failure.
        /// </summary>
        private void BuildUpdateLoaderFactory(string firmwareFileName)
        {
            try
            {
                try
                {
                    _update = new ScpFirmware(firmwareFileName);
                    _updateFactory = new Obtanix.Servlink.FirmwareLoaderFactory((IFirmware) _update, SetUpdateLoader, this);
                }
                catch (FormatException)
                {
                    try
                    {
                        _update = WAppDocument.Open(firmwareFileName).Firmware;
                        _updateFactory = new Obtanix.Xcp.FirmwareLoaderFactory((IFirmware) _update, SetUpdateLoader, this);
                    }
                    catch (FormatException)
                    {
                        // Datalinks are supposed to throw an error when an invalid SID is given.
                        // However, if a datalink open file dialog is used, the extension filter
                        // prevents selecting a different type of file.
                        try
                        {
                            _update = new ImmutableUpdateInfo(firmwareFileName);
                            _updateFactory = new UpdateLoaderFactory((ImmutableUpdateInfo) _update, SetUpdateLoader, this, _synchronizer);
                        }
                        catch (FormatException)
                        {
                            SignalFirmwareFileInvalid();
                            return;
                        }
                    }
                }

                // Reached only after one of the formats parsed and its factory was built.
                SignalRequestForSettingsPreserve();
            }
            catch (Exception e)
            {
                SignalFailed("An error occurred while loading the application.  The device application did not load.\n\nDetails:\n" + e.Message);
            }
        }

        /// <summary>
        /// Callback given to every factory; the loader is stored and the load starts immediately.
        /// </summary>
        private void SetUpdateLoader(IUpdateLoader updateLoader)
        {
            _updateLoader = updateLoader;
            BeginLoad();
        }

        /// <summary>
        /// Without preservation the firmware is written at once. With preservation the load fails
        /// if no application is running to read settings from, asks the host for a session if none
        /// was chosen while building, and otherwise saves the settings first.
        /// </summary>
        private void BeginLoad()
        {
            if (_preserveSettings)
            {
                if (!_updateLoader.ApplicationIsRunning)
                {
                    SignalFailed("There is no application running on the device, so settings cannot be saved.");
                    return;
                }

                if (_session == null)
                {
                    // Clearing the factory callback makes ContinueLoadWithNetworkAndSession start
                    // the settings save instead of handing the session back to the factory.
                    _setNetworkAndSession = null;
                    if (RequestForSession != null)
                        RequestForSession();
                }
                else
                    SaveSettings();
            }
            else
                LoadFirmware();
        }

        /// <summary>
        /// Reports the reason as a failure, not a cancellation; held references stay in place until
        /// Dispose.
        /// </summary>
        public void Cancel(string reason)
        {
            SignalFailed(reason);
        }

        /// <summary>
        /// The saved settings file is deleted unless settings are being restored, so a cancelled
        /// load leaves no partial file behind.
        /// </summary>
        public void UserCancelled()
        {
            if (_currentState != State.WaitForSettingsLoadConnectReply && _currentState != State.WaitForSettingsLoadParameterDocument &&
                _currentState != State.WaitForSettingsLoadReply &&
                _settingsFile != null && _settingsFile.FilePath != null && File.Exists(_settingsFile.FilePath))
                File.Delete(_settingsFile.FilePath);

            // The outcome depends on how far the load got: early states give a plain cancel, and
            // states after device writes began give a failure asking for a reload. Any state not
            // listed gets only the file deletion above.
            switch (_currentState)
            {
                case State.Initial:
                case State.WaitForPreserveSettingsResponse:
                case State.WaitForUpdateNotCompatibleReply:
                case State.WaitForNetworkAndSessionSelectResponse:
                case State.WaitForSettingsSaveReply:
                    SignalLoadCancelled();
                    break;
                case State.WaitForFirmwareLoadComplete:
                    // StartedLoading separates a cancel before the loader touched the device,
                    // which is a plain cancel, from a cancel during the write, which fails and
                    // then tears everything down through Dispose.
                    if (_updateLoader.StartedLoading)
                    {
                        Trace.WriteLine(" Application load failed: User cancelled during write.");
                        SignalFailed("The device application was partially loaded and may need to be reloaded.");
                        Dispose();
                    }
                    else
                        SignalLoadCancelled();
                    break;
                case State.WaitForSettingsLoadConnectReply:
                case State.WaitForSettingsLoadParameterDocument:
                case State.WaitForSettingsLoadReply:
                    Trace.WriteLine(" Application load failed: User cancelled during settings write.");
                    SignalFailed("The settings were partially loaded and may need to be reloaded.");
                    break;
            }
        }

        /// <summary>
        /// Unlike SignalFailed, this does not check for an earlier terminal state, and it releases
        /// the loader, update and network before notifying the host.
        /// </summary>
        private void SignalLoadCancelled()
        {
            _currentState = State.LoadCancelledOrFailed;
            DisposeReferences();
            if (_loadCancelled != null)
            {
                _loadCancelled();
                _loadCancelled = null;
            }
        }

        /// <summary>
        /// The first failure wins: later calls return because the state is already terminal. For
        /// example, after a user cancel during the settings load, a late NetworkConnectFailed never
        /// reaches _loadFailed. Nothing is disposed here; resources stay held until Dispose.
        /// </summary>
        private void SignalFailed(string failure)
        {
            if (_currentState == State.LoadCancelledOrFailed)
                return;

            _currentState = State.LoadCancelledOrFailed;
            if (_loadFailed != null)
            {
                _loadFailed(failure);
                _loadFailed = null;
            }
        }

        /// <summary>
        /// Returns to Initial so the host can call Start with another file.
        /// </summary>
        private void SignalFirmwareFileInvalid()
        {
            _currentState = State.Initial;
            if (FirmwareFileInvalid != null)
                FirmwareFileInvalid();
        }

        /// <summary>
        /// Answers the factory's GetNetwork request by reporting the update size and then giving
        /// the network back to the factory with no session.
        /// </summary>
        public void ContinueLoadWithNetwork(INetwork network)
        {
            _network = network;
            SignalGettingProductInformation();
            _setNetworkAndSession(network, null);
        }

        /// <summary>
        /// Answers RequestForSession for a settings save; the device is looked up on _network, so a
        /// network must already have been chosen while the factory was building.
        /// </summary>
        public void ContinueLoadWithSession(ISession session)
        {
            _device = _network.GetDevice(session);
            SetSession(session);
            SaveSettings();
        }

        /// <summary>
        /// Serves both the factory's GetNetworkAndSession request and BeginLoad's
        /// RequestForSession. _setNetworkAndSession tells the two apart, since it is null after
        /// BeginLoad clears it.
        /// </summary>
        public void ContinueLoadWithNetworkAndSession(INetwork network, ISession session)
        {
            _network = network;
            _device = network.GetDevice(session);
            SetSession(session);
            SignalGettingProductInformation();
            if (_setNetworkAndSession != null)
                _setNetworkAndSession(network, session);
            else
                SaveSettings();
        }

        private void SignalGettingProductInformation()
        {
            if (GettingProductInformation != null)
                GettingProductInformation(_update.TotalUpdateSize);
        }

        /// <summary>
        /// Moves the Reconnecting and Aborted handlers from the old session to the new one, so a
        /// replaced session can no longer fail the load.
        /// </summary>
        private void SetSession(ISession session)
        {
            if (_session != null)
            {
                _session.Reconnecting -= SessionReconnecting;
                _session.Aborted -= SessionAborted;
            }

            _session = session;
            _session.Reconnecting += SessionReconnecting;
            _session.Aborted += SessionAborted;
        }

        /// <summary>
        /// A reconnect is fatal except while the host is loading settings and
        /// _resettingDuringSettingLoad returns true; because || stops at the first true operand,
        /// the delegate is asked only in that state.
        /// </summary>
        private void SessionReconnecting(ISession session)
        {
            if (_currentState != State.WaitForSettingsLoadReply ||
                !_resettingDuringSettingLoad())
                NotifyConnectionLost();
        }

        private void SessionAborted(ISession session)
        {
            NotifyConnectionLost();
        }

        /// <summary>
        /// Listeners come off first, so the dropped session stops calling in. During a save, the
        /// message goes through the save procedure's Cancel; in other states SignalFailed reports
        /// it, worded for a partial settings load or a partial firmware load.
        /// </summary>
        private void NotifyConnectionLost()
        {
            RemoveNetworkListeners();
            Trace.WriteLine(" Application load failed: Connection lost.");
            if (_currentState == State.WaitForSettingsSaveReply)
                _saveSettingsProcedure.Cancel("Connection with the device was lost.  Settings were not saved.  The device application did not load.");
            else if (_currentState == State.WaitForSettingsLoadReply)
                SignalFailed("Connection with the device was lost.  The device application loaded but the settings were partially loaded and may need to be reloaded.");
            else
                SignalFailed("Connection with the device was lost.  The device application was partially loaded and may need to be reloaded.");
        }

        private void SignalFirmwareLoadingStateChanged(string message)
        {
            if (FirmwareLoadingStateChange != null)
                FirmwareLoadingStateChange(message);
        }

        /// <summary>
        /// Resets to Initial in the same way as an invalid file, so the host can pick another file.
        /// </summary>
        public void UpdateFileIncompatible()
        {
            _currentState = State.Initial;
            if (FirmwareFileIncompatible != null)
                FirmwareFileIncompatible();
        }

        /// <summary>
        /// Wraps the caller's callback so that, when settings are preserved, the credentials are
        /// also kept in AccountBasedSecurityCredentials. If CredentialsRequested has no subscriber,
        /// credentialsSupplied is never called.
        /// </summary>
        public void GetSessionCredentials(ISession session, Action<AccountBasedSecurityCredentials> credentialsSupplied)
        {
            if (CredentialsRequested != null)
                CredentialsRequested(session, delegate(AccountBasedSecurityCredentials credentials)
                                              {
                                                  if (_preserveSettings)
                                                      AccountBasedSecurityCredentials = credentials;
                                                  credentialsSupplied(credentials);
                                              });
        }

        /// <summary>
        /// Parks the factory's build until the host decides, and
        /// ContinueLoadAfterProductIdAcknowledge resumes it. The state stays
        /// WaitForUpdateNotCompatibleReply, which UserCancelled treats as a plain cancel.
        /// </summary>
        public void PlatformIdMismatch(Action continueBuild)
        {
            _currentState = State.WaitForUpdateNotCompatibleReply;
            _continueBuildWithIncompatibleUpdate = continueBuild;
            if (UpdateCompatibilityMismatch != null)
                UpdateCompatibilityMismatch();
        }

        public void ContinueLoadAfterProductIdAcknowledge()
        {
            _continueBuildWithIncompatibleUpdate();
        }

        public void StateChanged(string stateDescription)
        {
            SignalFirmwareLoadingStateChanged(stateDescription);
        }

        public void BuildFailure(string failure)
        {
            SignalFailed(failure);
        }

        /// <summary>
        /// Stores the factory's callback for ContinueLoadWithNetwork to complete;
        /// GetNetworkAndSession does the same for ContinueLoadWithNetworkAndSession.
        /// </summary>
        public void GetNetwork(Action<INetwork, ISession> setNetworkAndSession)
        {
            _currentState = State.WaitForNetworkSelectResponse;
            _setNetworkAndSession = setNetworkAndSession;
            if (RequestForNetwork != null)
                RequestForNetwork();
        }

        public void GetNetworkAndSession(Action<INetwork, ISession> setNetworkAndSession)
        {
            _currentState = State.WaitForNetworkAndSessionSelectResponse;
            _setNetworkAndSession = setNetworkAndSession;
            if (RequestForNetworkAndSession != null)
                RequestForNetworkAndSession();
        }

        /// <summary>
        /// Starts the reconnect that precedes a settings operation. Setting both the state and
        /// _expectedSettingsState lets callbacks from the new session be matched to this attempt.
        /// SessionCreated is hooked before Connect so that the session the connect creates is seen,
        /// and a connect failure goes to NetworkConnectFailed.
        /// </summary>
        private void PreSettingsOperationConnect(State settingsState, Action settingsOperation)
        {
            SignalFirmwareLoadingStateChanged("Reconnecting to the device application.");
            _currentState = settingsState;
            _expectedSettingsState = settingsState;
            _settingsOperation = settingsOperation;
            SignalToClearCachedDeviceNetworkId();
            _sessionConnected = SettingsOperationSessionConnected;
            _sessionSidRequested = SettingsOperationSessionSidRequested;
            _network.SessionCreated += SessionCreated;
            _network.Connect(true, NetworkConnectFailed);
        }

        /// <summary>
        /// Ignores sessions created after the state has moved on. The new session gets the
        /// lost-connection handlers through SetSession, plus the Connected and SidRequested hooks
        /// that drive the next step.
        /// </summary>
        private void SessionCreated(ISession session)
        {
            if (_currentState != _expectedSettingsState)
                return;

            SetSession(session);
            _session.Connected += SessionConnected;
            _session.SidRequested += SessionSidRequested;
        }

        /// <summary>
        /// Forwards to the one-shot action while it is still armed; later Connected events,
        /// including reconnects, do nothing.
        /// </summary>
        private void SessionConnected(ISession session, bool isReconnecting)
        {
            if (_sessionConnected != null)
                _sessionConnected();
        }

        private void SessionSidRequested(ISession session)
        {
            if (_sessionSidRequested != null)
                _sessionSidRequested();
        }

        /// <summary>
        /// Answers RequestForSidDocument by assigning the document to the current session.
        /// </summary>
        public void ContinueWithSidDocument(ISidDocument sidDocument)
        {
            _session.SidDocument = sidDocument;
        }

        /// <summary>
        /// Checks that the state still belongs to this reconnect, disarms itself and opens the
        /// parameter document in the next state: the save connect state leads to the save document
        /// state, and any other state to the load document state.
        /// </summary>
        private void SettingsOperationSessionConnected()
        {
            VerifyCurrentStateIs(_expectedSettingsState);
            _sessionConnected = null;
            OpenParameterDocumentForSettingsOperation(_currentState == State.WaitForSettingsSaveConnectReply ? State.WaitForSettingsSaveParameterDocument : State.WaitForSettingsLoadParameterDocument);
        }

        private void SettingsOperationSessionSidRequested()
        {
            VerifyCurrentStateIs(_expectedSettingsState);
            _sessionSidRequested = null;
            SignalRequestForSettingsOperationSidDocument();
        }

        /// <summary>
        /// Binds a new device to the network's first session; the handler is attached before
        /// OpenParameterDocument so an immediate answer is not missed.
        /// </summary>
        private void OpenParameterDocumentForSettingsOperation(State settingsState)
        {
            _currentState = settingsState;
            _expectedSettingsState = settingsState;
            _device = _network.CreateDevice(new DeviceBinding(_network.Sessions[0], null));
            _device.ParameterDocumentAvailable += SettingsOperationParameterDocumentAvailable;
            _device.OpenParameterDocument();
        }

        private void SignalRequestForSettingsOperationSidDocument()
        {
            if (RequestForSidDocument != null)
            {
                RequestForSidDocument(_session);
            }
        }

        /// <summary>
        /// Adopts the document's session as the watched session. Devices without security, or
        /// without a credentials requirement, run the settings operation at once; the others wait
        /// for CredentialsRequested.
        /// </summary>
        private void SettingsOperationParameterDocumentAvailable(IParameterDocument parameterDocument)
        {
            if (_currentState != _expectedSettingsState)
                return;

            _parameterDocument = parameterDocument;
            SetSession(_parameterDocument.Session);

            if (!_device.SupportsSecurity || !_device.Security.RequiresCredentials)
                _settingsOperation();
            else
                _device.Security.CredentialsRequested += SecurityCredentialsRequested;
        }

        /// <summary>
        /// Work moves onto the synchronizer's thread. Handlers come off first: the credentials
        /// request, so it is handled once; the document handler, so a repeat delivery is ignored;
        /// and Reconnecting, so a reconnect during login is not treated as a lost connection until
        /// ContinueWithSecurity re-adds it.
        /// </summary>
        private void SecurityCredentialsRequested(ISecurity security)
        {
            _synchronizer.BeginInvoke(new Action(delegate
                                                 {
                                                     security.CredentialsRequested -= SecurityCredentialsRequested;
                                                     _device.ParameterDocumentAvailable -= SettingsOperationParameterDocumentAvailable;
                                                     _session.Reconnecting -= SessionReconnecting;
                                                     AttemptSecurityLogin();
                                                 }), null);
        }

        /// <summary>
        /// Replays the credentials stored before the firmware write; success continues through
        /// ContinueWithSecurity, and failure asks the host to log in.
        /// </summary>
        private void AttemptSecurityLogin()
        {
            _device.Security.LogIn(_securityCredentials, ContinueWithSecurity, SecurityLoginFailed);
        }

        /// <summary>
        /// The failure text is discarded; the host is only asked for a login through
        /// RequestForSecurityLogin.
        /// </summary>
        private void SecurityLoginFailed(string failure)
        {
            SecurityLoginRequested();
        }

        private void SecurityLoginRequested()
        {
            SignalRequestForSecurityLogin();
        }

        private void SignalRequestForSecurityLogin()
        {
            if (RequestForSecurityLogin != null)
            {
                RequestForSecurityLogin(_device);
            }
        }

        /// <summary>
        /// Reached from a successful stored login or from the host after RequestForSecurityLogin;
        /// re-adds the Reconnecting handler removed in SecurityCredentialsRequested, then runs the
        /// settings operation.
        /// </summary>
        public void ContinueWithSecurity()
        {
            VerifyCurrentStateIs(_expectedSettingsState);
            _session.Reconnecting += SessionReconnecting;
            _settingsOperation();
        }

        /// <summary>
        /// Saves the device's settings to a new .wset file in the settings directory, named from
        /// the application id plus a local year-month-day hour.minute.second stamp, so each save
        /// gets its own file down to the second. Adding the current event delegates forwards only
        /// handlers attached before this call. Notes are answered automatically with none, groups
        /// come from the host, and a failure goes to SignalFailed.
        /// </summary>
        private void SaveSettings()
        {
            _currentState = State.WaitForSettingsSaveReply;

            _settingsFile = new SettingsFile(ApplicationProperties.Singleton.SettingsFileDirectory + "\\" + _session.ApplicationId.AsFilenameWithoutExtension +
                                             " " + DateTime.Now.ToString("yyyy-MMM-dd HH.mm.ss") + ".wset");

            _saveSettingsProcedure = new SaveSettingsProcedure(_device.ParameterDocument, _settingsFile, true, false, delegate { SaveSettingsFinished(); }, SignalFailed);
            _saveSettingsProcedure.ReadyForGroups += ReadyForSettingsGroups;
            _saveSettingsProcedure.SaveStarted += SaveSettingsStarted;
            _saveSettingsProcedure.SettingRead += SettingRead;
            _saveSettingsProcedure.ReadyForNotes += ReadyForSettingsNotes;
            _saveSettingsProcedure.Start();
        }

        public void ContinueLoadWithGroups(ICollection<GroupDescriptor> groups)
        {
            _saveSettingsProcedure.ContinueSaveWithGroups(groups);
        }

        private void ReadyForSettingsNotes()
        {
            _saveSettingsProcedure.ContinueSaveWithNotes(null, _synchronizer);
        }

        /// <summary>
        /// The save procedure is released before moving on. An update with no SID id skips
        /// conversion; otherwise the host converts the file for the new firmware's SID and answers
        /// with ContinueLoadWithConvertedSettings.
        /// </summary>
        private void SaveSettingsFinished()
        {
            VerifyCurrentStateIs(State.WaitForSettingsSaveReply);
            _saveSettingsProcedure.Dispose();
            _saveSettingsProcedure = null;

            if (String.IsNullOrEmpty(_update.SidId))
                // The version 1 Flash does not have any info.  So loading
                // must proceed directly with a save -- not exit.
                LoadFirmware();
            else
            {
                _currentState = State.WaitForSettingsConversionReply;
                if (RequestToConvertSettings != null)
                    RequestToConvertSettings(_settingsFile, new ApplicationIdentifier(_update.SidId, ".sid"));
            }
        }

        public void ContinueLoadWithConvertedSettings(SettingsFile settingsFile)
        {
            _settingsFile = settingsFile;
            LoadFirmware();
        }

        /// <summary>
        /// Enters WaitForFirmwareLoadComplete and drops the old session while keeping its login
        /// credentials, then starts the loader. The event fields are passed as values, so the
        /// loader calls only the handlers subscribed at this moment.
        /// </summary>
        private void LoadFirmware()
        {
            SignalLoadingFirmware();
            RemoveNetworkListenersAndStoreCredentials();
            _updateLoader.StartLoading(FirmwareLoadFinished, SignalFailed, FirmwareLoadingStateChange, RequestForProgrammingLogin, FirmwareWrite, ClearCachedDeviceNetworkId);
        }

        /// <summary>
        /// Credentials are kept only when the session logged in with them, stored as one entry for
        /// this device and SID specification.
        /// </summary>
        private void RemoveNetworkListenersAndStoreCredentials()
        {
            RemoveNetworkListeners();
            if (_session != null)
            {
                if (_session.IsLoggedInWithCredentials)
                {
                    _securityCredentials = new Dictionary<DeviceIdAndSidSpecification, object>();
                    _securityCredentials.Add(new DeviceIdAndSidSpecification(_session.DeviceId, _session.SidDocument.Specification), _session.Security.LastLoginCredentials);
                }
                _session = null;
            }
        }

        private void SignalLoadingFirmware()
        {
            _currentState = State.WaitForFirmwareLoadComplete;
            if (FirmwareLoadingStarted != null)
                FirmwareLoadingStarted();
        }

        public void ContinueLoadAfterSecurityLogin()
        {
            _updateLoader.ContinueLoadAfterSecurityLogin();
        }

        private void FirmwareLoadFinished()
        {
            // Prevent issues from a session reconnect which returns querying a version before the firmware was loaded
            if (_currentState == State.LoadCancelledOrFailed)
                return;

            VerifyCurrentStateIs(State.WaitForFirmwareLoadComplete);

            // Without preserved settings the update is complete; otherwise the procedure
            // reconnects and runs LoadSettings once the parameter document is ready.
            if (!_preserveSettings)
                SignalFinished();
            else
                PreSettingsOperationConnect(State.WaitForSettingsLoadConnectReply, LoadSettings);
        }

        /// <summary>
        /// This reports through SignalFailed, so only the first failure is reported.
        /// </summary>
        private void NetworkConnectFailed(string deviceId)
        {
            RemoveNetworkListeners();
            Trace.WriteLine(" Application load falied: Unable to connect to device.");
            SignalFailed("Unable to connect to device " + deviceId + ". Try again later.");
        }

        /// <summary>
        /// Clears listeners while _session is still set, then drops the session, and disconnects
        /// the network only if it holds sessions.
        /// </summary>
        private void Disconnect()
        {
            RemoveNetworkListeners();
            _session = null;
            if (_network != null && _network.Sessions.Length > 0)
                _network.Disconnect();
        }

        private void RemoveNetworkListeners()
        {
            if (_device != null)
                _device.ParameterDocumentAvailable -= SettingsOperationParameterDocumentAvailable;
            if (_network != null)
                _network.SessionCreated -= SessionCreated;
            if (_session != null)
            {
                _session.Aborted -= SessionAborted;
                _session.Reconnecting -= SessionReconnecting;
            }
        }

        /// <summary>
        /// Disconnects before calling _loadFinished; the remaining references are left for Dispose.
        /// </summary>
        private void SignalFinished()
        {
            _currentState = State.LoadSucceeded;
            Disconnect();
            if (_loadFinished != null)
                _loadFinished();
        }

        private void SignalToClearCachedDeviceNetworkId()
        {
            if (ClearCachedDeviceNetworkId != null)
                ClearCachedDeviceNetworkId();
        }

        /// <summary>
        /// The host loads the file and calls LoadSettingsFinished when done; a session reconnect in
        /// this state is checked against _resettingDuringSettingLoad.
        /// </summary>
        private void LoadSettings()
        {
            _currentState = State.WaitForSettingsLoadReply;
            if (RequestToLoadSettings != null)
                RequestToLoadSettings(_settingsFile, _parameterDocument, LoadSettingsFinished);
        }

        /// <summary>
        /// The settings file is deleted only after a successful load; if the load fails, it stays
        /// on disk.
        /// </summary>
        private void LoadSettingsFinished()
        {
            VerifyCurrentStateIs(State.WaitForSettingsLoadReply);
            File.Delete(_settingsFile.FilePath);
            SignalFinished();
        }

        /// <summary>
        /// Guards the steps that must follow a specific state; an out-of-order call throws
        /// InvalidOperationException with no message.
        /// </summary>
        private void VerifyCurrentStateIs(State expectedState)
        {
            if (_currentState != expectedState)
                throw new InvalidOperationException();
        }
    }
}
