/*
 * Converts XCP measurement values between raw bytes in a buffer and physical values. It does this
 * through a pair of delegates, one for reading and one for writing, picked from XCPExtensions by
 * conversion type, by scalar or matrix shape and by raw type code. The constructors set the
 * conversion type, dimensions and XCPComputationMethods object, then call SetConversionHandlers,
 * which binds the delegates and recomputes TotalNumberOfBytes. Every conversion call passes that
 * same computation methods object to the bound delegate, so type, dimensions and coefficients or
 * verbal table must stay consistent with the chosen handlers. Serialization stores only
 * dimensions, conversion type and computation methods, and the delegates are rebuilt when the
 * object is deserialized.
 */
using System;
using System.Linq;
using ObdaFen.Protocols.Xcp.Interfaces;
using System.Runtime.Serialization;
using ObdaFen.Core.XCP;

namespace ObdaFen.Protocols.Xcp {
   /// <summary>
   /// Uses custom serialization through GetObjectData and the SerializationInfo constructor, so the
   /// delegate fields and the byte count are never written and are recomputed on load.
   /// </summary>
   [Serializable]
   public sealed class XCPMeasurementValueConverter : IXCPValueConverter, ISerializable {
      /// <summary>
      /// Holds the raw type code, the dimensions and either coefficients or a verbal table; it is
      /// handed to both delegates on every call, and most constructors replace it outright rather
      /// than editing it.
      /// </summary>
      private XCPComputationMethods mComputationMethods = null;
      /// <summary>
      /// Chooses the handler family in SetConversionHandlers; changing it without calling
      /// SetConversionHandlers leaves the old delegates bound.
      /// </summary>
      private CONVERSION_TYPE mConversionType = CONVERSION_TYPE.NONE;


      /// <summary>
      /// Kept equal to mComputationMethods.Dimensions; the Dimensions setter updates both so
      /// handlers and computation methods agree on scalar versus matrix.
      /// </summary>
      private MatrixDim mDimensions;

      /// <summary>
      /// Stays null when the raw type is TypeCode.Empty or before SetConversionHandlers has run, so
      /// callers check CanConvertFromMemory before converting.
      /// </summary>
      private FromMemory mConvertFromMemory;
      /// <summary>
      /// Null under the same conditions as mConvertFromMemory; CanConvertToMemory reports which
      /// case applies.
      /// </summary>
      private ToMemory mConvertToMemory;


      /// <summary>
      /// The total number of bytes that the values of this element occupy in memory.
      /// The value is based on the <see cref="Dimensions"/> and the size of the raw value type.
      /// </summary>
      private int mTotalNumberOfBytes = 0;







      /// <summary>
      /// Set only by the constructors, so it cannot drift away from the handlers bound there.
      /// </summary>
      public CONVERSION_TYPE ConversionType {
         get {
            return this.mConversionType;
         }
      }

      /// <summary>
      /// Gets the type code of the raw values handled by the conversion method.
      /// </summary>
      public System.TypeCode Type {
         // Read from the computation methods rather than stored here, so it changes whenever a
         // constructor replaces mComputationMethods.
         get {
            return this.mComputationMethods.Type;
         }
      }

      /// <summary>
      /// Writing this property rebinds the delegates, because the scalar or vector handler family
      /// and the byte total both depend on the shape.
      /// </summary>
      public MatrixDim Dimensions {
         get {
            return this.mDimensions;
         }
         set {
            this.mDimensions = value;
            // The computation methods carry their own copy of the dimensions, and the handlers
            // read it from there, so both copies are updated together.
            this.mComputationMethods.Dimensions = value;

            // Update the handlers
            this.SetConversionHandlers();
         }
      }

      /// <summary>
      /// Checks whether this converter object has handlers to do conversion for retrieving raw converted values from a byte array.
      /// If this property returns false, then the method <see cref="ConvertFromMemory"/> will not be able to return a valid physical value.
      /// <remarks>
      /// <para>
      ///   While most conversion types are supported, some conversion types do not provide means to directly convert raw values
      ///   and do not have delegate handlers defined.
      /// </para>
      /// </remarks>
      /// </summary>
      public bool CanConvertFromMemory {
         get {
            // True only after SetConversionHandlers has bound a handler for a known type, or for a
            // verbal table.
            return (this.mConvertFromMemory != null);
         }
      }

