using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Obtanix.Servlink.Serial.Encoding;

namespace Obtanix.Servlink.Serial
{
	/// <summary>
	/// The link to one device over a channel: the connect handshake, then up to MaxExchangeCount
	/// message exchanges in flight at once, sent in priority order (lowest value first), with
	/// resends on timeout or on the device's request.
	/// </summary>
	internal sealed class Connection : IDisposable
	{
		private const int TickMilliseconds = 50;

		private readonly IChannel _channel;
		private readonly SessionStatusDispatcher _statusDispatcher;
		private readonly SynchronizationContext _context;
		private readonly Packet.Decoder _decoder = new Packet.Decoder();
		private readonly List<MessageExchange> _waiting = new List<MessageExchange>();
		private readonly Dictionary<byte, MessageExchange> _pending = new Dictionary<byte, MessageExchange>();
		private readonly Timer _timer;
		private byte _nextSequenceNumber = 1;
		private bool _isDisposed;
		private Action<Connection> _connected;
		private Action<Connection, IChannel> _connectTimedOut;
		private DateTime _connectDeadline;

		public event Action CommunicationFailed;

		public Connection(IChannel channel, SessionStatusDispatcher statusDispatcher, SynchronizationContext context)
		{
			_channel = channel;
			_statusDispatcher = statusDispatcher;
			_context = context ?? new SynchronizationContext();
			_decoder.PacketReceived += PacketReceived;
			_decoder.CorruptPacket += () => Diagnostic(DiagnosticEventEnum.CorruptMessage, "Corrupt packet received");
			_decoder.FramingError += () => Diagnostic(DiagnosticEventEnum.FramingError, "Byte received outside a frame");
			_channel.DataAvailable += DataAvailable;
			_channel.DiagnosticEventOccurred += ChannelDiagnostic;
			_timer = new Timer(s => Post(Tick), null, TickMilliseconds, TickMilliseconds);
		}

		public byte MaxExchangeCount { get; private set; }

		public ushort MaxDeviceInByteCount { get; private set; }

		public ushort MaxDeviceOutByteCount { get; private set; }

		public void Connect(TimeSpan timeout, Action<Connection> connected, Action<Connection, IChannel> timedOut)
		{
			_connected = connected;
			_connectTimedOut = timedOut;
			_connectDeadline = DateTime.Now + timeout;
			Write(Packet.CreateConnect());
		}

		public void BeginMessageExchange(MessageExchange messageExchange)
		{
			if (_isDisposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
			// Inserted after every exchange of the same or a more urgent priority.
			int index = _waiting.FindIndex(waiting => waiting.Priority > messageExchange.Priority);
			_waiting.Insert(index < 0 ? _waiting.Count : index, messageExchange);
			SendWaiting();
		}

		public void AbortMessageExchanges(ICollection<MessageExchange> exchanges)
		{
			foreach (MessageExchange exchange in exchanges)
			{
				exchange.Abort();
				_waiting.Remove(exchange);
			}
		}

		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}
			_isDisposed = true;
			_timer.Dispose();
			_channel.DataAvailable -= DataAvailable;
			_channel.DiagnosticEventOccurred -= ChannelDiagnostic;
			_waiting.Clear();
			_pending.Clear();
			try
			{
				_channel.AbortPendingIo();
			}
			catch (Exception)
			{
			}
			_channel.Close();
		}

		private void SendWaiting()
		{
			while (MaxExchangeCount > 0 && _pending.Count < MaxExchangeCount && _waiting.Count > 0)
			{
				MessageExchange exchange = _waiting[0];
				_waiting.RemoveAt(0);
				byte sequenceNumber = NextSequenceNumber();
				_pending[sequenceNumber] = exchange;
				try
				{
					exchange.Send(_channel.Output, sequenceNumber);
				}
				catch (IOException e)
				{
					Fail(e.Message);
					return;
				}
			}
		}

		private byte NextSequenceNumber()
		{
			do
			{
				_nextSequenceNumber = (byte)(_nextSequenceNumber == byte.MaxValue ? 1 : _nextSequenceNumber + 1);
			}
			while (_pending.ContainsKey(_nextSequenceNumber));
			return _nextSequenceNumber;
		}

