/*
 * Maps raw bytes of one calibration object to values and back by choosing a pair of delegates from
 * XCPExtensions that match the conversion kind and the element type code. The constructors fill a
 * shared XCPComputationMethods with the element type, the source description and the coefficients
 * or verbal table. They then sort the coefficients into a CONVERSION_TYPE and call
 * SetConversionHandlers, which picks the delegates and recomputes the byte size. ConvertFromMemory
 * and ConvertToMemory forward to the chosen delegates together with that same computation-methods
 * object. Setting Dimensions and deserializing both rebuild the delegates, because the delegates
 * are never stored.
 */
namespace ObdaFen.Protocols.Xcp
{
    using System;
    using System.Runtime.Serialization;
    using ObdaFen.Protocols.Xcp.Interfaces;
using ObdaFen.Core.XCP;

    /// <summary>
    /// Serialized through ISerializable: only Dimensions, ConversionType and ComputationMethods are
    /// written, and the delegates and byte count are rebuilt from them on load.
    /// </summary>
    [Serializable]
    public sealed class XCPAxisPointsValueConverter : IXCPValueConverter, ISerializable
    {
        /// <summary>
        /// Passed to the handler on every conversion call; its Type and the shape here decide which
        /// delegates SetConversionHandlers picks.
        /// </summary>
        private XCPComputationMethods mComputationMethods;
        /// <summary>
        /// NONE unless a constructor classifies coefficients or receives a verbal table; RAT_FUNC
        /// is never kept, because selecting handlers for it throws.
        /// </summary>
        private CONVERSION_TYPE mConversionType;
        private MatrixDim mDimensions;
        /// <summary>
        /// Null when no handler fits, for example a non-scalar shape with a numeric conversion or
        /// an Empty type code; CanConvertFromMemory and CanConvertToMemory report this.
        /// </summary>
        private ObdaFen.Protocols.Xcp.Interfaces.FromMemory mConvertFromMemory;
        private ObdaFen.Protocols.Xcp.Interfaces.ToMemory mConvertToMemory;
        /// <summary>
        /// Element count times the byte size of Type, recomputed at the end of each
        /// SetConversionHandlers call that does not throw; it stays 0 after the parameterless
        /// constructor.
        /// </summary>
        private int mTotalNumberOfBytes;

        public CONVERSION_TYPE ConversionType
        {
            get
            {
                return this.mConversionType;
            }
        }

        /// <summary>
        /// Read from the computation methods, so it stays Empty until a constructor copies in the
        /// data type of the function values or axis points.
        /// </summary>
        public TypeCode Type
        {
            get
            {
                return this.mComputationMethods.Type;
            }
        }

        public MatrixDim Dimensions
        {
            get
            {
                return this.mDimensions;
            }
            set
            {
                // mDimensions must be set before SetConversionHandlers runs, because that method
                // reads IsScalar and TotalNumberOfElements from it. The copy in the computation
                // methods gives the handlers the same shape. Can throw NotSupportedException, for
                // example when the conversion type is RAT_FUNC.
                this.mDimensions = value;
                this.mComputationMethods.Dimensions = value;
                this.SetConversionHandlers();
            }
        }

        public bool CanConvertFromMemory
        {
            get
            {
                return this.mConvertFromMemory != null;
            }
        }

        public bool CanConvertToMemory
        {
            get
            {
                return this.mConvertToMemory != null;
            }
        }

        public int TotalNumberOfBytes
        {
            get
            {
                return this.mTotalNumberOfBytes;
            }
        }

        private XCPComputationMethods ComputationMethods
        {
            get
            {
                return this.mComputationMethods;
            }
        }

        /// <summary>
        /// Starts as a scalar of type Empty with no conversion. Handlers are not picked here, so
        /// both delegates stay null and TotalNumberOfBytes stays 0.
        /// </summary>
        public XCPAxisPointsValueConverter()
        {
            this.mConversionType = CONVERSION_TYPE.NONE;
            this.mDimensions = MatrixDim.Scalar;
            this.mComputationMethods = new XCPComputationMethods(TypeCode.Empty, this.mDimensions);
        }

        public XCPAxisPointsValueConverter(MatrixDim dimensions)
            : this()
        {
            // Going through the property runs SetConversionHandlers; with NONE and type Empty both
            // delegates stay null, while the byte count is still computed for the new shape.
            this.Dimensions = dimensions;
        }