      /// <summary>
      /// Checks whether this converter object has handlers to do conversion for storing raw converted values into a byte array.
      /// If this property returns false, then the method <see cref="ConvertToMemory"/> will not be able to store the raw converted values back into memory.
      /// <remarks>
      /// <para>
      ///   While most conversion types are supported, some conversion types do not provide means to directly convert raw values
      ///   and do not have delegate handlers defined.
      /// </para>
      /// </remarks>
      /// </summary>
      public bool CanConvertToMemory {
         get {
            // Mirrors CanConvertFromMemory, since every branch that binds or clears one delegate
            // does the same to the other.
            return (this.mConvertToMemory != null);
         }
      }

      /// <summary>
      /// The total number of bytes that the values of this element occupy in memory.
      /// The value is based on the <see cref="Dimensions"/> and the size of the raw value type.
      /// </summary>
      public int TotalNumberOfBytes {
         get {
            // Recomputed by SetConversionHandlers only; the parameterless and dimensions-only
            // constructors never call it, so the value stays 0 there.
            return this.mTotalNumberOfBytes;
         }
      }

      /// <summary>
      /// Private accessor used for passing the shared computation state to the delegates and to
      /// serialization.
      /// </summary>
      private XCPComputationMethods ComputationMethods {
         get {
            return this.mComputationMethods;
         }
      }
      

      /// <summary>
      /// Produces a converter with no raw type and no handlers; it does not call
      /// SetConversionHandlers, so both CanConvert properties are false and TotalNumberOfBytes is
      /// 0.
      /// </summary>
      public XCPMeasurementValueConverter () {
         this.mConversionType = CONVERSION_TYPE.NONE;
         this.mDimensions = MatrixDim.Scalar;
         this.mComputationMethods = new XCPComputationMethods(TypeCode.Empty, this.mDimensions);
      }

      /// <summary>
      /// The chained default constructor runs first, then its computation methods are replaced to
      /// carry the given dimensions; the raw type is still Empty and no handlers are bound.
      /// </summary>
      public XCPMeasurementValueConverter(MatrixDim dimensions) : this () {
         this.mDimensions = dimensions;
         this.mComputationMethods = new XCPComputationMethods(TypeCode.Empty, this.mDimensions);
      }

      /// <summary>
      /// Scalar shortcut for the datatype constructor below.
      /// </summary>
      public XCPMeasurementValueConverter (DATATYPE datatype) : this(datatype, MatrixDim.Scalar) {
      }

      /// <summary>
      /// Maps the DATATYPE to a TypeCode through XCPExtensions and binds the no-conversion
      /// handlers, scalar or vector depending on the dimensions.
      /// </summary>
      public XCPMeasurementValueConverter(DATATYPE datatype, MatrixDim dimensions) {
         this.mConversionType = CONVERSION_TYPE.NONE;
         this.mDimensions = dimensions;
         this.mComputationMethods = new XCPComputationMethods(XCPExtensions.GetTypeCodeFromDataType(datatype), this.mDimensions);
         // Binds the handlers and computes TotalNumberOfBytes for the plain raw type.
         this.SetConversionHandlers();
      }

      /// <summary>
      /// Scalar shortcut for the coefficient constructor below.
      /// </summary>
      public XCPMeasurementValueConverter(DATATYPE datatype, Coefficients coefficients) : this (datatype, coefficients, MatrixDim.Scalar) {
      }

