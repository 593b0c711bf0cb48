namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// XCP address extension modes; the value 2 is skipped, so DAQ is 3.
    /// </summary>
    public enum ADDRESS_EXTENSION
    {
        ADDRESS_EXTENSION_FREE = 0,
        ADDRESS_EXTENSION_ODT = 1,
        ADDRESS_EXTENSION_DAQ = 3
    }
}