        public XCPAxisPointsValueConverter(FunctionValues functionValues, MatrixDim dimensions)
            : this()
        {
            this.mConversionType = CONVERSION_TYPE.NONE;
            // Assigning FunctionValues validates it and throws NotSupportedException for any
            // address type other than DIRECT.
            this.mComputationMethods.FunctionValues = functionValues;
            // Type must be set before Dimensions, because the setter's SetConversionHandlers
            // switches on it and would otherwise see Empty and leave the delegates null.
            this.mComputationMethods.Type = functionValues.Datatype.GetTypeCodeFromDataType();
            this.Dimensions = dimensions;
            this.SetConversionHandlers();
        }

        public XCPAxisPointsValueConverter(IAxisPointsXYZ axisPoints, MatrixDim dimensions)
            : this()
        {
            this.mConversionType = CONVERSION_TYPE.NONE;
            // Assigning AxisPointsXYZ validates it and throws NotSupportedException for a
            // non-direct address type or an index order other than INDEX_INCR.
            this.mComputationMethods.AxisPointsXYZ = axisPoints;
            // Set before Dimensions for the same reason as in the function-values overload:
            // handler selection reads Type.
            this.mComputationMethods.Type = axisPoints.Datatype.GetTypeCodeFromDataType();
            this.Dimensions = dimensions;
            this.SetConversionHandlers();
        }

        public XCPAxisPointsValueConverter(FunctionValues functionValues, Coefficients coefficients, MatrixDim dimensions)
            : this(functionValues, dimensions)
        {
            // The chained constructor has already picked the NONE handlers for this type and
            // shape; the coefficients stored next decide the conversion type that replaces them.
            this.mComputationMethods.FunctionValues = functionValues;
            this.mComputationMethods.Type = functionValues.Datatype.GetTypeCodeFromDataType();
            this.mComputationMethods.RationalFunction = coefficients;
            // The order of the tests matters. An empty conversion is checked first, then the
            // numerator-only forms by which coefficients are present, then the inverted-gain form,
            // and anything left is RAT_FUNC.
            if (coefficients.IsEmptyConversion)
            {
                this.mConversionType = CONVERSION_TYPE.NONE;
            }
            else if (coefficients.IsNumeratorOnly)
            {
                // Numerator-only coefficients map to the three simple forms; any other
                // numerator-only mix is treated as a general rational function.
                if (coefficients.IsBOnly)
                    this.mConversionType = CONVERSION_TYPE.GAIN_ONLY;
                else if (coefficients.IsBPlusC)
                    this.mConversionType = CONVERSION_TYPE.GAINOFFSET_ONLY;
                else if (coefficients.IsCOnly)
                    this.mConversionType = CONVERSION_TYPE.OFFSET_ONLY;
                else
                    this.mConversionType = CONVERSION_TYPE.RAT_FUNC;
            }
            else if (coefficients.IsInversionGainOnly)
            {
                // The inverted-gain form is rewritten as a plain gain so that the gain-only
                // handlers can serve it.
                this.mConversionType = CONVERSION_TYPE.GAIN_ONLY;
                // The new coefficients carry 1/F in the second position and 1 in the last; for
                // example F = 4 gives 0.25. A zero F gives float infinity rather than an
                // exception.
                this.mComputationMethods.RationalFunction = new Coefficients(0.0f, 1.0f / coefficients.F, 0.0f, 0.0f, 0.0f, 1.0f);
            }
            else
                this.mConversionType = CONVERSION_TYPE.RAT_FUNC;
            // When the type is RAT_FUNC this call throws NotSupportedException, so such
            // coefficients make the constructor fail.
            this.SetConversionHandlers();
        }

