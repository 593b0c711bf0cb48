namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// An array data type: its element count, device element type and user element type.
    /// </summary>
    public interface IArrayDescriptor : IDataTypeDescriptor
    {
        int Size { get; }
        IDataTypeDescriptor DeviceDataType { get; }
        IDataTypeDescriptor DataTypeDescriptor { get; }
        bool IsMonotonicRestricted { get; set; }
        TextValue UserToDevice(TextValue userValue);
    }
}
