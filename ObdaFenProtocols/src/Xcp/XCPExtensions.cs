using System;
using System.Collections.Generic;
using System.Linq;
using ObdaFen.Common.Extensions;
using ObdaFen.Protocols.Xcp.Commands;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// A static class to hold any extension methods related to the ObdaFen.Protocols.Xcp assembly.
    /// </summary>
    public static class XCPExtensions
    {
        /// <summary>
        /// Extension method to get the number of bytes an instance of a particular <see cref="DATATYPE"/> will consume.
        /// </summary>
        /// <param name="datatype">The datatype.</param>
        /// <returns>The number of bytes the instance will consume.</returns>
        public static int GetNumberOfBytes(this DATATYPE datatype)
        {
            // Any value not listed, including UBYTE's partners ULONG, SLONG and FLOAT32_IEEE,
            // falls to the default and counts as 4 bytes.
            switch (datatype)
            {
                case DATATYPE.UBYTE:
                case DATATYPE.SBYTE:
                    return 1;
                case DATATYPE.UWORD:
                case DATATYPE.SWORD:
                    return 2;
                // FLOAT64_IEEE is the only type that counts as 8 bytes.
                case DATATYPE.FLOAT64_IEEE:
                    return 8;
                default:
                    return 4;
            }
        }

        /// <summary>
        /// A convenience method to extract the <see cref="TypeCode"/> of an item from its RecordLayout.
        /// </summary>
        /// <param name="recordLayout">Gets the <see cref="TypeCode"/> associated with a particular <see cref="RecordLayout"/>.</param>
        /// <returns>The type code for the item referenced by the record layout.</returns>
        public static TypeCode GetTypeCodeFromRecordLayout(this RecordLayout recordLayout)
        {
            // A layout without FunctionValues yields TypeCode.Empty, and GetSizeOfInBytes maps
            // that to 0 bytes. Callers that size buffers from this result get a zero length
            // instead of an exception.
            if (recordLayout.FunctionValues != null)
            {
                switch (recordLayout.FunctionValues.Datatype)
                {
                    case DATATYPE.SBYTE:
                        return TypeCode.SByte;
                    case DATATYPE.UWORD:
                        return TypeCode.UInt16;
                    case DATATYPE.SWORD:
                        return TypeCode.Int16;
                    case DATATYPE.ULONG:
                        return TypeCode.UInt32;
                    case DATATYPE.SLONG:
                        return TypeCode.Int32;
                    case DATATYPE.FLOAT32_IEEE:
                        return TypeCode.Single;
                    case DATATYPE.FLOAT64_IEEE:
                        return TypeCode.Double;
                    // UBYTE and every unlisted type map to Byte, which takes 1 byte. An
                    // unrecognised type is therefore read as a single byte, not rejected.
                    default:
                        return TypeCode.Byte;
                }
            }

            return TypeCode.Empty;
        }

        /// <summary>
        /// A convenience method to extract the <see cref="TypeCode"/> of an item from its <see cref="DATATYPE"/>.
        /// </summary>
        /// <param name="datatype">Gets the corresponding <see cref="TypeCode"/> for a <see cref="DATATYPE"/>.</param>
        /// <returns>The <see cref="TypeCode"/> corresponding to the given <see cref="DATATYPE"/>.</returns>
        public static TypeCode GetTypeCodeFromDataType(this DATATYPE datatype)
        {
            switch (datatype)
            {
                case DATATYPE.SBYTE:
                    return TypeCode.SByte;
                case DATATYPE.UWORD:
                    return TypeCode.UInt16;
                case DATATYPE.SWORD:
                    return TypeCode.Int16;
                case DATATYPE.ULONG:
                    return TypeCode.UInt32;
                case DATATYPE.SLONG:
                    return TypeCode.Int32;
                case DATATYPE.FLOAT32_IEEE:
                    return TypeCode.Single;
                case DATATYPE.FLOAT64_IEEE:
                    return TypeCode.Double;
                // This switch repeats the one in GetTypeCodeFromRecordLayout. If a type is added
                // to one, it has to be added to the other, or the two mappings will disagree.
                default:
                    return TypeCode.Byte;
            }
        }

        /// <summary>
        /// Determines the size of a given <see cref="TypeCode"/> enum entry.
        /// </summary>
        /// <param name="typecode">The <see cref="TypeCode"/>.</param>
        /// <returns>The size in bytes of the entry.</returns>
        public static int GetSizeOfInBytes(this TypeCode typecode)
        {
            switch (typecode)
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                    return 1;
                case TypeCode.Int16:
                case TypeCode.UInt16:
                    return 2;
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Single:
                    return 4;
                case TypeCode.Double:
                    return 8;
                // Types that are not numeric here, such as Empty, String and Int64, return 0
                // rather than throwing.
                default:
                    return 0;
            }
        }

        #region Computation Method Conversion Routines
        #region NOP
        /// <summary>
        /// Convert from a UInt8 measurement value loaded from memory to the physical value using the NOP function.
        /// </summary>
        /// <param name="computationMethods">Not used.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index.</param>
        /// <param name="isLittleEndian">Not used.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible NopConvertToUInt8ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The result is boxed as a double, so callers always receive a Double-typed
            // IConvertible from these NOP reads, whatever the raw width. The byte order flag has
            // no effect on a single byte.
            return (double)buffer[startIndex];
        }

        /// <summary>
        /// Convert from a Int8 measurement value loaded from memory to the physical value using the NOP function.
        /// </summary>
        /// <param name="computationMethods">Not used.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index.</param>
        /// <param name="isLittleEndian">Not used.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible NopConvertToInt8ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The byte is reinterpreted as signed before widening, so raw 200 reads as -56.0.
            return (double)(sbyte)buffer[startIndex];
        }

        /// <summary>
        /// Convert from a UInt16 measurement value loaded from memory to the physical value using the NOP function.
        /// </summary>
        /// <param name="computationMethods">Not used.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible NopConvertToUInt16ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return (double)buffer.ReadUInt16FromBuffer(startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a Int16 measurement value loaded from memory to the physical value using the NOP function.
        /// </summary>
        /// <param name="computationMethods">Not used.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible NopConvertToInt16ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return (double)buffer.ReadInt16FromBuffer(startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a UInt32 measurement value loaded from memory to the physical value using the NOP function.
        /// </summary>
        /// <param name="computationMethods">Not used.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible NopConvertToUInt32ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // Every UInt32 value is exact in double, so values up to 4294967295 read back
            // unchanged.
            return (double)buffer.ReadUInt32FromBuffer(startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a Int32 measurement value loaded from memory to the physical value using the NOP function.
        /// </summary>
        /// <param name="computationMethods">Not used.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible NopConvertToInt32ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return (double)buffer.ReadInt32FromBuffer(startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a Float32 measurement value loaded from memory to the physical value using the NOP function.
        /// </summary>
        /// <param name="computationMethods">Not used.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible NopConvertToFloat32ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // Widening from float to double is exact, but the result shows float's own rounding.
            // For example, a stored 0.1f reads as 0.100000001490116.
            return (double)buffer.ReadFloat32FromBuffer(startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a Float64 measurement value loaded from memory to the physical value using the NOP function.
        /// </summary>
        /// <param name="computationMethods">Not used.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible NopConvertToFloat64ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return buffer.ReadFloat64FromBuffer(startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the UInt8 NOP function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">Not used.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index.</param>
        /// <param name="isLittleEndian">Not used.</param>
        internal static void NopConvertToUInt8ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // IConvertible.ToByte rounds to the nearest integer, with halves going to even, so 2.5
            // becomes 2 and 3.5 becomes 4. It throws OverflowException outside 0..255 instead of
            // wrapping. This differs from the gain and offset writers, which truncate with a cast.
            byte y = value.ToByte(null);
            buffer[startIndex] = y;
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Int8 NOP function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">Not used.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index.</param>
        /// <param name="isLittleEndian">Not used.</param>
        internal static void NopConvertToInt8ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // This throws outside -128..127. Negative results are stored in two's complement, so
            // -1 becomes 0xFF.
            sbyte y = value.ToSByte(null);
            buffer[startIndex] = (byte)y;
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the UInt16 NOP function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">Not used.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void NopConvertToUInt16ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The value must be in 0..65535, otherwise this throws, and nothing is written to the
            // buffer.
            ushort y = value.ToUInt16(null);
            y.WriteUInt16ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Int16 NOP function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">Not used.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void NopConvertToInt16ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            short y = value.ToInt16(null);
            y.WriteInt16ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the UInt32 NOP function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">Not used.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void NopConvertToUInt32ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // A negative physical value throws here instead of wrapping.
            uint y = value.ToUInt32(null);
            y.WriteUInt32ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Int32 NOP function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">Not used.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void NopConvertToInt32ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            int y = value.ToInt32(null);
            y.WriteInt32ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Float32 NOP function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">Not used.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void NopConvertToFloat32ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            float y = value.ToSingle(null);
            y.WriteFloat32ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Float64 NOP function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">Not used.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void NopConvertToFloat64ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            double y = value.ToDouble(null);
            y.WriteFloat64ToBuffer(buffer, startIndex, isLittleEndian);
        }
        #endregion

        #region Gain Only
        /// <summary>
        /// Convert from a UInt8 measurement value loaded from memory to the physical value using the gain-only function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = Ax.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOnlyConvertToUInt8ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The raw value is divided by B. With raw 200 and B = 4 the result is 50. B = 0 is not
            // guarded.
            return (double)(buffer[startIndex] / computationMethods.RationalFunction.B);
        }

        /// <summary>
        /// Convert from a Int8 measurement value loaded from memory to the physical value using the gain-only function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = Ax.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOnlyConvertToInt8ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The raw byte is read as signed first, so raw 200 with B = 4 gives -56 / 4 = -14.
            return (double)((sbyte)buffer[startIndex] / computationMethods.RationalFunction.B);
        }

        /// <summary>
        /// Convert from a UInt16 measurement value loaded from memory to the physical value using the gain-only function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = Ax.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOnlyConvertToUInt16ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return (double)(buffer.ReadUInt16FromBuffer(startIndex, isLittleEndian) / computationMethods.RationalFunction.B);
        }

        /// <summary>
        /// Convert from a Int16 measurement value loaded from memory to the physical value using the gain-only function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = Ax.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOnlyConvertToInt16ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return (double)(buffer.ReadInt16FromBuffer(startIndex, isLittleEndian) / computationMethods.RationalFunction.B);
        }

        /// <summary>
        /// Convert from a UInt32 measurement value loaded from memory to the physical value using the gain-only function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = Ax.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOnlyConvertToUInt32ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The division happens before the conversion to double, so its precision depends on
            // the type of B.
            return (double)(buffer.ReadUInt32FromBuffer(startIndex, isLittleEndian) / computationMethods.RationalFunction.B);
        }

        /// <summary>
        /// Convert from a Int32 measurement value loaded from memory to the physical value using the gain-only function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = Ax.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOnlyConvertToInt32ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return (double)(buffer.ReadInt32FromBuffer(startIndex, isLittleEndian) / computationMethods.RationalFunction.B);
        }

        /// <summary>
        /// Convert from a Float32 measurement value loaded from memory to the physical value using the gain-only function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = Ax.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOnlyConvertToFloat32ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return (double)(buffer.ReadFloat32FromBuffer(startIndex, isLittleEndian) / computationMethods.RationalFunction.B);
        }

        /// <summary>
        /// Convert from a Float64 measurement value loaded from memory to the physical value using the gain-only function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = Ax.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOnlyConvertToFloat64ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The division is computed at the precision of the double read from the buffer
            // combined with B.
            return buffer.ReadFloat64FromBuffer(startIndex, isLittleEndian) / computationMethods.RationalFunction.B;
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the UInt8 Gain-Only function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = Ax.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOnlyConvertToUInt8ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The physical value is multiplied by B, the reverse of the division in the read path.
            // The value is read with ToSingle and then truncated by the cast, so 12.9 with B = 4
            // gives 51.6 and stores 51, which reads back as 12.75. Results outside 0..255 are not
            // range-checked by the cast.
            byte y = (byte)(value.ToSingle(null) * computationMethods.RationalFunction.B);
            buffer[startIndex] = y;
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Int8 Gain-Only function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = Ax.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOnlyConvertToInt8ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The truncation goes toward zero, so -12.9 with B = 4 gives -51.6 and stores -51.
            sbyte y = (sbyte)(value.ToSingle(null) * computationMethods.RationalFunction.B);
            buffer[startIndex] = (byte)y;
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the UInt16 Gain-Only function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = Ax.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOnlyConvertToUInt16ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            ushort y = (ushort)(value.ToSingle(null) * computationMethods.RationalFunction.B);
            y.WriteUInt16ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Int16 Gain-Only function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = Ax.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOnlyConvertToInt16ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            short y = (short)(value.ToSingle(null) * computationMethods.RationalFunction.B);
            y.WriteInt16ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the UInt32 Gain-Only function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = Ax.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOnlyConvertToUInt32ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The value passes through float, which has a 24-bit mantissa, so products above
            // 16777216 may lose their lowest bits before being stored. A negative product has no
            // defined UInt32 result from this cast.
            uint y = (uint)(value.ToSingle(null) * computationMethods.RationalFunction.B);
            y.WriteUInt32ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Int32 Gain-Only function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = Ax.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOnlyConvertToInt32ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // This truncates toward zero like the other integer writers. Above 2^24 the float
            // intermediate limits precision.
            int y = (int)(value.ToSingle(null) * computationMethods.RationalFunction.B);
            y.WriteInt32ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Float32 Gain-Only function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = Ax.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOnlyConvertToFloat32ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The product stays in float, so no truncation happens. Only float rounding applies.
            float y = value.ToSingle(null) * computationMethods.RationalFunction.B;
            y.WriteFloat32ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Float64 Gain-Only function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = Ax.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOnlyConvertToFloat64ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            double y = value.ToDouble(null) * computationMethods.RationalFunction.B;
            y.WriteFloat64ToBuffer(buffer, startIndex, isLittleEndian);
        }
        #endregion

        #region Offset Only
        /// <summary>
        /// Convert from a UInt8 measurement value loaded from memory to the physical value using the offset-only function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = x - A.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible OffsetOnlyConvertToUInt8ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The offset is C, subtracted on read. With raw 100 and C = 40 the result is 60.
            return (double)(buffer[startIndex] - computationMethods.RationalFunction.C);
        }

        /// <summary>
        /// Convert from a Int8 measurement value loaded from memory to the physical value using the offset-only function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = x - A.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible OffsetOnlyConvertToInt8ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // Raw 200 is read as the signed value -56, so with C = 40 the result is -96.
            return (double)((sbyte)buffer[startIndex] - computationMethods.RationalFunction.C);
        }

        /// <summary>
        /// Convert from a UInt16 measurement value loaded from memory to the physical value using the offset-only function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = x - A.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible OffsetOnlyConvertToUInt16ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return (double)(buffer.ReadUInt16FromBuffer(startIndex, isLittleEndian) - computationMethods.RationalFunction.C);
        }

        /// <summary>
        /// Convert from a Int16 measurement value loaded from memory to the physical value using the offset-only function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = x - A.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible OffsetOnlyConvertToInt16ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return (double)(buffer.ReadInt16FromBuffer(startIndex, isLittleEndian) - computationMethods.RationalFunction.C);
        }

        /// <summary>
        /// Convert from a UInt32 measurement value loaded from memory to the physical value using the offset-only function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = x - A.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible OffsetOnlyConvertToUInt32ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return (double)(buffer.ReadUInt32FromBuffer(startIndex, isLittleEndian) - computationMethods.RationalFunction.C);
        }

        /// <summary>
        /// Convert from a Int32 measurement value loaded from memory to the physical value using the offset-only function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = x - A.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible OffsetOnlyConvertToInt32ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return (double)(buffer.ReadInt32FromBuffer(startIndex, isLittleEndian) - computationMethods.RationalFunction.C);
        }

        /// <summary>
        /// Convert from a Float32 measurement value loaded from memory to the physical value using the offset-only function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = x - A.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible OffsetOnlyConvertToFloat32ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return (double)(buffer.ReadFloat32FromBuffer(startIndex, isLittleEndian) - computationMethods.RationalFunction.C);
        }

        /// <summary>
        /// Convert from a Float64 measurement value loaded from memory to the physical value using the offset-only function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = x - A.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible OffsetOnlyConvertToFloat64ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return buffer.ReadFloat64FromBuffer(startIndex, isLittleEndian) - computationMethods.RationalFunction.C;
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the UInt8 Offset-Only function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = x - A.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void OffsetOnlyConvertToUInt8ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // This adds C back, reversing the read. 60 with C = 40 stores 100, and 60.7 stores 100
            // after truncation.
            byte y = (byte)(value.ToSingle(null) + computationMethods.RationalFunction.C);
            buffer[startIndex] = y;
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Int8 Offset-Only function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = x - A.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void OffsetOnlyConvertToInt8ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            sbyte y = (sbyte)(value.ToSingle(null) + computationMethods.RationalFunction.C);
            buffer[startIndex] = (byte)y;
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the UInt16 Offset-Only function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = x - A.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void OffsetOnlyConvertToUInt16ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            ushort y = (ushort)(value.ToSingle(null) + computationMethods.RationalFunction.C);
            y.WriteUInt16ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Int16 Offset-Only function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = x - A.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void OffsetOnlyConvertToInt16ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            short y = (short)(value.ToSingle(null) + computationMethods.RationalFunction.C);
            y.WriteInt16ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the UInt32 Offset-Only function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = x - A.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void OffsetOnlyConvertToUInt32ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // A sum below zero has no defined UInt32 result from this cast, and sums above 2^24
            // lose precision through the float intermediate.
            uint y = (uint)(value.ToSingle(null) + computationMethods.RationalFunction.C);
            y.WriteUInt32ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Int32 Offset-Only function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = x - A.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void OffsetOnlyConvertToInt32ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            int y = (int)(value.ToSingle(null) + computationMethods.RationalFunction.C);
            y.WriteInt32ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Float32 Offset-Only function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = x - A.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void OffsetOnlyConvertToFloat32ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // This is computed in float with no truncation.
            float y = value.ToSingle(null) + computationMethods.RationalFunction.C;
            y.WriteFloat32ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Float64 Offset-Only function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = x - A.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void OffsetOnlyConvertToFloat64ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            double y = value.ToDouble(null) + computationMethods.RationalFunction.C;
            y.WriteFloat64ToBuffer(buffer, startIndex, isLittleEndian);
        }
        #endregion

        #region Gain Offset Only
        /// <summary>
        /// Convert from a UInt8 measurement value loaded from memory to the physical value using the gain-offset function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOffsetOnlyConvertToUInt8ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // C is subtracted first and the difference is then divided by B. With raw 100, C = 20
            // and B = 4 the result is (100 - 20) / 4 = 20. Reordering these steps changes the
            // result whenever C is not 0.
            return (double)((buffer[startIndex] - computationMethods.RationalFunction.C) / computationMethods.RationalFunction.B);
        }

        /// <summary>
        /// Convert from a Int8 measurement value loaded from memory to the physical value using the gain-offset function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOffsetOnlyConvertToInt8ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The byte is read as signed before the offset is applied.
            return (double)(((sbyte)buffer[startIndex] - computationMethods.RationalFunction.C) / computationMethods.RationalFunction.B);
        }

        /// <summary>
        /// Convert from a UInt16 measurement value loaded from memory to the physical value using the gain-offset function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOffsetOnlyConvertToUInt16ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return (double)((buffer.ReadUInt16FromBuffer(startIndex, isLittleEndian) - computationMethods.RationalFunction.C) / computationMethods.RationalFunction.B);
        }

        /// <summary>
        /// Convert from a Int16 measurement value loaded from memory to the physical value using the gain-offset function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOffsetOnlyConvertToInt16ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return (double)((buffer.ReadInt16FromBuffer(startIndex, isLittleEndian) - computationMethods.RationalFunction.C) / computationMethods.RationalFunction.B);
        }

        /// <summary>
        /// Convert from a UInt32 measurement value loaded from memory to the physical value using the gain-offset function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOffsetOnlyConvertToUInt32ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return (double)((buffer.ReadUInt32FromBuffer(startIndex, isLittleEndian) - computationMethods.RationalFunction.C) / computationMethods.RationalFunction.B);
        }

        /// <summary>
        /// Convert from a Int32 measurement value loaded from memory to the physical value using the gain-offset function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOffsetOnlyConvertToInt32ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return (double)((buffer.ReadInt32FromBuffer(startIndex, isLittleEndian) - computationMethods.RationalFunction.C) / computationMethods.RationalFunction.B);
        }

        /// <summary>
        /// Convert from a Float32 measurement value loaded from memory to the physical value using the gain-offset function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOffsetOnlyConvertToFloat32ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return (double)((buffer.ReadFloat32FromBuffer(startIndex, isLittleEndian) - computationMethods.RationalFunction.C) / computationMethods.RationalFunction.B);
        }

        /// <summary>
        /// Convert from a Float64 measurement value loaded from memory to the physical value using the gain-offset function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOffsetOnlyConvertToFloat64ScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // This is computed from the double read out of the buffer.
            return (buffer.ReadFloat64FromBuffer(startIndex, isLittleEndian) - computationMethods.RationalFunction.C) / computationMethods.RationalFunction.B;
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the UInt8 Gain-Offset function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOffsetOnlyConvertToUInt8ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The write path computes value * B + C, the inverse of the read path. With value 5,
            // C = 20 and B = 4 it stores 40, truncated to byte.
            byte y = (byte)(value.ToSingle(null) * computationMethods.RationalFunction.B + computationMethods.RationalFunction.C);
            buffer[startIndex] = y;
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Int8 Gain-Offset function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOffsetOnlyConvertToInt8ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The signed result is cast to byte for storage, so -1 is stored as 0xFF.
            sbyte y = (sbyte)(value.ToSingle(null) * computationMethods.RationalFunction.B + computationMethods.RationalFunction.C);
            buffer[startIndex] = (byte)y;
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the UInt16 Gain-Offset function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOffsetOnlyConvertToUInt16ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            ushort y = (ushort)(value.ToSingle(null) * computationMethods.RationalFunction.B + computationMethods.RationalFunction.C);
            y.WriteUInt16ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Int16 Gain-Offset function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOffsetOnlyConvertToInt16ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            short y = (short)(value.ToSingle(null) * computationMethods.RationalFunction.B + computationMethods.RationalFunction.C);
            y.WriteInt16ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the UInt32 Gain-Offset function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOffsetOnlyConvertToUInt32ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // As in the other ToSingle writers, the value is truncated and limited to float
            // precision. Negative results have no defined UInt32 value from this cast.
            uint y = (uint)(value.ToSingle(null) * computationMethods.RationalFunction.B + computationMethods.RationalFunction.C);
            y.WriteUInt32ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Int32 Gain-Offset function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOffsetOnlyConvertToInt32ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            int y = (int)(value.ToSingle(null) * computationMethods.RationalFunction.B + computationMethods.RationalFunction.C);
            y.WriteInt32ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Float32 Gain-Offset function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOffsetOnlyConvertToFloat32ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // No truncation happens here. The result is rounded to float.
            float y = value.ToSingle(null) * computationMethods.RationalFunction.B + computationMethods.RationalFunction.C;
            y.WriteFloat32ToBuffer(buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the Float64 Gain-Offset function.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOffsetOnlyConvertToFloat64ScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // Double precision is used throughout.
            double y = value.ToDouble(null) * computationMethods.RationalFunction.B + computationMethods.RationalFunction.C;
            y.WriteFloat64ToBuffer(buffer, startIndex, isLittleEndian);
        }
        #endregion

        #region Verbal Tables
        /// <summary>
        /// Convert from a measurement value loaded from memory to the physical value using the verbal table.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible VerbalTableScalarFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // These hold the lower and upper edges of each key's window during the search.
            float testValueT1, testValueT2;
            // NaN is only an initial value. Every accepted case overwrites it, and the default
            // case throws.
            float testValue = Single.NaN;
            // The raw value is widened to float before the table search. Float holds integers
            // exactly only up to 2^24, so for Int32 and UInt32 a value such as 16777217 is tested
            // as 16777216. Only the six integer type codes are accepted here; Single, Double and
            // every other code throw NotSupportedException.
            switch (computationMethods.Type)
            {
                case System.TypeCode.SByte:
                    // The byte is reinterpreted as signed, so raw 200 is tested as -56.
                    testValue = (sbyte)buffer[startIndex];
                    break;
                case System.TypeCode.Byte:
                    testValue = buffer[startIndex];
                    break;
                case System.TypeCode.Int16:
                    testValue = buffer.ReadInt16FromBuffer(startIndex, isLittleEndian);
                    break;
                case System.TypeCode.UInt16:
                    testValue = buffer.ReadUInt16FromBuffer(startIndex, isLittleEndian);
                    break;
                case System.TypeCode.Int32:
                    testValue = buffer.ReadInt32FromBuffer(startIndex, isLittleEndian);
                    break;
                case System.TypeCode.UInt32:
                    testValue = buffer.ReadUInt32FromBuffer(startIndex, isLittleEndian);
                    break;
                default:
                    throw new NotSupportedException(string.Format("Conversion of Verbal table values is not supported for type code {0}.", computationMethods.Type));
            }
            // Entries are tested in the table's enumeration order and the first window that holds
            // the raw value wins. Each key owns the half-open window [key - 0.5, key + 0.5). For
            // key 3 the window is [2.5, 3.5), so raw 2.5 matches and raw 3.5 does not. If two keys
            // lie less than 1 apart, their windows overlap and the earlier entry takes the shared
            // range.
            foreach (KeyValuePair<float, string> kvp in computationMethods.VerbalTable.ValuePairs)
            {
                testValueT1 = kvp.Key - 0.5f;
                testValueT2 = kvp.Key + 0.5f;
                if (testValue >= testValueT1 && testValue < testValueT2)
                {
                    // Math.Floor(key + 0.5) rounds the key to the nearest integer, with halves
                    // going up. Key 3 gives floor(3.5) = 3, and key 2.5 gives floor(3.0) = 3. The
                    // returned number comes from the table key, not from the raw value read from
                    // memory.
                    return new XCPEnumeratedValue((int)Math.Floor(testValueT2), kvp.Value);
                }
            }

            // This point is reached only when no window matched. Without a default value the read
            // fails with an exception instead of returning a value.
            if (!computationMethods.VerbalTable.HasDefaultValue)
            {
                throw new Exception("Enumerated conversion failed.");
            }
            else
            {
                return new XCPEnumeratedValue(computationMethods.VerbalTable.DefaultValue);
            }
        }

        /// <summary>
        /// Convert from a physical value and save it as part of measurement buffer using the verbal table.
        /// </summary>
        /// <param name="value">The value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void VerbalTableScalarToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // These hold the lower and upper edges of each key's window during the numeric search.
            float testValueT1, testValueT2;
            // If we are dealing with a string, use string matching
            if (value.GetTypeCode() == TypeCode.String)
            {
                string userLabel = value.ToString();
                // Both failure paths below throw plain Exception, so a caller cannot tell a null
                // label from an unknown label by exception type.
                if (userLabel == null)
                {
                    throw new Exception("Enumerated conversion failed.");
                }
                foreach (KeyValuePair<float, string> kvp in computationMethods.VerbalTable.ValuePairs)
                {
                    // string.Equals(string, string) is an ordinal, case-sensitive comparison, so
                    // "Off" does not match "OFF". The first entry with an equal label wins, even
                    // if the same label appears under several keys.
                    if (string.Equals(userLabel, kvp.Value))
                    {
                        // Do conversion
                        switch (computationMethods.Type)
                        {
                            case System.TypeCode.SByte:
                                // The key is cast first to sbyte and then to byte, so key -1 is
                                // stored as 0xFF. A fractional key is truncated toward zero, so
                                // 2.7 is stored as 2.
                                buffer[startIndex] = (byte)(sbyte)kvp.Key;
                                return;
                            case System.TypeCode.Byte:
                                // The key is truncated to an integer, so key 4.9 is stored as 4.
                                buffer[startIndex] = (byte)kvp.Key;
                                return;
                            // Multi-byte keys are truncated to the target integer type and then
                            // written in the requested byte order. They occupy 2 or 4 bytes from
                            // startIndex.
                            case System.TypeCode.Int16:
                                ((short)kvp.Key).WriteInt16ToBuffer(buffer, startIndex, isLittleEndian);
                                return;
                            case System.TypeCode.UInt16:
                                ((ushort)kvp.Key).WriteUInt16ToBuffer(buffer, startIndex, isLittleEndian);
                                return;
                            case System.TypeCode.Int32:
                                ((int)kvp.Key).WriteInt32ToBuffer(buffer, startIndex, isLittleEndian);
                                return;
                            case System.TypeCode.UInt32:
                                ((uint)kvp.Key).WriteUInt32ToBuffer(buffer, startIndex, isLittleEndian);
                                return;
                            // Float and other type codes throw here, but only after a label has
                            // matched. An unknown label on such a type reports the conversion
                            // failure at the end of this block instead.
                            default:
                                throw new NotSupportedException(string.Format("Conversion of Verbal table values is not supported for type code {0}.", computationMethods.Type));
                        }
                    }
                }
                // No label matched. The exception message includes the label text.
                throw new Exception(string.Format("Failed to convert {0} to enumerated value.", userLabel));
            }

            // Otherwise do conversion based on range
            float testResult = value.ToSingle(null);
            // Any comparison with NaN is false, so a NaN would never match a window. This check
            // makes it fail early with its own message.
            if (Single.IsNaN(testResult))
            {
                throw new Exception("Enumerated conversion failed.");
            }
            // This uses the same half-open windows as the read path. The physical value 2.6 falls
            // in the window of key 3 and writes 3, so a value written here reads back as the entry
            // whose window contains it.
            foreach (KeyValuePair<float, string> kvp in computationMethods.VerbalTable.ValuePairs)
            {
                testValueT1 = kvp.Key - 0.5f;
                testValueT2 = kvp.Key + 0.5f;
                if (testResult >= testValueT1 && testResult < testValueT2)
                {
                    // Do conversion
                    switch (computationMethods.Type)
                    {
                        // The key is stored, not the value passed in. Writing 2.6 stores the
                        // integer form of key 3.
                        case System.TypeCode.SByte:
                            buffer[startIndex] = (byte)(sbyte)kvp.Key;
                            return;
                        case System.TypeCode.Byte:
                            buffer[startIndex] = (byte)kvp.Key;
                            return;
                        case System.TypeCode.Int16:
                            ((short)kvp.Key).WriteInt16ToBuffer(buffer, startIndex, isLittleEndian);
                            return;
                        case System.TypeCode.UInt16:
                            ((ushort)kvp.Key).WriteUInt16ToBuffer(buffer, startIndex, isLittleEndian);
                            return;
                        case System.TypeCode.Int32:
                            ((int)kvp.Key).WriteInt32ToBuffer(buffer, startIndex, isLittleEndian);
                            return;
                        case System.TypeCode.UInt32:
                            ((uint)kvp.Key).WriteUInt32ToBuffer(buffer, startIndex, isLittleEndian);
                            return;
                        default:
                            throw new NotSupportedException(string.Format("Conversion of Verbal table values is not supported for type code {0}.", computationMethods.Type));
                    }
                }
            }
            // No window held the value. The exception message includes the float that was tested.
            throw new Exception(string.Format("Failed to convert {0} to enumerated value.", testResult));
        }
        #endregion

        #region Vectors
        /// <summary>
        /// Convert from a UInt8 measurement value loaded from memory to the physical vector using the gain-offset function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOffsetOnlyConvertToUInt8VectorFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The raw bytes are handed to the vector value together with B, C and the element
            // count from Dimensions. The element count times the type's size must fit in the
            // buffer after startIndex.
            return new XCPNumericVectorValue(buffer, TypeCode.Byte, computationMethods.RationalFunction.B, computationMethods.RationalFunction.C,
                computationMethods.Dimensions.TotalNumberOfElements, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a Int8 measurement value loaded from memory to the physical vector using the gain-offset function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOffsetOnlyConvertToInt8VectorFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The type code passed here decides how the vector reads each element: one signed byte
            // each.
            return new XCPNumericVectorValue(buffer, TypeCode.SByte, computationMethods.RationalFunction.B, computationMethods.RationalFunction.C,
                computationMethods.Dimensions.TotalNumberOfElements, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a UInt16 measurement value loaded from memory to the physical vector using the gain-offset function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOffsetOnlyConvertToUInt16VectorFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The type code tells the vector to read 2-byte unsigned elements in the given byte
            // order.
            return new XCPNumericVectorValue(buffer, TypeCode.UInt16, computationMethods.RationalFunction.B, computationMethods.RationalFunction.C,
                computationMethods.Dimensions.TotalNumberOfElements, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a Int16 measurement value loaded from memory to the physical vector using the gain-offset function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOffsetOnlyConvertToInt16VectorFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return new XCPNumericVectorValue(buffer, TypeCode.Int16, computationMethods.RationalFunction.B, computationMethods.RationalFunction.C,
                computationMethods.Dimensions.TotalNumberOfElements, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a UInt32 measurement value loaded from memory to the physical vector using the gain-offset function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOffsetOnlyConvertToUInt32VectorFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return new XCPNumericVectorValue(buffer, TypeCode.UInt32, computationMethods.RationalFunction.B, computationMethods.RationalFunction.C,
                computationMethods.Dimensions.TotalNumberOfElements, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a Int32 measurement value loaded from memory to the physical vector using the gain-offset function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOffsetOnlyConvertToInt32VectorFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return new XCPNumericVectorValue(buffer, TypeCode.Int32, computationMethods.RationalFunction.B, computationMethods.RationalFunction.C,
                computationMethods.Dimensions.TotalNumberOfElements, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a Float32 measurement value loaded from memory to the physical vector using the gain-offset function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOffsetOnlyConvertToFloat32VectorFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The type code tells the vector to read 4-byte IEEE single-precision elements.
            return new XCPNumericVectorValue(buffer, TypeCode.Single, computationMethods.RationalFunction.B, computationMethods.RationalFunction.C,
                computationMethods.Dimensions.TotalNumberOfElements, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a Float64 measurement value loaded from memory to the physical vector using the gain-offset function.
        /// </summary>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer containing the value.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        /// <returns>The converted value.</returns>
        internal static IConvertible GainOffsetOnlyConvertToFloat64VectorFromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The type code tells the vector to read 8-byte IEEE double-precision elements.
            return new XCPNumericVectorValue(buffer, TypeCode.Double, computationMethods.RationalFunction.B, computationMethods.RationalFunction.C,
                computationMethods.Dimensions.TotalNumberOfElements, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Convert from a physical vector and save it as part of measurement buffer using the UInt8 Gain-Offset function.
        /// </summary>
        /// <param name="value">The vector value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOffsetOnlyConvertToUInt8VectorToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            // The value must convert to XCPNumericVectorValue through IConvertible.ToType,
            // otherwise the conversion throws before anything is written. The vector's own Length
            // sets how many elements are written, not the dimensions in computationMethods. The
            // buffer must therefore hold at least startIndex + Length bytes.
            XCPNumericVectorValue workingValue = (XCPNumericVectorValue)value.ToType(typeof(XCPNumericVectorValue), null);
            for (var i = 0; i < workingValue.Length; i++)
            {
                // Each element is computed as element * B + C and truncated toward zero. With C
                // = 10 and B = 2, element 10.5 gives 31. Single-byte elements
                // need no byte order, so isLittleEndian is not used.
                buffer[startIndex + i] = (byte)(workingValue[i] * computationMethods.RationalFunction.B + computationMethods.RationalFunction.C);
            }
        }

        /// <summary>
        /// Convert from a physical vector and save it as part of measurement buffer using the Int8 Gain-Offset function.
        /// </summary>
        /// <param name="value">The vector value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOffsetOnlyConvertToInt8VectorToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            XCPNumericVectorValue workingValue = (XCPNumericVectorValue)value.ToType(typeof(XCPNumericVectorValue), null);
            for (var i = 0; i < workingValue.Length; i++)
            {
                // The result is cast to sbyte first, so -3 is stored as 0xFD.
                buffer[startIndex + i] = (byte)(sbyte)(workingValue[i] * computationMethods.RationalFunction.B + computationMethods.RationalFunction.C);
            }
        }

        /// <summary>
        /// Convert from a physical vector and save it as part of measurement buffer using the UInt16 Gain-Offset function.
        /// </summary>
        /// <param name="value">The vector value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOffsetOnlyConvertToUInt16VectorToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            XCPNumericVectorValue workingValue = (XCPNumericVectorValue)value.ToType(typeof(XCPNumericVectorValue), null);
            for (var i = 0; i < workingValue.Length; i++)
            {
                // Elements are 2 bytes wide, so element i starts at startIndex + 2*i. Element 3
                // with startIndex 10 is written at bytes 10 through 13 + 1 = 16 and 17. The buffer
                // must hold startIndex + 2 * Length bytes.
                var converted = (ushort)(workingValue[i] * computationMethods.RationalFunction.B + computationMethods.RationalFunction.C);
                converted.WriteUInt16ToBuffer(buffer, startIndex + (i * 2), isLittleEndian);
            }
        }

        /// <summary>
        /// Convert from a physical vector and save it as part of measurement buffer using the Int16 Gain-Offset function.
        /// </summary>
        /// <param name="value">The vector value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOffsetOnlyConvertToInt16VectorToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            XCPNumericVectorValue workingValue = (XCPNumericVectorValue)value.ToType(typeof(XCPNumericVectorValue), null);
            for (var i = 0; i < workingValue.Length; i++)
            {
                var converted = (short)(workingValue[i] * computationMethods.RationalFunction.B + computationMethods.RationalFunction.C);
                converted.WriteInt16ToBuffer(buffer, startIndex + (i * 2), isLittleEndian);
            }
        }

        /// <summary>
        /// Convert from a physical vector and save it as part of measurement buffer using the UInt32 Gain-Offset function.
        /// </summary>
        /// <param name="value">The vector value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOffsetOnlyConvertToUInt32VectorToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            XCPNumericVectorValue workingValue = (XCPNumericVectorValue)value.ToType(typeof(XCPNumericVectorValue), null);
            for (var i = 0; i < workingValue.Length; i++)
            {
                var converted = (uint)(workingValue[i] * computationMethods.RationalFunction.B + computationMethods.RationalFunction.C);
                // Elements are 4 bytes wide, so element i starts at startIndex + 4*i. The buffer
                // must hold startIndex + 4 * Length bytes.
                converted.WriteUInt32ToBuffer(buffer, startIndex + (i * 4), isLittleEndian);
            }
        }

        /// <summary>
        /// Convert from a physical vector and save it as part of measurement buffer using the Int32 Gain-Offset function.
        /// </summary>
        /// <param name="value">The vector value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOffsetOnlyConvertToInt32VectorToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            XCPNumericVectorValue workingValue = (XCPNumericVectorValue)value.ToType(typeof(XCPNumericVectorValue), null);
            for (var i = 0; i < workingValue.Length; i++)
            {
                var converted = (int)(workingValue[i] * computationMethods.RationalFunction.B + computationMethods.RationalFunction.C);
                // Elements are 4 bytes wide. The stride of 4 must match the size of Int32.
                converted.WriteInt32ToBuffer(buffer, startIndex + (i * 4), isLittleEndian);
            }
        }

        /// <summary>
        /// Convert from a physical vector and save it as part of measurement buffer using the Float32 Gain-Offset function.
        /// </summary>
        /// <param name="value">The vector value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOffsetOnlyConvertToFloat32VectorToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            XCPNumericVectorValue workingValue = (XCPNumericVectorValue)value.ToType(typeof(XCPNumericVectorValue), null);
            for (var i = 0; i < workingValue.Length; i++)
            {
                var converted = (float)(workingValue[i] * computationMethods.RationalFunction.B + computationMethods.RationalFunction.C);
                // The result is narrowed to float before being written, so the stored value is
                // rounded to single precision.
                converted.WriteFloat32ToBuffer(buffer, startIndex + (i * 4), isLittleEndian);
            }
        }

        /// <summary>
        /// Convert from a physical vector and save it as part of measurement buffer using the Float64 Gain-Offset function.
        /// </summary>
        /// <param name="value">The vector value to convert from.</param>
        /// <param name="computationMethods">The computation methods to use. The raltional function must be R(x) = (x - A) / B.</param>
        /// <param name="buffer">The buffer to store the value in.</param>
        /// <param name="startIndex">The starting index within the buffer.</param>
        /// <param name="isLittleEndian">True if the buffer is stored in little endian order.</param>
        internal static void GainOffsetOnlyConvertToFloat64VectorToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            XCPNumericVectorValue workingValue = (XCPNumericVectorValue)value.ToType(typeof(XCPNumericVectorValue), null);
            for (var i = 0; i < workingValue.Length; i++)
            {
                var converted = (double)(workingValue[i] * computationMethods.RationalFunction.B + computationMethods.RationalFunction.C);
                // Elements are 8 bytes wide, so element i starts at startIndex + 8*i.
                converted.WriteFloat64ToBuffer(buffer, startIndex + (i * 8), isLittleEndian);
            }
        }
        #endregion
        #endregion
    }
}
