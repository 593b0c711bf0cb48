/*
 * Parses integer and byte strings, with a hex route for "0x" or "&h" prefixes, and moves 16- and
 * 32-bit integers and 32- and 64-bit floating values between byte arrays and numbers in a chosen
 * byte order, big-endian by default. Integer reads and writes shift and mask each byte by hand.
 * The float and double routines go through BitConverter and reverse bytes with SwapEndianness when
 * the host order differs from the requested one. The last two helpers build a new array from a
 * sequence, either converting element types or replacing low values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ObdaFen.Common.Extensions
{
    public static class NumericExtensions
    {
        /// <summary>
        /// Returns false with result 0 for null, empty or whitespace input. Otherwise a "0x" or
        /// "&amp;h" prefix, matched case-sensitively so "0X" falls to the decimal path, selects hex
        /// parsing of the rest, and anything else is parsed as decimal in the current culture.
        /// </summary>
        public static bool TryParseInteger(this string value, out int result)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                result = 0;
                return false;
            }

            if (value.StartsWith("0x") || value.StartsWith("&h"))
                return int.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out result);

            // Surrounding whitespace, a decimal point and an exponent are allowed but no sign, so
            // "-5" fails. A fractional part must be zero for the value to fit an int: "12.0" gives
            // 12, "1e2" gives 100 and "12.5" fails.
            return int.TryParse(value,
                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent,
                CultureInfo.CurrentCulture, out result);
        }

        /// <summary>
        /// Expects bare hex digits with no prefix, e.g. "1A" gives 26.
        /// </summary>
        public static bool TryParseIntegerAsHex(this string value, out int result)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                result = 0;
                return false;
            }

            return int.TryParse(value, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out result);
        }

        /// <summary>
        /// Same rules as TryParseInteger but into a byte, so anything above 255 fails, including
        /// "256" and "0x100".
        /// </summary>
        public static bool TryParseByte(this string value, out byte result)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                result = 0;
                return false;
            }

            if (value.StartsWith("0x") || value.StartsWith("&h"))
                return byte.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out result);

            return byte.TryParse(value,
                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent,
                CultureInfo.CurrentCulture, out result);
        }

        /// <summary>
        /// Bare hex digits only: "FF" gives 255, while "100" (256) fails.
        /// </summary>
        public static bool TryParseByteAsHex(this string value, out byte result)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                result = 0;
                return false;
            }

            return byte.TryParse(value, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out result);
        }


        /// <summary>
        /// Reads startIndex and startIndex+1. Big-endian puts the first byte high, so bytes 0x12
        /// 0x34 give 0x1234, and little-endian gives 0x3412. Both indices must lie inside the
        /// buffer or an IndexOutOfRangeException is thrown.
        /// </summary>
        public static ushort ReadUInt16FromBuffer(this byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            if (!isLittleEndian)
                return (ushort)(buffer[startIndex] << 8 | buffer[startIndex + 1]);

            return (ushort)(buffer[startIndex + 1] << 8 | buffer[startIndex]);
        }


        /// <summary>
        /// Inverse of ReadUInt16FromBuffer with the same index layout, so writing then reading with
        /// the same flag returns the original value.
        /// </summary>
        public static void WriteUInt16ToBuffer(this ushort value, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            if (!isLittleEndian)
            {
                buffer[startIndex] = (byte)((value & 0xFF00) >> 8);
                buffer[startIndex + 1] = (byte)(value & 0x00FF);
                return;
            }

            buffer[startIndex + 1] = (byte)((value & 0xFF00) >> 8);
            buffer[startIndex] = (byte)(value & 0x00FF);
        }


        /// <summary>
        /// The 16-bit pattern is reinterpreted as signed, so bytes 0xFF 0xFE in big-endian order
        /// give -2.
        /// </summary>
        public static short ReadInt16FromBuffer(this byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            if (!isLittleEndian)
                return (short)(buffer[startIndex] << 8 | buffer[startIndex + 1]);

            return (short)(buffer[startIndex + 1] << 8 | buffer[startIndex]);
        }


        /// <summary>
        /// Masks work on the int-promoted value, so a negative short keeps its sign bits in the
        /// high byte, and -2 writes 0xFF 0xFE in big-endian order.
        /// </summary>
        public static void WriteInt16ToBuffer(this short value, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            if (!isLittleEndian)
            {
                buffer[startIndex] = (byte)((value & 0xFF00) >> 8);
                buffer[startIndex + 1] = (byte)(value & 0x00FF);
                return;
            }

            buffer[startIndex + 1] = (byte)((value & 0xFF00) >> 8);
            buffer[startIndex] = (byte)(value & 0x00FF);
        }


        /// <summary>
        /// Big-endian takes the most significant byte first: bytes 0x12 0x34 0x56 0x78 give
        /// 0x12345678, and little-endian reads the same bytes as 0x78563412.
        /// </summary>
        public static uint ReadUInt32FromBuffer(this byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            if (!isLittleEndian)
                return (uint)(buffer[startIndex] << 24 | buffer[startIndex + 1] << 16 | buffer[startIndex + 2] << 8 |
                              buffer[startIndex + 3]);

            return (uint)(buffer[startIndex + 3] << 24 | buffer[startIndex + 2] << 16 | buffer[startIndex + 1] << 8 |
                          buffer[startIndex]);
        }


        public static void WriteUInt32ToBuffer(this uint value, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            if (!isLittleEndian)
            {
                buffer[startIndex] = (byte)((value & 0xFF000000) >> 24);
                buffer[startIndex + 1] = (byte)((value & 0x00FF0000) >> 16);
                buffer[startIndex + 2] = (byte)((value & 0x0000FF00) >> 8);
                buffer[startIndex + 3] = (byte)(value & 0x000000FF);
                return;
            }

            buffer[startIndex + 3] = (byte)((value & 0xFF000000) >> 24);
            buffer[startIndex + 2] = (byte)((value & 0x00FF0000) >> 16);
            buffer[startIndex + 1] = (byte)((value & 0x0000FF00) >> 8);
            buffer[startIndex] = (byte)(value & 0x000000FF);
        }


        /// <summary>
        /// The shifts are done in int, so a top byte of 0x80 or more gives a negative result, e.g.
        /// four 0xFF bytes give -1.
        /// </summary>
        public static int ReadInt32FromBuffer(this byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            if (!isLittleEndian)
                return buffer[startIndex] << 24 | buffer[startIndex + 1] << 16 | buffer[startIndex + 2] << 8 |
                       buffer[startIndex + 3];

            return buffer[startIndex + 3] << 24 | buffer[startIndex + 2] << 16 | buffer[startIndex + 1] << 8 |
                   buffer[startIndex];
        }


        public static void WriteInt32ToBuffer(this int value, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            if (!isLittleEndian)
            {
                buffer[startIndex] = (byte)((value & 0xFF000000) >> 24);
                buffer[startIndex + 1] = (byte)((value & 0x00FF0000) >> 16);
                buffer[startIndex + 2] = (byte)((value & 0x0000FF00) >> 8);
                buffer[startIndex + 3] = (byte)(value & 0x000000FF);
                return;
            }

            buffer[startIndex + 3] = (byte)((value & 0xFF000000) >> 24);
            buffer[startIndex + 2] = (byte)((value & 0x00FF0000) >> 16);
            buffer[startIndex + 1] = (byte)((value & 0x0000FF00) >> 8);
            buffer[startIndex] = (byte)(value & 0x000000FF);
        }


        /// <summary>
        /// The XOR is true only when the host byte order differs from the requested one. In that
        /// case the four bytes are copied reversed into a new array and decoded from index 0.
        /// Otherwise BitConverter reads the buffer in place.
        /// </summary>
        public static float ReadFloat32FromBuffer(this byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            if (BitConverter.IsLittleEndian ^ isLittleEndian)
                return BitConverter.ToSingle(SwapEndianness(buffer, startIndex, 4), 0);

            return BitConverter.ToSingle(buffer, startIndex);
        }


        /// <summary>
        /// BitConverter.GetBytes yields host order. It is reversed when that differs from the
        /// requested order, then the four bytes are copied to startIndex.
        /// </summary>
        public static void WriteFloat32ToBuffer(this float value, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            if (BitConverter.IsLittleEndian ^ isLittleEndian)
                Buffer.BlockCopy(SwapEndianness(BitConverter.GetBytes(value), 0, 4), 0, buffer, startIndex, 4);
            else
                Buffer.BlockCopy(BitConverter.GetBytes(value), 0, buffer, startIndex, 4);
        }


        /// <summary>
        /// Same scheme as the float reader, over eight bytes.
        /// </summary>
        public static double ReadFloat64FromBuffer(this byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            if (BitConverter.IsLittleEndian ^ isLittleEndian)
                return BitConverter.ToDouble(SwapEndianness(buffer, startIndex, 8), 0);

            return BitConverter.ToDouble(buffer, startIndex);
        }


        public static void WriteFloat64ToBuffer(this double value, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            if (BitConverter.IsLittleEndian ^ isLittleEndian)
                Buffer.BlockCopy(SwapEndianness(BitConverter.GetBytes(value), 0, 8), 0, buffer, startIndex, 8);
            else
                Buffer.BlockCopy(BitConverter.GetBytes(value), 0, buffer, startIndex, 8);
        }


        /// <summary>
        /// Returns a new array holding count bytes from startIndex in reverse order and leaves the
        /// source unchanged. For startIndex 2 and count 4 the result is buffer[5], buffer[4],
        /// buffer[3], buffer[2].
        /// </summary>
        public static byte[] SwapEndianness(this byte[] buffer, int startIndex, int count)
        {
            var tempBuffer = new byte[count];
            for (var i = 1; i <= count; i++)
            {
                tempBuffer[i - 1] = buffer[startIndex + count - i];
            }
            return tempBuffer;
        }


        /// <summary>
        /// Counts the source, then fetches each element by position and converts it through
        /// IConvertible.ToType with no format provider. The result is an eagerly built array, and a
        /// value that cannot be converted throws instead of being skipped.
        /// </summary>
        public static IEnumerable<T> Convert<T, Y>(this IEnumerable<Y> value)
            where T : IConvertible
            where Y : IConvertible
        {
            var count = value.Count();
            var collection = new T[count];
            for (var i = 0; i < count; i++)
                collection[i] = (T)value.ElementAt(i).ToType(typeof(T), null);

            return collection;
        }

        /// <summary>
        /// Not an extension method. Replaces every value strictly below lessThanValue with
        /// replaceValue, so with the defaults {-1, 0, 2} becomes {0, 0, 2}.
        /// </summary>
        public static IEnumerable<double> ForceValuesLessThanTo(IEnumerable<double> value, double lessThanValue = 0f, double replaceValue = 0f)
        {
            var count = value.Count();
            var collection = new double[count];
            for (var i = 0; i < count; i++)
                collection[i] = value.ElementAt(i) < lessThanValue ? replaceValue : value.ElementAt(i);

            return collection;
        }
    }
}
