/*
 * Builds an UpdateLoader after checking that the device fits the update. Build asks the service
 * provider for the application network, and a network that is not a TcpNetwork fails at once. The
 * host comes from the application session identifier, whose last account credentials are reused,
 * or from the network's first recorded device; a new TcpNetwork then connects to that host on the
 * service port. Once the session connects, GetControlInfo asks for the item number: a matching,
 * empty or failed reply builds the loader immediately, while a mismatch waits for the provider's
 * acknowledgement. The network and session pass to the loader, and failures go to the provider's
 * BuildFailure.
 */
using System;
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Firmware;
using Obtanix.Tcp;
using Obtanix.Update;
using Obtanix.VxService.Commands;
using Obtanix.VxService.Tcp;

namespace Obtanix.VxService
{
    public class UpdateLoaderFactory : IUpdateFactory, IDisposable
	{
		/// <summary>
		/// Tracks which asynchronous reply is expected; VerifyCurrentStateIs throws on any other.
		/// </summary>
		private enum State
		{
			Initial,
			WaitForCompatibilityConnection,
			WaitForControlInfoReply,
			WaitForProductIdMismatchAcknowledge,
			CancelledOrFailed,
			Succeeded
		}
        /// <summary>
        /// Returns the same properties instance for every network name and ignores the default;
        /// saving does nothing, so the host written in ConnectOverVxService lives only in memory.
        /// </summary>
        internal class VxServiceNetworkPropertiesStore : INetworkPropertiesStore
        {
            private readonly NetworkProperties _networkProperties;

            public VxServiceNetworkPropertiesStore(ITcpApplicationProtocolFactory[] applicationProtocolFactories)
            {
				_networkProperties = new NetworkProperties(applicationProtocolFactories);
            }

            public INetworkProperties GetNetworkProperties(string networkName, INetworkProperties defaultProperties)
            {
                return _networkProperties;
            }

            public void SaveNetworkProperties(string networkName, INetworkProperties properties)
            {
            }
        }

		private TcpNetwork _network;
		private Session _session;
		private State _currentState = State.Initial;
		private Action<IUpdateLoader> _finished;
        private readonly ISynchronizeInvoke _synchronizingObject;
		private AccountBasedSecurityCredentials _securityCredentials;
		/// <summary>
		/// Credentials entered by the user, held back until the session connects and only then
		/// promoted to _securityCredentials.
		/// </summary>
		private AccountBasedSecurityCredentials _providedCredentials;
		/// <summary>
		/// Callback of the pending credential request, answered by CredentialsSupplied.
		/// </summary>
		private Action<AccountBasedSecurityCredentials> _credentialsSupplied;
		private INetwork _applicationNetwork;
		private IUpdateLoaderFactoryServiceProvider _serviceProvider;
		private ImmutableUpdateInfo _updateInfo;


		public UpdateLoaderFactory(ImmutableUpdateInfo update, Action<IUpdateLoader> finished, IUpdateLoaderFactoryServiceProvider serviceProvider, ISynchronizeInvoke synchronizingObject)
		{
			_finished = finished;
			_serviceProvider = serviceProvider;
			_synchronizingObject = synchronizingObject;
			_updateInfo = update;
		}

		public void Dispose()
		{
			RemoveCommunicationListeners();
			DisposeReferences();
		}

		/// <summary>
		/// Entry point; the build continues in SetApplicationNetwork once the provider returns a
		/// network.
		/// </summary>
		public void Build()
		{
			_serviceProvider.GetNetwork(SetApplicationNetwork);
		}

		private void DisposeReferences()
		{
			_updateInfo = null;
			if (_network != null)
			{
				_network.Dispose();
				_network = null;
			}
		}

