/*
 * Holds the description of one measurable value: its name, data type, limits, byte order, optional
 * attributes and the converter that turns raw memory into values. The public constructor fills the
 * fixed description and leaves each optional attribute unset, and callers then set those
 * attributes through the properties. ResolveComputeMethod swaps in a converter built from
 * coefficients or a verbal table and keeps the current matrix dimensions. The access flags combine
 * the ECU address with the converter's abilities. GetObjectData and the serialization constructor
 * use the same key names, so the two must be changed together.
 */
#region Using Directives
using System;
using System.Text;
using ObdaFen.Protocols.Xcp.Interfaces;
using ObdaFen.Core.XCP;
#endregion
namespace ObdaFen.Protocols.Xcp
{
    [Serializable]
    public class Measurement : IXCPVariable, System.Runtime.Serialization.ISerializable
    {
        #region Constants
        /// <summary>
        /// Separator between the segments of Path; GetPath splits on it.
        /// </summary>
        private const string PATH_DELIMETER = "|";
        #endregion
        #region Members
        string mName;
        string mLongIdentifier;
        DATATYPE mDatatype;
        string mConversion;
        int mResolution;
        float mAccuracy;
        float mLowerLimit;
        float mUpperLimit;
        string mPath;
        string mDisplayIdentifier;
        bool mIsReadWrite;
        string mFormat;
        /// <summary>
        /// For the nullable members below, null means the attribute was never given; the
        /// constructor starts them all at null.
        /// </summary>
        int? mBitMask;
        BYTE_ORDER mByteOrder;
        BitOperation? mBitOperation;
        MaxRefresh? mMaxRefresh;
        Virtual? mVirtual;
        FunctionList? mFunctionList;
        int? mECUAddress;
        int? mErrorMask;
        string mRefMemorySegment;
        Annotation? mAnnotation;
        int? mECUAddressExtension;
        IfDataMeasurement? mIfDataMeasurement;
        /// <summary>
        /// Owns the raw-to-value conversion and also stores the matrix dimensions, so MatrixDim
        /// reads and writes go through it.
        /// </summary>
        XCPMeasurementValueConverter mValueConverter;
        #endregion
        #region Properties
        public string Name { get { return mName; } }

        public string LongIdentifier { get { return mLongIdentifier; } }

        public DATATYPE Datatype { get { return mDatatype; } }

        public string Conversion { get { return mConversion; } }

        public int Resolution { get { return mResolution; } }

        public float Accuracy { get { return mAccuracy; } }

        public float LowerLimit { get { return mLowerLimit; } }

        public float UpperLimit { get { return mUpperLimit; } }

        public BYTE_ORDER ByteOrder { get { return mByteOrder; } set { mByteOrder = value; } }

        /// <summary>
        /// True for both MSB_LAST and LITTLE_ENDIAN, which name the same ordering; because the
        /// constructor defaults to MSB_LAST, a new instance reports little-endian.
        /// </summary>
        public bool IsLittleEndian { get { return ((mByteOrder == BYTE_ORDER.MSB_LAST) || (mByteOrder == BYTE_ORDER.LITTLE_ENDIAN)); } }

        /// <summary>
        /// Size in bytes of one raw value of the data type, e.g. UWORD gives 2 and FLOAT64_IEEE
        /// gives 8; any type not listed gives 0.
        /// </summary>
        public int NumberOfDataElements
        {
            get
            {
                switch (mDatatype)
                {
                    case DATATYPE.UBYTE: return 1;
                    case DATATYPE.SBYTE: return 1;
                    case DATATYPE.UWORD: return 2;
                    case DATATYPE.SWORD: return 2;
                    case DATATYPE.ULONG: return 4;
                    case DATATYPE.SLONG: return 4;
                    case DATATYPE.FLOAT32_IEEE: return 4;
                    case DATATYPE.FLOAT64_IEEE: return 8;
                    default: return 0;
                }
            }
        }

        public string DisplayIdentifier { get { return mDisplayIdentifier; } set { mDisplayIdentifier = value; } }

        public bool IsReadWrite { get { return mIsReadWrite; } set { mIsReadWrite = value; } }

        public string Format { get { return mFormat; }set { mFormat = value; } }

        public int? BitMask { get { return mBitMask; } set { mBitMask = value; } }

        public BitOperation? BitOperation { get { return mBitOperation; } set { mBitOperation = value; } }

