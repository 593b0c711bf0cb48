namespace ObdaFen.Core.Utility
{
    /// <summary>
    /// What a full dual buffer does: saturate at capacity or wrap around circularly.
    /// </summary>
    public enum DualBufferOverflowAction : byte
    {
        SATURATE = 0,
        CIRCULAR = 1
    }

}
