// A vector of physical values read from an XCP memory buffer with a gain-offset computation method.
using System;
using System.Globalization;
using System.Linq;
using ObdaFen.Common.Extensions;

namespace ObdaFen.Protocols.Xcp.Commands
{
    public sealed class XCPNumericVectorValue : IConvertible
    {
        private readonly double[] mValues;

        public int Length { get { return mValues.Length; } }

        public double this[int index] { get { return mValues[index]; } }

        public XCPNumericVectorValue(byte[] buffer, TypeCode type, float gain, float offset, int count, int startIndex = 0, bool isLittleEndian = false)
        {
            mValues = new double[count];
            for (int i = 0; i < count; i++)
            {
                double raw;
                switch (type)
                {
                    case TypeCode.Byte: raw = buffer[startIndex + i]; break;
                    case TypeCode.SByte: raw = (sbyte)buffer[startIndex + i]; break;
                    case TypeCode.UInt16: raw = buffer.ReadUInt16FromBuffer(startIndex + 2 * i, isLittleEndian); break;
                    case TypeCode.Int16: raw = buffer.ReadInt16FromBuffer(startIndex + 2 * i, isLittleEndian); break;
                    case TypeCode.UInt32: raw = buffer.ReadUInt32FromBuffer(startIndex + 4 * i, isLittleEndian); break;
                    case TypeCode.Int32: raw = buffer.ReadInt32FromBuffer(startIndex + 4 * i, isLittleEndian); break;
                    case TypeCode.Single: raw = buffer.ReadFloat32FromBuffer(startIndex + 4 * i, isLittleEndian); break;
                    case TypeCode.Double: raw = buffer.ReadFloat64FromBuffer(startIndex + 8 * i, isLittleEndian); break;
                    default: throw new NotSupportedException(string.Format("Type {0} is not supported.", type));
                }
                mValues[i] = (raw - offset) / gain;
            }
        }

        public XCPNumericVectorValue(double[] values)
        {
            mValues = (double[])values.Clone();
        }

        public override string ToString()
        {
            return ToString(CultureInfo.CurrentCulture);
        }

        public string ToString(IFormatProvider provider)
        {
            return string.Join(" ", mValues.Select(value => value.ToString(provider)));
        }

        public TypeCode GetTypeCode() { return TypeCode.Object; }

        public object ToType(Type conversionType, IFormatProvider provider)
        {
            if (conversionType.IsAssignableFrom(typeof(XCPNumericVectorValue)))
                return this;
            if (conversionType == typeof(string))
                return ToString(provider);
            if (conversionType == typeof(double[]))
                return (double[])mValues.Clone();
            throw new InvalidCastException();
        }

        public bool ToBoolean(IFormatProvider provider) { throw new InvalidCastException(); }
        public char ToChar(IFormatProvider provider) { throw new InvalidCastException(); }
        public sbyte ToSByte(IFormatProvider provider) { throw new InvalidCastException(); }
        public byte ToByte(IFormatProvider provider) { throw new InvalidCastException(); }
        public short ToInt16(IFormatProvider provider) { throw new InvalidCastException(); }
        public ushort ToUInt16(IFormatProvider provider) { throw new InvalidCastException(); }
        public int ToInt32(IFormatProvider provider) { throw new InvalidCastException(); }
        public uint ToUInt32(IFormatProvider provider) { throw new InvalidCastException(); }
        public long ToInt64(IFormatProvider provider) { throw new InvalidCastException(); }
        public ulong ToUInt64(IFormatProvider provider) { throw new InvalidCastException(); }
        public float ToSingle(IFormatProvider provider) { throw new InvalidCastException(); }
        public double ToDouble(IFormatProvider provider) { throw new InvalidCastException(); }
        public decimal ToDecimal(IFormatProvider provider) { throw new InvalidCastException(); }
        public DateTime ToDateTime(IFormatProvider provider) { throw new InvalidCastException(); }
    }
}
