namespace ObdaFen.Common.Enumerations
{
    /// <summary>
    /// Specifies what direction a network message is moving in regards to
    /// the wiGIS simulator.
    /// </summary>
    public enum NetworkMessageDirection
    {
        /// <summary>
        /// The direction is set to "none" if it is unknown.
        /// </summary>
        None,

        /// <summary>
        /// Master is the device controling the bus in MATLAB (the wiGIS simulator).
        /// </summary>
        MasterToSlave,

        /// <summary>
        /// Slave is the device that reacts to messages sent on the bus in MATLAB.
        /// </summary>
        SlaveToMaster,

        /// <summary>
        /// Used for CAN because there is no concept of master and slave.
        /// </summary>
        MasterToNetwork,

        /// <summary>
        /// Used for CAN because there is no concept of master and slave.
        /// </summary>
        SlaveToNetwork,

        Undefined = None,
        Command = MasterToSlave,
        Received = MasterToSlave,
        RX = MasterToSlave,
        Response = SlaveToMaster,
        Transmitted = SlaveToMaster
    }
}
