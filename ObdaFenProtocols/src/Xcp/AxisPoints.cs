/*
 * Describes one axis-points calibration object and exposes it through IXCPVariable. How its memory
 * is read and written is handed to the XCPAxisPointsValueConverter held in mValueConverter. The
 * constructor stores the given attributes and builds a provisional converter sized from the
 * maximum number of axis points. A later call to a ResolveComputeMethod overload swaps in a
 * converter built from a record layout and keeps the dimensions already set. Type, MatrixDim,
 * TotalNumberOfBytes and the access flags all read the current converter, so their values change
 * once a method is resolved.
 */
using System;
using System.Collections.Generic;
using System.Text;

using ObdaFen.Protocols.Xcp.Interfaces;

namespace ObdaFen.Protocols.Xcp
{
    using System.Runtime.Serialization;
using ObdaFen.Protocols.Xcp.Converter;
using ObdaFen.Core.XCP;

    [Serializable]
    public class AxisPoints : IXCPVariable, ISerializable
    {
        #region Definitions

        /// <summary>
        /// Separator for Path; GetPath splits on it.
        /// </summary>
        private const String PATH_DELIMETER = "|";

        #endregion

        #region Members

        private String mName;
        private String mLongIdentifier;
        private Int32 mAddress;
        private String mInputQuantity;
        private String mRecordLayoutReference;
        /// <summary>
        /// Null until a ResolveComputeMethod overload stores the layout it was given.
        /// </summary>
        private RecordLayout? mRecordLayout;
        private FunctionValues mFunctionValues;
        private Single mMaxDifference;
        private String mConversion;
        private Int32 mMaxAxisPoints;
        private Single mLowerLimit;
        private Single mUpperLimit;
        private String mDisplayIdentifier;
        private Boolean mIsReadOnly;
        private String mFormat;
        private DEPOSIT? mDeposit;
        /// <summary>
        /// Null means no byte order was set; IsLittleEndian then reports false and the explicit
        /// IXCPVariable.ByteOrder reports MSB_FIRST.
        /// </summary>
        private BYTE_ORDER? mByteOrder;
        private FunctionList? mFunctionList;
        private String mRefMemorySegment;
        private Boolean mUseGuardRails;
        private Annotation? mAnnotation;
        private ExtendedLimits? mExtendedLimits;
        private CALIBRATION_ACCESS? mCalibrationAccess;
        /// <summary>
        /// Nullable so the explicit IXCPVariable.ECUAddressExtension can report an unset extension
        /// as null, while the public AddressExtension properties report 0 for it.
        /// </summary>
        private Int32? mAddressExtension;
        private String mPath;

        /// <summary>
        /// Set by the first constructor, restored by the deserializing one and replaced by each
        /// ResolveComputeMethod call; every converter-backed property reads this field.
        /// </summary>
        private XCPAxisPointsValueConverter mValueConverter;

        #endregion

        #region Public Members

        public String Name { get { return mName; } }
        public String LongIdentifier { get { return mLongIdentifier; } }

        public Int32 Address { get { return mAddress; } }
        /// <summary>
        /// Wraps mAddress, so it always has a value; the HasValue tests in IsReadAccessible and
        /// IsWriteAccessible therefore come down to the converter and, for writing, to IsReadOnly.
        /// </summary>
        public Int32? ECUAddress { get { return mAddress; } }

        /// <summary>
        /// This and ECUAddressExtension read and write the same field; an unset extension reads as
        /// 0.
        /// </summary>
        public Int32 AddressExtension { get { return mAddressExtension.GetValueOrDefault(); } set { mAddressExtension = value; } }
        public Int32 ECUAddressExtension { get { return mAddressExtension.GetValueOrDefault(); } set { mAddressExtension = value; } }

        public System.TypeCode Type { get { return mValueConverter.Type; } }
        public String InputQuantity { get { return mInputQuantity; } }
        public RecordLayout? RecordLayout { get { return mRecordLayout; } }
        public String RecordLayoutReference { get { return mRecordLayoutReference; } }

        public Single MaxDifference { get { return mMaxDifference; } }

        public String Conversion { get { return mConversion; } }

