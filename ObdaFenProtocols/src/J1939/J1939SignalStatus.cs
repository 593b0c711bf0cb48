/*
 * Grades a J1939 signal reading: Valid is 0, the default, and the other four states follow in
 * order.
 */
namespace ObdaFen.Protocols.J1939
{
	public enum J1939SignalStatus
	{
		Valid,
		ParameterSpecific,
		ReservedRange,
		Error,
		NotAvailable
	}


}
