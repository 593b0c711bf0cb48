namespace ObdaFen.Core.Messages
{
    /// <summary>
    /// Signature of handlers told that a message identifier has changed.
    /// </summary>
    public delegate void MotoSimMessageIdentifierChangedHandler(object sender, MotoSimIdentifierChangedEventArgs e);
}
