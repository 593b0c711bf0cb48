namespace Obtanix.Can
{
    public interface ICanChannelBuilder
    {
        /// <summary>
        /// Creates and opens a CAN channel at the given baud rate
        /// </summary>
        ICanChannel CreateChannel(ICanApplicationProtocolFactory applicaitonProtocolFactory, BaudRateMode baudRate);

        /// <summary>
        /// Display name from the driver, not the Identifier of an opened channel.
        /// </summary>
        string CanChannelIdentifier { get; }
    }

    /// <summary>
    /// AutoDetection is 0, so a default-initialised value means auto detection.
    /// </summary>
    public enum BaudRateMode
    {
        AutoDetection = 0,
        Baud_125KBit = 1,
        Baud_250KBit = 2,
        Baud_500KBit = 3,
        Baud_1000KBit = 4,
    }
}