        public MaxRefresh? MaxRefresh { get { return mMaxRefresh; } set { mMaxRefresh = value; } }

        public Virtual? Virtual { get { return mVirtual; } set { mVirtual = value; } }

        public FunctionList? FunctionList { get { return mFunctionList; } set { mFunctionList = value; } }

        public int? ECUAddress { get { return mECUAddress; } set { mECUAddress = value; } }

        public int? ErrorMask { get { return mErrorMask; } set { mErrorMask = value; } }

        public string ReferenceMemorySegment { get { return mRefMemorySegment; } set { mRefMemorySegment = value; } }

        public Annotation? Annotation { get { return mAnnotation; } set { mAnnotation = value; } }

        /// <summary>
        /// Kept inside the converter rather than in a field here, so replacing the converter would
        /// lose it unless it is passed on.
        /// </summary>
        public MatrixDim MatrixDim { get { return mValueConverter.Dimensions; } set { mValueConverter.Dimensions = value; } }

        public int? ECUAddressExtension { get { return mECUAddressExtension; } set { mECUAddressExtension = value; } }

        public IfDataMeasurement? IfData { get { return mIfDataMeasurement; } set { mIfDataMeasurement = value; } }

        public string Path { get { return mPath; } set { mPath = value; } }

        /// <summary>
        /// Exposes the concrete converter through the interface; serialization stores it under this
        /// property.
        /// </summary>
        public IXCPValueConverter Converter { get { return mValueConverter; } }
        #endregion
        #region Access
        /// <summary>
        /// Needs an ECU address to read from and a converter able to decode memory; either one
        /// missing makes the value unreadable.
        /// </summary>
        public bool IsReadAccessible { get { return (ECUAddress.HasValue && mValueConverter.CanConvertFromMemory); } }

        /// <summary>
        /// Also requires IsReadWrite, which starts false, so writing must be switched on even when
        /// an address and a capable converter exist.
        /// </summary>
        public bool IsWriteAccessible { get { return (ECUAddress.HasValue && mValueConverter.CanConvertToMemory && IsReadWrite); } }
        #endregion
        #region Constructors
        /// <summary>
        /// Takes the fixed fields; every optional attribute starts unset and Path starts empty, so
        /// GetPath falls back to its default.
        /// </summary>
        public Measurement(string name, string identifier, DATATYPE datatype, string conversion, int resolution, float accuracy, float lowerlimit, float upperlimit)
        {
            mName = name; mLongIdentifier = identifier; mDatatype = datatype; mConversion = conversion;
            mResolution = resolution; mAccuracy = accuracy; mLowerLimit = lowerlimit; mUpperLimit = upperlimit;
            mPath = string.Empty;
            mByteOrder = BYTE_ORDER.MSB_LAST;
            mDisplayIdentifier = null;
            mIsReadWrite = false;
            mFormat = null;
            mBitMask = null;
            mBitOperation = null;
            mMaxRefresh = null;
            mVirtual = null;
            mFunctionList = null;
            mECUAddress = null;
            mErrorMask = null;
            mRefMemorySegment = null;
            mAnnotation = null;
            mECUAddressExtension = null;
            mIfDataMeasurement = null;
            // Starts with a converter that knows only the data type; ResolveComputeMethod replaces
            // it once a conversion is known.
            mValueConverter = new XCPMeasurementValueConverter(datatype);
        }