        public XCPAxisPointsValueConverter(IAxisPointsXYZ axisPoints, Coefficients coefficients, MatrixDim dimensions)
            : this(axisPoints, dimensions)
        {
            this.mComputationMethods.AxisPointsXYZ = axisPoints;
            this.mComputationMethods.Type = axisPoints.Datatype.GetTypeCodeFromDataType();
            this.mComputationMethods.RationalFunction = coefficients;
            // Same classification and rewriting as the function-values overload, applied to axis
            // points.
            if (coefficients.IsEmptyConversion)
            {
                this.mConversionType = CONVERSION_TYPE.NONE;
            }
            else if (coefficients.IsNumeratorOnly)
            {
                if (coefficients.IsBOnly)
                    this.mConversionType = CONVERSION_TYPE.GAIN_ONLY;
                else if (coefficients.IsBPlusC)
                    this.mConversionType = CONVERSION_TYPE.GAINOFFSET_ONLY;
                else if (coefficients.IsCOnly)
                    this.mConversionType = CONVERSION_TYPE.OFFSET_ONLY;
                else
                    this.mConversionType = CONVERSION_TYPE.RAT_FUNC;
            }
            else if (coefficients.IsInversionGainOnly)
            {
                this.mConversionType = CONVERSION_TYPE.GAIN_ONLY;
                // Same inverted-gain rewrite: F = 2 becomes a gain of 0.5.
                this.mComputationMethods.RationalFunction = new Coefficients(0.0f, 1.0f / coefficients.F, 0.0f, 0.0f, 0.0f, 1.0f);
            }
            else
                this.mConversionType = CONVERSION_TYPE.RAT_FUNC;
            // Throws NotSupportedException here when the coefficients were classified as RAT_FUNC.
            this.SetConversionHandlers();
        }

        public XCPAxisPointsValueConverter(FunctionValues functionValues, CompuVerbalTab table, MatrixDim dimensions)
            : this(functionValues, dimensions)
        {
            this.mComputationMethods.FunctionValues = functionValues;
            this.mComputationMethods.Type = functionValues.Datatype.GetTypeCodeFromDataType();
            // A verbal table always gives TAB_VERB, whose handlers are set for every shape and
            // type code.
            this.mComputationMethods.VerbalTable = table;
            this.mConversionType = CONVERSION_TYPE.TAB_VERB;
            this.SetConversionHandlers();
        }

        public XCPAxisPointsValueConverter(IAxisPointsXYZ axisPoints, CompuVerbalTab table, MatrixDim dimensions)
            : this(axisPoints, dimensions)
        {
            this.mComputationMethods.AxisPointsXYZ = axisPoints;
            this.mComputationMethods.Type = axisPoints.Datatype.GetTypeCodeFromDataType();
            // Same as the function-values overload; the table replaces any coefficients in the
            // conversion choice.
            this.mComputationMethods.VerbalTable = table;
            this.mConversionType = CONVERSION_TYPE.TAB_VERB;
            this.SetConversionHandlers();
        }

        // Serializable constructor
        public XCPAxisPointsValueConverter(SerializationInfo info, StreamingContext context)
        {
            // Does not chain to the parameterless constructor. All three fields must be restored
            // before SetConversionHandlers, which rebuilds the delegates and the byte count
            // because neither is serialized.
            this.mDimensions = (MatrixDim)info.GetValue("Dimensions", typeof(MatrixDim));
            this.mConversionType = (CONVERSION_TYPE)info.GetValue("ConversionType", typeof(CONVERSION_TYPE));
            // The computation methods revalidate their restored function values and axis points
            // while they are deserialized.
            this.mComputationMethods = (XCPComputationMethods)info.GetValue("ComputationMethods", typeof(XCPComputationMethods));
            this.SetConversionHandlers();
        }

        /// <summary>
        /// Picks the delegate pair for the current conversion type and type code. For a non-scalar
        /// shape with a numeric conversion, this leaves both handlers null.
        /// </summary>
        private void SetConversionHandlers()
        {
            // Both delegates are cleared first. Shapes or types with no match therefore leave them
            // null, and so does a throw further down.
            this.mConvertFromMemory = null;
            this.mConvertToMemory = null;
            switch (this.mConversionType)
            {
                case CONVERSION_TYPE.NONE:
                    // Numeric conversions have handlers only for scalars; a vector or matrix
                    // leaves both delegates null but still gets a byte count.
                    if (this.mDimensions.IsScalar)
                    {
                        this.SetConversionTypeNoneScalarHandlers();
                    }
                    break;
                case CONVERSION_TYPE.GAIN_ONLY:
                    if (this.mDimensions.IsScalar)
                    {
                        this.SetConversionTypeGainOnlyScalarHandlers();
                    }
                    break;
                case CONVERSION_TYPE.OFFSET_ONLY:
                    if (this.mDimensions.IsScalar)
                    {
                        this.SetConversionTypeOffsetOnlyScalarHandlers();
                    }
                    break;
                case CONVERSION_TYPE.GAINOFFSET_ONLY:
                    if (this.mDimensions.IsScalar)
                    {
                        this.SetConversionTypeGainOffsetOnlyScalarHandlers();
                    }
                    break;
                case CONVERSION_TYPE.RAT_FUNC:
                    // General rational functions have no handler for any shape or type.
                    throw new System.NotSupportedException("Conversion methods not supported for generic rational function conversion type.");
                case CONVERSION_TYPE.TAB_VERB:
                    // Set without a shape check, so verbal tables convert for vectors and matrices
                    // too.
                    this.SetConversionTypeVerbalTableScalarHandlers();
                    break;
                default:
                    // Reached only for CONVERSION_TYPE values not listed above; the delegates are
                    // already null at this point.
                    throw new System.NotSupportedException(string.Format("Conversion methods not supported for conversion type {0}.", this.mConversionType));
            }
            // Example: a shape with 12 elements and a Type whose GetSizeOfInBytes is 4 gives 48. A
            // throw above skips this line, so the previous value is kept.
            this.mTotalNumberOfBytes = this.Dimensions.TotalNumberOfElements * this.Type.GetSizeOfInBytes();
        }

