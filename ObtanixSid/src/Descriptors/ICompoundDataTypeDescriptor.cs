using System;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A data type whose value is made of several primitives (arrays, structures).
    /// </summary>
    public interface ICompoundDataTypeDescriptor : IDataTypeDescriptor
    {
        IConvertible[] ConvertToPrimitive(TextValue value);
    }
}
