namespace Obtanix.Xcp
{
    /// <summary>
    /// Event codes.
    /// </summary>
    public enum EventCode : byte
    {
        /// <summary>
        /// Indicates that the slave has successfully done a resume and is ready to enter RUN mode.
        /// </summary>
        ResumeMode = 0x00,

        /// <summary>
        /// Clear DAQ was requested. DAQ list configuration was cleared by the slave.
        /// </summary>
        ClearDaq = 0x01,

        /// <summary>
        /// Store DAQ was requested.
        /// </summary>
        StoreDaq = 0x02,

        /// <summary>
        /// Store() was requested.
        /// </summary>
        StoreCal = 0x03,

        /// <summary>
        /// A command is pending due to a time out. Time out value is indicated in the event packet.
        /// </summary>
        CmdPending = 0x05,

        /// <summary>
        /// Overload indication. The slave is overloaded.
        /// </summary>
        DaqOverload = 0x06,

        /// <summary>
        /// Indicates that the slave entered the session termination state.
        /// </summary>
        SessionTerminated = 0x07,

        /// <summary>
        /// User defined event.
        /// </summary>
        User = 0xFE,

        /// <summary>
        /// Transport layer specific event.
        /// </summary>
        Transport = 0xFF
    }
}
