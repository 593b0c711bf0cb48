namespace Obtanix.Sid
{
    /// <summary>
    /// How a parameter may be accessed; names match the SID file's Access attribute values.
    /// </summary>
    public enum AccessType
    {
        ReadOnly,
        ReadWrite,
        DeviceOnlyWrite,
        WriteOnly,
        Unspecified
    }
}
