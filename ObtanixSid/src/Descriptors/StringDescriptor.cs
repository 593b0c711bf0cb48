using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Represents a descriptor for a Parameter of type String in a SID document.
    /// </summary>
    [Serializable]
    public class StringDescriptor : IBasicDataTypeDescriptor, ISerializable
    {
        /// <summary>
        /// The default maximum number of bytes, including the null terminator.
        /// </summary>
        private const int DefaultMaximumByteCount = 128;
        /// <summary>
        /// Type id written before string values on the servlink stream and matched by
        /// BuildDescriptor.
        /// </summary>
        private const byte StringServlinkTypeId = 80;

        /// <summary>
        /// Converts a size that counts the terminator into MaxSize, which does not; with ASCII and
        /// 128 this gives 127.
        /// </summary>
        public static StringDescriptor CreateWithNullInMaxSize(Encoding encoding, int maxSizeWithNull)
        {
            int maxSizeNoNull = maxSizeWithNull - encoding.GetByteCount("\0");
            return new StringDescriptor(encoding, maxSizeNoNull);
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StringDescriptor"/> class
        /// based on encoding and maximum allowd bytes.
        /// </summary>
        /// <param name="encoding">The encoding algorithm.</param>
        /// <param name="maxSize">The maximum number of bytes.</param>
        public StringDescriptor(Encoding encoding, int maxSize)
        {
            _encoding = encoding;
            _maxSize = maxSize;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringDescriptor"/> class
        /// from a SID file 'Attributes' <see cref="XmlNode"/> node.
        /// </summary>
        /// <param name="dataTypeNode">Node containing the string definition.</param>
        /// <param name="nullTerminateMaxLengthStrings">Note that this only affects Sid22 and beyond content.</param>
        /// <param name="schemaVersion">Used to determine whether to use the legacy null termination flaw.</param>
        public StringDescriptor(XmlNode dataTypeNode, bool nullTerminateMaxLengthStrings, int schemaVersion)
        {
            string encodingString = "ASCII";
            foreach (XmlNode attribute in dataTypeNode.Attributes)
            {
                if (attribute.Name.Equals("MaximumSize"))
                {
                    // Without a MaximumSize attribute the size stays 0, and before schema 22 it
                    // then becomes negative after the terminator is subtracted.
                    _maxSize = XmlConvert.ToInt32(attribute.Value);
                }
                else if (attribute.Name.Equals("Encoding"))
                {
                    encodingString = attribute.Value;
                }
                else
                {
                    Trace.WriteLine("Unexpected attribute in String definition.", "SID Parser");
                }
            }

            // Encoding is resolved after the loop so the terminator byte count below matches the
            // chosen encoding.
            _encoding = EncodingMap.GetEncoding(encodingString);

            // From schema 22 on, MaximumSize excludes the terminator and the file flag decides
            // whether one is written; earlier files always terminate and their size includes it.
            if (schemaVersion >= 22)
            {
                _nullTerminateMaxLengthStrings = nullTerminateMaxLengthStrings;
            }
            else
            {
                // Max length appears to have included the null terminator prior to sid content version 22
                _maxSize -= _encoding.GetByteCount("\0");
            }
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The serialization context.</param>
        private StringDescriptor(SerializationInfo info, StreamingContext context)
        {
            _maxSize = info.GetInt32("_maxSize");
            _encoding = info.Get<Encoding>("_encoding");
            // Legacy data stored maxSize with the null terminator included:
            if (!info.TryGet("_nullTerminateMaxLengthStrings", ref _nullTerminateMaxLengthStrings))
                _maxSize -= _encoding.GetByteCount("\0");
        }

        /// <summary>
        /// Gets data to serialize this mapper across an <see cref="AppDomain"/> boundary.
        /// </summary>
        /// <param name="info">Serialization information.</param>
        /// <param name="context">Streaming context.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_maxSize", _maxSize);
            // The flag is always written so newer data is never adjusted again on reading.
            info.AddValue("_nullTerminateMaxLengthStrings", _nullTerminateMaxLengthStrings);
            info.AddValue("_encoding", _encoding);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Length of the value but does not consider the null character terminator to be part of the length.
        /// </summary>
        public int MaxSize 
        {
            get { return _maxSize; }
        }

        /// <summary>
        /// Size in the pre-22 convention, counting one terminator; for UTF-16 that adds 2 bytes.
        /// </summary>
        public int PreSidSchema22MaxSize
        {
            get { return MaxSize + _encoding.GetByteCount("\0"); }
        }


        /// <summary>
        /// Gets the number of bytes the string occupies, which could include a null-termination character.
        /// </summary>
        public int ByteCount
        {
            get
            {
                // Without termination the string fills exactly MaxSize bytes; with it, one
                // terminator width is added, e.g. 127 + 1 = 128 for ASCII.
                if (!_nullTerminateMaxLengthStrings)
                    return MaxSize;
                return MaxSize + _encoding.GetByteCount("\0");
            }
        }

        #endregion

        #region Overrides

        public override bool Equals(object other)
        {
            var otherStringMapper = other as StringDescriptor;
            return otherStringMapper != null
                   && otherStringMapper._maxSize.Equals(_maxSize)
                   && otherStringMapper._encoding.Equals(_encoding)
                   && otherStringMapper._nullTerminateMaxLengthStrings.Equals(_nullTerminateMaxLengthStrings);
        }

        public override int GetHashCode()
        {
            return _encoding.GetHashCode() ^ _maxSize;
        }

        public override string ToString()
        {
            return string.Format("{0} - Encoding: {1}, MaxSize: {2}", base.ToString(), _encoding, _maxSize);
        }

        #endregion

        /// <summary>
        /// Gets the encoding as an encoding string that can be used in a SID file.
        /// </summary>
        /// <returns>Encoding as a string.</returns>
        public string EncodingAsSidString()
        {
            return EncodingMap.GetEncodingString(_encoding);
        }

        /// <summary>
        /// Rejects text that does not round-trip through the encoding, such as non-ASCII characters
        /// under ASCII, and byte lengths above MaxSize.
        /// </summary>
        public bool IsValid(string value)
        {
            byte[] valueAsBytes = _encoding.GetBytes(value);

            bool valueEqualsBytesAsString = value.Equals(_encoding.GetString(valueAsBytes));

            return valueEqualsBytesAsString && valueAsBytes.Length <= MaxSize;
        }

        public string WriteConstraintAsString()
        {
            // UTF-8 characters here are counted as taking 1 to 3 bytes, so a range of character
            // counts is shown instead of one.
            if (_encoding is UTF8Encoding)
                return string.Format("Enter up to {0}..{1} characters.  Limit varies with different characters.",
                    MaxCharCount(3), MaxCharCount(1));
            // Anything other than ASCII is assumed to take two bytes per character.
            return string.Format("Enter up to {0} characters.", MaxCharCount(BytesPerCharacter));
        }

        #region Implementation of IDataTypeDescriptor

        /// <summary>
        /// Gets a value indicating whether this parameter has write capacity.
        /// </summary>
        public bool HasWriteCapacity
        {
            get { return _maxSize > 0; }
        }

        /// <summary>
        /// Gets the default minimum range limit for the string. This would
        /// correspond to a minimum string length, but allowed strings lengths
        /// are generally already constrained by the data type.
        /// </summary>
        /// <returns>The minimum range limit for the string.</returns>
        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            return null;
        }

        /// <summary>
        /// Gets the default maximum range limit for the string. This would
        /// correspond to a maximum string length, but allowed strings lengths
        /// are generally already constrained by the data type.
        /// </summary>
        /// <returns>The maximum range limit for the string.</returns>
        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            return null;
        }

        /// <summary>
        /// Checks if the given input TextValue can be parsed as this DataTypeMapper's type.
        /// </summary>
        /// <param name="inputValue">The input TextValue to check.</param>
        /// <returns><see langword="true"/> if the input value given can be parsed; otherwise, <see langword="false"/>.</returns>
        public bool CanParse(TextValue inputValue)
        {
            return IsValid(inputValue.AsString());
        }

        /// <summary>
        /// Checks if the given input TextValue is an acceptable intermediate value while the user is entering
        /// a block of text.
        /// </summary>
        /// <param name="inputValue">The input TextValue to check.</param>
        /// <returns><see langword="true"/> if the input value given is an acceptable partial value; otherwise, <see langword="false"/>.</returns>
        public bool IsPartialInputValid(TextValue inputValue)
        {
            return IsValid(inputValue.AsString());
        }

        /// <summary>
        /// Checks if the given minimum and maximum range limits indicate that anything was actually constrained.
        /// </summary>
        /// <param name="minimum">The minimum range limit.</param>
        /// <param name="maximum">The maximum range limit.</param>
        /// <returns><see langword="true"/> if the range limits are constrained; otherwise, <see langword="false"/>.</returns>
        /// <remarks>Often a string cannot log an exception or warning if it goes out of bounds. This method helps
        /// the user interface understand the meaning of the descriptor.</remarks>
        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            return false;
        }

        /// <summary>
        /// Writes the text representation of this value to the output stream.
        /// </summary>
        /// <param name="value">The value to write to the stream.</param>
        /// <param name="dataStream">The stream to write the data into.</param>
        public void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            // Terminated strings are written as is; otherwise the string is written bounded to
            // ByteCount bytes.
            if (_nullTerminateMaxLengthStrings)
                dataStream.WriteString(value.AsString(), _encoding);
            else
                dataStream.WriteBoundedString(value.AsString(), _encoding, ByteCount);
        }

        /// <summary>
        /// Reads a string value from the input stream while advancing the dataStream read pointer.
        /// </summary>
        /// <param name="dataStream">The data stream to read the string from.</param>
        /// <returns>
        /// The string value read from the input stream.
        /// </returns>
        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            // Terminated strings are read up to the terminator; otherwise the string is read
            // bounded to ByteCount bytes, matching how it was written.
            if (_nullTerminateMaxLengthStrings)
                return new TextValue(dataStream.ReadString(_encoding));
            return new TextValue(dataStream.ReadBoundedString(_encoding, ByteCount));
        }

        /// <summary>
        /// Writes the type id of this value to the output stream.
        /// </summary>
        /// <param name="dataStream">The stream to write the data into.</param>
        public void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            dataStream.WriteUInt8(StringServlinkTypeId);
        }

        /// <summary>
        /// Compares two strings to see if they are different. Strings don't really have a greater or less-than relationship.
        /// </summary>
        /// <param name="value1">First string value.</param>
        /// <param name="value2">Second string value.</param>
        /// <returns>0 if they are equal; otherwise, a value indicating their sort order.</returns>
        public int Compare(TextValue value1, TextValue value2)
        {
            return string.Compare(value1.AsString(), value2.AsString());
        }

        /// <summary>
        /// Creates a TextValue representing this value.
        /// </summary>
        /// <param name="value">The value to create the TextValue from.</param>
        /// <returns>The TextValue for the parameter.</returns>
        public TextValue CreateValue(string value)
        {
            var result = new TextValue(value);
            if (!CanParse(result))
                throw new ArgumentException("Invalid value");
            return result;
        }

        /// <summary>
        /// Gets a value indicating whether or not this value supports searching based on text.
        /// </summary>
        public bool SupportsTextSearch
        {
            get { return true; }
        }

        /// <summary>
        /// Converts a ValueString to an object compatible with most outside systems.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>A primitive that corresponds to the given value.</returns>
        public IConvertible ConvertToPrimitive(TextValue value)
        {
            return value.AsString();
        }

        #endregion

        #region Implementation

        /// <summary>
        /// The preamble bytes are taken off before dividing; e.g. UTF-8 with a 3-byte preamble and
        /// MaxSize 30 gives 9 at 3 bytes per character.
        /// </summary>
        private int MaxCharCount(int bytesPerCharacter)
        {
            return (_maxSize - _encoding.GetPreamble().Length)/bytesPerCharacter;
        }

        private readonly bool _nullTerminateMaxLengthStrings = true;
        private readonly Encoding _encoding = Encoding.ASCII;
        private readonly int _maxSize;

        private int BytesPerCharacter
        {
            get { return _encoding is ASCIIEncoding ? 1 : 2; }
        }

        /// <summary>
        /// Builder function to create a StringDataTypeMapper from a servlink typeid. If it doesn't recognize
        /// the typeid, it returns <see langword="null"/>.
        /// </summary>
        /// <param name="servlinkTypeId">The servlink type id to parse.</param>
        /// <returns>The appropriate IDataTypeDescriptor or <see langword="null"/> if it did not match.</returns>
        public static IDataTypeDescriptor BuildDescriptor(byte servlinkTypeId)
        {
            if (servlinkTypeId != StringServlinkTypeId)
                return null;
            // Gives MaxSize 127 with ASCII.
            return CreateWithNullInMaxSize(Encoding.ASCII, DefaultMaximumByteCount);
        }
        #endregion
    }
}
