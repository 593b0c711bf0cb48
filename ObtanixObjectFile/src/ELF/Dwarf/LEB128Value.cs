/*
 * Decodes one LEB128 variable-length integer from the stream while being constructed, consuming
 * bytes until one has its high bit clear, and keeps the result as a 32-bit value. Equality and
 * hashing look only at the decoded number, so values read from different places compare equal when
 * they decode alike.
 */
using System;

namespace Obtanix.ObjectFile.ELF.Dwarf
{
    internal class LEB128Value : IEquatable<LEB128Value>
    {
        private Int32 _value;

        public LEB128Value(ObjectFileStream inStream, bool signed)
        {
            if (signed)
                DecodeSignedValue(inStream);
            else
                DecodeUnsignedValue(inStream);
        }

        public bool Equals(LEB128Value other)
        {
            // Compares the decoded numbers only; whether the value was read as signed or unsigned
            // is not kept.
            return other._value == _value;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != GetType())
                return false;
            return Equals((LEB128Value) obj);
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public bool IsEmpty
        {
            // Zero is the value ElfHeader treats as a null entry and skips.
            get { return _value == 0; }
        }

        public Int32 Value
        {
            get { return _value; }
        }

        public override string ToString()
        {
            // Hex with at least two digits: 5 gives "0x05", and a negative value shows its
            // two's-complement bits, -1 giving "0xffffffff".
            return "0x" + _value.ToString("x2");
        }

        /**
         * read the next bytes from stream and decode the unsigned LEB128
         */
        private void DecodeUnsignedValue(ObjectFileStream inStream)
        {
            Int32 shift = 0;
            _value = 0;
            while (true)
            {
                var b = inStream.ReadByte();
                // Each byte supplies its low seven bits at the next 7-bit position. For example,
                // 0xE5 0x8E 0x26 gives 0x65 + (0x0E<<7) + (0x26<<14) = 101 + 1792 + 622592 =
                // 624485.
                _value |= ((b & 0x7f) << shift);

                if ((b & 0x80) == 0)
                    break;

                shift += 7;
            }
        }

        /**
         * read the next bytes from stream and decode the signed LEB128
         */
        private void DecodeSignedValue(ObjectFileStream inStream)
        {
            const Int32 size = 32;
            Int32 shift = 0;
            _value = 0;
            Byte b = 0;

            do
            {
                b = inStream.ReadByte();
                _value |= ((b & 0x7f) << shift);
                shift += 7;
            } while ((b & 0x80) != 0);

            // Sign-extends when bit 6 of the last byte is set by filling every bit from shift
            // upward with ones. For example, the single byte 0x7F gives 127, shift becomes 7, and
            // OR with -128 yields -1.
            if (shift < size && (b & 0x40) == 0x40)
                _value |= -(1 << shift);
        }
    }
}
