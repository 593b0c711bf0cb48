namespace ObdaFen
{
    /// <summary>
    /// Event handler to inform duration CAN message trigger analysis
    /// </summary>
    public delegate void CANTriggerEventHandler(object sender, int triggerID);
}
