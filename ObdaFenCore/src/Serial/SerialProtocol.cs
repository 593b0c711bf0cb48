namespace ObdaFen.Core.Serial
{
    /// <summary>
    /// Byte-backed choice of serial protocol, with None last at 2 rather than zero.
    /// </summary>
    public enum SerialProtocol : byte
    {
        MotoSimSerialProtocol = 0,
        J1587 = 1,    
        None = 2
    }
}
