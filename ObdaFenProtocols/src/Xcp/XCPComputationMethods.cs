/*
 * Holds the inputs that the conversion handlers receive: the element type code, the shape, the
 * rational-function coefficients, the verbal table, and a function-value or axis-point
 * description. The two static validators reject descriptions whose address type is not DIRECT, and
 * axis points whose index order is not INDEX_INCR. The FunctionValues and AxisPointsXYZ setters
 * run these checks on every assignment, including during deserialization.
 */
namespace ObdaFen.Protocols.Xcp
{
    using ObdaFen.Protocols.Xcp.Interfaces;
using ObdaFen.Core.XCP;
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    internal sealed class XCPComputationMethods : ISerializable
    {
        private MatrixDim mDimensions;
        private FunctionValues mFunctionValues;
        private IAxisPointsXYZ mAxisPointsXYZ;

        /// <summary>
        /// Null passes, so an instance with no function values is allowed.
        /// </summary>
        public static void ValidateFunctionValues(FunctionValues functionValues)
        {
            if (functionValues != null && functionValues.AddressType != ADDRESS_TYPE.DIRECT)
                throw new NotSupportedException(string.Format("Address type of {0} is currently not supported.", functionValues.AddressType));
        }
        public static void ValidateAxisPointsXYZ(IAxisPointsXYZ axisPoints)
        {
            // Each check runs only for non-null input; null axis points are accepted.
            if (axisPoints != null && axisPoints.AddressType != ADDRESS_TYPE.DIRECT)
                throw new NotSupportedException(string.Format("Address type of {0} is currently not supported.", axisPoints.AddressType));
            if (axisPoints != null && axisPoints.IndexOrder != INDEX_ORDER.INDEX_INCR)
                throw new NotSupportedException(string.Format("Index order of {0} is currently not supported.", axisPoints.IndexOrder));
        }

        /// <summary>
        /// Set directly by the type-code constructors; the description-based constructors derive it
        /// from the data type instead.
        /// </summary>
        public TypeCode Type { get; set; }
        public Coefficients RationalFunction { get; set; }
        public CompuVerbalTab VerbalTable { get; set; }
        public FunctionValues FunctionValues
        {
            get
            {
                return this.mFunctionValues;
            }
            set
            {
                this.mFunctionValues = value;
                ValidateFunctionValues(value);
            }
        }
        public IAxisPointsXYZ AxisPointsXYZ
        {
            get
            {
                return this.mAxisPointsXYZ;
            }
            set
            {
                this.mAxisPointsXYZ = value;
                ValidateAxisPointsXYZ(value);
            }
        }
        /// <summary>
        /// A plain store; the converter's Dimensions setter keeps this value in step with its own.
        /// </summary>
        public MatrixDim Dimensions
        {
            get
            {
                return this.mDimensions;
            }
            set
            {
                this.mDimensions = value;
            }
        }

        public XCPComputationMethods(TypeCode type, MatrixDim dimensions)
        {
            this.Type = type;
            this.Dimensions = dimensions;
        }

        public XCPComputationMethods(TypeCode type, MatrixDim dimensions, Coefficients rationalFunction)
            :this(type, dimensions)
        {
            this.RationalFunction = rationalFunction;
        }

        public XCPComputationMethods(TypeCode type, MatrixDim dimensions, CompuVerbalTab verbalTable)
            : this(type, dimensions)
        {
            this.VerbalTable = verbalTable;
        }

        /// <summary>
        /// The type code comes from the data type before validation runs, so a null argument fails
        /// in the initializer with NullReferenceException.
        /// </summary>
        public XCPComputationMethods(FunctionValues functionValues, MatrixDim dimensions)
            : this(functionValues.Datatype.GetTypeCodeFromDataType(), dimensions)
        {
            this.FunctionValues = functionValues;
        }

        public XCPComputationMethods(IAxisPointsXYZ axisPoints, MatrixDim dimensions)
            : this(axisPoints.Datatype.GetTypeCodeFromDataType(), dimensions)
        {
            this.AxisPointsXYZ = axisPoints;
        }

        // Serialize constructor
        public XCPComputationMethods(SerializationInfo info, StreamingContext context)
        {
            // Reads all six entries by the keys written in GetObjectData. Assigning through the
            // properties revalidates the restored descriptions, so stored data with a non-direct
            // address type fails here.
            this.Type = (TypeCode)info.GetValue("Type", typeof(TypeCode));
            this.Dimensions = (MatrixDim)info.GetValue("Dimensions", typeof(MatrixDim));
            this.RationalFunction = (Coefficients)info.GetValue("RationalFunction", typeof(Coefficients));
            this.VerbalTable = (CompuVerbalTab)info.GetValue("VerbalTable", typeof(CompuVerbalTab));
            this.FunctionValues = (FunctionValues)info.GetValue("FunctionValues", typeof(FunctionValues));
            this.AxisPointsXYZ = (IAxisPointsXYZ)info.GetValue("AxisPointsXYZ", typeof(IAxisPointsXYZ));
        }

        #region Serialize

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Type", this.Type);
            info.AddValue("Dimensions", this.Dimensions);
            // Any of these four may be null and is written as null.
            info.AddValue("RationalFunction", this.RationalFunction);
            info.AddValue("VerbalTable", this.VerbalTable);
            info.AddValue("FunctionValues", this.FunctionValues);
            info.AddValue("AxisPointsXYZ", this.AxisPointsXYZ);
        }
        #endregion
    }
}
