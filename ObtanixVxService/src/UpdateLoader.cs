/*
 * Drives a device update through a linear state machine. StartLoading drops the application
 * network, optionally stops the running application, then copies the update over FTP to the first
 * host recorded on the owned TcpNetwork, and finally runs at most one post-load action: restart,
 * reboot or start the application. The completion callbacks of the stop, reset, reboot and start
 * operations return early once a failure has set LoadCancelledOrFailed, and otherwise require the
 * state their step set. Session Reconnecting and Aborted events become failures. Success and
 * failure both disconnect and detach listeners; failure also disposes and reports through the
 * failure callback.
 */
using System;
using System.Threading;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Firmware;
using Obtanix.Tcp;
using Obtanix.Update;
using Obtanix.VxService.Commands;
using Obtanix.VxService.Operations;

namespace Obtanix.VxService
{
    public class UpdateLoader : IDisposable, IUpdateLoader
	{
		/// <summary>
		/// Declaration order matters: StartedLoading compares with &gt;, so every state after
		/// WaitForStopOperationFinished counts as started, including both terminal states.
		/// </summary>
		private enum State
		{
			Initial,
			WaitForStopOperationFinished,
			WaitForUpdateReply,
			WaitForApplicationStartReply,
			WaitForResetApplicationReply,
			WaitForRebootReply,
			WaitForConnectionAfterPostLoadReboot,
            LoadCancelledOrFailed,
            LoadSucceeded
        }

		/// <summary>
		/// Owned by this loader and disposed by Dispose; its properties supply the FTP host in
		/// UpdateAsync.
		/// </summary>
		private TcpNetwork _network;
		private Session _session;
		private INetwork _applicationNetwork;
		private ImmutableUpdateInfo _updateInfo;
		private AccountBasedSecurityCredentials _securityCredentials;
		private State _currentState = State.Initial;
		private Action<string> _loadingStateChange;
		private Action<long> _firmwareWrite;
		private Action _loadFinished;
		private Action<string> _loadFailed;
		/// <summary>
		/// Its token is passed to UpdateOperation.Execute.
		/// </summary>
		private CancellationTokenSource _cancelSource = new CancellationTokenSource();
        private readonly System.ComponentModel.ISynchronizeInvoke _synchronizingObject;
        /// <summary>
        /// Running total of reported progress, passed to the firmware-write callback.
        /// </summary>
        private long _updateBytesWritten = 0;



		/// <summary>
		/// InitializeSession subscribes at once, so a connection loss before StartLoading already
		/// runs SignalFailed; StartLoading then throws InvalidOperationException because the state
		/// is no longer Initial.
		/// </summary>
		public UpdateLoader(ImmutableUpdateInfo updateInfo, TcpNetwork network, ISession session, INetwork applicationNetwork, AccountBasedSecurityCredentials securityCredentials, System.ComponentModel.ISynchronizeInvoke synchronizingObject)
		{
			_updateInfo = updateInfo;
			_network = network;
			InitializeSession(session);
			_applicationNetwork = applicationNetwork;
            _securityCredentials = securityCredentials;
            _synchronizingObject = synchronizingObject;
		}

		/// <summary>
		/// Leaves _loadFinished and _loadFailed set, which lets SignalFailed still report after
		/// calling this.
		/// </summary>
		public void Dispose()
		{
			_updateInfo = null;
			_loadingStateChange = null;
			_firmwareWrite = null;
			if (_network != null)
			{
				_network.Dispose();
				_network = null;
			}
		}

		public bool StartedLoading { get { return _currentState > State.WaitForStopOperationFinished; } }

		public bool ApplicationIsRunning 
		{
			get
			{
				return ((_session != null) && (_session.ApplicationStatus == GetAppStatus.State.Running));
			}
		}

		/// <summary>
		/// Detaches from the previous session first so handlers are not attached twice; the
		/// explicit cast throws InvalidCastException for an ISession that is not a Session, while
		/// null is accepted.
		/// </summary>
		private void InitializeSession(ISession session)
		{
			RemoveSessionListeners();
            _session = (Session)session;
			if (_session != null)
            {
				_session.Reconnecting += SessionAbortedOrReconnecting;
				_session.Aborted += SessionAbortedOrReconnecting;
                _session.CredentialsRequested += SessionCredentialsRequested;
            }
		}