        /// <summary>
        /// Gives each supported type code a matching pair of pass-through handlers. Empty leaves
        /// both null, and codes such as Boolean, Char, the 64-bit integers, Decimal and String
        /// throw.
        /// </summary>
        private void SetConversionTypeNoneScalarHandlers()
        {
            switch (this.Type)
            {
                case TypeCode.SByte:
                    this.mConvertFromMemory = XCPExtensions.NopConvertToInt8ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.NopConvertToInt8ScalarToMemory;
                    break;
                case TypeCode.Byte:
                    this.mConvertFromMemory = XCPExtensions.NopConvertToUInt8ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.NopConvertToUInt8ScalarToMemory;
                    break;
                case TypeCode.Int16:
                    this.mConvertFromMemory = XCPExtensions.NopConvertToInt16ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.NopConvertToInt16ScalarToMemory;
                    break;
                case TypeCode.UInt16:
                    this.mConvertFromMemory = XCPExtensions.NopConvertToUInt16ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.NopConvertToUInt16ScalarToMemory;
                    break;
                case TypeCode.Int32:
                    this.mConvertFromMemory = XCPExtensions.NopConvertToInt32ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.NopConvertToInt32ScalarToMemory;
                    break;
                case TypeCode.UInt32:
                    this.mConvertFromMemory = XCPExtensions.NopConvertToUInt32ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.NopConvertToUInt32ScalarToMemory;
                    break;
                case TypeCode.Single:
                    this.mConvertFromMemory = XCPExtensions.NopConvertToFloat32ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.NopConvertToFloat32ScalarToMemory;
                    break;
                case TypeCode.Double:
                    this.mConvertFromMemory = XCPExtensions.NopConvertToFloat64ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.NopConvertToFloat64ScalarToMemory;
                    break;
                case TypeCode.Empty:
                    this.mConvertFromMemory = null;
                    this.mConvertToMemory = null;
                    break;
                default:
                    throw new System.NotSupportedException(string.Format("Handler not supported for typecode {0}.", this.Type));
            }
        }

        /// <summary>
        /// The same type-code table as the NONE case, with gain-only handlers; they receive the
        /// computation methods, which hold the possibly rewritten coefficients.
        /// </summary>
        private void SetConversionTypeGainOnlyScalarHandlers()
        {
            switch (this.Type)
            {
                case TypeCode.SByte:
                    this.mConvertFromMemory = XCPExtensions.GainOnlyConvertToInt8ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOnlyConvertToInt8ScalarToMemory;
                    break;
                case TypeCode.Byte:
                    this.mConvertFromMemory = XCPExtensions.GainOnlyConvertToUInt8ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOnlyConvertToUInt8ScalarToMemory;
                    break;
                case TypeCode.Int16:
                    this.mConvertFromMemory = XCPExtensions.GainOnlyConvertToInt16ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOnlyConvertToInt16ScalarToMemory;
                    break;
                case TypeCode.UInt16:
                    this.mConvertFromMemory = XCPExtensions.GainOnlyConvertToUInt16ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOnlyConvertToUInt16ScalarToMemory;
                    break;
                case TypeCode.Int32:
                    this.mConvertFromMemory = XCPExtensions.GainOnlyConvertToInt32ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOnlyConvertToInt32ScalarToMemory;
                    break;
                case TypeCode.UInt32:
                    this.mConvertFromMemory = XCPExtensions.GainOnlyConvertToUInt32ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOnlyConvertToUInt32ScalarToMemory;
                    break;
                case TypeCode.Single:
                    this.mConvertFromMemory = XCPExtensions.GainOnlyConvertToFloat32ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOnlyConvertToFloat32ScalarToMemory;
                    break;
                case TypeCode.Double:
                    this.mConvertFromMemory = XCPExtensions.GainOnlyConvertToFloat64ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOnlyConvertToFloat64ScalarToMemory;
                    break;
                case TypeCode.Empty:
                    this.mConvertFromMemory = null;
                    this.mConvertToMemory = null;
                    break;
                default:
                    throw new System.NotSupportedException(string.Format("Handler not supported for typecode {0}.", this.Type));
            }
        }

