/*
 * Describes a boolean data type that accepts "true", "false", "0" or "1" as text. It stores values
 * as bool.TrueString or bool.FalseString and moves them through a DataStream as one byte. The size
 * is fixed at construction to 1 or 8, but every stream operation throws unless it is 8. A one-byte
 * type id marks the type on the stream, and BuildDescriptor turns that id back into an 8-bit
 * descriptor. The type has no default range limits, is not range constrained and cannot compare
 * values.
 */
using System;
using System.Text.RegularExpressions;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class BooleanDescriptor : IBasicDataTypeDescriptor
    {
        /// <summary>
        /// WriteServlinkTypeIdToStream writes this id and BuildDescriptor recognises it, so both
        /// rely on the same constant.
        /// </summary>
        private const byte BooleanServlinkTypeId = 1;

        private readonly int _size;

        public BooleanDescriptor(int size)
        {
            // Only 8-bit values or single bits are supported; stream I/O additionally requires
            // size 8.
            if (size != 8 && size != 1)
                throw new ArgumentException("Specified boolean size is not supported.");
            _size = size;
        }

        protected BooleanDescriptor(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            // Reads the key "_size" that GetObjectData writes.
            _size = info.GetInt32("_size");
        }

        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("_size", _size);
        }

        public int Size
        {
            get
            {
                return _size;
            }
        }

        public int ByteCount
        {
            get
            {
                // One byte is reported even when Size is 1.
                return 1;
            }
        }

        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            // No default limits exist, so callers receive null for both minimum and maximum.
            return null;
        }

        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            return null;
        }

        public virtual bool CanParse(TextValue inputValue)
        {
            return CanParse(inputValue.AsString());
        }

        public bool IsPartialInputValid(TextValue inputValue)
        {
            // Accepts only a single "0" or "1" as partial input.
            return Regex.IsMatch(inputValue.AsString(), "^[01]{1,1}$", RegexOptions.IgnoreCase);
        }

        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            return false;
        }

        public virtual void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            // The size is checked first. Text such as "yes" then fails CanParse with an
            // ArgumentException before anything is written.
            if (_size != 8)
                throw new NotImplementedException("Only Boolean(size = 8) is currently implemented");
            if (!CanParse(value))
                throw new ArgumentException();
            dataStream.WriteBoolean8(ValueAsBool(value.AsString()));
        }

        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            if (_size != 8)
                throw new NotImplementedException("Only Boolean(size = 8) is currently implemented");
            // The invariant culture makes the result "True" or "False" whatever the current
            // culture is.
            return new TextValue(dataStream.ReadBoolean8().ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            if (_size != 8)
                throw new NotImplementedException("Only Boolean(size = 8) is currently implemented");
            dataStream.WriteUInt8(BooleanServlinkTypeId);
        }

        public int Compare(TextValue value1, TextValue value2)
        {
            // Throws for any pair of values.
            throw new NotImplementedException("Can't compare Boolean values");
        }

        public TextValue CreateValue(string value)
        {
            if (!CanParse(value))
                throw new ArgumentException("Invalid value");
            // Normalises the input, so "1" or "TRUE" becomes "True" and "0" becomes "False".
            return new TextValue(ValueAsBool(value) ? bool.TrueString : bool.FalseString);
        }

        public bool SupportsTextSearch
        {
            get
            {
                return false;
            }
        }

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            return value.AsBoolean();
        }

        public override String ToString()
        {
            return "Boolean";
        }

        public override Boolean Equals(Object obj)
        {
            var otherBooleanDescriptor = obj as BooleanDescriptor;
            if (otherBooleanDescriptor == null)
            {
                return false;
            }
            // Only the size is compared, so a BitFieldBooleanDescriptor can equal a plain
            // BooleanDescriptor from this side but not the other way round.
            return Size == otherBooleanDescriptor.Size;
        }

        public override Int32 GetHashCode()
        {
            // Hashing on Size alone matches Equals, which compares only Size.
            return Size;
        }

        public static IDataTypeDescriptor BuildDescriptor(byte servlinkTypeId)
        {
            // Any other type id returns null, so callers must try the other descriptor types.
            return servlinkTypeId == BooleanServlinkTypeId ? new BooleanDescriptor(8) : null;
        }

        private bool CanParse(String inputValue)
        {
            // "true" and "false" match case-insensitively, as do the digits "0" and "1".
            if (inputValue.Equals(Boolean.TrueString, StringComparison.InvariantCultureIgnoreCase)
                || inputValue.Equals(Boolean.FalseString, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            // Exactly one character is allowed, so "01", "" and "2" are rejected; IgnoreCase has
            // no effect on digits.
            return Regex.IsMatch(inputValue, "^[01]{1,1}$", RegexOptions.IgnoreCase);
        }

        private bool ValueAsBool(String value)
        {
            // Called only after CanParse, so anything other than "false" in any case or "0" means
            // true.
            return !value.ToUpper().Equals("FALSE") && !value.Equals("0");
        }
    }
}
