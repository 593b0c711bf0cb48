namespace ObdaFen.Core.Network
{
    /// <summary>
    /// Anything able to produce its message frame as a byte array.
    /// </summary>
    public interface INetMessage
    {
        byte[] GetMessageFrame();
    }
}
