/*
 * CAN bus rates from 125K to 1000K, with Default as the zero value.
 */
namespace ObdaFen.Core.CAN
{
    public enum CANBaudRate
    {
        Default = 0,
        Baud125K = 1,
        Baud250K = 2,
        Baud500K = 3,
        Baud1000K = 4
    }
}
