namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// XCP address granularity codes: byte, word, dword, and a reserved value 3.
    /// </summary>
    public enum ADDRESS_GRANULARITY
    {
        ADDRESS_GRANULARITY_BYTE   = 0,
        ADDRESS_GRANULARITY_WORD   = 1,
        ADDRESS_GRANULARITY_DWORD  = 2,
        ADDRESS_GRANULARITY_RESERVED = 3
    }
}
