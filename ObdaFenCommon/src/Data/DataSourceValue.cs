using System;
using System.Globalization;
using ObdaFen.Common.Enumerations;

namespace ObdaFen.Common.Data
{
    /// <summary>
    /// A constant of a data source (e.g. its minimum or maximum), kept as text and as a value of its data type.
    /// </summary>
    public class DataSourceValue
    {
        public string Text { get; private set; }

        public DataSourceDataType DataType { get; private set; }

        public IConvertible Value { get; private set; }

        public DataSourceValue(string text, DataSourceDataType dataType)
        {
            Text = text;
            DataType = dataType;
            Value = Parse(text, dataType);
        }

        private static IConvertible Parse(string text, DataSourceDataType dataType)
        {
            var culture = CultureInfo.InvariantCulture;
            switch (dataType)
            {
                case DataSourceDataType.Double: return Double.Parse(text, culture);
                case DataSourceDataType.Single: return Single.Parse(text, culture);
                case DataSourceDataType.UInt64: return UInt64.Parse(text, culture);
                case DataSourceDataType.Int64: return Int64.Parse(text, culture);
                case DataSourceDataType.UInt32: return UInt32.Parse(text, culture);
                case DataSourceDataType.Int32: return Int32.Parse(text, culture);
                case DataSourceDataType.UInt16: return UInt16.Parse(text, culture);
                case DataSourceDataType.Int16: return Int16.Parse(text, culture);
                case DataSourceDataType.UInt8: return Byte.Parse(text, culture);
                case DataSourceDataType.Int8: return SByte.Parse(text, culture);
                case DataSourceDataType.Boolean: return Boolean.Parse(text);
                default: return text;
            }
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
