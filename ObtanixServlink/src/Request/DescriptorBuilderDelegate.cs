using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink.Request
{
    /// <summary>
    /// Builds the data type descriptor for a symbol table type byte, or returns null when the type
    /// is not the builder's.
    /// </summary>
    public delegate IDataTypeDescriptor DescriptorBuilderDelegate(byte servlinkTypeId);
}
