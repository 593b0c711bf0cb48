/*
 * A view model for a status line that follows one network's connection state. Assigning Network
 * moves event subscriptions to the new network. Each session it creates is then followed for
 * connect and reconnect events until that session is disposed. These events become "Connecting",
 * "Connected", "Reconnecting" and "Disconnected" texts. SetTextAndIgnoreUpdates pins a custom text
 * by blocking those updates until RestoreUpdateListening, which recomputes the text from the
 * network's current sessions and device counts.
 */
using System.Collections.Concurrent;
using System.ComponentModel;

using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Communications
{
	public class CommunicationsStatusTextViewModel : INotifyPropertyChanged
	{
		#region Constants

		private const string DisconnectedText = "Disconnected";

		#endregion

		#region Fields

		private INetwork _network;
		private string _statusText = DisconnectedText;

		/// <summary>
		/// When false, UpdateConnectionStatus drops event-driven texts; StatusText can still be set
		/// directly.
		/// </summary>
		private bool _displayCommunicationStatusNotificationUpdates = true;

		#endregion

		#region Properties

		public string StatusText
		{
			get { return _statusText; }
			set
			{
				_statusText = value;
				if (PropertyChanged != null)
				{
					PropertyChanged(this, new PropertyChangedEventArgs("StatusText"));
				}
			}
		}

		/// <summary>
		/// The old network is unsubscribed first, which also sets Disconnected while updates are
		/// allowed. A new network then shows "Establishing Connection"; assigning null leaves
		/// Disconnected.
		/// </summary>
		public INetwork Network
		{
			get { return _network; }
			set
			{
				RemoveNetworkListeners();

				_network = value;
				if (_network != null)
				{
					_network.SessionCreated += NetworkSessionCreated;
					_network.Disposed += NetworkDisposed;
					_network.Disconnected += NetworkDisconnected;

					UpdateConnectionStatus(string.Format("Establishing Connection on {0}", _network.ToString()));
				}
			}
		}

		#endregion

		#region Methods

		public void SetTextAndIgnoreUpdates(string text)
		{
			_displayCommunicationStatusNotificationUpdates = false;
			StatusText = text;
		}

		/// <summary>
		/// Reconnecting wins over connected. Example: sessions present, no reconnecting devices and
		/// two connected devices give "Connected on" followed by the network's text.
		/// </summary>
		public void RestoreUpdateListening()
		{
			_displayCommunicationStatusNotificationUpdates = true;
			if (Network == null || Network.Sessions.Length == 0)
			{
				StatusText = DisconnectedText;
				
			}
			else
			{
				if (Network.ReconnectingDeviceCount > 0)
					StatusText = "Reconnecting on " + Network;

				else if (Network.ConnectedDeviceCount > 0)
					StatusText = "Connected on " + Network;

				else StatusText = "Establishing Connection on " + Network;
			}
		}

		private void UpdateConnectionStatus(string status)
		{
			if (_displayCommunicationStatusNotificationUpdates)
			{
				StatusText = status;
			}
		}

		/// <summary>
		/// isReconnecting is not read, so a completed reconnect shows the same text as a first
		/// connection.
		/// </summary>
		private void SessionConnected(ISession session, bool isReconnecting)
		{
			if (Network == null)
			{
				return;
			}

			UpdateConnectionStatus("Connected on " + Network);
		}

		/// <summary>
		/// SessionDisposed removes the same three handlers added here.
		/// </summary>
		private void NetworkSessionCreated(ISession session)
		{
			session.Connected += SessionConnected;
			session.Reconnecting += SessionReconnecting;
			session.Disposed += SessionDisposed;

			UpdateConnectionStatus("Connecting on " + Network);
		}

		private void SessionDisposed(ISession session)
		{
			session.Connected -= SessionConnected;
			session.Reconnecting -= SessionReconnecting;
			session.Disposed -= SessionDisposed;
		}

		/// <summary>
		/// Clears Network after unsubscribing; the setter then runs RemoveNetworkListeners again on
		/// the same network before storing null.
		/// </summary>
		private void NetworkDisposed(INetwork network)
		{
			RemoveNetworkListeners();
			Network = null;
		}

		private void NetworkDisconnected(INetwork network)
		{
			RemoveNetworkListeners();
			Network = null;
		}

		private void SessionReconnecting(ISession session)
		{
			if (Network == null)
			{
				return;
			}

			// Reconnecting is shown only while the network counts at least one reconnecting
			// device.
			if (Network.ReconnectingDeviceCount > 0)
			{
				UpdateConnectionStatus("Reconnecting on " + Network);
			}
		}

		/// <summary>
		/// Sets Disconnected even when there is no network, while updates are allowed.
		/// </summary>
		private void RemoveNetworkListeners()
		{
			if (Network != null)
			{
				Network.SessionCreated -= NetworkSessionCreated;
				Network.Disposed -= NetworkDisposed;
				Network.Disconnected -= NetworkDisconnected;
			}

			UpdateConnectionStatus(DisconnectedText);
		}
		#endregion

		#region INotifyPropertyChanged Implementation

		public event PropertyChangedEventHandler PropertyChanged;
		#endregion
	}
}
