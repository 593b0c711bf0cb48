using ObdaFen.Core.XCP.CAN;

namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// NoAvailableODTEntry is the default value 0.
    /// </summary>
    public enum DAQListChangeFailure
    {
        /// <summary>
        /// No ODTs were availble based on the size of the 
        /// element
        /// </summary>
        NoAvailableODTEntry,

        /// <summary>
        /// The element was larger than the ODT entry
        /// </summary>
        ElementTooLarge,
    }

    /// <summary>
    /// Possible status values for a DAQ List.
    /// </summary>
    public enum DAQListStatus
    {
        /// <summary>
        /// The DAQ List is inactive
        /// </summary>
        Inactive,

        /// <summary>
        /// The DAQ List is active
        /// </summary>
        Active,

        /// <summary>
        /// Empty has no explicit value and follows Active, so it is 2.
        /// </summary>
        Empty
    }

    /// <summary>
    /// Handler raised with a message and its newly read value.
    /// </summary>
    public delegate void XCPMessageValueUpdateHandler(XCPMessage source, double value);

    /// <summary>
    /// Flushing is the default value 0, so an unset state reads as still flushing.
    /// </summary>
    public enum DAQQueueFlushState
    {
        /// <summary>
        /// Flushing is 0, FlushComplete is 1 and FlushError is 2.
        /// </summary>
        Flushing,

        FlushComplete,
        FlushError
    }
}
