using System;
using System.Globalization;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A numeric data type: formatting, comparison and stepwise arithmetic on text values.
    /// </summary>
    public interface INumericDescriptor : IDataTypeDescriptor
    {
        uint MaximumPercentageChange { get; set; }
        string Format(TextValue value, string numberFormat, IFormatProvider provider);
        string FormatValue(IFormattable value, CultureInfo cultureInfo);
        bool IsPartialInputValid(TextValue inputValue);
        int Compare(TextValue value1, TextValue value2);
        string Increment(TextValue value, string numberFormat, CultureInfo cultureInfo, uint incrementPercentage);
        string Decrement(TextValue value, string numberFormat, CultureInfo cultureInfo, uint decrementPercentage);
        string Add(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue addValue);
        string Subtract(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue subtractValue);
        string Multiply(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue multiplyValue);
        string Divide(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue divideValue);
    }
}