      /// <summary>
      /// Chains to the datatype constructor first so that this.Type is already resolved from the
      /// DATATYPE; that call binds scalar no-conversion handlers, and the call at the end of this
      /// body overwrites them.
      /// </summary>
      public XCPMeasurementValueConverter(DATATYPE datatype, Coefficients coefficients, MatrixDim dimensions) : this (datatype) {
         this.mDimensions = dimensions;
         // this.Type is read from the computation methods built by the chained constructor, just
         // before they are replaced with ones carrying the real dimensions and the coefficients.
         this.mComputationMethods = new XCPComputationMethods(this.Type, this.mDimensions, coefficients);
         
         // Set the conversion handler based on the coefficients...
         // We can create bit more optimized handlers for specific type of functions, then generic rational function conversion.
         if (coefficients.IsEmptyConversion) this.mConversionType = CONVERSION_TYPE.NONE;
         else if (coefficients.IsNumeratorOnly) {
            // Numerator-only coefficient sets are narrowed to the cheapest matching form; anything
            // the three checks below do not match falls back to the general rational function
            // type.
            if (coefficients.IsBOnly) {
               // y = B * x
               this.mConversionType = CONVERSION_TYPE.GAIN_ONLY;
            }
            else if (coefficients.IsBPlusC) {
               // y = x * B + C
               this.mConversionType = CONVERSION_TYPE.GAINOFFSET_ONLY;
            }
            else if (coefficients.IsCOnly) {
               // y = x + C
               this.mConversionType = CONVERSION_TYPE.OFFSET_ONLY;
            }
            else {
               // A numerator-only set that is not pure gain, pure offset or gain plus offset still
               // needs the general rational function.
               this.mConversionType = CONVERSION_TYPE.RAT_FUNC;
            }
         }
         else if (coefficients.IsInversionGainOnly) {
            // => Get y by using y * (1 / F) + 0
            this.mConversionType = CONVERSION_TYPE.GAIN_ONLY;

            // Replace the rational function by the equivalent gain only function
            this.mComputationMethods.RationalFunction = new Coefficients(0f, 1f / coefficients.F, 0f, 0f, 0f, 1f);
         }
         else {

            // Rational function.
            this.mConversionType = CONVERSION_TYPE.RAT_FUNC;
         }

         // Runs again now that conversion type, dimensions and coefficients are final, replacing
         // the provisional handlers and byte count from the chained constructor.
         this.SetConversionHandlers();
      }

      /// <summary>
      /// Chains to the datatype constructor for the raw type, then replaces the computation methods
      /// with ones holding the verbal table.
      /// </summary>
      public XCPMeasurementValueConverter(DATATYPE datatype, CompuVerbalTab table, MatrixDim dimensions) : this (datatype) {
         this.mDimensions = dimensions;
         this.mComputationMethods = new XCPComputationMethods(this.Type, this.mDimensions, table);
         // TAB_VERB always binds the scalar verbal table handlers whatever the dimensions, while
         // TotalNumberOfBytes still counts every element.
         this.mConversionType = CONVERSION_TYPE.TAB_VERB;
         this.SetConversionHandlers();
      }


      /// <summary>
      /// Restores the three values written by GetObjectData under the same keys.
      /// </summary>
      public XCPMeasurementValueConverter (SerializationInfo info, StreamingContext context) {
         this.mDimensions = (MatrixDim)info.GetValue("Dimensions", typeof(MatrixDim));
         this.mConversionType = (CONVERSION_TYPE)info.GetValue("ConversionType", typeof(CONVERSION_TYPE));
         // The computation methods must be restored before SetConversionHandlers, because the
         // handler choice reads Type from them.
         this.mComputationMethods = (XCPComputationMethods)info.GetValue("ComputationMethods", typeof(XCPComputationMethods));

         // Rebinds the delegates and recomputes TotalNumberOfBytes, since neither is part of the
         // serialized data.
         this.SetConversionHandlers();
      }


