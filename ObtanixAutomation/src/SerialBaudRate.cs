namespace Obtanix.Automation
{
    /// <summary>
    /// A Listing for the supported Baudrates of Serial Connections
    /// </summary>
    public enum SerialBaudRate
    {
        /// <summary>
        /// Baud rate that us automatically detected.
        /// </summary>
        AutoDetection = 0,
        /// <summary>
        /// 115200 Baud
        /// </summary>
        Baud_115200 = 115200,
        /// <summary>
        /// 57600 Baud
        /// </summary>
        Baud_57600 = 57600,
        /// <summary>
        /// 38400 Baud
        /// </summary>
        Baud_38400 = 38400,
        /// <summary>
        /// 19200 Baud
        /// </summary>
        Baud_19200 = 19200,
        /// <summary>
        /// 9600 Baud
        /// </summary>
        Baud_9600 = 9600
    }
}