        /// <summary>
        /// Rebuilds the object from the keys written by GetObjectData; each key must be present, or
        /// GetValue or GetString throws a SerializationException.
        /// </summary>
        public Measurement(System.Runtime.Serialization.SerializationInfo info
            , System.Runtime.Serialization.StreamingContext context)
        {
            mName = info.GetString("Name");
            mLongIdentifier = info.GetString("LongIdentifier");
            mDatatype = (DATATYPE)info.GetValue("Datatype",typeof(DATATYPE));
            mConversion = info.GetString("Conversion");
            mResolution = info.GetInt32("Resolution");
            mAccuracy = info.GetSingle("Accuracy");
            mLowerLimit = info.GetSingle("LowerLimit");
            mUpperLimit = info.GetSingle("UpperLimit");
            mPath = info.GetString("Path");
            mByteOrder = (BYTE_ORDER)info.GetValue("ByteOrder",typeof(BYTE_ORDER));
            mDisplayIdentifier = info.GetString("DisplayIdentifier");
            mIsReadWrite = info.GetBoolean("IsReadWrite");
            mFormat = info.GetString("Format");
            mBitMask = (int?)info.GetValue("BitMask", typeof(int?));
            mBitOperation = (BitOperation?)info.GetValue("BitOperation", typeof(BitOperation?));
            mMaxRefresh = (MaxRefresh?)info.GetValue("MaxRefresh", typeof(MaxRefresh?));
            mVirtual = (Virtual?)info.GetValue("Virtual", typeof(Virtual?));
            mFunctionList = (FunctionList?)info.GetValue("FunctionList", typeof(FunctionList?));
            mECUAddress = (int?)info.GetValue("ECUAddress", typeof(int?));
            mErrorMask = (int?)info.GetValue("ErrorMask", typeof(int?));
            mRefMemorySegment = info.GetString("ReferenceMemorySegment");
            mAnnotation = (Annotation?)info.GetValue("Annotation", typeof(Annotation?));
            mECUAddressExtension = (int?)info.GetValue("ECUAddressExtension", typeof(int?));
            mIfDataMeasurement = (IfDataMeasurement?)info.GetValue("IfData", typeof(IfDataMeasurement?));
            // Cast back to the concrete type, because GetObjectData stored it through the
            // interface-typed Converter property.
            mValueConverter = (XCPMeasurementValueConverter)info.GetValue("Converter", typeof(XCPMeasurementValueConverter));
        }
        #endregion

        #region Methods
        /// <summary>
        /// Always returns true. A non-blank Path is split on "|" with empty pieces dropped, so
        /// "Engine||Speed|" gives ["Engine","Speed"], and a Path made only of separators gives an
        /// empty array. A null, empty or blank Path gives ["Device", Name].
        /// </summary>
        public bool GetPath(out string[] path)
        {
            //Split the string into its sting array
            if (!string.IsNullOrWhiteSpace(Path))
            {
                path = Path.Split(new string[] { PATH_DELIMETER }, StringSplitOptions.RemoveEmptyEntries);
                return true;
            }
            else
            {
                path = new string[] { "Device", Name };
                return true;
            }
        }

        /// <summary>
        /// MatrixDim is read from the old converter while the arguments are evaluated, before the
        /// new one is assigned, so the dimensions carry over.
        /// </summary>
        public void ResolveComputeMethod(Coefficients coefficients)
        {
            mValueConverter = new XCPMeasurementValueConverter(Datatype, coefficients, MatrixDim);
        }

        /// <summary>
        /// Same as the coefficient overload, but builds the converter from a verbal lookup table.
        /// </summary>
        public void ResolveComputeMethod(CompuVerbalTab table)
        {
            mValueConverter = new XCPMeasurementValueConverter(Datatype, table, MatrixDim);
        }
        #endregion

        #region ISerializable Members
        #region ISerializable Members

        /// <summary>
        /// Key names here must match those read in the serialization constructor;
        /// ReferenceMemorySegment, IfData and Converter use the property names, not the field
        /// names.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("Name", Name);
            info.AddValue("LongIdentifier", LongIdentifier);
            info.AddValue("Datatype", Datatype);
            info.AddValue("Conversion", Conversion);
            info.AddValue("Resolution", Resolution);
            info.AddValue("Accuracy", Accuracy);
            info.AddValue("LowerLimit", LowerLimit);
            info.AddValue("UpperLimit", UpperLimit);
            info.AddValue("Path", Path);
            info.AddValue("ByteOrder", ByteOrder);
            info.AddValue("DisplayIdentifier", DisplayIdentifier);
            info.AddValue("IsReadWrite", IsReadWrite);
            info.AddValue("Format", Format);
            info.AddValue("BitMask", BitMask);
            info.AddValue("BitOperation", BitOperation);
            info.AddValue("MaxRefresh", MaxRefresh);
            info.AddValue("Virtual", Virtual);
            info.AddValue("FunctionList", FunctionList);
            info.AddValue("ECUAddress", ECUAddress);
            info.AddValue("ErrorMask", ErrorMask);
            info.AddValue("ReferenceMemorySegment", ReferenceMemorySegment);
            info.AddValue("Annotation", Annotation);
            info.AddValue("ECUAddressExtension", ECUAddressExtension);
            info.AddValue("IfData", IfData);
            info.AddValue("Converter", Converter);
        }
        #endregion
        #endregion
    }
}