      /// <summary>
      /// Two-level dispatch, first on conversion type, then on scalar versus matrix shape, with the
      /// per-type switch done in the helpers; it must run after mConversionType, mDimensions and
      /// mComputationMethods are set.
      /// </summary>
      private void SetConversionHandlers () {
         switch (this.mConversionType) {
            case CONVERSION_TYPE.NONE:
               // Non-scalar shapes of the four numeric conversion types all share one vector
               // handler family.
               if (this.mDimensions.IsScalar) 
                  this.SetConversionTypeNoneScalarHandlers();
               else
                  this.SetConversionTypeNumericVectorHandlers();
               break;
            case CONVERSION_TYPE.GAIN_ONLY:
               if (this.mDimensions.IsScalar)
                  this.SetConversionTypeGainOnlyScalarHandlers();
               else
                  this.SetConversionTypeNumericVectorHandlers();
               break;
            case CONVERSION_TYPE.OFFSET_ONLY:
               if (this.mDimensions.IsScalar)
                  this.SetConversionTypeOffsetOnlyScalarHandlers();
               else
                  this.SetConversionTypeNumericVectorHandlers();
               break;
            case CONVERSION_TYPE.GAINOFFSET_ONLY:
               if (this.mDimensions.IsScalar)
                  this.SetConversionTypeGainOffsetOnlyScalarHandlers();
               else
                  this.SetConversionTypeNumericVectorHandlers();
               break;
            case CONVERSION_TYPE.RAT_FUNC:
               throw new NotImplementedException("Conversion methods not implemented for generic rational function conversion type.");
            case CONVERSION_TYPE.TAB_VERB:
               // The verbal table handlers take no type or shape switch, so they are bound even
               // when the raw type is Empty.
               this.SetConversionTypeVerbalTableScalarHandlers();
               break;

            default:
               throw new NotImplementedException(String.Format("Conversion methods not implemented for conversion type {0}.", this.mConversionType));
         }

         // Element count times raw type size; for instance, if GetSizeOfInBytes gives 2 for
         // UInt16, a six-element UInt16 matrix yields 12.
         this.mTotalNumberOfBytes = (this.Dimensions.TotalNumberOfElements * XCPExtensions.GetSizeOfInBytes(this.Type));
      }

