/*
 * Builds connections over a dialed telephone line; reconfiguring the channel between attempts does
 * nothing, since a modem call has no setting to change.
 */
using Obtanix.Servlink.Telephone;

namespace Obtanix.Servlink.Serial
{
	internal class TelephoneConnectionBuilder : ConnectionBuilder
	{
		public TelephoneConnectionBuilder(string lineName, string phoneNumber, SessionStatusDispatcher statusDispatcher)
			: base(new TelephonePortBuilder(lineName, phoneNumber, statusDispatcher), statusDispatcher)
		{ }

		protected override void Reconfigure(IChannel channel)
		{
			// There's no knob to turn.
		}
	}
}
