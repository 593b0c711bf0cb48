/*
 * Owns one connection to a device, either over a serial port or over a dialed telephone line, and
 * keeps it alive. A connection builder delivers each new connection through ConnectionCreated,
 * which subscribes to the connection's failure event. A failure calls Reconnect, which closes the
 * old connection, reports reconnecting and asks the builder again. Status changes reach observers
 * through one shared dispatcher.
 */
using System;
using System.Collections.Generic;

namespace Obtanix.Servlink.Serial
{
	internal sealed class Session : IDisposable
	{
		/// <summary>
		/// The dispatcher field initializer runs before this body, so the builder receives a live
		/// dispatcher.
		/// </summary>
		public Session(string portName, int[] baudRates)
		{
			_connectionBuilder = new SerialConnectionBuilder(portName, baudRates, _statusDispatcher);
			_portName = portName;
			Connect();
		}

		public Session(string lineName, string phoneNumber)
		{
			_connectionBuilder = new TelephoneConnectionBuilder(lineName, phoneNumber, _statusDispatcher);
			_portName = lineName;
			Connect();
		}

		public void Dispose()
		{
			if (IsDisposed) {
				return;
			}
			// Status is set first so that a connection the builder delivers later is disposed by
			// ConnectionCreated rather than kept.
			_status = SessionStatus.Disposed;
			_statusDispatcher = null;
			_connectionBuilder.Dispose();
			CloseConnection();
		}

		public const int DefaultPriority = 250;

		/// <summary>
		/// An observer added after the session connected hears SessionConnected at once, so it does
		/// not miss the earlier notice.
		/// </summary>
		public void AddObserver(ISessionObserver observer)
		{
			_statusDispatcher.Add(observer);
			if (IsConnected) {
				observer.SessionConnected(this);
			}
		}

		public void RemoveObserver(ISessionObserver observer)
		{
			_statusDispatcher.Remove(observer);
		}

		public bool IsConnected => _status == SessionStatus.Connected;

		private bool IsDisposed => (_status == SessionStatus.Disposed);

		public string PortName => _portName;

		/// <summary>
		/// Read from the current connection, which is null until ConnectionCreated runs and again
		/// after CloseConnection.
		/// </summary>
		public byte MaxExchangeCount => _connection.MaxExchangeCount;

		public ushort MaxDeviceInByteCount => _connection.MaxDeviceInByteCount;

		public ushort MaxDeviceOutByteCount => _connection.MaxDeviceOutByteCount;

		public void BeginMessageExchange(MessageExchange messageExchange)
		{
			_connection.BeginMessageExchange(messageExchange);
		}

		public void AbortMessageExchanges(ICollection<MessageExchange> exchanges)
		{
			_connection.AbortMessageExchanges(exchanges);
		}

		public void Reconnect()
		{
			// Only a connected session, or one whose last reconnect could not start, reconnects, so
			// repeated failure reports during a reconnect are ignored.
			if (_status != SessionStatus.Connected && _status != SessionStatus.Disconnected) {
				return;
			}
			CloseConnection();
			IndicateReconnecting();
			try
			{
				Connect();
			}
			catch (Exception e)
			{
				// Nothing is connecting now, so the next Reconnect starts again.
				_status = SessionStatus.Disconnected;
				_statusDispatcher.IndicateDiagnosticEvent(DiagnosticEventEnum.Debugging, "Servlink: " + e);
			}
		}

		private void Connect()
		{
			_connectionBuilder.CreateConnection(ConnectionCreated);
		}

		private void ConnectionCreated(Connection connection)
		{
			if (IsDisposed) {
				connection?.Dispose();
				return;		// Already disposed.
			}
			try {
				_connection = connection;
				_connection.CommunicationFailed += CommunicationFailed;
				IndicateConnected();
			}
			catch (Exception e) {
				_statusDispatcher.IndicateDiagnosticEvent(DiagnosticEventEnum.Debugging, "Session.ConnectionCreated( ): " + e);
			}
		}

		private void CloseConnection()
		{
			if (_connection == null) {
				return;
			}
			// Unsubscribing before disposing keeps failure events raised during or after disposal
			// from starting another reconnect.
			_connection.CommunicationFailed -= CommunicationFailed;
			_connection.Dispose();
			_connection = null;
		}

		private void CommunicationFailed()
		{
			Reconnect();
		}

		private void IndicateConnected()
		{
			_status = SessionStatus.Connected;
			_statusDispatcher.IndicateConnected(this);
		}

		private void IndicateReconnecting()
		{
			_status = SessionStatus.Connecting;
			_statusDispatcher.IndicateReconnecting(this);
		}

		private SessionStatus _status;
		private Connection _connection;
		private readonly ConnectionBuilder _connectionBuilder;
		private readonly string _portName;
		private SessionStatusDispatcher _statusDispatcher = new SessionStatusDispatcher();
	}
}