        public Int32 MaxAxisPoints { get { return mMaxAxisPoints; } }
        public Single LowerLimit { get { return mLowerLimit; } }
        public Single UpperLimit { get { return mUpperLimit; } }

        public String DisplayIdentifier { get { return mDisplayIdentifier; } set { mDisplayIdentifier = value; } }
        public Boolean IsReadOnly { get { return mIsReadOnly; } set { mIsReadOnly = value; } }
        public String Format { get { return mFormat; } set { mFormat = value; } }
        public DEPOSIT? Deposit { get { return mDeposit; } set { mDeposit = value; } }

        public BYTE_ORDER? ByteOrder { get { return mByteOrder; } set { mByteOrder = value; } }

        public FunctionList? FunctionList { get { return mFunctionList; } set { mFunctionList = value; } }
        public String ReferenceMemorySegment { get { return mRefMemorySegment; } set { mRefMemorySegment = value; } }

        public Boolean UseGuardRails { get { return mUseGuardRails; } set { mUseGuardRails = value; } }

        public Annotation? Annotation { get { return mAnnotation; } set { mAnnotation = value; } }
        public ExtendedLimits? ExtendedLimits { get { return mExtendedLimits; } set { mExtendedLimits = value; } }
        public CALIBRATION_ACCESS? CalibrationAccess { get { return mCalibrationAccess; } set { mCalibrationAccess = value; } }

        public String Path { get { return mPath; } set { mPath = value; } }

        public Boolean IsLittleEndian
        {
            // True only when a byte order was set and it is MSB_LAST or LITTLE_ENDIAN; any other
            // value, or none, is treated as not little-endian.
            get { return (ByteOrder.HasValue && (ByteOrder.Value == ObdaFen.Protocols.Xcp.BYTE_ORDER.MSB_LAST || ByteOrder.Value == ObdaFen.Protocols.Xcp.BYTE_ORDER.LITTLE_ENDIAN)); }
        }

        public IXCPValueConverter Converter { get { return mValueConverter; } }
        public Boolean IsReadAccessible { get { return (ECUAddress.HasValue && mValueConverter.CanConvertFromMemory); } }
        /// <summary>
        /// Writing also requires IsReadOnly to be false, so a read-only object can still be read
        /// when the converter allows it.
        /// </summary>
        public Boolean IsWriteAccessible { get { return (ECUAddress.HasValue && mValueConverter.CanConvertToMemory && !IsReadOnly); } }

        #endregion

        #region Explicit IXCPVariable

        /// <summary>
        /// Unlike the public ECUAddressExtension, this interface view keeps null when no extension
        /// was assigned.
        /// </summary>
        Int32? ObdaFen.Protocols.Xcp.Interfaces.IXCPVariable.ECUAddressExtension { get { return mAddressExtension; } }

        #endregion

        #region IXCPVariable

        /// <summary>
        /// Axis points carry no bit mask or refresh setting, so both interface members report null.
        /// </summary>
        public Int32? BitMask { get { return default(Int32?); } }
        /// <summary>
        /// Falls back to MSB_FIRST when no byte order was set, which matches IsLittleEndian
        /// returning false in that case.
        /// </summary>
        BYTE_ORDER ObdaFen.Protocols.Xcp.Interfaces.IXCPVariable.ByteOrder { get { return ByteOrder.GetValueOrDefault(ObdaFen.Protocols.Xcp.BYTE_ORDER.MSB_FIRST); } }
        public MaxRefresh? MaxRefresh { get { return default(MaxRefresh?); } }
        /// <summary>
        /// Setting the dimensions writes into the current converter; ResolveComputeMethod passes
        /// them on to the converter it builds, so a value set before resolving is kept.
        /// </summary>
        public MatrixDim MatrixDim { get { return mValueConverter.Dimensions; } set { mValueConverter.Dimensions = value; } }
        public Boolean IsAccessible { get { return mValueConverter.CanConvertFromMemory; } }
        public Int32 TotalNumberOfBytes { get { return mValueConverter.TotalNumberOfBytes; } }
        #endregion

        #region ISerializable