		private void DataAvailable(int byteCount)
		{
			var buffer = new byte[byteCount];
			int read = _channel.Output.Read(buffer, 0, byteCount);
			Post(() =>
			{
				for (int i = 0; i < read && !_isDisposed; ++i)
				{
					_decoder.Accept(buffer[i]);
				}
			});
		}

		private void PacketReceived(Packet packet)
		{
			switch (packet.Type)
			{
				case Packet.PacketType.Connect:
					ConnectReplyReceived(packet.Data);
					break;
				case Packet.PacketType.Message:
					ReplyReceived(packet);
					break;
				case Packet.PacketType.Resend:
					if (_pending.TryGetValue(packet.SequenceNumber, out MessageExchange exchange) &&
						exchange.ResendIf(packet.SequenceNumber, _channel.Output))
					{
						Diagnostic(DiagnosticEventEnum.DeviceInitiatedResend, "Device asked for packet " + packet.SequenceNumber);
					}
					break;
			}
		}

		private void ConnectReplyReceived(byte[] data)
		{
			// The reply gives the device's exchange count and its input and output buffer sizes.
			if (_connected == null || data.Length < 5 || data[0] == 0)
			{
				Diagnostic(DiagnosticEventEnum.UnexpectedMessage, "Unexpected connect reply");
				return;
			}
			MaxExchangeCount = data[0];
			MaxDeviceInByteCount = (ushort)((data[1] << 8) | data[2]);
			MaxDeviceOutByteCount = (ushort)((data[3] << 8) | data[4]);
			Action<Connection> connected = _connected;
			_connected = null;
			_connectTimedOut = null;
			connected(this);
			SendWaiting();
		}

		private void ReplyReceived(Packet packet)
		{
			if (!_pending.TryGetValue(packet.SequenceNumber, out MessageExchange exchange) ||
				!exchange.StoreReply(packet.SequenceNumber, packet.Data))
			{
				Diagnostic(DiagnosticEventEnum.UnexpectedMessage, "Unexpected reply " + packet.SequenceNumber);
				return;
			}
			_pending.Remove(packet.SequenceNumber);
			if (!exchange.Aborted)
			{
				exchange.DeliverReply();
			}
			SendWaiting();
		}

		private void Tick()
		{
			if (_isDisposed)
			{
				return;
			}
			DateTime now = DateTime.Now;
			if (_connected != null)
			{
				if (now > _connectDeadline)
				{
					Action<Connection, IChannel> timedOut = _connectTimedOut;
					_connected = null;
					timedOut?.Invoke(this, _channel);
				}
				return;
			}
			foreach (KeyValuePair<byte, MessageExchange> entry in _pending.ToList())
			{
				MessageExchange exchange = entry.Value;
				if (!exchange.TimedOut(now))
				{
					continue;
				}
				if (exchange.Aborted)
				{
					_pending.Remove(entry.Key);
				}
				else if (exchange.RetryLimitExceeded)
				{
					Fail("No reply to packet " + entry.Key);
					return;
				}
				else
				{
					try
					{
						exchange.Resend(_channel.Output);
					}
					catch (IOException e)
					{
						Fail(e.Message);
						return;
					}
					Diagnostic(DiagnosticEventEnum.Resend, "Resent packet " + entry.Key);
				}
			}
		}

		private void Write(Packet packet)
		{
			try
			{
				packet.WriteTo(_channel.Output);
			}
			catch (IOException e)
			{
				Fail(e.Message);
			}
		}

		private void Fail(string reason)
		{
			Diagnostic(DiagnosticEventEnum.Debugging, "Servlink: communication failed: " + reason);
			Action communicationFailed = CommunicationFailed;
			Dispose();
			communicationFailed?.Invoke();
		}

		private void ChannelDiagnostic(string message)
		{
			Post(() => Diagnostic(DiagnosticEventEnum.Debugging, message));
		}

		private void Diagnostic(DiagnosticEventEnum diagnosticEvent, string message)
		{
			_statusDispatcher.IndicateDiagnosticEvent(diagnosticEvent, message);
		}

		private void Post(Action action)
		{
			_context.Post(s =>
			{
				if (!_isDisposed)
				{
					action();
				}
			}, null);
		}
	}
}
