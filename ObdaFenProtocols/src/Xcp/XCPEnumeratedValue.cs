using ObdaFen.Protocols.Xcp.Interfaces;
using System;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// Defines an enumerated value, which is either listed in the enumeration table as a 
    /// known value, or potentially unkown if the enumerated value was not defined in the source database.
    /// </summary>
    public sealed class XCPEnumeratedValue : IConvertible
    {
        /// <summary>
        /// A null numeric value marks an unknown enumerated value. Only the string-only constructor
        /// leaves it null, and IsUnknownEnumeratedValue reads nothing else.
        /// </summary>
        private int? mNumericValue;
        private string mStringValue;

        /// <summary>
        /// Gets the enumerated integer value.
        /// </summary>
        /// <value>Numeric value in the enumerated value table.</value>
        public int? NumericValue
        {
            get { return mNumericValue; }
        }

        /// <summary>
        /// Gets the human readable name for the enumerated value.
        /// </summary>
        /// <value>Human readable string in the enumerated value table.</value>
        public string StringValue
        {
            get { return mStringValue; }
        }

        /// <summary>
        /// Gets a value indicating whether the specified enumerated value is unknown by the ECU's enumerated value table.
        /// </summary>
        /// <value><c>true</c> if this instance is unknown enumerated value; otherwise, <c>false</c>.</value>
        public bool IsUnknownEnumeratedValue
        {
            get { return !mNumericValue.HasValue; }
        }

        /// <summary>
        /// Constructs a new instance of <see cref="XCPEnumeratedValue"/>.
        /// </summary>
        /// <param name="numericValue">Enumerated value in the enumerated value table.</param>
        /// <param name="stringValue">Human readable name for the enumerated value.</param>
        public XCPEnumeratedValue(int numericValue, string stringValue)
        {
            mNumericValue = new int?(numericValue);
            mStringValue = stringValue;
        }

        /// <summary>
        /// Constructs a new instance of <see cref="XCPEnumeratedValue"/>.
        /// </summary>
        /// <param name="defaultValue">Human readable name for the unknown enumerated value.</param>
        public XCPEnumeratedValue(string defaultValue)
        {
            // The numeric value stays null here, so this instance reports itself as unknown and
            // ToString shows only this name.
            mStringValue = defaultValue;
        }

        #region IConvertible

        /// <summary>
        /// TypeCode.Object tells Convert this is not a primitive, so Convert.ChangeType goes
        /// through ToType instead of a direct numeric conversion.
        /// </summary>
        public TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        public bool ToBoolean(System.IFormatProvider provider)
        {
            // An unknown value boxes to null, which Convert turns into false. The integer
            // conversions below likewise return 0 for an unknown value instead of throwing.
            return Convert.ToBoolean(mNumericValue, provider);
        }

        public byte ToByte(System.IFormatProvider provider)
        {
            return Convert.ToByte(mNumericValue, provider);
        }

        public char ToChar(System.IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public DateTime ToDateTime(System.IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public decimal ToDecimal(System.IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public double ToDouble(System.IFormatProvider provider)
        {
            // NaN keeps an unknown value apart from a real 0 in floating-point results. The
            // integer conversions have no such marker.
            return IsUnknownEnumeratedValue ? double.NaN : Convert.ToDouble(mNumericValue, provider);
        }

        public short ToInt16(System.IFormatProvider provider)
        {
            return Convert.ToInt16(mNumericValue, provider);
        }

        public int ToInt32(System.IFormatProvider provider)
        {
            return Convert.ToInt32(mNumericValue, provider);
        }

        public long ToInt64(System.IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        public sbyte ToSByte(System.IFormatProvider provider)
        {
            return Convert.ToSByte(mNumericValue, provider);
        }

        public float ToSingle(System.IFormatProvider provider)
        {
            return IsUnknownEnumeratedValue ? float.NaN : Convert.ToSingle(mNumericValue, provider);
        }

        public string ToString(System.IFormatProvider provider)
        {
            return mStringValue;
        }

        public object ToType(Type conversionType, System.IFormatProvider provider)
        {
            // The only supported target is this type itself, so Convert.ChangeType to any other
            // type throws NotSupportedException.
            if (conversionType == typeof(XCPEnumeratedValue))
            {
                return this;
            }

            throw new NotSupportedException(string.Format("Cannot cast type {0} to {1}.",
                typeof(XCPEnumeratedValue), conversionType));
        }

        public ushort ToUInt16(System.IFormatProvider provider)
        {
            return Convert.ToUInt16(mNumericValue, provider);
        }

        public uint ToUInt32(System.IFormatProvider provider)
        {
            return Convert.ToUInt32(mNumericValue, provider);
        }

        public ulong ToUInt64(System.IFormatProvider provider)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Object Method Overrides

        /// <summary>
        /// A known value renders as name plus number, e.g. "Idle (3)". An unknown value renders as
        /// its default name alone.
        /// </summary>
        public override string ToString()
        {
            if (mNumericValue.HasValue)
            {
                // return the enumerated value's numeric value, and it's corresponding display string
                return string.Format("{0} ({1})", mStringValue, mNumericValue);
            }
            else
            {
                return mStringValue;
            }
        }

        #endregion
    }
}