        /// <summary>
        /// The same type-code table, with offset-only handlers.
        /// </summary>
        private void SetConversionTypeOffsetOnlyScalarHandlers()
        {
            switch (this.Type)
            {
                case TypeCode.SByte:
                    this.mConvertFromMemory = XCPExtensions.OffsetOnlyConvertToInt8ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.OffsetOnlyConvertToInt8ScalarToMemory;
                    break;
                case TypeCode.Byte:
                    this.mConvertFromMemory = XCPExtensions.OffsetOnlyConvertToUInt8ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.OffsetOnlyConvertToUInt8ScalarToMemory;
                    break;
                case TypeCode.Int16:
                    this.mConvertFromMemory = XCPExtensions.OffsetOnlyConvertToInt16ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.OffsetOnlyConvertToInt16ScalarToMemory;
                    break;
                case TypeCode.UInt16:
                    this.mConvertFromMemory = XCPExtensions.OffsetOnlyConvertToUInt16ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.OffsetOnlyConvertToUInt16ScalarToMemory;
                    break;
                case TypeCode.Int32:
                    this.mConvertFromMemory = XCPExtensions.OffsetOnlyConvertToInt32ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.OffsetOnlyConvertToInt32ScalarToMemory;
                    break;
                case TypeCode.UInt32:
                    this.mConvertFromMemory = XCPExtensions.OffsetOnlyConvertToUInt32ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.OffsetOnlyConvertToUInt32ScalarToMemory;
                    break;
                case TypeCode.Single:
                    this.mConvertFromMemory = XCPExtensions.OffsetOnlyConvertToFloat32ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.OffsetOnlyConvertToFloat32ScalarToMemory;
                    break;
                case TypeCode.Double:
                    this.mConvertFromMemory = XCPExtensions.OffsetOnlyConvertToFloat64ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.OffsetOnlyConvertToFloat64ScalarToMemory;
                    break;
                case TypeCode.Empty:
                    this.mConvertFromMemory = null;
                    this.mConvertToMemory = null;
                    break;
                default:
                    throw new System.NotSupportedException(string.Format("Handler not supported for typecode {0}.", this.Type));
            }
        }

        /// <summary>
        /// The same type-code table, with gain-plus-offset handlers.
        /// </summary>
        private void SetConversionTypeGainOffsetOnlyScalarHandlers()
        {
            switch (this.Type)
            {
                case TypeCode.SByte:
                    this.mConvertFromMemory = XCPExtensions.GainOffsetOnlyConvertToInt8ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOffsetOnlyConvertToInt8ScalarToMemory;
                    break;
                case TypeCode.Byte:
                    this.mConvertFromMemory = XCPExtensions.GainOffsetOnlyConvertToUInt8ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOffsetOnlyConvertToUInt8ScalarToMemory;
                    break;
                case TypeCode.Int16:
                    this.mConvertFromMemory = XCPExtensions.GainOffsetOnlyConvertToInt16ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOffsetOnlyConvertToInt16ScalarToMemory;
                    break;
                case TypeCode.UInt16:
                    this.mConvertFromMemory = XCPExtensions.GainOffsetOnlyConvertToUInt16ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOffsetOnlyConvertToUInt16ScalarToMemory;
                    break;
                case TypeCode.Int32:
                    this.mConvertFromMemory = XCPExtensions.GainOffsetOnlyConvertToInt32ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOffsetOnlyConvertToInt32ScalarToMemory;
                    break;
                case TypeCode.UInt32:
                    this.mConvertFromMemory = XCPExtensions.GainOffsetOnlyConvertToUInt32ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOffsetOnlyConvertToUInt32ScalarToMemory;
                    break;
                case TypeCode.Single:
                    this.mConvertFromMemory = XCPExtensions.GainOffsetOnlyConvertToFloat32ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOffsetOnlyConvertToFloat32ScalarToMemory;
                    break;
                case TypeCode.Double:
                    this.mConvertFromMemory = XCPExtensions.GainOffsetOnlyConvertToFloat64ScalarFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOffsetOnlyConvertToFloat64ScalarToMemory;
                    break;
                case TypeCode.Empty:
                    this.mConvertFromMemory = null;
                    this.mConvertToMemory = null;
                    break;
                default:
                    throw new System.NotSupportedException(string.Format("Handler not supported for typecode {0}.", this.Type));
            }
        }

