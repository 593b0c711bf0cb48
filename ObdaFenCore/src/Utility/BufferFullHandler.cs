namespace ObdaFen.Core.Utility
{
    /// <summary>
    /// Signature of handlers given the PointDualBuffer that has filled.
    /// </summary>
    public delegate void BufferFullHandler(PointDualBuffer buffer);
}
