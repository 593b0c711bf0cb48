using System;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A data type whose value is a single primitive.
    /// </summary>
    public interface IBasicDataTypeDescriptor : IDataTypeDescriptor
    {
        IConvertible ConvertToPrimitive(TextValue value);
    }
}
