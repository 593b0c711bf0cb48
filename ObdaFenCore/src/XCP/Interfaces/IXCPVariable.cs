using System;
using System.Collections.Generic;

namespace ObdaFen.Core.XCP.Interfaces
{
    /// <summary>
    /// A calibration or measurement variable taken from the description file. It carries its
    /// address, limits, byte order and the handlers that convert between raw and physical values.
    /// </summary>
    public interface IXCPVariable
    {
        /// <summary>
        /// Gets the name of the characteristic.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the long identifier.
        /// </summary>
        string LongIdentifier { get; }

        /// <summary>
        /// Gets the upper limit.
        /// </summary>
        float UpperLimit { get; }

        /// <summary>
        /// Gets the lower limit.
        /// </summary>
        float LowerLimit { get; }

        /// <summary>
        /// Gets the path.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// Gets the E C U address.
        /// </summary>
        int? ECUAddress { get; }

        /// <summary>
        /// Gets the E C U address extension.
        /// </summary>
        int? ECUAddressExtension { get; }

        /// <summary>
        /// Gets the bit mask.
        /// </summary>
        int? BitMask { get; }

        /// <summary>
        /// Gets the format.
        /// </summary>
        string Format { get; }

        /// <summary>
        /// Gets the display identifier.
        /// </summary>
        string DisplayIdentifier { get; }

        /// <summary>
        /// Gets the conversion.
        /// </summary>
        string Conversion { get; }

        /// <summary>
        /// Gets the order of the byte.
        /// </summary>
        BYTE_ORDER ByteOrder { get; }

        /// <summary>
        /// Gets the max refresh.
        /// </summary>
        MaxRefresh? MaxRefresh { get; }

        /// <summary>
        /// Gets the annotation.
        /// </summary>
        Annotation? Annotation { get; }

        /// <summary>
        /// Gets the matrix dim.
        /// </summary>
        MatrixDim? MatrixDim { get; }

        /// <summary>
        /// Gets the rational function conversion.
        /// </summary>
        ConvertRationalFunctionHandler RationalFunctionConversion { get; }

        /// <summary>
        /// Gets the rational function.
        /// </summary>
        Coefficients RationalFunction { get; }

        /// <summary>
        /// Gets the table conversion.
        /// </summary>
        ConvertTableHandler TableConversion { get; }

        /// <summary>
        /// Gets the table.
        /// </summary>
        CompuTab Table { get; }

        /// <summary>
        /// Gets the verbal table conversion.
        /// </summary>
        ConvertVerbalTableHandler VerbalTableConversion { get; }

        /// <summary>
        /// Gets the verbal table.
        /// </summary>
        CompuVerbalTab VerbalTable { get; }

        /// <summary>
        /// Gets the formula conversion.
        /// </summary>
        ConvertFormulaHandler FormulaConversion { get; }

        /// <summary>
        /// Gets the formula.
        /// </summary>
        Formula Formula { get; }

        /// <summary>
        /// Gets the type of the conversion.
        /// </summary>
        CONVERSION_TYPE ConversionType { get; }

        /// <summary>
        /// Gets a value indicating whether this instance can convert.
        /// </summary>
        bool CanConvert { get; }

        /// <summary>
        /// Gets a value indicating whether this instance can convert back.
        /// </summary>
        bool CanConvertBack { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is accessible.
        /// </summary>
        bool IsAccessible { get; }

        /// <summary>
        /// Gets the number of data elements.
        /// </summary>
        int NumberOfDataElements { get; }

        /// <summary>
        /// Gets the path.
        /// </summary>
        bool GetPath(out string[] path);

        /// <summary>
        /// Sets the rational-function coefficients with their forward and back handlers. This is
        /// the only overload that takes a back handler, so it is the only one that supports
        /// ConvertBack.
        /// </summary>
        void SetConversionHandler(Coefficients coefficients, ConvertRationalFunctionHandler handler, ConvertBackRationalFunctionHandler backHandler);

        /// <summary>
        /// Sets a numeric table conversion. It is forward only.
        /// </summary>
        void SetConversionHandler(CompuTab table, ConvertTableHandler handler);

        /// <summary>
        /// Sets a verbal table conversion, used by the integer Convert overload.
        /// </summary>
        void SetConversionHandler(CompuVerbalTab table, ConvertVerbalTableHandler handler);

        /// <summary>
        /// Sets a formula conversion. It is forward only.
        /// </summary>
        void SetConversionHandler(Formula formula, ConvertFormulaHandler handler);

        /// <summary>
        /// Converts a raw value to a physical value with the conversion that is set. Returns false
        /// when no result is produced.
        /// </summary>
        bool Convert(double value, out double result);

        /// <summary>
        /// Maps a raw integer to its verbal table entry. Returns false when no entry is found.
        /// </summary>
        bool Convert(int value, out KeyValuePair<int, string> result);

        /// <summary>
        /// Converts a physical value back to raw bytes for download. Returns false when no result
        /// is produced.
        /// </summary>
        bool ConvertBack(double value, out byte[] result);
    }

}
