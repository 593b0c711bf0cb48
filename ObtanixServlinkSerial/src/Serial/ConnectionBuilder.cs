using System;
using System.Threading;

namespace Obtanix.Servlink.Serial
{
	/// <summary>
	/// Opens a channel and repeats the connect handshake on it, reconfiguring the channel after
	/// each unanswered attempt, until the device answers or the builder is disposed.
	/// </summary>
	internal abstract class ConnectionBuilder : IDisposable
	{
		private static readonly TimeSpan ConnectTimeout = TimeSpan.FromMilliseconds(500);

		private readonly IChannelBuilder _channelBuilder;
		private readonly SessionStatusDispatcher _statusDispatcher;
		private Action<Connection> _created;
		private Connection _connecting;
		private bool _isDisposed;

		protected ConnectionBuilder(IChannelBuilder channelBuilder, SessionStatusDispatcher statusDispatcher)
		{
			_channelBuilder = channelBuilder;
			_statusDispatcher = statusDispatcher;
		}

		public void CreateConnection(Action<Connection> created)
		{
			_created = created;
			_channelBuilder.CreateChannel(ChannelCreated, ChannelFailed);
		}

		public void Dispose()
		{
			_isDisposed = true;
			_created = null;
			_channelBuilder.Dispose();
			_connecting?.Dispose();
			_connecting = null;
		}

		protected abstract void Reconfigure(IChannel channel);

		private void ChannelCreated(IChannel channel)
		{
			if (_isDisposed || _created == null)
			{
				channel.Close();
				return;
			}
			_connecting = new Connection(channel, _statusDispatcher, SynchronizationContext.Current);
			_connecting.Connect(ConnectTimeout, Connected, ConnectTimedOut);
		}

		private void Connected(Connection connection)
		{
			Action<Connection> created = _created;
			_connecting = null;
			_created = null;
			created?.Invoke(connection);
		}

		private void ConnectTimedOut(Connection connection, IChannel channel)
		{
			_statusDispatcher.IndicateDiagnosticEvent(DiagnosticEventEnum.ConnectionFailedTimeout,
				"No answer from the device on " + _channelBuilder.ChannelName);
			Reconfigure(channel);
			connection.Connect(ConnectTimeout, Connected, ConnectTimedOut);
		}

		private void ChannelFailed(Exception e)
		{
			_statusDispatcher.IndicateDiagnosticEvent(DiagnosticEventEnum.EventLogAndDebug,
				_channelBuilder.ChannelName + ": " + e.Message);
		}
	}
}