		private void SetApplicationNetwork(INetwork applicationNetwork, ISession applicationSession)
		{
		    // The as-cast yields null for other network types, which ends the build with a
		    // failure.
		    if ((applicationNetwork as TcpNetwork) == null)
		    {
		        SignalFailed("The file selected is not compatible with the selected network.");
		        return;
		    }

		    _applicationNetwork = applicationNetwork;
            string host = null;
			if (applicationSession != null)
			{
				host = applicationSession.Identifier;
				TryReusingCredentials(applicationSession);
			}
			else
			{
				// With no session, the first recorded device ID supplies the host; an empty list
				// makes indexing throw.
				host = ((NetworkProperties)applicationNetwork.Properties).LastConnectedDeviceIdsForSelectedProtocol[0].Host;
			}
			StartCompatibilityCheck(host);
		}

		private void TryReusingCredentials(ISession applicationSession)
		{
		    if ((applicationSession.Security != null) &&
		        (applicationSession.Security.LastLoginCredentials is AccountBasedSecurityCredentials))
		    {
		        _securityCredentials =
		            (AccountBasedSecurityCredentials) applicationSession.Security.LastLoginCredentials;
		    }
		}

		private void StartCompatibilityCheck(string host)
		{
			SignalStateChanged("Checking update compatibility...");
			ConnectOverVxService(host);
		}

		/// <summary>
		/// The single device ID written here, host plus ServicePort, is the one UpdateLoader later
		/// reads as its FTP host.
		/// </summary>
		private void ConnectOverVxService(string host)
		{
			_currentState = State.WaitForCompatibilityConnection;
			var applicationProtocolFactories = new ITcpApplicationProtocolFactory[] { new ApplicationProtocolFactory(_synchronizingObject) };
			_network = new TcpNetwork(new VxServiceNetworkPropertiesStore(applicationProtocolFactories), _synchronizingObject, applicationProtocolFactories);
			((NetworkProperties)_network.Properties).LastConnectedDeviceIdsForSelectedProtocol =
				new[] { new NetworkProperties.DeviceIdentifier(host, ApplicationProtocolFactory.ServicePort) };
			// Subscribed before Connect so a session created during Connect is not missed.
			_network.SessionCreated += SessionCreated;
			_network.Connect(false, NetworkConnectFailed);
		}

		/// <summary>
		/// Requires WaitForCompatibilityConnection and detaches from any earlier session before
		/// subscribing to the new one.
		/// </summary>
		private void SessionCreated(ISession session)
		{
			VerifyCurrentStateIs(State.WaitForCompatibilityConnection);
			RemoveSessionListeners();
			_session = (Session)session;
			if (_session != null)
			{
				_session.Reconnecting += SessionAbortedOrReconnecting;
				_session.Aborted += SessionAbortedOrReconnecting;
				_session.CredentialsRequested += SessionCredentialsRequested;
				_session.Connected += SessionConnected;
			}
		}

		/// <summary>
		/// Known credentials answer the request directly; otherwise the callback is stored and the
		/// provider is asked.
		/// </summary>
		private void SessionCredentialsRequested(ISession session, Action<AccountBasedSecurityCredentials> credentialsSupplied)
		{
			if (_securityCredentials != null)
			{
				credentialsSupplied(_securityCredentials);
			}
			else
			{
				_credentialsSupplied = credentialsSupplied;
				_serviceProvider.GetSessionCredentials(_session, CredentialsSupplied);
			}
		}

		private void CredentialsSupplied(AccountBasedSecurityCredentials credentials)
		{
			_providedCredentials = credentials;
			_credentialsSupplied(_providedCredentials);
		}

		/// <summary>
		/// Promoting the entered credentials only after a successful connection keeps rejected
		/// input out of _securityCredentials, which is handed to the loader.
		/// </summary>
		private void SessionConnected(ISession session, bool isReconnecting)
		{
		    if (_providedCredentials != null)
		    {
		        _securityCredentials = _providedCredentials;
		        _providedCredentials = null;
		    }
		    CheckHardwareCompatibility();
		}

