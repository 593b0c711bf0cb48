using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using ObdaFen.Common.DiagService;
using ObdaFen.Core.XCP.Interfaces; 

namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// Measurement class which contains informations
    /// of measurements.
    /// This class only contains informations and doesn't
    /// read values from device.
    /// </summary>
    [Serializable()]
    public class Measurement : IXCPVariable, ISerializable
    {
        /// <summary>
        /// Separator between levels in Path, as split by GetPath.
        /// </summary>
        private const string PATH_DELIMETER = "|";

        #region Member Fields
        
        string mName;
        string mLongIdentifier;
        DATATYPE mDatatype;
        string mConversion;
        int mResolution;
        float mAccuracy;
        float mLowerLimit;
        float mUpperLimit;
        string mPath;
        BYTE_ORDER mByteOrder;
        string mDisplayIdentifier;
        bool mIsReadWrite;
        string mFormat;
        int? mArraySize;
        int? mBitMask;
        BitOperation? mBitOperation;
        MaxRefresh? mMaxRefresh;
        Virtual? mVirtual;
        FunctionList? mFunctionList;
        int? mECUAddress;
        int? mErrorMask;
        string mRefMemorySegment;
        Annotation? mAnnotation;
        MatrixDim? mMatrixDim;
        int? mECUAddressExtension;
        IfDataMeasurement? mIfDataMeasurement;
        
        /// <summary>
        /// Both start true with type NONE, so a measurement with no handler set converts raw values
        /// unchanged.
        /// </summary>
        bool mCanConvert = true;
        bool mCanConvertBack = true;
        CONVERSION_TYPE mConversionType = CONVERSION_TYPE.NONE;
        ConvertRationalFunctionHandler mRationalFunctionConversionHandler;
        ConvertTableHandler mTableConversionHandler;
        ConvertVerbalTableHandler mVerbalTableHandler;
        ConvertFormulaHandler mFormulaConversionHandler;
        Coefficients mRationalFunction;
        ConvertBackRationalFunctionHandler mRationalFunctionConvertBackHandler;
        CompuTab mTable;
        CompuVerbalTab mVTable;
        Formula mFormula;
        
        #endregion
        
        #region Properties
        
        #region Primary Attributes
        
        public string Name
        {
            get { return mName; }
        }
        
        public string LongIdentifier
        {
            get { return mLongIdentifier; }
        }
        
        public DATATYPE Datatype
        {
            get { return mDatatype; }
        }
        
        public string Conversion
        {
            get { return mConversion; }
        }
        
        public int Resolution
        {
            get { return mResolution; }
        }
        
        public float Accuracy
        {
            get { return mAccuracy; }
        }
        
        public float LowerLimit
        {
            get { return mLowerLimit; }
        }
        
        public float UpperLimit
        {
            get { return mUpperLimit; }
        }
        
        /// <summary>
        /// Available from BYTE_ORDER
        /// </summary>
        public BYTE_ORDER ByteOrder
        { 
            get { return mByteOrder; }
            set { mByteOrder = value; }
        }
        
        /// <summary>
        /// MSB_LAST and LITTLE_ENDIAN both mean least significant byte first; every other byte
        /// order is treated as big-endian.
        /// </summary>
        public bool IsLittleEndian
        {
        	get
        	{
        		return mByteOrder == BYTE_ORDER.MSB_LAST || mByteOrder == BYTE_ORDER.LITTLE_ENDIAN;
        	}
        }
        
        /// <summary>
        /// Size in bytes of one value of the data type; 0 for any type not listed, which callers
        /// can use to detect an unsupported type.
        /// </summary>
        public int NumberOfDataElements
        {
        	get
        	{
        		switch (mDatatype) {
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
        
        #endregion
        
        #region Optionals
        
        /// <summary>
        /// Gets or sets the identifier for DisplayProvider.
        /// Used in Display(string identifier).
        /// </summary>
        public string DisplayIdentifier
        {
            get { return mDisplayIdentifier; }
            set { mDisplayIdentifier = value; }
        }
        
        /// <summary>
        /// Gets or sets the flag which shows this measurement
        /// can be written.
        /// </summary>
        public bool IsReadWrite
        {
            get { return mIsReadWrite; }
            set { mIsReadWrite = value; }
        }
        
        /// <summary>
        /// Gets the flag which shows this measurement
        /// can be accessible.
        /// If the measurement doesn't have address, this function returns false.
        /// </summary>
        public bool IsAccessible
        {
            get { return mECUAddress.HasValue; }
        }
        
        /// <summary>
        /// Gets or sets the format string of this measurement.
        /// Usually formt string is like this: "%8.3", "%5.2", etc.
        /// </summary>
        public string Format
        {
            get { return mFormat; }
            set { mFormat = value; }
        }
        
        /// <summary>
        /// ARRAY_SIZE
        /// </summary>
        public int? ArraySize
        {
            get { return mArraySize; }
            set { mArraySize = value; }
        }
        
        /// <summary>
        /// BIT_MASK
        /// </summary>
        public int? BitMask
        {
            get { return mBitMask; }
            set { mBitMask = value; }
        }
        
        /// <summary>
        /// BIT_OPERATION
        /// </summary>
        public BitOperation? BitOperation
        {
            get { return mBitOperation; }
            set { mBitOperation = value; }
        }
        
        /// <summary>
        /// MAX_REFRESH information
        /// </summary>
        public MaxRefresh? MaxRefresh
        {
            get { return mMaxRefresh; }
            set { mMaxRefresh = value; }
        }
        
        public Virtual? Virtual
        {
            get { return mVirtual; }
            set { mVirtual = value; }
        }
        
        public FunctionList? FunctionList
        {
            get { return mFunctionList; }
            set { mFunctionList = value; }
        }
        
        /// <summary>
        /// ECU ADDRESS
        /// </summary>
        public int? ECUAddress
        {
            get { return mECUAddress; }
            set { mECUAddress = value; }
        }
        
        /// <summary>
        /// ERROR MASK
        /// </summary>
        public int? ErrorMask
        {
            get { return mErrorMask; }
            set { mErrorMask = value; }
        }
        
        /// <summary>
        /// Reference Memory Segment for this Measurement
        /// </summary>
        public string ReferenceMemorySegment
        {
            get { return mRefMemorySegment; }
            set { mRefMemorySegment = value; }
        }
        
        public Annotation? Annotation
        {
            get { return mAnnotation; }
            set { mAnnotation = value; }
        }
        
        /// <summary>
        /// MATRIX DIMENSION
        /// </summary>
        public MatrixDim? MatrixDim
        {
            get { return mMatrixDim; }
            set { mMatrixDim = value; }
        }
        
        /// <summary>
        /// ECU ADDRESS EXTENSION
        /// </summary>
        public int? ECUAddressExtension
        {
            get { return mECUAddressExtension; }
            set { mECUAddressExtension = value; }
        }
        
        /// <summary>
        /// IF DATA Information about a Extended Measurement description.
        /// syntax = { <ifdata1> ... <ifdataN> }
        /// Note!! This data SHOULD be in its text format
        /// </summary>
        public IfDataMeasurement? IfData
        {
            get { return mIfDataMeasurement; }
            set { mIfDataMeasurement = value; }
        }
        
        /// <summary>
        /// Gets the flag which shows this measurement has
        /// any options in description file.
        /// </summary>
        public bool HasOptions
        {
            get
            {
                // True when any optional field differs from its constructor default; IfData counts
                // on its own through the final OR.
                return !(mDisplayIdentifier == null && !mIsReadWrite && mFormat == null &&
                         mArraySize == null && mBitMask == null && mBitOperation == null &&
                         mMaxRefresh == null && mVirtual == null && mFunctionList == null && 
                         mECUAddress == null && mErrorMask == null && mRefMemorySegment == null &&
                         mAnnotation == null && mMatrixDim == null && mECUAddressExtension == null)
                       || mIfDataMeasurement != null;
            }
        }
        
        public string Path
        {
        	get { return mPath; }
        	set { mPath = value; }
        }
        #endregion
        
        #region Conversion Elements
        
        /// <summary>
        /// Gets the conversion handler which convert the value using ConvertRationalFunctionHandler.
        /// </summary>
        public ConvertRationalFunctionHandler RationalFunctionConversion
        {
            get { return mRationalFunctionConversionHandler; }
        }
        
        /// <summary>
        /// Gets the coefficients of the rational function.
        /// </summary>
        public Coefficients RationalFunction
        {
            get { return mRationalFunction; }
        }
        
        /// <summary>
        /// Gets the conversion handler which convert the value using ConvertTableHandler
        /// </summary>
        public ConvertTableHandler TableConversion
        {
            get { return mTableConversionHandler; }
        }
        
        /// <summary>
        /// Gets the CompuTab which is parent class of CompuTabIpo and CompuTabNoIpo.
        /// </summary>
        public CompuTab Table
        {
            get { return mTable; }
        }
        
        /// <summary>
        /// Gets the conversion handler which convert the value using ConvertVerbalTableHandler
        /// </summary>
        public ConvertVerbalTableHandler VerbalTableConversion
        {
            get { return mVerbalTableHandler; }
        }
        
        /// <summary>
        /// Gets the verbal table.
        /// </summary>
        public CompuVerbalTab VerbalTable
        {
            get { return mVTable; }
        }
        
        /// <summary>
        /// Gets the conversion handler which convert the value using ConvertFormulaHandler
        /// </summary>
        public ConvertFormulaHandler FormulaConversion
        {
            get { return mFormulaConversionHandler; }
        }
        
        /// <summary>
        /// Gets the Formula information.
        /// </summary>
        public Formula Formula
        {
            get { return mFormula; }
        }
        
        /// <summary>
        /// Gets the type of conversion.
        /// </summary>
        public CONVERSION_TYPE ConversionType
        {
            get { return mConversionType; }
        }
        
        /// <summary>
        /// Gets the conversion is available or unavailable.
        /// </summary>
        public bool CanConvert
        {
            get { return mCanConvert; }
        }
        
        /// <summary>
        /// Gets the conversion back is available or unavailable.
        /// </summary>
        public bool CanConvertBack
        {
            get { return mCanConvertBack; }
        }
        #endregion
        #endregion

        #region Constructor

        /// <summary>
        /// Constructs new Measurement class using several informations.
        /// This constructor is used from Descriptionfile reader.
        /// </summary>
        public Measurement(string name, string identifier, DATATYPE datatype, 
                           string conversion, int resolution, float accuracy, 
                           float lowerlimit, float upperlimit)
        {
            mName = name;
            mLongIdentifier = identifier;
            mDatatype = datatype;
            mConversion = conversion;
            mResolution = resolution;
            mAccuracy = accuracy;
            mLowerLimit = lowerlimit;
            mUpperLimit = upperlimit;
            // An empty path makes GetPath use the default "Device" path.
            mPath = "";
            
            //Byte order is MSB_LAST (default).
            mByteOrder = BYTE_ORDER.MSB_LAST;

            //These options has no resources so initialize them with nulls.
            mDisplayIdentifier = null;
            mIsReadWrite = false;
            mFormat = null;
            mArraySize = null;
            mBitMask = null;
            mBitOperation = null;
            mMaxRefresh = null;
            mVirtual = null;
            mFunctionList = null;
            mECUAddress = null;
            mErrorMask = null;
            mRefMemorySegment = null;
            mAnnotation = null;
            mMatrixDim = null;
            mECUAddressExtension = null;
            mIfDataMeasurement = null;
        }
        
        /// <summary>
        /// For Deserialize
        /// </summary>
        public Measurement(SerializationInfo info, StreamingContext context)
        {
            // Every key read here must be written with the same name and type in GetObjectData;
            // the nullable fields are stored as boxed int? or struct? values, so a null is
            // restored as null.
            mName = info.GetString("Name");
            mLongIdentifier = info.GetString("LongIdentifier");
            mDatatype = (DATATYPE)info.GetValue("Datatype", typeof(DATATYPE));
            mConversion = info.GetString("Conversion");
            mResolution = info.GetInt32("Resolution");
            mAccuracy = info.GetSingle("Accuracy");
            mLowerLimit = info.GetSingle("LowerLimit");
            mUpperLimit = info.GetSingle("UpperLimit");
            mPath = info.GetString("Path");
            mByteOrder = (BYTE_ORDER)info.GetValue("ByteOrder", typeof(BYTE_ORDER));
            mDisplayIdentifier = info.GetString("DisplayIdentifier");
            mIsReadWrite = info.GetBoolean("IsReadWrite");
            mFormat = info.GetString("Format");
            mArraySize = (int?)info.GetValue("ArraySize", typeof(int?));
            mBitMask = (int?)info.GetValue("BitMask", typeof(int?));
            mBitOperation = (BitOperation?)info.GetValue("BitOperation", typeof(BitOperation?));
            mMaxRefresh = (MaxRefresh?)info.GetValue("MaxRefresh", typeof(MaxRefresh?));
            mVirtual = (Virtual?)info.GetValue("Virtual", typeof(Virtual?));
            mFunctionList = (FunctionList?)info.GetValue("FunctionList", typeof(FunctionList?));
            mECUAddress = (int?)info.GetValue("ECUAddress", typeof(int?));
            mErrorMask = (int?)info.GetValue("ErrorMask", typeof(int?));
            mRefMemorySegment = info.GetString("ReferenceMemorySegment");
            mAnnotation = (Annotation?)info.GetValue("Annotation", typeof(Annotation?));
            mMatrixDim = (MatrixDim?)info.GetValue("MatrixDim", typeof(MatrixDim?));
            mECUAddressExtension = (int?)info.GetValue("ECUAddressExtension", typeof(int?));
            mIfDataMeasurement = (IfDataMeasurement?)info.GetValue("IfData", typeof(IfDataMeasurement?));
        }
        
        #endregion
        
        #region Public Functions
        
        /// <summary>
        /// Always returns true. A path like "A||B|" splits into ["A", "B"] because empty entries
        /// are dropped; a null or blank path falls back to {"Device", Name}.
        /// </summary>
        public bool GetPath(out string[] path)
        {
            if (!String.IsNullOrWhiteSpace(Path)) {
                path = Path.Split(new string[] {PATH_DELIMETER}, StringSplitOptions.RemoveEmptyEntries);
                return true;
            } else {
                path = new string[]{"Device", Name};
                return true;
            }
        }
        
        /// <summary>
        /// Sets the conversion informations using rationalfunction conversion information.
        /// Convertion is used when getting converted value from device.
        /// </summary>
        /// <param name="coefficients">Coefficients of Rational Function</param>
        /// <param name="handler">Conversion handler for converting using Rational Function</param>
        public void SetConversionHandler(Coefficients coefficients, ConvertRationalFunctionHandler handler, ConvertBackRationalFunctionHandler backHandler)
        {
            //Set the RationalFunction Coefficients
            mRationalFunction = coefficients;
            // The back handler is kept for every rational type, including the inline shortcuts,
            // because ConvertBack always uses it.
            mRationalFunctionConvertBackHandler = backHandler;
            mCanConvert = true;
            mCanConvertBack = true;
            
            //If the conversion is null use raw data as convertion
            if (coefficients.IsEmptyConversion) {
                mConversionType = CONVERSION_TYPE.NONE;
                return;
            }
            
            //Optimize the conversion
            if (coefficients.IsInversionGainOnly) {
                mConversionType = CONVERSION_TYPE.GAIN_ONLY;
            } else if (coefficients.IsInversionOffsetOnly) {
                mConversionType = CONVERSION_TYPE.OFFSET_ONLY;
            } else if (coefficients.IsInversionGainOffsetOnly) {
                mConversionType = CONVERSION_TYPE.GAINOFFSET_ONLY;
            } else {
                mRationalFunctionConversionHandler = handler;
                mConversionType = CONVERSION_TYPE.RAT_FUNC;
            }
        }

        /// <summary>
        /// Sets the conversion informations using table conversion information.
        /// Convertion is used when getting converted value from device.
        /// </summary>
        /// <param name="table">CompuTab which is parent class of CompuTabNoIpo and CompuTabIpo</param>
        public void SetConversionHandler(CompuTab table, ConvertTableHandler handler)
        {
            mCanConvert = true;
            // Table, verbal table and formula conversions cannot be reversed, and ConvertBack
            // returns false for those types.
            mCanConvertBack = false;
            mTable = table;
            mTableConversionHandler = handler;
            // The table itself decides whether this is an interpolated or non-interpolated table
            // type.
            mConversionType = table.ConversionType;
        }
        
        /// <summary>
        /// Sets the conversion informations using CompuVerbalTab.
        /// Convertion is used when value cached from device.
        /// </summary>
        /// <param name="table">Already parsed CompuVerbalTab instance</param>
        /// <param name="handler">Conversion handler for Converting using Compu Verbal Tab</param>
        public void SetConversionHandler(CompuVerbalTab table, ConvertVerbalTableHandler handler)
        {
            mCanConvert = true;
            mCanConvertBack = false;
            mVTable = table;
            mVerbalTableHandler = handler;
            mConversionType = CONVERSION_TYPE.TAB_VERB;
        }
        
        /// <summary>
        /// Sets the conversion informations using Formula.
        /// Convertion is NOT used when value cached from device.
        /// Cache value is just raw data from device.
        /// </summary>
        /// <param name="formula">Already parsed Formula instance</param>
        /// <param name="handler">Conversion handler for Converting using FormaulaConversion</param>
        public void SetConversionHandler(Formula formula, ConvertFormulaHandler handler)
        {
            // Formula conversion is flagged as not convertible here even though Convert still runs
            // the formula handler for FORM.
            mCanConvert = false;
            mCanConvertBack = false;
            mFormula = formula;
            mFormulaConversionHandler = handler;
            mConversionType = CONVERSION_TYPE.FORM;
        }
        #endregion
        
        #region Public Functions - Conversion
        
        public bool ConvertBack(double value, out byte[] result)
        {
            #region Limit check

            // Clamps the requested physical value into the limits before conversion, so a value of
            // 150 with limits 0..100 is written as 100. A NaN input passes through Math.Max and
            // Math.Min as NaN.
            value = Math.Min(UpperLimit, Math.Max(LowerLimit, value));

            #endregion
            switch (mConversionType) {
                case CONVERSION_TYPE.FORM:
                    result = null;
                    return false;
                case CONVERSION_TYPE.TAB_INTP:
                    result = null;
                    return false;
                case CONVERSION_TYPE.TAB_NOINTP:
                    result = null;
                    return false;
                case CONVERSION_TYPE.TAB_VERB:
                    result = null;
                    return false;
                default:
                    // The default branch covers NONE, GAIN_ONLY, OFFSET_ONLY, GAINOFFSET_ONLY and
                    // RAT_FUNC; all of them go through the back handler with the stored
                    // coefficients, so the shortcut types still need a back handler set.
                    if (mRationalFunctionConvertBackHandler != null) {
                        // Byte order follows ByteOrder through IsLittleEndian, so changing
                        // ByteOrder after setup changes the encoded bytes.
                        return mRationalFunctionConvertBackHandler(mRationalFunction, mDatatype, value, out result, IsLittleEndian);
                    } else {
                        result = null;
                        return false;
                    }
            }
        }
        
        /// <summary>
        /// Converts raw data value to physical value using conversion handlers.
        /// </summary>
        /// <param name="value">Raw data</param>
        /// <returns>Converted value</returns>
        public bool Convert(double value, out double result)
        {
            // Any exception from a handler or a missing handler is turned into a false return with
            // NaN, so callers only need to check the return value.
            try {
                switch (mConversionType) {
                    // A false from the handler falls through to the NaN result below rather than
                    // keeping the handler's out value.
                    case CONVERSION_TYPE.RAT_FUNC: 
                        if (mRationalFunctionConversionHandler(mRationalFunction, value, out result)) {
                            return true;
                        }
                        break;
                    case CONVERSION_TYPE.GAIN_ONLY:
                        // Example: raw 200 with gain 0.5 gives 100; with offset -40 added in the
                        // gain-offset case it gives 60.
                        result = value * mRationalFunction.InversionGain;
                        return true;
                    case CONVERSION_TYPE.OFFSET_ONLY:
                        result = value + mRationalFunction.InversionOffset;
                        return true; 
                    case CONVERSION_TYPE.GAINOFFSET_ONLY:
                        result = value * mRationalFunction.InversionGain + mRationalFunction.InversionOffset;
                        return true;
                    case CONVERSION_TYPE.FORM:
                        if (mFormulaConversionHandler(mFormula, value, out result)) {
                            return true;
                        }
                        break;
                    case CONVERSION_TYPE.TAB_NOINTP:
                        if (mTableConversionHandler(mTable, value, out result)) {
                            return true;
                        }
                        break;
                    case CONVERSION_TYPE.TAB_INTP:
                        if (mTableConversionHandler(mTable, value, out result)) {
                            return true;
                        }
                        break;
                    // TAB_VERB is not handled here and returns false with NaN; verbal tables use
                    // the int overload.
                    case CONVERSION_TYPE.NONE: 
                        result = value;
                        return true;
                }
                result = Double.NaN;
                return false;
            }
            catch {
                result = Double.NaN;
                return false;
            }
        }
        
        /// <summary>
        /// Converts raw data value to physical value using conversion handlers.
        /// </summary>
        /// <param name="value">Raw data</param>
        /// <returns>Converted value passed by reference</returns>
        public bool Convert(int value, out KeyValuePair<int, string> result)
        {
            try
            {
                // Only verbal-table conversion produces a key/text pair; every other type returns
                // false with a default pair.
                switch (mConversionType)
                {
                    case CONVERSION_TYPE.TAB_VERB:
                        return mVerbalTableHandler(mVTable, value, out result);
                }
                result = new KeyValuePair<int, string>();
                return false;
            }
            catch
            {
                result = new KeyValuePair<int, string>();
                return false;
            }
        }
        #endregion
        #region Serialization related methods
        
        /// <summary>
        /// Conversion handlers, tables, formula and conversion type are not written, so a
        /// deserialized instance has type NONE and needs SetConversionHandler again before
        /// converting values other than raw.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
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
            info.AddValue("ArraySize", ArraySize);
            info.AddValue("BitMask", BitMask);
            info.AddValue("BitOperation", BitOperation);
            info.AddValue("MaxRefresh", MaxRefresh);
            info.AddValue("Virtual", Virtual);
            info.AddValue("FunctionList", FunctionList);
            info.AddValue("ECUAddress", ECUAddress);
            info.AddValue("ErrorMask", ErrorMask);
            info.AddValue("ReferenceMemorySegment", ReferenceMemorySegment);
            info.AddValue("Annotation", Annotation);
            info.AddValue("MatrixDim", MatrixDim);
            info.AddValue("ECUAddressExtension", ECUAddressExtension);
            info.AddValue("IfData", IfData);
        }
        #endregion
    }
}
