namespace Obtanix.Can
{
    /// <summary>
    /// Handle an incoming CAN data frame.
    /// Provides the identifier of the CAN channel for future Identifier 
    /// and the CAN identifier and data within frameInfo
    /// </summary>
    public delegate void CanMessageReceived(ICanChannel channel, ReceivedFrameInfo frameInfo);
}
