using System;
using System.ServiceModel.Channels;

namespace Obtanix.Servlink.Serial
{
	/// <summary>
	/// Defines the named pipe address and binding shared with the local session service.
	/// </summary>
	public static class EndpointConfiguration
	{
		public const string AddressString = "net.pipe://localhost/ServlinkSerial";

		public static Binding CreateBinding(TimeSpan openTimeout)
		{
			// Configure the communication channel with the Servlink session
			// manager process.
			return new System.ServiceModel.NetNamedPipeBinding()
			{
				// Connection to the server process, or to create the server process if
				// there isn't one, can potentially be time-consuming.
				OpenTimeout = openTimeout,
				// The modbus device is slow to respond and is allowed to be very slow,
				// so the receive timeout is generous.
				ReceiveTimeout = TimeSpan.FromMinutes(1),
				SendTimeout = TimeSpan.FromSeconds(10),
				CloseTimeout = TimeSpan.FromMilliseconds(100)
			};
		}

		public static Binding CreateBinding()
		{
			// It shouldn't require many seconds to connect to or possibly create the
			// server process.
			return CreateBinding(TimeSpan.FromSeconds(5));
		}
	}
}
