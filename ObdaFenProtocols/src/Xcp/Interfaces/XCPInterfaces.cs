#region

using System;
using System.Linq;
using System.Runtime.Serialization;
using ObdaFen.Common;
using ObdaFen.Core.XCP;

#endregion

namespace ObdaFen.Protocols.Xcp.Interfaces
{
    #region IAxisPointsXYZ

    /// <summary>
    /// This interface provides a base for parsing of an XCP axis.  An axis has a position, a data type,
    /// an address type and an index order.
    /// </summary>
    public interface IAxisPointsXYZ : ISerializable
    {
        /// <summary>
        /// The position of this axis.
        /// </summary>
        int Position { get; }

        /// <summary>
        /// The data type of this axis.
        /// </summary>
        DATATYPE Datatype { get; }

        /// <summary>
        /// The address type of this axis.
        /// </summary>
        ADDRESS_TYPE AddressType { get; }

        /// <summary>
        /// Order of the axis values.
        /// </summary>
        INDEX_ORDER IndexOrder { get; }
    }

    #endregion

    /// <summary>
    /// Reads one value from buffer starting at startIndex and applies the given computation
    /// methods; byte order defaults to big endian, unlike ConvertBackRationalFunctionHandler.
    /// </summary>
    internal delegate IConvertible FromMemory(XCPComputationMethods computationMethods, byte[] buffer, int startIndex = 0,
        bool isLittleEndian = false);

    #region IXCPValueConverter

    /// <summary>
    /// This interface provides a base for converting values from and to raw memory buffers taking into account
    /// supplied conversion rules.
    /// </summary>
    public interface IXCPValueConverter
    {
        /// <summary>
        /// Can this value type convert bytes from memory to a value?
        /// </summary>
        bool CanConvertFromMemory { get; }

        /// <summary>
        /// Can this value type convert a value to bytes if fed to memory?
        /// </summary>
        bool CanConvertToMemory { get; }

        /// <summary>
        /// The array dimensions of this value type.
        /// </summary>
        MatrixDim Dimensions { get; }

        /// <summary>
        /// The C# TypeCode of the final (converted) value.
        /// </summary>
        TypeCode Type { get; }

        /// <summary>
        /// The total number of bytes used in memory to transfer the raw bytes. The IConvertible result of
        /// <see cref="ConvertFromMemory"/> might have a different size.
        /// </summary>
        int TotalNumberOfBytes { get; }

        /// <summary>
        /// Reads TotalNumberOfBytes bytes from buffer at startIndex, so buffer must hold at least
        /// startIndex plus that many bytes.
        /// </summary>
        IConvertible ConvertFromMemory(byte[] buffer, int startIndex = 0, bool isLittleEndian = false);

        /// <summary>
        /// Writes the raw form of value into buffer at startIndex; byte order defaults to big
        /// endian as in ConvertFromMemory.
        /// </summary>
        void ConvertToMemory(IConvertible value, byte[] buffer, int startIndex = 0, bool isLittleEndian = false);
    }

    #endregion

    /// <summary>
    /// Counterpart of FromMemory: writes value into buffer using the computation methods,
    /// defaulting to big endian.
    /// </summary>
    internal delegate void ToMemory(IConvertible value, XCPComputationMethods computationMethods, byte[] buffer,
        int startIndex = 0, bool isLittleEndian = false);

    #region IXCPDaqItem

    /// <summary>
    /// Locates an item inside a DAQ list by packet identifier, ODT, ODT entry and the byte where
    /// its data starts.
    /// </summary>
    public interface IXCPDaqItem
    {
        int PID { get; set; }
        int ODT { get; set; }
        int ODTEntry { get; set; }
        int StartByte { get; set; }
        int NumberOfDataElements { get; }
        DynamicDAQList DaqList { get; set; }
    }

    #endregion

    #region IXCPVariable

    /// <summary>
    /// XCP variable as described in ASAP2 / A2L files
    /// </summary>
    public interface IXCPVariable
    {
        string Name { get; }
        string LongIdentifier { get; }
        float UpperLimit { get; }
        float LowerLimit { get; }
        string Path { get; }
        /// <summary>
        /// Null when the description gives no address for this variable.
        /// </summary>
        int? ECUAddress { get; }
        int? ECUAddressExtension { get; }
        int? BitMask { get; }
        string Format { get; }
        string DisplayIdentifier { get; }
        string Conversion { get; }
        BYTE_ORDER ByteOrder { get; }
        /// <summary>
        /// Null when the description has no refresh entry for this variable.
        /// </summary>
        MaxRefresh? MaxRefresh { get; }
        Annotation? Annotation { get; }
        MatrixDim MatrixDim { get; }
        bool IsReadAccessible { get; }
        bool IsWriteAccessible { get; }
        IXCPValueConverter Converter { get; }

        /// <summary>
        /// Returns false when no path can be produced, and path must then not be used.
        /// </summary>
        bool GetPath(out string[] path);
    }

    #endregion
}
