/*
 * Converts the value of a calibration characteristic between raw bytes in a buffer and an
 * IConvertible value. The constructors store the function values and either coefficients or a
 * verbal table in a shared XCPComputationMethods instance, and classify them into a
 * CONVERSION_TYPE. SetConversionHandlers then uses that type, the data type and whether the
 * dimensions are scalar to pick a matching pair of XCPExtensions delegates. It also sets the byte
 * count. ConvertFromMemory and ConvertToMemory call those delegates with the shared instance.
 * Serialization stores dimensions, conversion type and computation methods, and the handlers are
 * picked again after deserialization.
 */
using System;
using System.Runtime.Serialization;
using ObdaFen.Core.XCP;

namespace ObdaFen.Protocols.Xcp
{
    /// <summary>
    /// Holds no conversion logic of its own: each conversion is delegated to a static XCPExtensions
    /// method chosen once per configuration, so the per-call path is a single delegate invocation.
    /// </summary>
    [Serializable()]
    public sealed class XCPCharacteristicValueConverter: Interfaces.IXCPValueConverter, ISerializable
    {
        /// <summary>
        /// Shared state handed to every conversion delegate: data type, dimensions, function values
        /// and either the coefficients or the verbal table. It is replaced, not mutated, by the
        /// dimensions-only constructor.
        /// </summary>
        private XCPComputationMethods mComputationMethods;

        /// <summary>
        /// Set by the constructors and read by SetConversionHandlers to choose the delegate family.
        /// RAT_FUNC is never left in place, because handler selection throws for it.
        /// </summary>
        private CONVERSION_TYPE mConversionType;

        /// <summary>
        /// Must stay equal to mComputationMethods.Dimensions. The Dimensions setter updates both,
        /// but writing the field directly does not.
        /// </summary>
        private MatrixDim mDimensions;

        /// <summary>
        /// Null until handlers are chosen, and reset to null whenever the data type is
        /// TypeCode.Empty.
        /// </summary>
        private Interfaces.FromMemory mConvertFromMemory;

        /// <summary>
        /// Same lifecycle as mConvertFromMemory; the selection methods always set or clear the two
        /// together.
        /// </summary>
        private Interfaces.ToMemory mConvertToMemory;

        /// <summary>
        /// Derived only at the end of SetConversionHandlers, so it stays 0 for instances whose
        /// handlers were never selected.
        /// </summary>
        private int mTotalNumberOfBytes;

        //-------------
        // Properties
        //-------------
        public CONVERSION_TYPE ConversionType
        {
            get
            {
                // Reflects the classification made in the coefficients constructor, so an
                // inversion-gain set reports GAIN_ONLY, not RAT_FUNC.
                return mConversionType;
            }
        }

        public TypeCode Type
        {
            get
            {
                // Read from the computation methods rather than stored here, so it is
                // TypeCode.Empty until function values supply a data type.
                return mComputationMethods.Type;
            }
        }

        public MatrixDim Dimensions
        {
            get
            {
                return mDimensions;
            }
            set
            {
                // The field is written before the handlers are re-chosen, because
                // SetConversionHandlers tests mDimensions.IsScalar.
                mDimensions = value;
                // Keeps the computation methods' dimensions in step, since the vector delegates
                // receive that object rather than this converter.
                mComputationMethods.Dimensions = value;
                // Re-selects both delegates and recomputes TotalNumberOfBytes. Moving between
                // scalar and non-scalar dimensions can switch from a scalar handler to a vector
                // handler, and this call can throw for RAT_FUNC or an unsupported type.
                SetConversionHandlers();
            }
        }

        public bool CanConvertFromMemory
        {
            get
            {
                // Callers should check this before ConvertFromMemory, because invoking a null
                // delegate there raises NullReferenceException.
                return mConvertFromMemory != null;
            }
        }

        public bool CanConvertToMemory
        {
            get
            {
                // Counterpart of CanConvertFromMemory for ConvertToMemory; the two always agree,
                // since every selection method sets or clears both delegates.
                return mConvertToMemory != null;
            }
        }

        public int TotalNumberOfBytes
        {
            get
            {
                // Element count times element size of Type, as computed in SetConversionHandlers.
                return mTotalNumberOfBytes;
            }
        }

