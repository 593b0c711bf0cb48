namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// Connecting and Disconnected are the states in which SharedSerial rejects message exchanges;
    /// Disconnected follows a reconnect that could not start.
    /// </summary>
    internal enum SessionStatus
    {
        Connecting,
        Connected,
        Disconnected,
        Disposed
    }
}
