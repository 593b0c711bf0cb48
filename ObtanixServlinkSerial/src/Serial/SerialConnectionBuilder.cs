/*
 * Builds serial port connections that start at the first listed baud rate; each Reconfigure moves
 * the open port to the next rate and tells observers. An empty rate list throws in the
 * constructor.
 */
using Obtanix.SerialCommunication;

namespace Obtanix.Servlink.Serial
{
	internal class SerialConnectionBuilder : ConnectionBuilder
	{
		public SerialConnectionBuilder(string portName, int[] baudRates, SessionStatusDispatcher statusDispatcher)
			: base(ChannelBuilder(portName, baudRates[0], statusDispatcher), statusDispatcher)
		{
			_baudRates = baudRates;
			_statusDispatcher = statusDispatcher;
		}

		protected override void Reconfigure(IChannel channel)
		{
			// With rates {9600, 19200} the index goes 1, 0, 1 on successive calls, wrapping after
			// the last entry.
			_baudRateIndex = (_baudRateIndex + 1) % _baudRates.Length;
			((SerialPortStream)channel).BaudRate = _baudRates[_baudRateIndex];
			_statusDispatcher.IndicateBaudRateChanged(_baudRates[_baudRateIndex]);
		}

		private static IChannelBuilder ChannelBuilder(string portName, int baudRate, SessionStatusDispatcher statusDispatcher)
		{
			return new SerialPortBuilder(portName, baudRate, statusDispatcher);
		}

		private readonly int[] _baudRates;
		private int _baudRateIndex;
		private readonly SessionStatusDispatcher _statusDispatcher;
	}
}