        //-------------
        // internal Properties
        //-------------
        private XCPComputationMethods ComputationMethods
        {
            get
            {
                // Used only by GetObjectData to serialize the shared computation state.
                return mComputationMethods;
            }
        }

        //-------------
        // CTOR/DTOR
        //-------------
        public XCPCharacteristicValueConverter()
        {
            // set conversion type
            mConversionType = CONVERSION_TYPE.NONE;

            // create computation methods instance
            mDimensions = MatrixDim.Scalar;

            // No handlers are selected here, so both delegates stay null and TotalNumberOfBytes
            // stays 0 until Dimensions is assigned or a richer constructor runs.
            mComputationMethods = new XCPComputationMethods(TypeCode.Empty, mDimensions);
        }

        /// <summary>
        /// Runs the parameterless constructor first, then discards its scalar computation methods
        /// for a new instance with the given dimensions. The field is set directly, so no handlers
        /// are chosen yet.
        /// </summary>
        public XCPCharacteristicValueConverter(MatrixDim dimensions)
            : this()
        {
            // Assigned before the new XCPComputationMethods is built so both hold the same
            // dimensions.
            mDimensions = dimensions;

            // create computation methods instance
            mComputationMethods = new XCPComputationMethods(TypeCode.Empty, mDimensions);
        }

        public XCPCharacteristicValueConverter(
            FunctionValues functionValues, 
            MatrixDim dimensions)
            : this()
        {
            // Runs right after the parameterless constructor, so an unsupported address type
            // aborts construction before function values are stored.
            ValidateFunctionValues(functionValues);

            // Starts as a plain pass-through. The coefficients and verbal-table constructors chain
            // here and overwrite this afterwards.
            mConversionType = CONVERSION_TYPE.NONE;

            // save function values
            mComputationMethods.FunctionValues = functionValues;
            // Type must be set before Dimensions below, because assigning Dimensions picks the
            // handlers by switching on Type.
            mComputationMethods.Type = functionValues.Datatype.GetTypeCodeFromDataType();

            // save dimensions
            Dimensions = dimensions;
        }

        /// <summary>
        /// Chains to the function-values constructor, which has already picked NONE handlers for
        /// the given type and dimensions. Those are replaced once the coefficients are classified.
        /// </summary>
        public XCPCharacteristicValueConverter(
            FunctionValues functionValues, 
            Coefficients coefficients, 
            MatrixDim dimensions)
            : this(functionValues, dimensions)
        {
            // save function values
            mComputationMethods.FunctionValues = functionValues;
            // Repeats the assignment made by the chained constructor, so the type is in place
            // before SetConversionHandlers runs at the end.
            mComputationMethods.Type = functionValues.Datatype.GetTypeCodeFromDataType();

            // save coefficients
            mComputationMethods.RationalFunction = coefficients;

            // set conversion type
            if (coefficients.IsEmptyConversion)
            {
                // An empty coefficient set behaves like the function-values-only constructor and
                // gets the pass-through handlers.
                mConversionType = CONVERSION_TYPE.NONE;
            }
            else
            {  
                // With numerator-only coefficients, the B/C pattern decides between gain,
                // gain-plus-offset and offset. Any other numerator shape stays RAT_FUNC, which
                // makes the final SetConversionHandlers call throw NotSupportedException.
                if (coefficients.IsNumeratorOnly)
                {
                    if (coefficients.IsBOnly)
                    {
                        mConversionType = CONVERSION_TYPE.GAIN_ONLY;
                    }
                    else if (coefficients.IsBPlusC)
                    {
                        mConversionType = CONVERSION_TYPE.GAINOFFSET_ONLY;
                    }
                    else if (coefficients.IsCOnly)
                    {
                        mConversionType = CONVERSION_TYPE.OFFSET_ONLY;
                    }
                    else
                    {
                        mConversionType = CONVERSION_TYPE.RAT_FUNC;
                    }
                }
                else
                {
                    // A denominator that reduces to an inverted gain is turned into a plain gain
                    // instead of being rejected as a rational function.
                    if (coefficients.IsInversionGainOnly)
                    {
                        mConversionType = CONVERSION_TYPE.GAIN_ONLY;

                        // The stored coefficients are replaced by a set carrying 1/F and a
                        // trailing 1, so F = 4 becomes a gain of 0.25. An F of 0 yields float
                        // infinity rather than an exception.
                        mComputationMethods.RationalFunction = new Coefficients(0f, (1.0f/coefficients.F), 0f, 0f, 0f, 1f);
                    }
                    else
                    {
                        // Every other denominator form stays RAT_FUNC, so construction ends with
                        // the NotSupportedException from SetConversionHandlers.
                        mConversionType = CONVERSION_TYPE.RAT_FUNC;
                    }
                }
            }

            // get handlers for memory access
            SetConversionHandlers();
        }