        /// <summary>
        /// Answers every credential request with the credentials given at construction, which may
        /// be null.
        /// </summary>
        private void SessionCredentialsRequested(ISession session, Action<AccountBasedSecurityCredentials> credentialsSupplied)
        {
	        credentialsSupplied(_securityCredentials);
        }

		/// <summary>
		/// The network is only disconnected here; it is disposed by Dispose.
		/// </summary>
		private void Disconnect()
		{
			RemoveSessionListeners();
			_session = null;
			if (_network != null)
            {
                _network.Disconnect();
            }
		}



        private void RemoveSessionListeners()
		{
			if (_session != null)
			{
				_session.Reconnecting -= SessionAbortedOrReconnecting;
				_session.Aborted -= SessionAbortedOrReconnecting;
			    _session.CredentialsRequested -= SessionCredentialsRequested;
            }
		}

		private void SessionAbortedOrReconnecting(ISession session)
		{
			NotifyConnectionLost();
		}

		/// <summary>
		/// The message depends on the state: while stopping or uploading it reports a partial load,
		/// in any other state, including the post-load steps, it reports that nothing was loaded.
		/// </summary>
		private void NotifyConnectionLost()
        {
			RemoveSessionListeners();
			System.Diagnostics.Trace.WriteLine(" Update failed: Connection lost.");
			if ((_currentState == State.WaitForStopOperationFinished)
				|| (_currentState == State.WaitForUpdateReply))
			{
				SignalFailed("Connection with the device was lost.  The update was partially loaded and may need to be reloaded.");
			}
			else
			{
				SignalFailed("Connection with the device was lost.  The update was not loaded.");
			}
		}

		/// <summary>
		/// Must be called exactly once, in the Initial state; the callbacks are stored before any
		/// step can complete.
		/// </summary>
		public void StartLoading(Action loadFinished, Action<string> loadFailed, Action<string> loadingStateChange, Action<Obtanix.DataAccess.Security.IProgrammingSecurityLoginOperationFactory> requestSecurityLogIn, Action<long> firmwareWrite, Action clearCachedDeviceNetworkId)
		{
			VerifyCurrentStateIs(State.Initial);
			_loadFinished = loadFinished;
			_loadFailed = loadFailed;
			_loadingStateChange = loadingStateChange;
			_firmwareWrite = firmwareWrite;

			// The application network is disconnected and released before the update connection is
			// used.
			if (_applicationNetwork != null)
			{
				_applicationNetwork.Disconnect();
				_applicationNetwork = null;
			}

            // The application is stopped only when a pre-load option is set and it is not already
            // Stopped; otherwise the upload starts directly.
            if ((_updateInfo.PreLoadBehavior != PreLoadOption.None) &&
                (_session.ApplicationStatus != GetAppStatus.State.Stopped))
            {
                StopApplication();
            }
            else
            {
                UpdateAsync();
            }
        }

        public void ContinueLoadAfterSecurityLogin()
        {
        }


        private void StopApplication()
		{
			SignalFirmwareLoadingStateChanged("Stopping the application...");
			// The state is set before BeginExecute so StopOpFinished can verify it.
			_currentState = State.WaitForStopOperationFinished;
			var stopper = new StopOperation(_session.Connection, _synchronizingObject);
            stopper.BeginExecute(StopOpFinished, SignalFailed);
        }

		private void StopOpFinished()
		{
			if (_currentState == State.LoadCancelledOrFailed)
			{
				return;
			}
			VerifyCurrentStateIs(State.WaitForStopOperationFinished);
			UpdateAsync();
		}

        /// <summary>
        /// Any exception from the upload or from FinishLoad lands in the catch; if a connection
        /// loss already failed the load, FinishLoad throws, SignalFailed runs again and reports
        /// nothing because _loadFailed was cleared.
        /// </summary>
        private async void UpdateAsync()
        {
            _currentState = State.WaitForUpdateReply;
            SignalFirmwareLoadingStateChanged("Loading the update...");

            try
            {
                var updateOperation = new UpdateOperation(_updateInfo);
                // Uses the first entry of the recorded device IDs, with the credentials supplied
                // at construction.
                var updateDestination = new FtpHost(((NetworkProperties)_network.Properties).LastConnectedDeviceIdsForSelectedProtocol[0].Host, _securityCredentials.Name, _securityCredentials.Password);
                var updateDirectory = new FtpDirectoryItem("/", null, ItemAction.Copy, updateDestination);

                // report initial write status
                this.ReportProgress(0);
                // Progress<T> invokes ReportProgress on the SynchronizationContext captured when
                // it is constructed, or on the thread pool if there is none.
                await updateOperation.Execute(updateDirectory, new Progress<uint>(this.ReportProgress), _cancelSource.Token);
                FinishLoad();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error updating device: " + ex.Message);
                this.SignalFailed("Error updating device.");
            }
        }

