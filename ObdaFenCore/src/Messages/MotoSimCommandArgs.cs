namespace ObdaFen.Core.Messages
{
    /// <summary>
    /// Signature of handlers that receive MotoSim command events along with their arguments.
    /// </summary>
    public delegate void MotoSimCommandHandler(object sender, MotoSimCommandArgs args); 
}
