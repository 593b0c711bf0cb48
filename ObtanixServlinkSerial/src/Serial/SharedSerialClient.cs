/*
 * Client side of a duplex named-pipe link to the shared serial service. Each outgoing call goes
 * through Invoke, which restarts a five-second heartbeat timer, so the server receives HeartBeat
 * only after five seconds without other traffic. Server callbacks arrive on CallbackObject, which
 * raises them again as events, either through the caller's synchronizing object or on the thread
 * pool. The public events only add and remove handlers on that object. Open starts the heartbeat,
 * and Close disposes the timer.
 */
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Timers;

namespace Obtanix.Servlink.Serial
{
	public class SharedSerialClient : DuplexClientBase<ISharedSerial>
	{
		/// <summary>
		/// Creates a client of the shared serial service.  Callback events are raised through
		/// the given synchronizing object, or on the thread pool when there is none.
		/// </summary>
		/// <param name="synchronizingObject"></param>
		/// <param name="openTime"></param>
		/// <returns></returns>
		public static SharedSerialClient Create(ISynchronizeInvoke synchronizingObject, TimeSpan openTime)
		{
			return new SharedSerialClient(new CallbackObject(synchronizingObject), openTime);
		}

		/// <summary>
		/// System.Timers.Timer repeats by default, so while the client is idle the heartbeat goes
		/// out every 5000 ms.
		/// </summary>
		private readonly System.Timers.Timer _heartBeatTimer = new System.Timers.Timer(5000);

		private SharedSerialClient(CallbackObject callbackObj, TimeSpan openTimoutTime)
			: base(callbackObj, EndpointConfiguration.CreateBinding(openTimoutTime), new EndpointAddress(EndpointConfiguration.AddressString))
		{
			_callbackObj = callbackObj;
			_heartBeatTimer.Elapsed += _heartBeatTimer_Elapsed;
		}
		private readonly CallbackObject _callbackObj;

		/// <summary>
		/// Declared with new, not override: a call made through a DuplexClientBase reference
		/// reaches the base Open and does not start the heartbeat.
		/// </summary>
		public new void Open()
		{
			base.Open();
			_heartBeatTimer.Start();
		}

		public new void Close()
		{
			// The timer is disposed first so no heartbeat fires on a closing channel. A Closed or
			// Faulted channel is left alone, and a Close that throws falls back to Abort.
			_heartBeatTimer.Dispose();
			if ((State == CommunicationState.Closed) || (State == CommunicationState.Faulted)) {
				return;
			}
			try {
				base.Close();
			}
			catch {
				Abort();
			}
		}

		public void OpenSession(string portName, int[] baudRates)
		{
			Invoke(() => Channel.OpenSession(portName, baudRates));
		}

		public void OpenTelephoneSession(string lineName, string telephoneNumber)
		{
			Invoke(() => Channel.OpenTelephoneSession(lineName, telephoneNumber));
		}

		public void CloseSession()
		{
			Invoke(() => Channel.CloseSession());
		}

		public void ReconnectSession()
		{
			Invoke(() => Channel.ReconnectSession());
		}

		public void ExchangeMessages(ushort exchangeId, byte[] requestMessage, float maxResponseSeconds, byte maxRetryCount, ushort priority)
		{
			Invoke(() => Channel.ExchangeMessages(exchangeId, requestMessage, maxResponseSeconds, maxRetryCount, priority));
		}

		public void AbortMessageExchanges(ushort[] exchangeIds)
		{
			// An empty list sends nothing to the server.
			if (exchangeIds.Length < 1) {
				return;
			}
			Invoke( () => Channel.AbortMessageExchanges(exchangeIds) );
		}

		#region events

		public event Action<bool, byte, ushort, ushort> Connected
		{
			add { _callbackObj.SessionConnected += value; }
			remove { _callbackObj.SessionConnected -= value; }
		}

		public event Action<ushort, byte[], DateTime> MessagesExchanged
		{
			add { _callbackObj.MessagesExchanged += value; }
			remove { _callbackObj.MessagesExchanged -= value; }
		}

		public event Action Reconnecting
		{
			add { _callbackObj.SessionReconnecting += value; }
			remove { _callbackObj.SessionReconnecting -= value; }
		}

		public event Action<DiagnosticEventEnum, string> DiagnosticEvent
		{
			add { _callbackObj.SessionDiagnosticEvent += value; }
			remove { _callbackObj.SessionDiagnosticEvent -= value; }
		}