        /// <summary>
        /// Chains to the function-values constructor, so the address type is validated and the data
        /// type must already have NONE handlers before the verbal table is applied.
        /// </summary>
        public XCPCharacteristicValueConverter(
            FunctionValues functionValues,
            CompuVerbalTab table,
            MatrixDim dimensions)
            : this(functionValues, dimensions)
        {
            // save function values
            mComputationMethods.FunctionValues = functionValues;
            // Repeats the assignment from the chained constructor; the verbal table is stored
            // alongside it in the same shared object.
            mComputationMethods.Type = functionValues.Datatype.GetTypeCodeFromDataType();

            // save verbal tableconversion type
            mComputationMethods.VerbalTable = table;
            // TAB_VERB selects the verbal-table delegates whatever the dimensions are, because
            // SetConversionHandlers has no vector branch for it.
            mConversionType = CONVERSION_TYPE.TAB_VERB;

            // get handlers for memory access
            SetConversionHandlers();
        }


        //
        // Serialization/Deserialization
        //
        public XCPCharacteristicValueConverter(
            SerializationInfo info,
            StreamingContext context)
        {
            // create dimensions object
            mDimensions = (MatrixDim)info.GetValue("Dimensions", typeof(MatrixDim));

            // save conversion type
            mConversionType = (CONVERSION_TYPE)info.GetValue("ConversionType", typeof(CONVERSION_TYPE));

            // create computation method
            mComputationMethods = (XCPComputationMethods)info.GetValue("ComputationMethods", typeof(XCPComputationMethods));

            // get handlers for memory access
            SetConversionHandlers();
        }

        //---------------
        // private functions
        //---------------
        private void ValidateFunctionValues(FunctionValues functionValues)
        {
            // Only DIRECT addressing is accepted; any other ADDRESS_TYPE throws
            // NotSupportedException naming the value.
            if (functionValues.AddressType != ADDRESS_TYPE.DIRECT)
            {
                throw new NotSupportedException(String.Format("Address type of {0} is currently not supported.", functionValues.AddressType));
            }
        }

