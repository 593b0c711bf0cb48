// Loads SCP firmware into a Servlink device: locks device I/O (Shutdown), enters programming mode for the
// address range, writes each block to program memory, then ends programming mode.
using System;
using Obtanix.DataAccess.Security;
using Obtanix.Firmware;
using Obtanix.Servlink.Parameter;
using Obtanix.Servlink.Request.Programming;

namespace Obtanix.Servlink
{
    public class FirmwareLoader : IFirmwareLoader
    {
        private enum State
        {
            WaitForStartLoadRequest,
            WaitForShutdownReply,
            WaitForBeginProgrammingReply,
            ProgrammingStarted,
            WaitForWriteReply,
            WaitForEndProgrammingReply,
            LoadCancelledOrFailed,
            LoadSucceeded
        }

        private IFirmware _firmware;
        private ISession _session;
        private State _currentState = State.WaitForStartLoadRequest;
        private ShutdownOperation _shutdownOperation;
        private uint _beginAddress;
        private uint _endAddress;
        private int _byteCount;
        private Action _loadFinished;
        private Action<string> _loadFailed;
        private Action<string> _loadingStateChange;
        private Action<long> _firmwareWrite;

        public FirmwareLoader(IFirmware firmware, DataAccess.INetwork network, ISession session)
        {
            _firmware = firmware;
            _session = session;
            _session.Reconnecting += SessionLost;
            _session.Aborted += SessionLost;
        }

        public void Dispose()
        {
            DisposeReferences();
        }

        /// <summary>
        /// True once the device has been asked to stop its application for programming.
        /// </summary>
        public bool StartedLoading
        {
            get { return _currentState > State.WaitForStartLoadRequest; }
        }

        public bool ApplicationIsRunning
        {
            get { return true; }
        }

        public void StartLoading(Action loadFinished, Action<string> loadFailed, Action<string> loadingStateChange,
            Action<IProgrammingSecurityLoginOperationFactory> requestSecurityLogIn, Action<long> firmwareWrite, Action clearCachedDeviceNetworkId)
        {
            VerifyCurrentStateIs(State.WaitForStartLoadRequest);
            _loadFinished = loadFinished;
            _loadFailed = loadFailed;
            _loadingStateChange = loadingStateChange;
            _firmwareWrite = firmwareWrite;
            _firmware.Load(this);
        }

        public void ContinueLoadAfterSecurityLogin()
        {
            _firmware.Load(this);
        }

        public void PrepareForLoading(uint beginAddress, uint endAddress)
        {
            VerifyCurrentStateIs(State.WaitForStartLoadRequest);
            _beginAddress = beginAddress;
            _endAddress = endAddress;
            _currentState = State.WaitForShutdownReply;
            SignalLoadingStateChanged("Preparing Device Memory...");
            _shutdownOperation = new ShutdownOperation(ShutdownFinished, SignalFailed, _session);
        }

        private void ShutdownFinished()
        {
            VerifyCurrentStateIs(State.WaitForShutdownReply);
            _currentState = State.WaitForBeginProgrammingReply;
            _session.Connection.Send(new BeginProgramming(_beginAddress, _endAddress, BeginProgrammingFinished));
        }

        private void BeginProgrammingFinished(Request.Request request)
        {
            VerifyCurrentStateIs(State.WaitForBeginProgrammingReply);
            if (!request.DidSucceed)
            {
                SignalFailed(request.IsSecurityLockout
                    ? "The current security level is not authorized to program the device."
                    : "Error preparing programming.");
                return;
            }
            _currentState = State.ProgrammingStarted;
            SignalLoadingStateChanged("Loading application...");
            _firmware.PrepareFinished();
        }

        public void Write(uint address, byte[] data, int byteCount)
        {
            VerifyCurrentStateIs(State.ProgrammingStarted);
            _byteCount = byteCount;
            _currentState = State.WaitForWriteReply;
            _session.Connection.Send(new WriteToProgramMemory(address, data, WriteFinished));
        }

        private void WriteFinished(Request.Request request)
        {
            VerifyCurrentStateIs(State.WaitForWriteReply);
            if (!request.DidSucceed)
            {
                SignalFailed("Error loading application.  The device application was partially loaded and may need to be reloaded.");
                return;
            }
            _currentState = State.ProgrammingStarted;
            if (_firmwareWrite != null) _firmwareWrite(_byteCount);
            _firmware.WriteFinished();
        }

        public void WriteSoftBoot(uint address, byte[] data, int byteCount)
        {
            throw new NotSupportedException();
        }

        public void StartSoftBoot()
        {
            throw new NotSupportedException();
        }

        public void FinishLoad()
        {
            VerifyCurrentStateIs(State.ProgrammingStarted);
            _currentState = State.WaitForEndProgrammingReply;
            SignalLoadingStateChanged("Resetting application...");
            _session.Connection.Send(new EndProgramming(EndProgrammingFinished));
        }

        private void EndProgrammingFinished(Request.Request request)
        {
            VerifyCurrentStateIs(State.WaitForEndProgrammingReply);
            if (!request.DidSucceed)
            {
                SignalFailed("Error ending programming.");
                return;
            }
            _currentState = State.LoadSucceeded;
            Action loadFinished = _loadFinished;
            DisposeReferences();
            if (loadFinished != null) loadFinished();
        }

        private void SessionLost(DataAccess.ISession session)
        {
            SignalFailed("Connection with the device was lost.  The device application was partially loaded and may need to be reloaded.");
        }

        /// <summary>
        /// The failure callback runs at most once.
        /// </summary>
        public void SignalFailed(string failure)
        {
            _currentState = State.LoadCancelledOrFailed;
            DisposeReferences();
            if (_loadFailed != null)
            {
                var loadFailed = _loadFailed;
                _loadFailed = null;
                loadFailed(failure);
            }
        }

        private void SignalLoadingStateChanged(string message)
        {
            if (_loadingStateChange != null) _loadingStateChange(message);
        }

        private void DisposeReferences()
        {
            _firmware = null;
            if (_shutdownOperation != null)
            {
                _shutdownOperation.Dispose();
                _shutdownOperation = null;
            }
            if (_session != null)
            {
                _session.Reconnecting -= SessionLost;
                _session.Aborted -= SessionLost;
                _session = null;
            }
        }

        /// <summary>
        /// A late or repeated reply throws rather than moving the load on.
        /// </summary>
        private void VerifyCurrentStateIs(State expectedState)
        {
            if (_currentState != expectedState)
                throw new InvalidOperationException();
        }
    }
}