        /// <summary>
        /// Each report is added to the total, so reports of 0, 4096 and 4096 reach the callback as
        /// 0, 4096 and 8192.
        /// </summary>
        private void ReportProgress(uint progress)
        {
            this.SignalFirmwareWrite(_updateBytesWritten += progress);
        }

        /// <summary>
        /// Requires WaitForUpdateReply; each post-load case sets its wait state before starting its
        /// operation, and any other PostLoadBehavior finishes immediately.
        /// </summary>
        public void FinishLoad()
        {
            VerifyCurrentStateIs(State.WaitForUpdateReply);
            switch (_updateInfo.PostLoadBehavior)
            {
                case PostLoadOption.RestartApplication:
                    SignalFirmwareLoadingStateChanged("Restarting the application...");
                    _currentState = State.WaitForResetApplicationReply;
					var resetter = new ResetOperation(_session.Connection, _synchronizingObject);
                    resetter.BeginExecute(ResetOpFinished, SignalFailed);
                    break;

                case PostLoadOption.RebootDevice:
                    SignalFirmwareLoadingStateChanged("Rebooting the device...");
                    _currentState = State.WaitForRebootReply;
					// Unlike reset and start, the reboot operation receives the whole session
					// rather than its connection.
					var rebooter = new RebootOperation(_session, _synchronizingObject);
                    rebooter.BeginExecute(RebootOpFinished, SignalFailed);
                    break;

                case PostLoadOption.StartApplication:
                    SignalFirmwareLoadingStateChanged("Starting the application...");
                    _currentState = State.WaitForApplicationStartReply;
					var starter = new StartAppOperation(_session.Connection, _updateInfo.StartAppFilePath, _synchronizingObject);
                    starter.BeginExecute(StartAppOpFinished, SignalFailed);
                    break;

                default:
                    SignalFinished();
                    break;
            }
        }

        private void ResetOpFinished()
		{
			if (_currentState == State.LoadCancelledOrFailed)
			{
				return;
			}
			VerifyCurrentStateIs(State.WaitForResetApplicationReply);
			SignalFinished();
		}

		/// <summary>
		/// The only completion path that posts "Update loading complete." before finishing.
		/// </summary>
		private void RebootOpFinished()
		{
			if (_currentState == State.LoadCancelledOrFailed)
			{
				return;
			}
			VerifyCurrentStateIs(State.WaitForRebootReply);
			SignalFirmwareLoadingStateChanged("Update loading complete.");
			SignalFinished();
		}

		private void StartAppOpFinished()
		{
			if (_currentState == State.LoadCancelledOrFailed)
			{
				return;
			}
			VerifyCurrentStateIs(State.WaitForApplicationStartReply);
			SignalFinished();
		}

		private void SignalFirmwareLoadingStateChanged(string message)
		{
			if (_loadingStateChange != null)
			{
				_loadingStateChange(message);
			}
		}

		private void SignalFirmwareWrite(long byteCount)
		{
			if (_firmwareWrite != null)
			{
				_firmwareWrite(byteCount);
			}
		}

		/// <summary>
		/// The state is set before the callback runs, so the callback sees LoadSucceeded; the
		/// network is disconnected but not disposed.
		/// </summary>
		private void SignalFinished()
		{
			_currentState = State.LoadSucceeded;
			Disconnect();
			if (_loadFinished != null)
			{
				_loadFinished();
			}
		}

		/// <summary>
		/// Setting the state first makes pending stop, reset, reboot and start completions return
		/// early; clearing _loadFailed after the call means repeated failures report only once.
		/// </summary>
		public void SignalFailed( string failure)
		{
			_currentState = State.LoadCancelledOrFailed;
			Disconnect();
			Dispose();
			if (_loadFailed != null)
			{
				_loadFailed(failure);
				_loadFailed = null;
			}
		}

		/// <summary>
		/// Throws with no message whenever a callback arrives out of sequence.
		/// </summary>
		private void VerifyCurrentStateIs(State expectedState)
		{
			if (_currentState != expectedState)
			{
				throw new InvalidOperationException();
			}
		}
	}
}
