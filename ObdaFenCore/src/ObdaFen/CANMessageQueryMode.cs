namespace ObdaFen
{
    /// <summary>
    /// Available CAN message query modes
    /// </summary>
    public enum CANMessageQueryMode
    {
        /// <summary>
        /// MotoSim polls for updated data periodically
        /// </summary>
        Polling = 0,

        /// <summary>
        /// CAN messages are received through interrupts
        /// </summary>
        Interrupt = 1
    }
}
