namespace ObdaFen.Core.Messages
{
    /// <summary>
    /// Ports a message can use: CAN, COM, ETH, DAQ or XCP over CAN.
    /// </summary>
    public enum MotoSimMessagePort
    {
        CAN = 0,
        COM = 1,
        ETH = 2,
        DAQ = 3,
        XCPOnCAN = 4
    }
}
