namespace Obtanix.Sid
{
    /// <summary>
    /// How values are saved to non-volatile memory; names match the SID file's NonVolatileProtocol Type attribute.
    /// </summary>
    public enum NonVolatileProtocolType
    {
        None,
        ServlinkSaveValues,
        NonVolatileGroup,
        LegacyNonVolatileGroup1,
        LegacyNonVolatileGroup2,
        LegacyNonVolatileGroup3,
        Service,
        Disabled,
        SnapsToTransmit
    }
}