        /// <summary>
        /// Central dispatcher: the constructors, the Dimensions setter and deserialization all come
        /// here once the conversion type, Type and mDimensions are final. After the switch it sets
        /// TotalNumberOfBytes to element count times element size. For example, 8 elements with an
        /// element size of 2 give 16. The count is not updated when the switch throws.
        /// </summary>
        private void SetConversionHandlers()
        {  
            // dependent on conversion type
            switch(mConversionType)
            {
                // The four numeric conversion types differ only in their scalar handlers. Any
                // non-scalar dimensions fall through to the same vector handlers.
                case CONVERSION_TYPE.NONE:
                    if (mDimensions.IsScalar)
                    {
                        SetConversionTypeNoneScalarHandlers();
                    }
                    else
                    {
                        // Non-scalar pass-through data uses the gain-offset vector delegates,
                        // which get the converter's coefficients through the shared computation
                        // methods.
                        SetConversionTypeNumericVectorHandlers();
                    }
                    break;

                // Scalar gain-only values use their own handler set; non-scalar ones share the
                // vector path below.
                case CONVERSION_TYPE.GAIN_ONLY:
                    if (mDimensions.IsScalar)
                    {
                        SetConversionTypeGainOnlyScalarHandlers();
                    }
                    else
                    {
                        SetConversionTypeNumericVectorHandlers();
                    }
                    break;

                case CONVERSION_TYPE.OFFSET_ONLY:
                    if (mDimensions.IsScalar)
                    {
                        SetConversionTypeOffsetOnlyScalarHandlers();
                    }
                    else
                    {
                        SetConversionTypeNumericVectorHandlers();
                    }
                    break;

                case CONVERSION_TYPE.GAINOFFSET_ONLY:
                    if (mDimensions.IsScalar)
                    {
                        SetConversionTypeGainOffsetOnlyScalarHandlers();
                    }
                    else
                    {
                        SetConversionTypeNumericVectorHandlers();
                    }
                    break;

                // Throws before TotalNumberOfBytes is recomputed, and no constructor catches it,
                // so a generic rational function cannot produce an instance.
                case CONVERSION_TYPE.RAT_FUNC:
                    throw new NotSupportedException("Conversion methods not supported for generic rational function conversion type.");

                // No scalar test here: array dimensions still get the scalar verbal-table
                // delegates.
                case CONVERSION_TYPE.TAB_VERB:
                    SetConversionTypeVerbalTableScalarHandlers();
                    break;

                // Guards against conversion types not listed above; the message includes the type
                // for diagnosis.
                default:
                    throw new NotSupportedException(
                        String.Format("Conversion methods not supported for conversion type {0}.", mConversionType));
            }

            // update total number of bytes
            mTotalNumberOfBytes = this.Dimensions.TotalNumberOfElements * this.Type.GetSizeOfInBytes();
        }

        /// <summary>
        /// Maps each of the eight supported numeric TypeCodes to its pass-through delegate pair.
        /// Empty clears both delegates, and any other code, such as Int64 or Boolean, throws
        /// NotSupportedException.
        /// </summary>
        private void SetConversionTypeNoneScalarHandlers()
        {   
            // dependent on typecode
            switch (Type)
            {
                case TypeCode.SByte:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.NopConvertToInt8ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.NopConvertToInt8ScalarToMemory);
                    break;

                case TypeCode.Byte:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.NopConvertToUInt8ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.NopConvertToUInt8ScalarToMemory);
                    break;

                case TypeCode.Int16:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.NopConvertToInt16ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.NopConvertToInt16ScalarToMemory);
                    break;