		public event Action<int> BaudRateChanged
		{
			add { _callbackObj.SessionBaudRateChanged += value; }
			remove { _callbackObj.SessionBaudRateChanged -= value; }
		}

		public event Action OwnershipAcquired
		{
			add { _callbackObj.SessionOwnershipAcquired += value; }
			remove { _callbackObj.SessionOwnershipAcquired -= value; }
		}

		public event Action<TelephoneCallStatus> TelephoneCallStatusChanged
		{
			add { _callbackObj.SessionTelephoneCallStatusChanged += value; }
			remove { _callbackObj.SessionTelephoneCallStatusChanged -= value; }
		}

		#endregion

		#region CallbackObject

		/// <summary>
		/// WCF does not post callbacks to the context captured when the channel opened, and it
		/// delivers at most one callback at a time; TriggerEvent decides which thread the handlers
		/// run on.
		/// </summary>
		[CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Single)]

		private class CallbackObject : ISharedSerialCallback
		{
			private readonly ISynchronizeInvoke _synchronizingObject;

			public CallbackObject(ISynchronizeInvoke synchronizingObject)
			{
				_synchronizingObject = synchronizingObject;
			}

#region ISharedSerialCallback

			public event Action<bool, byte, ushort, ushort> SessionConnected;

			public event Action<ushort, byte[], DateTime> MessagesExchanged;

			public event Action SessionReconnecting;

			public event Action<DiagnosticEventEnum, string> SessionDiagnosticEvent;

			public event Action<int> SessionBaudRateChanged;

			public event Action SessionOwnershipAcquired;

			public event Action<TelephoneCallStatus> SessionTelephoneCallStatusChanged;

			public void Connected(bool isOwner, byte maxExchangeCount, ushort maxDeviceInByteCount, ushort maxDeviceOutByteCount)
			{
				TriggerEvent(SessionConnected, isOwner, maxExchangeCount, maxDeviceInByteCount, maxDeviceOutByteCount);
			}

			public void Reconnecting()
			{
				// A null argument array stands for no arguments when the delegate is invoked.
				TriggerEvent(SessionReconnecting, null);
			}

			public void ExchangeMessagesCompleted(ushort exchangeId, byte[] replyMessage, DateTime whenCompleted)
			{
				TriggerEvent(MessagesExchanged, exchangeId, replyMessage, whenCompleted);
			}

			public void DiagnosticEvent(DiagnosticEventEnum type, string message)
			{
				TriggerEvent(SessionDiagnosticEvent, type, message);
			}

			public void BaudRateChanged(int baudRate)
			{
				TriggerEvent(SessionBaudRateChanged, baudRate);
			}

			public void OwnershipAcquired()
			{
				TriggerEvent(SessionOwnershipAcquired, null);
			}

			public void TelephoneCallStatusChanged(TelephoneCallStatus status)
			{
				TriggerEvent(SessionTelephoneCallStatusChanged, status);
			}

#endregion

			/// <summary>
			/// The caller reads the event's delegate once, so handlers added after that are not
			/// called for this event. With no synchronizing object each event runs on its own
			/// thread-pool task, so two events can run at once and in either order. BeginInvoke
			/// queues the handler without waiting for it.
			/// </summary>
			private void TriggerEvent(Delegate eventDelegate, params object[] arguments)
			{
				if (eventDelegate == null) {
					return;
				}
				if (_synchronizingObject == null) {
					Task.Run(() => eventDelegate.DynamicInvoke(arguments));
					return;
				}
				_synchronizingObject.BeginInvoke(eventDelegate, arguments);
			}
		}

		#endregion

		#region private

		private void Invoke(Action action)
		{
			ResetHeartBeatTimer();
			try {
				action();
			}
			catch {
				// Only a faulted channel is aborted and its heartbeat stopped; other failures
				// leave the channel as it is, and the exception is rethrown to the caller in every
				// case.
				if (State == CommunicationState.Faulted) {
					_heartBeatTimer.Stop();
					Abort();
				}
				throw;
			}
		}

		private void ResetHeartBeatTimer()
		{
			_heartBeatTimer.Stop();
			_heartBeatTimer.Start();
		}

		private void _heartBeatTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try {
				// Heartbeat failures are swallowed; if the channel is faulted, the next Invoke
				// aborts it.
				Channel.HeartBeat();
			}
			catch {
			}
		}

		#endregion
	}
}