        public AxisPoints(String name, String longIdentifier, Int32 address, String inputquantity, String recordLayoutRef, Single maxDifference, String conversion, Int32 maxpoints, Single lowerlimit, Single upperlimit)
        {
            mName = name;
            mLongIdentifier = longIdentifier;
            mAddress = address;
            mInputQuantity = inputquantity;
            mRecordLayoutReference = recordLayoutRef;
            mRecordLayout = default(RecordLayout?);
            mMaxDifference = maxDifference;
            mConversion = conversion;
            mMaxAxisPoints = maxpoints;
            mLowerLimit = lowerlimit;
            mUpperLimit = upperlimit;
            mDisplayIdentifier = default(String);
            mIsReadOnly = default(Boolean);
            mFormat = default(String);
            mDeposit = default(DEPOSIT?);
            mByteOrder = default(BYTE_ORDER?);
            mFunctionList = default(FunctionList?);
            mRefMemorySegment = default(String);
            mUseGuardRails = default(Boolean);
            mAnnotation = default(Annotation?);
            mExtendedLimits = default(ExtendedLimits?);
            mCalibrationAccess = default(CALIBRATION_ACCESS?);
            mAddressExtension = default(Int32?);
            mFunctionValues = default(FunctionValues);
            mPath = default(String);
            // Provisional converter sized from the maximum point count: for example, maxpoints 8
            // gives MatrixDim(1, 8, 1). It lets Type, MatrixDim and TotalNumberOfBytes answer
            // before a compute method is resolved.
            mValueConverter = new XCPAxisPointsValueConverter(new MatrixDim(1,mMaxAxisPoints,1));
        }
        /// <summary>
        /// Restores the fields under the same keys that GetObjectData writes, so renaming a key on
        /// one side breaks reading of stored data. The converter is taken as stored and not rebuilt
        /// from MaxAxisPoints, so a resolved conversion survives the round trip.
        /// </summary>
        public AxisPoints(SerializationInfo info, StreamingContext context)
        {
            mName = info.GetString("Name");
            mLongIdentifier = info.GetString("LongIdentifier");

            mAddress = info.GetInt32("Address");
            mInputQuantity = info.GetString("InputQuantity");
            mRecordLayoutReference = info.GetString("RecordLayoutReference");
            mRecordLayout = (RecordLayout?)info.GetValue("RecordLayout", typeof(RecordLayout?));
            mMaxDifference = info.GetSingle("MaxDifference");
            mConversion = info.GetString("Conversion");
            mMaxAxisPoints = info.GetInt32("MaxAxisPoints");
            mLowerLimit = info.GetSingle("LowerLimit");
            mUpperLimit = info.GetSingle("UpperLimit");

            mDisplayIdentifier = info.GetString("DisplayIdentifier");
            mIsReadOnly = info.GetBoolean("IsReadOnly");
            mFormat = info.GetString("Format");
            mDeposit = (DEPOSIT?)info.GetValue("Deposit", typeof(DEPOSIT?));


            mByteOrder = (BYTE_ORDER?)info.GetValue("ByteOrder", typeof(BYTE_ORDER?));

            mFunctionList = (FunctionList?)info.GetValue("FunctionList", typeof(FunctionList?));
            mRefMemorySegment = info.GetString("ReferenceMemorySegment");
            mUseGuardRails = info.GetBoolean("UseGuardRails");
            mAnnotation = (Annotation?)info.GetValue("Annotation", typeof(Annotation?));
            mExtendedLimits = (ExtendedLimits?)info.GetValue("ExtendedLimits", typeof(ExtendedLimits?));
            mCalibrationAccess = (CALIBRATION_ACCESS?)info.GetValue("CalibrationAccess", typeof(CALIBRATION_ACCESS?));
            mAddressExtension = (Int32?)info.GetValue("AddressExtension", typeof(Int32?));
            mFunctionValues = (FunctionValues)info.GetValue("FunctionValues", typeof(FunctionValues));
            mPath = info.GetString("Path");

            mValueConverter = (XCPAxisPointsValueConverter)info.GetValue("Converter", typeof(XCPAxisPointsValueConverter));
        }

        /// <summary>
        /// Nullable fields are written as boxed nullables and read back with GetValue and a cast in
        /// the deserializing constructor; the converter is written under "Converter".
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", Name);
            info.AddValue("LongIdentifier", LongIdentifier);

