namespace ObdaFen.Common.Enumerations
{
    /// <summary>
    /// The various application connection status states.
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        /// Client disconnected.
        /// </summary>
        Disconnected,

        /// <summary>
        /// Client connected.
        /// </summary>
        Connected,

        /// <summary>
        /// Client disconnecting.
        /// </summary>
        Disconnecting,

        /// <summary>
        /// Client connecting.
        /// </summary>
        Connecting,

        /// <summary>
        /// Client reconnecting.
        /// </summary>
        Reconnecting,

        /// <summary>
        /// Client state unknown.
        /// </summary>
        Unknown
    }
}
