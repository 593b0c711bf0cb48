namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// Connecting is the state in which SharedSerial rejects message exchanges.
    /// </summary>
    internal enum SessionStatus
    {
        Connecting,
        Connected,
        Disposed
    }
}