            info.AddValue("Address", Address);
            info.AddValue("InputQuantity", InputQuantity);
            info.AddValue("RecordLayoutReference", RecordLayoutReference);
            info.AddValue("RecordLayout", RecordLayout);
            info.AddValue("MaxDifference", MaxDifference);
            info.AddValue("Conversion", Conversion);
            info.AddValue("MaxAxisPoints", MaxAxisPoints);
            info.AddValue("LowerLimit", LowerLimit);
            info.AddValue("UpperLimit", UpperLimit);

            info.AddValue("DisplayIdentifier", DisplayIdentifier);
            info.AddValue("IsReadOnly", IsReadOnly);
            info.AddValue("Format", Format);
            info.AddValue("Deposit", Deposit);

            info.AddValue("ByteOrder", ByteOrder);

            info.AddValue("FunctionList", FunctionList);
            info.AddValue("ReferenceMemorySegment", ReferenceMemorySegment);
            info.AddValue("UseGuardRails", UseGuardRails);
            info.AddValue("Annotation", Annotation);
            info.AddValue("ExtendedLimits", ExtendedLimits);
            info.AddValue("CalibrationAccess", CalibrationAccess);
            info.AddValue("AddressExtension", AddressExtension);
            info.AddValue("FunctionValues", mFunctionValues);
            info.AddValue("Path", Path);

            info.AddValue("Converter", mValueConverter);
        }
        #endregion

        #region Functions

        /// <summary>
        /// Returns false with path null when Path is null, empty or whitespace. Otherwise it splits
        /// on "|" and drops empty pieces, so "Engine||Idle|" yields ["Engine", "Idle"]. A path made
        /// only of delimiters, such as "||", returns true with an empty array.
        /// </summary>
        public Boolean GetPath(out String[] path)
        {
            if (!String.IsNullOrWhiteSpace(Path))
            {
                path = Path.Split(new String[] { PATH_DELIMETER }, StringSplitOptions.RemoveEmptyEntries);
                return true;
            }
            path = null;
            return false;
        }

        /// <summary>
        /// Stores the layout, then builds a new converter from its FunctionValues, passing the
        /// current dimensions so that a MatrixDim set earlier carries over.
        /// </summary>
        public void ResolveComputeMethod(RecordLayout recordLayout)
        {
            mRecordLayout = recordLayout;
            if (mRecordLayout.Value.FunctionValues != null)
            {
                mValueConverter = new XCPAxisPointsValueConverter(mRecordLayout.Value.FunctionValues, mValueConverter.Dimensions);
            }
            else
            {
                throw new NotImplementedException();
            }

        }
        /// <summary>
        /// Hands the coefficients to the new converter as well. When a layout has both
        /// FunctionValues and AxisPointsX, FunctionValues win because they are tested first.
        /// </summary>
        public void ResolveComputeMethod(Coefficients coefficients, RecordLayout recordLayout)
        {
            mRecordLayout = recordLayout;
            if (mRecordLayout.Value.FunctionValues != null)
            {
                mValueConverter = new XCPAxisPointsValueConverter(mRecordLayout.Value.FunctionValues, coefficients, mValueConverter.Dimensions);
            }
            else if (mRecordLayout.Value.AxisPointsX.HasValue)
            {
                mValueConverter = new XCPAxisPointsValueConverter(mRecordLayout.Value.AxisPointsX.Value, coefficients, mValueConverter.Dimensions);
            }
            else
            {
                throw new NotImplementedException();
            }

        }

        /// <summary>
        /// Gives the verbal table to the new converter, together with the layout's FunctionValues
        /// and the current dimensions.
        /// </summary>
        public void ResolveComputeMethod(CompuVerbalTab table, RecordLayout recordLayout)
        {
            mRecordLayout = recordLayout;
            if (mRecordLayout.Value.FunctionValues != null)
            {
                mValueConverter = new XCPAxisPointsValueConverter(mRecordLayout.Value.FunctionValues, table, mValueConverter.Dimensions);
            }
            else
            {
                throw new NotImplementedException();
            }

        }
        /// <summary>
        /// Changes only the stored address. The converter and all other fields are untouched, and
        /// Address and ECUAddress report the new value at once.
        /// </summary>
        public void RemapAddress(Int32 address)
        {
            mAddress = address;
        }
        #endregion
    }
}
