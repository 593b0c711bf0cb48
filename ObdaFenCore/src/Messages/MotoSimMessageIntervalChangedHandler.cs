namespace ObdaFen.Core.Messages
{
    /// <summary>
    /// Signature of handlers told that a message interval has changed.
    /// </summary>
    public delegate void MotoSimMessageIntervalChangedHandler(object sender, MotoSimIntervalChangedEventArgs e);
}
