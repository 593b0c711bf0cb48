namespace ObdaFen.Core.XCP.CAN
{
    /// <summary>
    /// Disconnected is the default value 0, so a new master reads as disconnected.
    /// </summary>
    public enum XCPMasterConnectionState
    {
        Disconnected,

        Connecting,

        Connected,
    }

    /// <summary>
    /// ERROR is 0, so the default value of this type means failure, not success.
    /// </summary>
    public enum XCPResult : int
    {
        ERROR,

        SUCCESS,

        UNKNOWN
    }

    /// <summary>
    /// The numeric values are the mode byte sent in START_STOP_DAQ_LIST, so they must stay 0, 1 and
    /// 2.
    /// </summary>
    public enum StartStopDAQListMode
    {
        /// <summary>
        /// Stop DAQ and set DAQ LIST to STOPPED state.
        /// </summary>
        Stop = 0x00,

        /// <summary>
        /// Start DAQ and set DAQ LIST to RUNNING state.
        /// </summary>
        Start = 0x01,

        /// <summary>
        /// Select DAQ LIST for next START or STOP.
        /// </summary>
        Select = 0x02,
    }

    /// <summary>
    /// The numeric values are the mode byte sent in START_STOP_SYNCH, so they must stay 0, 1 and 2.
    /// </summary>
    public enum StartStopDAQListSynchMode
    {
        /// <summary>
        /// Stop all DAQ lists.
        /// </summary>
        StopAll = 0x00,

        /// <summary>
        /// Start all selects DAQ lists.
        /// </summary>
        StartSelected = 0x01,

        /// <summary>
        /// Stop all selected DAQ lists.
        /// </summary>
        StopSelected = 0x02
    }
}
