namespace ObdaFen.Protocols.ToolKit
{
    /// <summary>
    /// Class for representing ToolKit communication properties.
    /// </summary>
    public sealed class ToolKitCommunicationProperties
    {
        /// <summary>
        /// Gets the servlink handle of the communication properties.
        /// </summary>
        public uint? ServlinkHandle { get; private set; }

        /// <summary>
        /// Gets the CANOpen multiplexor of the communication properties.
        /// </summary>
        public uint? CANOpenMultiplexor { get; private set; }

        /// <summary>
        /// Gets the XCP address of the communication properties.
        /// </summary>
        public uint? XCPAddress { get; private set; }

        /// <summary>
        /// Creates a new instance of the ToolKitCommunicationProperties class.
        /// </summary>
        public ToolKitCommunicationProperties(uint? servlinkHandle, uint? canOpenMultiplexor, uint? xcpAddress)
        {
            // Each value is null when its child element was absent; a non-null XCPAddress becomes
            // the data item's online address.
            ServlinkHandle = servlinkHandle;
            CANOpenMultiplexor = canOpenMultiplexor;
            XCPAddress = xcpAddress;
        }
    }
}
