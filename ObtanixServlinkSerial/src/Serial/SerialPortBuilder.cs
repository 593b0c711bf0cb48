using System;
using System.Threading;
using System.Timers;
using Obtanix.SerialCommunication;

namespace Obtanix.Servlink.Serial
{
	/// <summary>
	/// Opens a named serial port at a fixed baud rate, retrying once a second until the open
	/// succeeds or is aborted.
	/// </summary>
	internal sealed class SerialPortBuilder : IChannelBuilder
	{
		public SerialPortBuilder(string portName, int baudRate, SessionStatusDispatcher statusDispatcher)
		{
			if (string.IsNullOrEmpty(portName)) {
				throw new ArgumentException(nameof(portName));
			}
			_baudRate = baudRate;
			_synchronizationContext = SynchronizationContext.Current;
			_portName = portName;
			_retryTimer = new System.Timers.Timer(RetryIntervalMilliseconds);
			// Only attempt to create the serial port at most once once every interval.
			_retryTimer.AutoReset = false;
			_retryTimer.Elapsed += RetryTimerElapsed;
		}

		#region IChannelBuilder

		public void Dispose()
		{
			Abort();
			_retryTimer.Dispose();
		}

		public void CreateChannel(Action<IChannel> created, Action<Exception> failed)
		{
			// Cancels any earlier attempt so that only the newest callback receives a channel. The
			// failed callback is never used; failures just lead to another retry.
			Abort();
			_channelCreated = created;
			CreateChannel();
		}

		public void Abort()
		{
			_retryTimer.Stop();
			_channelCreated = null;
		}

		public string ChannelName => _portName;

		#endregion

		private void CreateChannel()
		{
			if (_channelCreated == null) {
				return;
			}

			SerialPortStream serialStream = null;
			try
			{
				// Open the serial port, and go straight to the desired operating speed.
				serialStream = SerialPortStream.CreateSerialPort(_portName);
				serialStream.BaudRate = _baudRate;
			}
			catch (Exception)
			{
				if (serialStream != null)
				{
					serialStream.Dispose();
					serialStream = null;
				}
				// A failure schedules one retry; because AutoReset is off, the next failure starts
				// the timer again.
				_retryTimer.Start();
				return;
			}
			// The fact that we completed without an exception suggests that the path to the device exists.  (Whether
			// the device actually exists or can support the desired baud rate remains to be seen.)  Make the channel
			// available for use.
			_synchronizationContext.Post(s =>
			{
				var channelCreated = _channelCreated;
				if (channelCreated == null) {
					serialStream.Dispose();
					return;
				}
				channelCreated(serialStream);
			}, null);
		}

		private readonly SynchronizationContext _synchronizationContext;
		private readonly string _portName;
		private readonly int _baudRate;
		private Action<IChannel> _channelCreated;
		private readonly System.Timers.Timer _retryTimer;

		private const int RetryIntervalMilliseconds = 1000;

		private void RetryTimerElapsed(object sender, ElapsedEventArgs e)
		{
			// Timer events fire on a pool thread, so the retry is moved back onto the captured
			// context.
			_synchronizationContext.Post
			(
				state => CreateChannel(),
				null
			);
		}
	}
}
