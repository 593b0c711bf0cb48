/*
 * Coordinates device communication for a tool document. It watches every network for new sessions
 * and wires each session's connection, SID lookup, identity-change, abort and credential events.
 * Bindings between sessions and designed device applications are restored from the BindingCache,
 * created directly, or chosen through SelectedDeviceChanged, and DeviceBound turns each binding
 * into a device, saves it and opens its parameter document. The current online view is shared with
 * the binding cache. After binding changes and session events it raises CommunicationStatusChanged
 * with whether every session is connected and bound, and dialogs started from event handlers are
 * queued through BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Localize;
using Obtanix.Servlink;
using Obtanix.ToolKit.Security;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.SaveValues;
using DataAccess = Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Tcp;
using Obtanix.Utility;
using Obtanix.ToolKit.ToolGraph;
using ISession = Obtanix.DataAccess.ISession;

namespace Obtanix.ToolKit
{
	public class ToolController : IDisposable
	{
		private Window _parent;
		private readonly ISynchronizeInvoke _synchronizingObject;
		private OnlineView _onlineView;
		private readonly NetworkCollection _networks;
		private readonly IServiceProvider _serviceProvider;
		private bool _networkSelectionEnabled = true;
		private BindingCache _bindingCache;
		private ToolDocument _toolDocument;
		/// <summary>
		/// Credentials kept across an application load. They are read by
		/// GetAccountSecurityCredentials and the post-load relogin, and cleared when any session is
		/// disposed or after that relogin.
		/// </summary>
		private Dictionary<DeviceIdAndSidSpecification, object> _securityCredentials;
		/// <summary>
		/// Sentinel application meaning no binding, which SelectedDeviceChanged compares against
		/// this instance.
		/// </summary>
		public static DesignedDeviceApplication ToolDeviceNone = new DesignedDeviceApplication(new DeviceName("<None>"), new SidDescription(null, null));
		/// <summary>
		/// Non-null while a login dialog is pending or open, so further login requests are ignored
		/// until it is cleared.
		/// </summary>
		private SecurityLoginViewModel _securityLoginViewModel;
		private readonly IUserInteraction _userInteraction;
		/// <summary>
		/// Handler attached to each security device's credential request.
		/// RestoreCredentialsAfterApplicationLoad swaps it to the post-load relogin, so devices
		/// attached after the swap get that handler until it is used once.
		/// </summary>
		private Action<Device> _credentialsRequestedAction;
		public event Action<bool> CommunicationStatusChanged;
		public event Action DeviceBindingChanged;

		public ToolController(Window parent, ToolDocument toolDocument, BindingCache bindingCache, NetworkCollection networks, ISynchronizeInvoke synchronizingObject, IUserInteraction userInteraction, IServiceProvider serviceProvider)
		{
			_parent = parent;
			_synchronizingObject = synchronizingObject;
			_networks = networks;
			_serviceProvider = serviceProvider;
			// Setting ToolDocument runs Refresh before the binding cache exists, so the cache
			// receives the online view later in InitializeBindings instead.
			ToolDocument = toolDocument;
			_userInteraction = userInteraction;
			_credentialsRequestedAction = SecurityLoginRequested;
			foreach (var network in _networks)
			{
				network.SessionCreated += SessionCreated;
			}
			InitializeBindings(bindingCache);
		}

		public void Dispose()
		{
			// Unhooks the cache, each network's SessionCreated and the security handlers of every
			// device still on the networks.
			_bindingCache.BindingCreated -= DeviceBound;
			foreach (var network in _networks)
			{
				network.SessionCreated -= SessionCreated;
				foreach (var device in network.Devices)
				{
					RemoveDeviceDelegates(device);
				}
			}
		}

		private void InitializeBindings(BindingCache bindingCache)
		{
			_bindingCache = bindingCache;
			_bindingCache.OnlineView = _onlineView;
			_bindingCache.BindingCreated += DeviceBound;
		}

		private void ViewNameSelected(LocalizedString viewName)
		{
			_toolDocument.CurrentOnlineView = _toolDocument.GetOnlineView(viewName);
		}

		public bool SelectView()
		{
			// Shows a modal chooser of all online views, and the current view changes only if the
			// dialog is approved.
			var viewSelector = new OnlineViewSelectionViewModel(new OnlineViewSelectionView(), _parent, _toolDocument.OnlineViews.ToArray());
			if (viewSelector.ShowDialog().Approved)
			{
				_toolDocument.CurrentOnlineView = viewSelector.SelectedView;
				return true;
			}
			return false;
		}

		public bool SelectView(string specification)
		{
			var selected = true;
			// A single view is chosen without asking. Otherwise a single view matching the
			// specification is taken, and zero or several matches fall back to the dialog, so
			// false is returned only when that dialog is declined.
			if (_toolDocument.OnlineViews.Count == 1)
			{
				ViewNameSelected(_toolDocument.OnlineViews[0].Name);
				return selected;
			}
			var views = _toolDocument.GetMatchingViews(specification);
			if (views.Count == 1)
			{
				ViewNameSelected(views[0].Name);
			}
			else
			{
				selected = SelectView();
			}
			return selected;
		}

		public ToolDocument ToolDocument
		{
			set
			{
				_toolDocument = value;
				Refresh(_toolDocument.CurrentOnlineView);
			}
		}

		public bool NetworkSelectionEnabled
		{
			get { return _networkSelectionEnabled; }
			set { _networkSelectionEnabled = value; }
		}

		public void SelectDevice(ISession[] sessions, INetwork network)
		{
			// With no online view nothing can be bound, so only the status is reported.
			if (_onlineView == null)
			{
				UpdateCommunicationsStatus();
				return;
			}
			// One designed application and one session are bound directly without consulting the
			// cache.
			if (_onlineView.DeviceApplications.Count == 1 && sessions.Length == 1)
			{
				DeviceBound(new DeviceBinding(sessions[0], _onlineView.DeviceApplications[0]));
				return;
			}
			// Otherwise the saved bindings for these sessions are restored from the cache.
			_bindingCache.RestoreBindings(sessions);
			UpdateCommunicationsStatus();
		}

		private void DeviceBound(DeviceBinding binding)
		{
			try
			{
				var network = _networks.NetworkThatOwns(binding.Session);
				var device = network.GetDevice(binding);
				// An existing device for the binding means it is already bound, so nothing is
				// saved or raised again.
				if (device != null)
				{
					return;
				}

				// The binding is added and saved only after the device is created, so a failing
				// CreateDevice leaves the cache unchanged and the error is shown instead.
				device = network.CreateDevice(binding);
				_bindingCache.Add(binding);
				_bindingCache.Save();

				// Only security-capable devices get login handlers, and Disposed is hooked so that
				// those handlers are removed together with the device.
				if (device.SupportsSecurity)
				{
					device.Disposed += RemoveDeviceDelegates;
					device.RequestForCredentials += _credentialsRequestedAction;
					device.SecurityReLogInFailed += SecurityLoginRequested;
				}

				device.OpenParameterDocument();
				if (DeviceBindingChanged != null)
					DeviceBindingChanged();
				UpdateCommunicationsStatus();
			}
			catch (Exception e)
			{
				_userInteraction.DisplayError(null, e.Message);
			}

		}

		public void Refresh(IBindingCache bindingCache)
		{
			// Unhooks the old cache before switching, so that it no longer triggers DeviceBound.
			_bindingCache.BindingCreated -= DeviceBound;
			InitializeBindings(bindingCache as BindingCache);
		}

		public void Refresh(OnlineView onlineView)
		{
			_onlineView = onlineView;
			// The cache is still absent while the constructor sets ToolDocument.
			if (_bindingCache != null)
			{
				_bindingCache.OnlineView = _onlineView;
			}
		}

		public void SecurityLoginRequested(ISession session)
		{
			var network = _networks.NetworkThatOwns(session);
			if (network != null)
			{
				SecurityLoginRequested(network.GetDevice(session));
			}
		}

		private void SecurityLoginRequested(Device device)
		{
			// Only one login dialog can exist at a time, and requests that arrive while it is
			// pending or open are dropped.
			if (_securityLoginViewModel != null)
			{
				return;
			}

			try
			{
				// If construction fails, the error is shown and the field stays null so that a
				// later request can try again.
				_securityLoginViewModel = new SecurityLoginViewModel(new SecurityLoginView(), _userInteraction, device);
			}
			catch (Exception e)
			{
				_userInteraction.DisplayError("Login Failure", e.Message);
				return;
			}

			// The dialog is shown later through the synchronizing object, and the field is cleared
			// only after the dialog closes and is disposed.
			_synchronizingObject.BeginInvoke(new Action<object>((obj) =>
			{
				_securityLoginViewModel.ShowDialog();
				_securityLoginViewModel.Dispose();
				_securityLoginViewModel = null;
			}), new object[] { null });
		}

		public void GetAccountSecurityCredentials(ISession session, Action<AccountBasedSecurityCredentials> CredentialsSupplied)
		{
			if (_securityCredentials != null)
			{
				// Cached credentials are looked up by the session's identifier and SID
				// specification, and a hit supplies them without a dialog.
				var desiredSpecification = new DeviceIdAndSidSpecification(session.Identifier, session.SidDocument.Specification);
				if (_securityCredentials.ContainsKey(desiredSpecification))
				{
					CredentialsSupplied((AccountBasedSecurityCredentials)_securityCredentials[desiredSpecification]);
					return;
				}
			}

			// On a miss a pre-connection login dialog is shown, and its credentials are passed on
			// once the dialog closes.
			using (var securityLoginViewModel = new PreconnectionSecurityViewModel(new SecurityLoginView(), _parent, session.Identifier))
			{
				securityLoginViewModel.ShowDialog();
				CredentialsSupplied(securityLoginViewModel.Credentials);
			}
		}

		void SessionCreated(ISession session)
		{
			// Every new session on any network gets these handlers, and SessionDisposed removes
			// the same set.
			session.Disposed += SessionDisposed;
			session.Connected += SessionConnected;
			session.SidRequested += FindSidFile;
			session.DeviceIdentityChanged += UnexpectedDeviceIdChange;
			session.Aborted += SessionAborted;
			session.CredentialsRequested += GetAccountSecurityCredentials;
		}

		private void SessionDisposed(ISession session)
		{
			// When any session ends, all saved post-load credentials are dropped.
			_securityCredentials = null;
			session.Disposed -= SessionDisposed;
			session.Connected -= SessionConnected;
			session.SidRequested -= FindSidFile;
			session.Aborted -= SessionAborted;
			session.CredentialsRequested -= GetAccountSecurityCredentials;
			session.DeviceIdentityChanged -= UnexpectedDeviceIdChange;
			UpdateCommunicationsStatus();
		}

		private void SessionConnected(ISession session, bool isReconnecting)
		{
			// Once a session has connected, its later aborts no longer produce the
			// connection-failed message.
			session.Aborted -= SessionAborted;
			var network = _networks.NetworkThatOwns(session);
			var device = network.GetDevice(session);
			// A missing or unbound device starts binding for every session of that network, not
			// only this one.
			if (device == null || device.IsBound == false)
			{
				SelectDevice(network.Sessions, network);
			}
			UpdateCommunicationsStatus();
		}

		private void SessionAborted(ISession session)
		{
			// Unhooked first, so one failed connection shows only one error message.
			session.Aborted -= SessionAborted;
			_synchronizingObject.BeginInvoke(new Action(() =>
				_userInteraction.DisplayError(null, "Connection failed. See the diagnostics log for more information.")),
				null);
		}

		private void UnexpectedDeviceIdChange(ISession session)
		{
			_synchronizingObject.BeginInvoke(new Action(() =>
				_userInteraction.DisplayError(null,
					"Communication with device " + session.DeviceId + " has stopped because the device identity changed.")),
				null);
		}

		private void GetSidFromDeviceFailure(string failure)
		{
			_userInteraction.DisplayError(null, failure);
		}

		private void FindSidFile(ISession session)
		{
			// Resolution order is the provider's document for the application ID, then giving up
			// if this provider is the only source, then reading the document from the device, then
			// asking the user. A cancel or any exception disposes the session.
			var sidProvider = (ISidDocumentProvider)_serviceProvider.GetService(typeof(ISidDocumentProvider));
			ISidDocument sidDocument = null;
			try
			{
				sidDocument = sidProvider.GetSidDocument(session.ApplicationId);
				if (sidDocument != null)
				{
					session.SidDocument = sidDocument;
					return;
				}
				if (sidProvider.IsOneAndOnlySidProvider)
				{
					_userInteraction.InformUser(null, "Unable to locate the proper SID file for application ID: " + session.ApplicationId);
					session.Dispose();
					return;
				}
				if (session.GetSidFromDevice(sidProvider, GetSidFromDeviceFailure))
				{
					return;
				}

				var sidNotFoundViewModel = new SidNotFoundViewModel(new SidNotFoundView(), _parent, session.ApplicationId, _serviceProvider);
				if (sidNotFoundViewModel.ShowDialog().Canceled)
				{
					session.Dispose();
					return;
				}
				sidDocument = sidNotFoundViewModel.SidDocument;
				session.SidDocument = sidDocument;
			}
			catch (Exception e)
			{
				// A document already obtained is disposed along with the session.
				if (sidDocument != null)
				{
					sidDocument.Dispose();
				}
				session.Dispose();
				Trace.WriteLine(e.ToString());
				_userInteraction.InformUser(null, e.Message + "\nApplication ID: " + session.ApplicationId);
			}
		}

		private void UpdateCommunicationsStatus()
		{
			// The status is computed only when someone listens. The scan stops at the first
			// session that is disconnected or has no cached binding, and with no sessions at all
			// the result is true.
			if (CommunicationStatusChanged != null)
			{
				var allBound = true;
				foreach (var network in _networks)
				{
					foreach (var session in network.Sessions)
					{
						if (!session.IsConnected || _bindingCache.FindBinding(session) == null)
						{
							allBound = false;
							break;
						}
					}
					if (!allBound)
					{
						break;
					}
				}
				CommunicationStatusChanged(allBound);
			}

		}

		public void SelectedDeviceChanged(ISession session, DesignedDeviceApplication selectedToolDevice)
		{
			var network = _networks.NetworkThatOwns(session);
			var device = network.GetDevice(session);
			if (device != null)
			{
				// Choosing the application the device is already bound to changes nothing.
				if (device.BoundTo(selectedToolDevice))
				{
					return;
				}
				// A different choice first removes the old binding and its device.
				UnbindDevice(network, session);
			}
			// Choosing none leaves the session unbound but still raises DeviceBindingChanged,
			// without a status update.
			if (selectedToolDevice == ToolDeviceNone)
			{
				if (DeviceBindingChanged != null)
					DeviceBindingChanged();
				return;
			}
			DeviceBound(new DeviceBinding(session, selectedToolDevice));
		}

		private void UnbindDevice(INetwork network, ISession session)
		{
			// The device is destroyed only when the cache actually held a binding for the
			// session's network ID.
			if (_bindingCache.Remove(session.DeviceNetworkId))
			{
				_bindingCache.Save();
				network.DestroyDevice(session);
			}
		}

		public void SaveValues(ISession session)
		{
			var network = _networks.NetworkThatOwns(session);
			var device = network == null ? null : network.GetDevice(session);
			// Returns without doing anything for an unknown network, a disconnected session, no
			// device, or a parameter document without save-values support.
			if (network == null || session.IsConnected == false || device == null || device.ParameterDocument.SupportsSaveValues == false)
			{
				return;
			}
			SaveValuesViewModel.SaveValues(network.GetDevice(session).ParameterDocument, _synchronizingObject, _parent);
		}

		private void RemoveDeviceDelegates(Device device)
		{
			device.Disposed -= RemoveDeviceDelegates;
			device.RequestForCredentials -= _credentialsRequestedAction;
			device.SecurityReLogInFailed -= SecurityLoginRequested;
		}

		internal void ChangePassword(ISession session, AccountBasedSecurity security)
		{
			var network = _networks.NetworkThatOwns(session);
			// Password changes are supported only on TCP networks.
			if (network == null || (network as TcpNetwork) == null)
			{
				_userInteraction.InformUser("Change Password Error", "Unable to change the password on the selected network.");
				return;
			}
			var changePasswordVm = new ChangePasswordViewModel(new ChangePasswordView(), _parent, network, session, security, _synchronizingObject);
			// The dialog is queued through the synchronizing object in the same way as the login
			// dialog and is disposed after it closes.
			_synchronizingObject.BeginInvoke(new Action<object>((obj) =>
			{
				changePasswordVm.ShowDialog();
				changePasswordVm.Dispose();
				changePasswordVm = null;
			}), new object[] { null });
		}

		internal void RestoreCredentialsAfterApplicationLoad(Dictionary<DeviceIdAndSidSpecification, object> securityCredentials)
		{
			// Stores the credentials for reuse, so the next security request from a newly attached
			// device logs in with them instead of opening the login dialog.
			_securityCredentials = securityCredentials;
			_credentialsRequestedAction = ReloginAfterLoadApplication;
		}

		private void ReloginAfterLoadApplication(Device device)
		{
			// This is used once: after this login attempt the stored credentials are cleared and
			// requests go back to the login dialog.
			device.LogIn(_securityCredentials, null, SecurityLoginRequested);
			_securityCredentials = null;
			_credentialsRequestedAction = SecurityLoginRequested;
		}
	}
}
