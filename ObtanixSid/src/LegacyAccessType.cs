namespace Obtanix.Sid
{
    /// <summary>
    /// Access values stored by older serialized descriptors, which folded the hidden flag into the access.
    /// </summary>
    public enum LegacyAccessType
    {
        ReadOnly,
        ReadWrite,
        HiddenRead,
        HiddenWrite,
        DeviceOnlyWrite,
        DeviceOnlyHiddenWrite
    }
}