        /// <summary>
        /// No switch on the type: one pair of handlers covers every type code, including Empty, so
        /// TAB_VERB always reports both conversions as available.
        /// </summary>
        private void SetConversionTypeVerbalTableScalarHandlers()
        {
            this.mConvertFromMemory = XCPExtensions.VerbalTableScalarFromMemory;
            this.mConvertToMemory = XCPExtensions.VerbalTableScalarToMemory;
        }

        /// <summary>
        /// Picks gain-plus-offset vector handlers by type code. Unlike the scalar tables, an
        /// unsupported code raises a plain Exception rather than NotSupportedException.
        /// </summary>
        private void SetConversionTypeNumericVectorHandlers()
        {
            switch (this.Type)
            {
                case TypeCode.SByte:
                    this.mConvertFromMemory = XCPExtensions.GainOffsetOnlyConvertToInt8VectorFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOffsetOnlyConvertToInt8VectorToMemory;
                    break;
                case TypeCode.Byte:
                    this.mConvertFromMemory = XCPExtensions.GainOffsetOnlyConvertToUInt8VectorFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOffsetOnlyConvertToUInt8VectorToMemory;
                    break;
                case TypeCode.Int16:
                    this.mConvertFromMemory = XCPExtensions.GainOffsetOnlyConvertToInt16VectorFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOffsetOnlyConvertToInt16VectorToMemory;
                    break;
                case TypeCode.UInt16:
                    this.mConvertFromMemory = XCPExtensions.GainOffsetOnlyConvertToUInt16VectorFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOffsetOnlyConvertToUInt16VectorToMemory;
                    break;
                case TypeCode.Int32:
                    this.mConvertFromMemory = XCPExtensions.GainOffsetOnlyConvertToInt32VectorFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOffsetOnlyConvertToInt32VectorToMemory;
                    break;
                case TypeCode.UInt32:
                    this.mConvertFromMemory = XCPExtensions.GainOffsetOnlyConvertToUInt32VectorFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOffsetOnlyConvertToUInt32VectorToMemory;
                    break;
                case TypeCode.Single:
                    this.mConvertFromMemory = XCPExtensions.GainOffsetOnlyConvertToFloat32VectorFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOffsetOnlyConvertToFloat32VectorToMemory;
                    break;
                case TypeCode.Double:
                    this.mConvertFromMemory = XCPExtensions.GainOffsetOnlyConvertToFloat64VectorFromMemory;
                    this.mConvertToMemory = XCPExtensions.GainOffsetOnlyConvertToFloat64VectorToMemory;
                    break;
                case TypeCode.Empty:
                    this.mConvertFromMemory = null;
                    this.mConvertToMemory = null;
                    break;
                default:
                    throw new System.Exception(string.Format("Handler not supported for typecode {0}.", this.Type));
            }
        }

        /// <summary>
        /// Calls the delegate directly, so when CanConvertFromMemory is false the delegate is null
        /// and the call throws NullReferenceException. The byte-order flag defaults to false and is
        /// passed through unchanged.
        /// </summary>
        public IConvertible ConvertFromMemory(byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            return this.mConvertFromMemory(this.ComputationMethods, buffer, startIndex, isLittleEndian);
        }

        /// <summary>
        /// Same precondition: check CanConvertToMemory first, because a null delegate throws
        /// NullReferenceException.
        /// </summary>
        public void ConvertToMemory(IConvertible value, byte[] buffer, int startIndex = 0, bool isLittleEndian = false)
        {
            this.mConvertToMemory(value, this.ComputationMethods, buffer, startIndex, isLittleEndian);
        }


        #region Serialize

        /// <summary>
        /// The keys must match the ones the serialization constructor reads. The computation
        /// methods object writes its own fields through its GetObjectData.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Dimensions", this.Dimensions);
            info.AddValue("ConversionType", this.ConversionType);
            info.AddValue("ComputationMethods", this.ComputationMethods);
        }
        #endregion
    }
}