		private void CheckHardwareCompatibility()
		{
			VerifyCurrentStateIs(State.WaitForCompatibilityConnection);
			_currentState = State.WaitForControlInfoReply;
			// The reply arrives through GetControlInfoFinished.
			_session.Connection.Send(new GetControlInfo(GetControlInfo.InfoType.ItemNumber, GetControlInfoFinished));
		}

		/// <summary>
		/// A failed query does not block the update; it only traces and builds the loader.
		/// </summary>
		private void GetControlInfoFinished(global::Obtanix.VxService.Commands.Command command)
		{
			VerifyCurrentStateIs(State.WaitForControlInfoReply);
			if (!command.DidSucceed)
			{
				System.Diagnostics.Trace.WriteLine("GetControlInfo failed", "VxService");
				BuildUpdateLoader();
				return;
			}

			var info = (command as GetControlInfo).Info;
			// Either ID empty skips the check; otherwise the ordinal string comparison builds the
			// loader only for an exact match, so "A1" against "a1" needs acknowledgement.
			if (string.IsNullOrEmpty(info) || string.IsNullOrEmpty(_updateInfo.PlatformId) || info == _updateInfo.PlatformId)
			{
				BuildUpdateLoader();
			}
			else
			{
				_currentState = State.WaitForProductIdMismatchAcknowledge;
				// BuildUpdateLoader is the continuation; until the provider calls it, the factory
				// stays in this state.
				_serviceProvider.PlatformIdMismatch(BuildUpdateLoader);
			}
		}

		/// <summary>
		/// Listeners are removed before the handover, so later connection events reach only the
		/// loader's handlers; the network and session are passed on, not disposed.
		/// </summary>
		private void BuildUpdateLoader()
		{
			_currentState = State.Succeeded;
			RemoveCommunicationListeners();
			_finished(new UpdateLoader(_updateInfo, _network, _session, _applicationNetwork, _securityCredentials, _synchronizingObject));
		}

		private void NetworkConnectFailed(string deviceId)
		{
			RemoveCommunicationListeners();
			System.Diagnostics.Trace.WriteLine(" Application load falied: Unable to connect to device.");
			SignalFailed("Unable to connect to device " + deviceId + ". Try again later.");
		}

		private void Disconnect()
		{
			RemoveCommunicationListeners();
			_session = null;
			if (_network != null)
			{
				_network.Disconnect();
			}
		}

		private void RemoveCommunicationListeners()
		{
			if (_network != null)
			{
				_network.SessionCreated -= SessionCreated;
			}
			RemoveSessionListeners();
		}

		private void RemoveSessionListeners() 
		{
			if (_session != null)
			{
				_session.Reconnecting -= SessionAbortedOrReconnecting;
				_session.Aborted -= SessionAbortedOrReconnecting;
				_session.CredentialsRequested -= SessionCredentialsRequested;
				_session.Connected -= SessionConnected;
			}
		}

		private void SessionAbortedOrReconnecting(ISession session)
		{
			NotifyConnectionLost();
		}

		/// <summary>
		/// Nothing has been written to the device yet, so the message always says the update was
		/// not loaded.
		/// </summary>
		private void NotifyConnectionLost()
		{
			RemoveCommunicationListeners();
			System.Diagnostics.Trace.WriteLine(" Update failed: Connection lost.");
			SignalFailed("Connection with the device was lost.  The update was not loaded.");
		}

		private void SignalStateChanged(string message)
		{
			_serviceProvider.StateChanged(message);
		}

		/// <summary>
		/// Unlike the loader, this reports on every call; the network is disconnected and disposed
		/// before the provider is told.
		/// </summary>
		public void SignalFailed(string failure)
		{
			_currentState = State.CancelledOrFailed;
			Disconnect();
			DisposeReferences();
			_serviceProvider.BuildFailure(failure);
		}

		private void VerifyCurrentStateIs(State expectedState)
		{
			if (_currentState != expectedState)
			{
				throw new InvalidOperationException();
			}
		}
	}
}