                case TypeCode.UInt16:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.NopConvertToUInt16ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.NopConvertToUInt16ScalarToMemory);
                    break;

                case TypeCode.Int32:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.NopConvertToInt32ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.NopConvertToInt32ScalarToMemory);
                    break;

                case TypeCode.UInt32:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.NopConvertToUInt32ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.NopConvertToUInt32ScalarToMemory);
                    break;

                case TypeCode.Single:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.NopConvertToFloat32ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.NopConvertToFloat32ScalarToMemory);
                    break;

                case TypeCode.Double:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.NopConvertToFloat64ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.NopConvertToFloat64ScalarToMemory);
                    break;

                // Empty is the type before any function values are stored. Clearing the delegates
                // makes CanConvertFromMemory and CanConvertToMemory report false instead of
                // throwing.
                case TypeCode.Empty:
                    mConvertFromMemory = null;
                    mConvertToMemory = null;
                    break;

                // Reached for TypeCodes outside the eight numeric types and Empty, such as Int64,
                // Decimal or String.
                default:
                    throw new NotSupportedException(
                        String.Format("Handler not supported for typecode {0}.", Type));
            }
        }

        /// <summary>
        /// Same type mapping as the pass-through selector, but with gain-only scalar delegates.
        /// These read the gain from the RationalFunction held in the computation methods.
        /// </summary>
        private void SetConversionTypeGainOnlyScalarHandlers()
        {
            // dependent on typecode
            switch (Type)
            {
                case TypeCode.SByte:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOnlyConvertToInt8ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOnlyConvertToInt8ScalarToMemory);
                    break;

                case TypeCode.Byte:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOnlyConvertToUInt8ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOnlyConvertToUInt8ScalarToMemory);
                    break;

                case TypeCode.Int16:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOnlyConvertToInt16ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOnlyConvertToInt16ScalarToMemory);
                    break;

                case TypeCode.UInt16:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOnlyConvertToUInt16ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOnlyConvertToUInt16ScalarToMemory);
                    break;

                case TypeCode.Int32:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOnlyConvertToInt32ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOnlyConvertToInt32ScalarToMemory);
                    break;

                case TypeCode.UInt32:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOnlyConvertToUInt32ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOnlyConvertToUInt32ScalarToMemory);
                    break;

                case TypeCode.Single:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOnlyConvertToFloat32ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOnlyConvertToFloat32ScalarToMemory);
                    break;

                case TypeCode.Double:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOnlyConvertToFloat64ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOnlyConvertToFloat64ScalarToMemory);
                    break;

                case TypeCode.Empty:
                    mConvertFromMemory = null;
                    mConvertToMemory = null;
                    break;

                default:
                    throw new NotSupportedException(
                        String.Format("Handler not supported for typecode {0}.", Type));
            }
        }

        /// <summary>
        /// Offset-only counterpart of the scalar selectors, with the same Empty and
        /// unsupported-type handling.
        /// </summary>
        private void SetConversionTypeOffsetOnlyScalarHandlers()
        {
            // dependent on typecode
            switch (Type)
            {
                case TypeCode.SByte:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.OffsetOnlyConvertToInt8ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.OffsetOnlyConvertToInt8ScalarToMemory);
                    break;

                case TypeCode.Byte:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.OffsetOnlyConvertToUInt8ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.OffsetOnlyConvertToUInt8ScalarToMemory);
                    break;

                case TypeCode.Int16:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.OffsetOnlyConvertToInt16ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.OffsetOnlyConvertToInt16ScalarToMemory);
                    break;

                case TypeCode.UInt16:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.OffsetOnlyConvertToUInt16ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.OffsetOnlyConvertToUInt16ScalarToMemory);
                    break;

                case TypeCode.Int32:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.OffsetOnlyConvertToInt32ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.OffsetOnlyConvertToInt32ScalarToMemory);
                    break;

                case TypeCode.UInt32:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.OffsetOnlyConvertToUInt32ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.OffsetOnlyConvertToUInt32ScalarToMemory);
                    break;

                case TypeCode.Single:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.OffsetOnlyConvertToFloat32ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.OffsetOnlyConvertToFloat32ScalarToMemory);
                    break;

                case TypeCode.Double:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.OffsetOnlyConvertToFloat64ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.OffsetOnlyConvertToFloat64ScalarToMemory);
                    break;

                case TypeCode.Empty:
                    mConvertFromMemory = null;
                    mConvertToMemory = null;
                    break;

                default:
                    throw new NotSupportedException(
                        String.Format("Handler not supported for typecode {0}.", Type));
            }
        }

        /// <summary>
        /// Gain-plus-offset scalar selector; its structure and edge cases match the other scalar
        /// selectors.
        /// </summary>
        private void SetConversionTypeGainOffsetOnlyScalarHandlers()
        {
            // dependent on typecode
            switch (Type)
            {
                case TypeCode.SByte:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOffsetOnlyConvertToInt8ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOffsetOnlyConvertToInt8ScalarToMemory);
                    break;

                case TypeCode.Byte:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOffsetOnlyConvertToUInt8ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOffsetOnlyConvertToUInt8ScalarToMemory);
                    break;

                case TypeCode.Int16:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOffsetOnlyConvertToInt16ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOffsetOnlyConvertToInt16ScalarToMemory);
                    break;

                case TypeCode.UInt16:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOffsetOnlyConvertToUInt16ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOffsetOnlyConvertToUInt16ScalarToMemory);
                    break;

                case TypeCode.Int32:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOffsetOnlyConvertToInt32ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOffsetOnlyConvertToInt32ScalarToMemory);
                    break;

                case TypeCode.UInt32:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOffsetOnlyConvertToUInt32ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOffsetOnlyConvertToUInt32ScalarToMemory);
                    break;

                case TypeCode.Single:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOffsetOnlyConvertToFloat32ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOffsetOnlyConvertToFloat32ScalarToMemory);
                    break;

                case TypeCode.Double:
                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOffsetOnlyConvertToFloat64ScalarFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOffsetOnlyConvertToFloat64ScalarToMemory);
                    break;

                case TypeCode.Empty:
                    mConvertFromMemory = null;
                    mConvertToMemory = null;
                    break;

                default:
                    throw new NotSupportedException(
                        String.Format("Handler not supported for typecode {0}.", Type));
            }
        }

        /// <summary>
        /// Sets both delegates without looking at Type, so unlike the numeric selectors it never
        /// clears them or throws. The verbal-table delegates themselves work from the table in the
        /// computation methods.
        /// </summary>
        private void SetConversionTypeVerbalTableScalarHandlers()
        {
            mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.VerbalTableScalarFromMemory);
            mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.VerbalTableScalarToMemory);
        }

        /// <summary>
        /// Used for every non-scalar numeric conversion type, including NONE, GAIN_ONLY and
        /// OFFSET_ONLY. Each uses the gain-offset vector delegates, so the element-wise behavior
        /// follows the stored coefficients.
        /// </summary>
        private void SetConversionTypeNumericVectorHandlers()
        {
            // dependent on typecode
            switch (Type)
            {
                case TypeCode.SByte:

                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOffsetOnlyConvertToInt8VectorFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOffsetOnlyConvertToInt8VectorToMemory);

                    break;

                case TypeCode.Byte:

                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOffsetOnlyConvertToUInt8VectorFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOffsetOnlyConvertToUInt8VectorToMemory);

                    break;

                case TypeCode.Int16:

                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOffsetOnlyConvertToInt16VectorFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOffsetOnlyConvertToInt16VectorToMemory);

                    break;

                case TypeCode.UInt16:

                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOffsetOnlyConvertToUInt16VectorFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOffsetOnlyConvertToUInt16VectorToMemory);

                    break;

                case TypeCode.Int32:

                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOffsetOnlyConvertToInt32VectorFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOffsetOnlyConvertToInt32VectorToMemory);

                    break;

                case TypeCode.UInt32:

                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOffsetOnlyConvertToUInt32VectorFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOffsetOnlyConvertToUInt32VectorToMemory);
                    break;

                case TypeCode.Single:

                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOffsetOnlyConvertToFloat32VectorFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOffsetOnlyConvertToFloat32VectorToMemory);

                    break;

                case TypeCode.Double:

                    mConvertFromMemory = new Interfaces.FromMemory(XCPExtensions.GainOffsetOnlyConvertToFloat64VectorFromMemory);
                    mConvertToMemory = new Interfaces.ToMemory(XCPExtensions.GainOffsetOnlyConvertToFloat64VectorToMemory);

                    break;

                // Empty clears both delegates here as well, so a vector converter without a data
                // type reports that it cannot convert.
                case TypeCode.Empty:

                    mConvertFromMemory = null;
                    mConvertToMemory = null;

                    break;

                default:

                    // This selector throws System.Exception, not NotSupportedException, so
                    // handlers that catch only NotSupportedException will not catch an unsupported
                    // type here.
                    throw new Exception(
                        String.Format("Handler not supported for typecode {0}.", Type));
            }
        }

        //---------------
        // public functions
        //---------------  
        public IConvertible ConvertFromMemory(
            byte[] buffer,
            int startIndex = 0,
            Boolean isLittleEndian = false)
        {
            // Passes the shared computation methods to the selected delegate, which decodes from
            // startIndex. Byte order defaults to big-endian unless isLittleEndian is true.
            return mConvertFromMemory(mComputationMethods, buffer, startIndex, isLittleEndian);
        }

        public void ConvertToMemory(
            IConvertible value,
            byte[] buffer,
            int startIndex = 0,
            Boolean isLittleEndian = false)
        {
            // Encodes value into buffer at startIndex through the selected delegate, with the same
            // byte-order default. Check CanConvertToMemory first, since a null delegate throws
            // NullReferenceException.
            mConvertToMemory(value, mComputationMethods, buffer, startIndex, isLittleEndian);
        }

        //
        // Serializes this instance.
        public void GetObjectData(
            SerializationInfo info,
            StreamingContext context)
        {
            // These three keys must match the ones read by the deserialization constructor. The
            // delegates and the byte count are not stored, because that constructor picks the
            // handlers again from the restored state.
            info.AddValue("Dimensions", Dimensions);
            info.AddValue("ConversionType", ConversionType);
            info.AddValue("ComputationMethods", ComputationMethods);
        }
    }
}
