namespace Obtanix.Automation
{
    /// <summary>
    /// A listing of all the possible BaudRates in Kbit.
    /// </summary>
    public enum CanBaudRate
    {
        /// <summary>
        /// Baud rate that us automatically detected.
        /// </summary>
        AutoDetection = 0,
        /// <summary>
        /// 125 KBit per second.
        /// </summary>
        Baud_125KBit = 1,
        /// <summary>
        /// 250 KBit per second.
        /// </summary>
        Baud_250KBit = 2,
        /// <summary>
        /// 500 KBit per second.
        /// </summary>
        Baud_500KBit = 3,
        /// <summary>
        /// 1000 KBit per second.
        /// </summary>
        Baud_1000KBit = 4
    }   
}
