using System;
using System.Globalization;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A data type that turns formattable primitive values into text it can parse.
    /// </summary>
    public interface IFormatDescriptor : IDataTypeDescriptor
    {
        string FormatValue(IFormattable value, CultureInfo cultureInfo);
    }
}