      /// <summary>
      /// Binds the pass-through scalar handlers for the raw type; Empty clears both delegates, and
      /// any type code not listed, such as Int64, raises an exception.
      /// </summary>
      private void SetConversionTypeNoneScalarHandlers () {
         switch (this.Type) {
            case TypeCode.SByte:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.NopConvertToInt8ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.NopConvertToInt8ScalarToMemory);
               break;
            case TypeCode.Byte:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.NopConvertToUInt8ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.NopConvertToUInt8ScalarToMemory);
               break;
            case TypeCode.Int16:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.NopConvertToInt16ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.NopConvertToInt16ScalarToMemory);
               break;
            case TypeCode.UInt16:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.NopConvertToUInt16ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.NopConvertToUInt16ScalarToMemory);
               break;
            case TypeCode.Int32:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.NopConvertToInt32ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.NopConvertToInt32ScalarToMemory);
               break;
            case TypeCode.UInt32:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.NopConvertToUInt32ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.NopConvertToUInt32ScalarToMemory);
               break;
            case TypeCode.Single:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.NopConvertToFloat32ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.NopConvertToFloat32ScalarToMemory);
               break;
            case TypeCode.Double:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.NopConvertToFloat64ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.NopConvertToFloat64ScalarToMemory);
               break;
            case TypeCode.Empty:
               this.mConvertFromMemory = null;
               this.mConvertToMemory = null;
               break;
            default:
               throw new Exception(String.Format("Handler not supported for typecode {0}.", this.Type));
         }
      }

      /// <summary>
      /// Binds the scalar gain-only handlers; the gain itself is not captured here but comes from
      /// the computation methods passed on each call.
      /// </summary>
      private void SetConversionTypeGainOnlyScalarHandlers () {
         switch (this.Type) {
            case TypeCode.SByte:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOnlyConvertToInt8ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOnlyConvertToInt8ScalarToMemory);
               break;
            case TypeCode.Byte:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOnlyConvertToUInt8ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOnlyConvertToUInt8ScalarToMemory);
               break;
            case TypeCode.Int16:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOnlyConvertToInt16ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOnlyConvertToInt16ScalarToMemory);
               break;
            case TypeCode.UInt16:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOnlyConvertToUInt16ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOnlyConvertToUInt16ScalarToMemory);
               break;
            case TypeCode.Int32:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOnlyConvertToInt32ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOnlyConvertToInt32ScalarToMemory);
               break;
            case TypeCode.UInt32:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOnlyConvertToUInt32ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOnlyConvertToUInt32ScalarToMemory);
               break;
            case TypeCode.Single:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOnlyConvertToFloat32ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOnlyConvertToFloat32ScalarToMemory);
               break;
            case TypeCode.Double:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOnlyConvertToFloat64ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOnlyConvertToFloat64ScalarToMemory);
               break;
            // No raw type means no handler, which makes both CanConvert properties false.
            case TypeCode.Empty:
               this.mConvertFromMemory = null;
               this.mConvertToMemory = null;
               break;
            default:
               throw new Exception(String.Format("Handler not supported for typecode {0}.", this.Type));
         }
      }

      /// <summary>
      /// Binds the scalar offset-only handlers; like the gain-only set, they read the offset from
      /// the computation methods at call time.
      /// </summary>
      private void SetConversionTypeOffsetOnlyScalarHandlers () {
         switch (this.Type) {
            case TypeCode.SByte:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.OffsetOnlyConvertToInt8ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.OffsetOnlyConvertToInt8ScalarToMemory);
               break;
            case TypeCode.Byte:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.OffsetOnlyConvertToUInt8ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.OffsetOnlyConvertToUInt8ScalarToMemory);
               break;
            case TypeCode.Int16:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.OffsetOnlyConvertToInt16ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.OffsetOnlyConvertToInt16ScalarToMemory);
               break;
            case TypeCode.UInt16:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.OffsetOnlyConvertToUInt16ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.OffsetOnlyConvertToUInt16ScalarToMemory);
               break;
            case TypeCode.Int32:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.OffsetOnlyConvertToInt32ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.OffsetOnlyConvertToInt32ScalarToMemory);
               break;
            case TypeCode.UInt32:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.OffsetOnlyConvertToUInt32ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.OffsetOnlyConvertToUInt32ScalarToMemory);
               break;
            case TypeCode.Single:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.OffsetOnlyConvertToFloat32ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.OffsetOnlyConvertToFloat32ScalarToMemory);
               break;
            case TypeCode.Double:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.OffsetOnlyConvertToFloat64ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.OffsetOnlyConvertToFloat64ScalarToMemory);
               break;
            case TypeCode.Empty:
               this.mConvertFromMemory = null;
               this.mConvertToMemory = null;
               break;
            default:
               throw new Exception(String.Format("Handler not supported for typecode {0}.", this.Type));
         }
      }

      /// <summary>
      /// Binds the scalar gain-plus-offset handlers, using the same type switch and Empty and
      /// unsupported-type rules as the other scalar helpers.
      /// </summary>
      private void SetConversionTypeGainOffsetOnlyScalarHandlers () {
         switch (this.Type) {
            case TypeCode.SByte:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOffsetOnlyConvertToInt8ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOffsetOnlyConvertToInt8ScalarToMemory);
               break;
            case TypeCode.Byte:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOffsetOnlyConvertToUInt8ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOffsetOnlyConvertToUInt8ScalarToMemory);
               break;
            case TypeCode.Int16:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOffsetOnlyConvertToInt16ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOffsetOnlyConvertToInt16ScalarToMemory);
               break;
            case TypeCode.UInt16:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOffsetOnlyConvertToUInt16ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOffsetOnlyConvertToUInt16ScalarToMemory);
               break;
            case TypeCode.Int32:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOffsetOnlyConvertToInt32ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOffsetOnlyConvertToInt32ScalarToMemory);
               break;
            case TypeCode.UInt32:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOffsetOnlyConvertToUInt32ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOffsetOnlyConvertToUInt32ScalarToMemory);
               break;
            case TypeCode.Single:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOffsetOnlyConvertToFloat32ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOffsetOnlyConvertToFloat32ScalarToMemory);
               break;
            case TypeCode.Double:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOffsetOnlyConvertToFloat64ScalarFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOffsetOnlyConvertToFloat64ScalarToMemory);
               break;
            case TypeCode.Empty:
               this.mConvertFromMemory = null;
               this.mConvertToMemory = null;
               break;
            default:
               throw new Exception(String.Format("Handler not supported for typecode {0}.", this.Type));
         }
      }

      /// <summary>
      /// Binds the verbal table handlers unconditionally, so CanConvertFromMemory and
      /// CanConvertToMemory are true for TAB_VERB even when the raw type is Empty.
      /// </summary>
      private void SetConversionTypeVerbalTableScalarHandlers () {
         this.mConvertFromMemory = new FromMemory(XCPExtensions.VerbalTableScalarFromMemory);
         this.mConvertToMemory = new ToMemory(XCPExtensions.VerbalTableScalarToMemory);
      }

      /// <summary>
      /// Binds the vector handlers used for every numeric conversion type on non-scalar shapes;
      /// they take the dimensions and coefficients from the computation methods passed on each
      /// call.
      /// </summary>
      private void SetConversionTypeNumericVectorHandlers () {
         switch (this.Type) {
            case TypeCode.SByte:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOffsetOnlyConvertToInt8VectorFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOffsetOnlyConvertToInt8VectorToMemory);
               break;
            case TypeCode.Byte:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOffsetOnlyConvertToUInt8VectorFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOffsetOnlyConvertToUInt8VectorToMemory);
               break;
            case TypeCode.Int16:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOffsetOnlyConvertToInt16VectorFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOffsetOnlyConvertToInt16VectorToMemory);
               break;
            case TypeCode.UInt16:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOffsetOnlyConvertToUInt16VectorFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOffsetOnlyConvertToUInt16VectorToMemory);
               break;
            case TypeCode.Int32:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOffsetOnlyConvertToInt32VectorFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOffsetOnlyConvertToInt32VectorToMemory);
               break;
            case TypeCode.UInt32:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOffsetOnlyConvertToUInt32VectorFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOffsetOnlyConvertToUInt32VectorToMemory);
               break;
            case TypeCode.Single:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOffsetOnlyConvertToFloat32VectorFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOffsetOnlyConvertToFloat32VectorToMemory);
               break;
            case TypeCode.Double:
               this.mConvertFromMemory = new FromMemory(XCPExtensions.GainOffsetOnlyConvertToFloat64VectorFromMemory);
               this.mConvertToMemory = new ToMemory(XCPExtensions.GainOffsetOnlyConvertToFloat64VectorToMemory);
               break;
            // Empty raw type again leaves both delegates null.
            case TypeCode.Empty:
               this.mConvertFromMemory = null;
               this.mConvertToMemory = null;
               break;
            default:
               throw new Exception(String.Format("Handler not supported for typecode {0}.", this.Type));
         }
      }

      /// <summary>
      /// Reads the raw value stored in the <paramref name="buffer"/> array from the <paramref name="startIndex"/> and converts it into a physical value.
      /// </summary>
      /// <param name="buffer">The buffer where the raw value is stored.</param>
      /// <param name="startIndex">The starting index at the <paramref name="buffer"/> array where the value is stored. (optional, default = 0)</param>
      /// <param name="isLittleEndian">Whether the value is a little endian value, or a big endian value (optional, default = false)</param>
      /// <remarks>
      /// <para>
      ///   The type of the physical value will be decided by the handler, and it will be the C#-syntax conterpart of the raw value type.
      /// </para>
      /// <para>
      ///   The methods covers a wide range of conversion/no conversion raw values, and exists an object conversion handler method for each combination,
      ///   creating a very effective method objects for the conversion.
      /// </para>
      /// </remarks>
      public IConvertible ConvertFromMemory (byte [] buffer, int startIndex = 0, bool isLittleEndian = false) {
         // Passes the shared computation methods, the start index and the endianness unchanged to
         // the bound handler, which chooses the type of the returned value; check
         // CanConvertFromMemory first, since the delegate may be null.
         return this.mConvertFromMemory(this.ComputationMethods, buffer, startIndex, isLittleEndian);
      }

      /// <summary>
      /// Writes the value back into the buffer at startIndex through the bound handler, using the
      /// same computation methods; CanConvertToMemory tells whether a handler is bound.
      /// </summary>
      public void ConvertToMemory (IConvertible value, byte [] buffer, int startIndex = 0, bool isLittleEndian = false) {
         this.mConvertToMemory(value, this.ComputationMethods, buffer, startIndex, isLittleEndian);
      }

      /// <summary>
      /// Writes the same three keys that the deserialization constructor reads, so a renamed key
      /// must change in both places; delegates and the byte count are left out and rebuilt on load.
      /// </summary>
      public void GetObjectData (SerializationInfo info, StreamingContext context) {
         info.AddValue("Dimensions", this.Dimensions);
         info.AddValue("ConversionType", this.ConversionType);
         info.AddValue("ComputationMethods", this.ComputationMethods);
      }
   }
}
