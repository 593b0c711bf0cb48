/*
 * Drives a firmware download to a device over an XCP session as a state machine in which the
 * IFirmware object and this loader call each other in turn. StartLoading checks programming
 * protection, and may ask for a security login, before handing control to _firmware.Load(this).
 * The firmware then calls PrepareForLoading, WriteSoftBoot, StartSoftBoot, Write (once per block)
 * and FinishLoad. Most of these send one connection operation, and its completion callback checks
 * the expected state, advances it and returns control through a firmware method. Verify and reset
 * end the sequence, and then the network is disconnected. A failed reply, or a session abort or
 * reconnect, goes through SignalFailed, which reports once to the caller's loadFailed callback.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Firmware;
using Obtanix.Xcp.Command;
using Obtanix.Xcp.Operation;

namespace Obtanix.Xcp
{
    public class FirmwareLoader : IFirmwareLoader
    {
        private Session _session;
        private INetwork _network;
        private IFirmware _firmware;

        /// <summary>
        /// The declaration order matters: StartedLoading compares states with &gt;, so new states
        /// must be placed by their position in the sequence.
        /// </summary>
        private enum State
        {
            Initial,
            WaitForStartLoadRequest,
            WaitForProgramPrepareReply,
            WaitForSoftBootLoadReply,
            SoftbootLoaded,
            WaitForProgramStartReply,
            SoftbootStarted,
            WaitForClearApplicationMemoryReply,
            WaitForLoadApplicationReply,
            ApplicationLoaded,
            WaitForProgramVerifyReply,
            WaitForProgramResetReply,
            LoadCancelledOrFailed,
            LoadSucceeded,
        }
        /// <summary>
        /// Each completion callback checks this with VerifyCurrentStateIs before acting, so a reply
        /// that arrives in an unexpected state throws InvalidOperationException and does not
        /// advance the load.
        /// </summary>
        private State _currentState;
        private Action<string> _firmwareLoadingStateChange;
        private Action<long> _firmwareWrite;
        private Action _loadFinished;
        private Action<string> _loadFailed;
        private Action<IProgrammingSecurityLoginOperationFactory> _requestSecurityLogIn;
        private Action _clearCachedDeviceNetworkId;
        private ProgramPrepare _programPrepare;
        private LoadSoftboot _loadSoftboot;
        private StartProgramming _startProgramming;
        private ClearApplicationMemory _clearApplicationMemory;
        private LoadApplication _loadApplication;
        private ProgramVerify _programVerify;
        /// <summary>
        /// Running total of the bytes reported by both the softboot and application operations
        /// through SignalFirmwareWrite. It is never reset, so the count reported to the caller
        /// includes the softboot bytes.
        /// </summary>
        private uint _loadedByteCount;
        private ProgrammingSecurityLoginOperationFactory _securityLoginOperationFactory;

        /// <summary>
        /// The session is cast to Session, so another ISession implementation throws
        /// InvalidCastException here. Abort and reconnect listeners are attached at once, so a lost
        /// connection moves the loader to the failed state even before StartLoading.
        /// </summary>
        public FirmwareLoader(IFirmware firmware, INetwork network, ISession session)
        {
            _firmware = firmware;
            _network = network;
            SetSession((Session)session);
            _currentState = State.WaitForStartLoadRequest;
        }

        public void Dispose()
        {
            DisposeReferences();
        }

        /// <summary>
        /// Clears the firmware, the progress callbacks and the session, but keeps _loadFailed so
        /// that SignalFailed can still report after calling this.
        /// </summary>
        void DisposeReferences()
        {
            _firmware = null;
            _firmwareLoadingStateChange = null;
            _firmwareWrite = null;
            RemoveSessionListeners();
            if (_session != null)
            {
                _session = null;
            }
        }

        void RemoveSessionListeners()
        {
            if (_session != null)
            {
                _session.Aborted -= SessionAborted;
                _session.Reconnecting -= SessionReconnecting;
            }
        }

        /// <summary>
        /// Listeners are removed from any earlier session first, so the loader is never subscribed
        /// to two sessions.
        /// </summary>
        void SetSession(Session session)
        {
            RemoveSessionListeners();
            _session = session;
            _session.Reconnecting += SessionReconnecting;
            _session.Aborted += SessionAborted;
        }

        void SessionReconnecting(ISession session)
        {
            NotifyConnectionLost();
        }

        void SessionAborted(ISession session)
        {
            NotifyConnectionLost();
        }

        /// <summary>
        /// Unhooks the session events before reporting, so that further abort or reconnect events
        /// from the same session are not delivered to this loader.
        /// </summary>
        void NotifyConnectionLost()
        {
            RemoveSessionListeners();
            SignalFailed("Connection with the device was lost.  The device application was partially loaded and may need to be reloaded.");
        }

        /// <summary>
        /// True once the prepare reply has succeeded. Because the states are compared by order, it
        /// is also true in LoadCancelledOrFailed and LoadSucceeded. For example,
        /// WaitForSoftBootLoadReply gives true and WaitForProgramPrepareReply gives false.
        /// </summary>
        public bool StartedLoading
        {
            get
            {
                return _currentState > State.WaitForProgramPrepareReply;
            }
        }

        public bool ApplicationIsRunning
        {
            get
            {
                return true; 
            }
        }

        /// <summary>
        /// Allowed only once, from WaitForStartLoadRequest; a second call throws. The callbacks are
        /// stored first because every later step reports through them asynchronously. If the
        /// session has security, the protection query decides between a login request and loading.
        /// A failure of that query goes straight to SignalFailed.
        /// </summary>
        public void StartLoading(Action loadFinished, Action<string> loadFailed, Action<string> firmwareLoadingStateChange, Action<IProgrammingSecurityLoginOperationFactory> requestSecurityLogIn, Action<long> firmwareWrite, Action clearCachedDeviceNetworkId)
        {
            VerifyCurrentStateIs(State.WaitForStartLoadRequest);

            _loadFailed = loadFailed;
            _loadFinished = loadFinished;
            _firmwareLoadingStateChange = firmwareLoadingStateChange;
            _firmwareWrite = firmwareWrite;
            _clearCachedDeviceNetworkId = clearCachedDeviceNetworkId;
            _requestSecurityLogIn = requestSecurityLogIn;

            if (_session.Security != null)
            {
                ((SecurityBase)_session.Security).GetIsProgrammingProtected(ProgrammingProtected, SignalFailed);
            }
            else
            {
                _firmware.Load(this);
            }
        }

        /// <summary>
        /// When programming is protected, the caller receives a login factory and must call
        /// ContinueLoadAfterSecurityLogin afterwards; nothing here resumes the load by itself.
        /// </summary>
        void ProgrammingProtected(bool isProgrammingProtected)
        {
            if (isProgrammingProtected)
            {
                _securityLoginOperationFactory = new ProgrammingSecurityLoginOperationFactory(_session);
                _requestSecurityLogIn(_securityLoginOperationFactory);
            }
            else
            {
                _firmware.Load(this);
            }
        }

        /// <summary>
        /// The address range is not used; this only checks that the connection allows loading
        /// before letting the firmware continue.
        /// </summary>
        public void PrepareForLoading(uint beginAddress, uint endAddress)
        {
            if (!_session.Connection.SupportsApplicationLoading)
            {
                SignalFailed("The device does not support application loading.");
            }
            else
            {
                _firmware.PrepareFinished();
            }
        }

        public void ContinueLoadAfterSecurityLogin()
        {
            _firmware.Load(this);
        }

        /// <summary>
        /// The softboot operation is built here but not run yet. ProgramPrepare is sent first, and
        /// ProgramPrepareFinished starts _loadSoftboot only if the prepare succeeds. The prepare
        /// length comes from data.Length, not from byteCount.
        /// </summary>
        public void WriteSoftBoot(uint address, byte[] data, int byteCount)
        {
            _loadSoftboot = new LoadSoftboot(address, _session.Connection.IsLittleEndian, _session.Connection.MaximumBlockSize, _session.Connection.MinimumBlockSeperationTime, data, SignalFirmwareWrite, LoadSoftbootFinished);
            _currentState = State.WaitForProgramPrepareReply;
            _programPrepare = new ProgramPrepare((ushort)data.Length, address, _session.SidDocument.XcpApplicationProtocolConfiguration);
            SignalFirmwareLoadingStateChanged("Preparing Device Memory...");
            _session.Connection.Execute(new SingleCommandOperation(_programPrepare, ProgramPrepareFinished));
        }

        /// <summary>
        /// Completion callback for ProgramPrepare. On success it sends the softboot operation built
        /// in WriteSoftBoot.
        /// </summary>
        void ProgramPrepareFinished(XcpOperation operation)
        {
            VerifyCurrentStateIs(State.WaitForProgramPrepareReply);
            if (!operation.DidSucceed)
            {
                SignalFailed("Error preparing programming.");
            }
            else
            {
                _currentState = State.WaitForSoftBootLoadReply;
                SignalFirmwareLoadingStateChanged("Loading softboot...");
                _session.Connection.Execute(_loadSoftboot);
            }
        }

        /// <summary>
        /// On success this hands control back to the firmware through WriteFinished, which is
        /// expected to lead to StartSoftBoot.
        /// </summary>
        void LoadSoftbootFinished(XcpOperation operation)
        {
            VerifyCurrentStateIs(State.WaitForSoftBootLoadReply);
            if (!operation.DidSucceed)
            {
                SignalFailed("Error loading softboot.");
            }
            else
            {
                _currentState = State.SoftbootLoaded;
                _firmware.WriteFinished();
            }
        }

        /// <summary>
        /// Unlike the other steps, this does not check the current state. The softboot is started
        /// at the address it was loaded to, so WriteSoftBoot must have run first.
        /// </summary>
        public void StartSoftBoot()
        {
            SignalFirmwareLoadingStateChanged("Starting softboot...");
            _currentState = State.WaitForProgramStartReply;
            _startProgramming = new StartProgramming(_loadSoftboot.Address, StartProgrammingFinished);
            _session.Connection.Execute(_startProgramming);
        }

        /// <summary>
        /// The command can succeed and still fail the load. BlockTransferSupported comes from the
        /// StartProgramming reply, and without master block mode the application blocks cannot be
        /// sent.
        /// </summary>
        void StartProgrammingFinished(XcpOperation operation)
        {
            VerifyCurrentStateIs(State.WaitForProgramStartReply);
            if (!operation.DidSucceed)
            {
                SignalFailed("Error starting softboot.");
            }
            else if (!_startProgramming.BlockTransferSupported)
            {
                System.Diagnostics.Trace.WriteLine("Application loading failed because the device does not support master block mode.", "XCP");
                SignalFailed("The device does not support application loading.");
            }
            else
            {
                _currentState = State.SoftbootStarted;
                _firmware.SoftbootStarted();
            }
        }

        /// <summary>
        /// Handles one application block per call. Memory for exactly data.Length bytes from
        /// address is cleared before the block is sent, and the load operation is given the
        /// StartProgramming operation from the softboot start.
        /// </summary>
        public void Write(uint address, byte[] data, int byteCount)
        {
            VerifyCurrentStateIs(State.SoftbootStarted);
            SignalFirmwareLoadingStateChanged("Preparing Device Memory...");
            _loadApplication = new LoadApplication(address, _startProgramming, data, SignalFirmwareWrite, LoadApplicationFinished);

            _clearApplicationMemory = new ClearApplicationMemory(address, (uint)data.Length, ClearApplicationMemoryFinished);
            _currentState = State.WaitForClearApplicationMemoryReply;
            _session.Connection.Execute(_clearApplicationMemory);
        }

        void ClearApplicationMemoryFinished(XcpOperation operation)
        {
            VerifyCurrentStateIs(State.WaitForClearApplicationMemoryReply);
            if (!operation.DidSucceed)
            {
                SignalFailed("Error clearing application memory.");
            }
            else
            {
                _currentState = State.WaitForLoadApplicationReply;
                SignalFirmwareLoadingStateChanged("Loading application...");
                _session.Connection.Execute(_loadApplication);
            }
        }

        /// <summary>
        /// Closes the block loop. If blocks remain, the state returns to SoftbootStarted so the
        /// next Write passes its check. If all are loaded, it moves to ApplicationLoaded, which
        /// FinishLoad requires. In both cases WriteFinished gives control back to the firmware.
        /// </summary>
        void LoadApplicationFinished(XcpOperation operation)
        {
            VerifyCurrentStateIs(State.WaitForLoadApplicationReply);
            if (!operation.DidSucceed)
            {
                SignalFailed("Error loading application.");
            }
            else
            {
                if (_firmware.AllBlocksLoaded())
                {
                    _currentState = State.ApplicationLoaded;
                }
                else
                {
                    _currentState = State.SoftbootStarted;
                }
                _firmware.WriteFinished();
            }
        }

        public void FinishLoad()
        {
            VerifyCurrentStateIs(State.ApplicationLoaded);
            _programVerify = new ProgramVerify(_session.SidDocument.XcpApplicationProtocolConfiguration);
            SignalFirmwareLoadingStateChanged("Verifying application...");
            _currentState = State.WaitForProgramVerifyReply;
            _session.Connection.Execute(new SingleCommandOperation(_programVerify, ProgramVerifyFinished));
        }

        /// <summary>
        /// Reconnecting is unhooked during the reset so that a reconnect caused by the reset is not
        /// reported as a lost connection. Aborted stays hooked.
        /// </summary>
        void ProgramVerifyFinished(XcpOperation operation)
        {
            VerifyCurrentStateIs(State.WaitForProgramVerifyReply);
            if (!operation.DidSucceed)
            {
                SignalFailed("Error verifying application.");
            }
            else
            {
                SignalFirmwareLoadingStateChanged("Resetting application...");
                _currentState = State.WaitForProgramResetReply;
                _session.Reconnecting -= SessionReconnecting;
                _session.Reset((result) => ProgramResetFinished(result));
            }
        }

        /// <summary>
        /// Reconnecting is reattached before the result is checked, so it is restored on both the
        /// failure and the success path.
        /// </summary>
        void ProgramResetFinished(SessionRequestResult result)
        {
            VerifyCurrentStateIs(State.WaitForProgramResetReply);
            _session.Reconnecting += SessionReconnecting;
            if (result != SessionRequestResult.Success)
            {
                SignalFailed("Error resetting application.");
            }
            else
            {
                // The session is released and the network disconnected before the state becomes
                // LoadSucceeded and _loadFinished is called.
                Disconnect();

                _currentState = State.LoadSucceeded;
                if (_loadFinished != null)
                    _loadFinished();
            }
        }

        /// <summary>
        /// Disconnects the whole network, not just this session, and only when the network still
        /// has at least one session.
        /// </summary>
        void Disconnect()
        {
            RemoveSessionListeners();
            _session = null;
            if (_network != null)
            {
                if (_network.Sessions.Length > 0)
                    _network.Disconnect();
            }
        }

        /// <summary>
        /// Called with each chunk's byte count and reports the total so far. For example, chunks of
        /// 256 and then 128 bytes report 256 and then 384.
        /// </summary>
        void SignalFirmwareWrite(uint byteCount)
        {
            _loadedByteCount += byteCount;
            if (_firmwareWrite != null)
                _firmwareWrite((long)_loadedByteCount);
        }

        void SignalFirmwareLoadingStateChanged(string message)
        {
            if (_firmwareLoadingStateChange != null)
                _firmwareLoadingStateChange(message);
        }

        /// <summary>
        /// Public so the firmware can also fail the load. The state is set before cleanup, and
        /// _loadFailed is cleared after use, so a later failure is not reported to the caller a
        /// second time.
        /// </summary>
        public void SignalFailed(string failure)
        {
            _currentState = State.LoadCancelledOrFailed;
            DisposeReferences();
            if (_loadFailed != null)
            {
                _loadFailed(failure);
                _loadFailed = null;
            }
        }

        /// <summary>
        /// Throws an InvalidOperationException without a message.
        /// </summary>
        void VerifyCurrentStateIs(State expectedState)
        {
            if (_currentState != expectedState)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
