namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// An attribute reported with an event status.
    /// </summary>
    public interface IEventAttributeDescriptor
    {
        string Name { get; }
        IDataTypeDescriptor DataTypeDescriptor { get; }
        bool IsConstant { get; }
    }
}
