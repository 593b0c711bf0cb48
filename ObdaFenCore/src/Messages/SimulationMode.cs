namespace ObdaFen.Core.Messages
{
    /// <summary>
    /// Says whether a simulation restarts or stops when it reaches its end.
    /// </summary>
    public enum SimulationMode
    {
        Restart = 0,
        StopAtEnd = 1
    }
}
