namespace ObdaFen.Core.XCP {
	/// <summary>
	/// Axis-point entry from the description file. Raw-to-physical conversion is chosen by the last
	/// SetConversionHandler call, and every numeric result is clamped to LowerLimit..UpperLimit.
	/// </summary>
	[System.Serializable]
	public class AxisPoints : ObdaFen.Core.XCP.Interfaces.IXCPVariable, System.Runtime.Serialization.ISerializable
	{
		private const string PATH_DELIMETER = "|";

		private string mName;
		private string mLongIdentifier;
		private int mAddress;
		private string mInputQuantity;
		private string mRecordLayoutReference;
		private System.Nullable<RecordLayout> mRecordLayout;
		private System.Nullable<FunctionValues> mFunctionValues;
		private float mMaxDifference;
		private string mConversion;
		private int mMaxAxisPoints;
		private float mLowerLimit;
		private float mUpperLimit;
		private string mDisplayIdentifier;
		private bool mIsReadOnly;
		private string mFormat;
		private System.Nullable<DEPOSIT> mDeposit;
		private System.Nullable<BYTE_ORDER> mByteOrder;
		private System.Nullable<FunctionList> mFunctionList;
		private string mRefMemorySegment;
		private bool mUseGuardRails;
		private System.Nullable<Annotation> mAnnotation;
		private System.Nullable<ExtendedLimits> mExtendedLimits;
		private System.Nullable<CALIBRATION_ACCESS> mCalibrationAccess;
		private System.Nullable<int> mAddressExtension;
		private string mPath;

		private bool mCanConvert;
		private bool mCanConvertBack;

		private ConvertRationalFunctionHandler mRationalFunctionConversionHandler;
		private ConvertBackRationalFunctionHandler mRationalFunctionConvertBackHandler;
		private ConvertTableHandler mTableConversionHandler;
		private ConvertVerbalTableHandler mVerbalTableHandler;
		private ConvertFormulaHandler mFormulaConversionHandler;

		private Coefficients mRationalFunction;
		private CompuTab mTable;
		private CompuVerbalTab mVTable;
		private Formula mFormula;

		private MatrixDim mMatrixDim;
		private DATATYPE mDataType;
		private CONVERSION_TYPE mConversionType = CONVERSION_TYPE.NONE;

		#region Typeinformation

		/// <summary>
		/// Shortname
		/// </summary>
		public string Name { get { return mName; } }
		/// <summary>
		/// Longidentifier
		/// </summary>
		public string LongIdentifier { get { return mLongIdentifier; } }
		/// <summary>
		/// Adress
		/// </summary>
		public int Address { get { return mAddress; } }
		/// <summary>
		/// Address
		/// </summary>
		public int? ECUAddress { get { return mAddress; } }
		/// <summary>
		/// Address extension
		/// </summary>
		public int AddressExtension { get { return mAddressExtension.GetValueOrDefault(0); } set { mAddressExtension = value; } }
		/// <summary>
		/// Address extension
		/// </summary>
		public int ECUAddressExtension { get { return mAddressExtension.GetValueOrDefault(0); } set { mAddressExtension = value; } }
		/// <summary>
		/// Reference to a measurement variable that reprensts the input quantity for this axis.
		/// </summary>
		public string InputQuantity { get { return mInputQuantity; } }
		public System.Nullable<RecordLayout> RecordLayout { get { return mRecordLayout; } }
		/// <summary>
		/// Reference to the record layout specification for this variable
		/// </summary>
		public string RecordLayoutReference { get { return mRecordLayoutReference; } }
		/// <summary>
		/// maximum allowed difference between two subsequent axis points
		/// </summary>
		public float MaxDifference { get { return mMaxDifference; } }
		/// <summary>
		/// Value conversion function name
		/// </summary>
		public string Conversion { get { return mConversion; } }
		/// <summary>
		/// maximum allowed axis points
		/// </summary>
		public int MaxAxisPoints { get { return mMaxAxisPoints; } }
		/// <summary>
		/// lower limit (to be observed by PC tool)
		/// </summary>
		public float LowerLimit { get { return mLowerLimit; } }
		/// <summary>
		/// upper limit (to be observed by PC tool)
		/// </summary>
		public float UpperLimit { get { return mUpperLimit; } }
		/// <summary>
		/// Optional string to be used as a displayed identifier
		/// </summary>
		public string DisplayIdentifier { get { return mDisplayIdentifier; } set { mDisplayIdentifier = value; } }
		/// <summary>
		/// Read Only
		/// </summary>
		public bool IsReadOnly { get { return mIsReadOnly; } set { mIsReadOnly = value; } }
		/// <summary>
		/// Optional string to specify the output format to be used by a PC tool for presenting a value
		/// </summary>
		public string Format { get { return mFormat; } set { mFormat = value; } }
		/// <summary>
		/// Optional element to specify a 32 bit signed integer, to be used when the ECU conversion type is "IDENTICAL" and the CHARACTERISTIC value type is STUETZSTELLENVERTIELUNG"
		/// </summary>
		public System.Nullable<DEPOSIT> Deposit { get { return mDeposit; } set { mDeposit = value; } }
		/// <summary>
		/// Optional element to specify byte order
		/// </summary>
		public System.Nullable<BYTE_ORDER> ByteOrder { get { return mByteOrder; } set { mByteOrder = value; } }
		/// <summary>
		/// Optional element to specify the functions at which the component is used
		/// </summary>
		public System.Nullable<FunctionList> FunctionList { get { return mFunctionList; } set { mFunctionList = value; } }
		/// <summary>
		/// Reference to the memory segment that contains the initial value for this component.
		/// </summary>
		public string ReferenceMemorySegment { get { return mRefMemorySegment; } set { mRefMemorySegment = value; } }
		/// <summary>
		/// Optional enable flag for guard rails. Only to be used for measurement purposes.
		/// </summary>
		public bool UseGuardRails { get { return mUseGuardRails; } set { mUseGuardRails = value; } }
		/// <summary>
		/// yptional element to specify a list of annotations
		/// </summary>
		public System.Nullable<Annotation> Annotation { get { return mAnnotation; } set { mAnnotation = value; } }
		/// <summary>
		/// Optional character to specify additional limits (such as a virtual display range)
		/// </summary>
		public System.Nullable<ExtendedLimits> ExtendedLimits { get { return mExtendedLimits; } set { mExtendedLimits = value; } }
		/// <summary>
		/// Optional element to specify the access mode, for calibration (element must be available)
		/// </summary>
		public System.Nullable<CALIBRATION_ACCESS> CalibrationAccess { get { return mCalibrationAccess; } set { mCalibrationAccess = value; } }
		public string Path { get { return mPath; } set { mPath = value; } }

		/// <summary>
		/// True only when a byte order is set and is MSB_LAST or LITTLE_ENDIAN; an unset byte order
		/// counts as big-endian, matching the MSB_FIRST default reported through
		/// IXCPVariable.ByteOrder.
		/// </summary>
		public bool IsLittleEndian { get { return mByteOrder.HasValue && (mByteOrder.Value == BYTE_ORDER.MSB_LAST || mByteOrder.Value == BYTE_ORDER.LITTLE_ENDIAN); } }
		public bool CanConvert { get { return mCanConvert; } }
		public bool CanConvertBack { get { return mCanConvertBack; } }

		#endregion
		#region Serializable

		/// <summary>
		/// Optional members start unset and the record layout is resolved later through
		/// ResolveRecordLayout; until then the data type is UBYTE and the matrix is 1 x
		/// MaxAxisPoints x 1.
		/// </summary>
		public AxisPoints(string name, string longIdentifier, int address, string inputquantity, string recordLayoutRef, float maxDifference, string conversion, int maxpoints, float lowerlimit, float upperlimit)
		{
			mName = name;
			mLongIdentifier = longIdentifier;
			mAddress = address;
			mInputQuantity = inputquantity;
			mRecordLayoutReference = recordLayoutRef;
			mRecordLayout = null;
			mMaxDifference = maxDifference;
			mConversion = conversion;
			mMaxAxisPoints = maxpoints;
			mLowerLimit = lowerlimit;
			mUpperLimit = upperlimit;

			mDisplayIdentifier = null;
			mIsReadOnly = false;
			mFormat = null;
			mDeposit = null;
			mByteOrder = null;
			mFunctionList = null;
			mRefMemorySegment = null;
			mUseGuardRails = false;
			mAnnotation = null;
			mExtendedLimits = null;
			mCalibrationAccess = null;
			mAddressExtension = null;
			mFunctionValues = null;
			mPath = null;

			// Shape derives only from MaxAxisPoints, e.g. 16 points gives MatrixDim(1, 16, 1).
			mMatrixDim = new MatrixDim(1, mMaxAxisPoints, 1);
			mDataType = DATATYPE.UBYTE;
		}
		/// <summary>
		/// Restore counterpart of GetObjectData; every key read here must be written there under
		/// the same name, or deserialization throws.
		/// </summary>
		public AxisPoints(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			mName = info.GetString("Name");
			mLongIdentifier = info.GetString("LongIdentifier");
			mAddress = info.GetInt32("Address");
			mInputQuantity = info.GetString("InputQuantity");
			mRecordLayoutReference = info.GetString("RecordLayoutReference");
			mRecordLayout = (System.Nullable<RecordLayout>)info.GetValue("RecordLayout", typeof(System.Nullable<RecordLayout>));
			mMaxDifference = info.GetSingle("MaxDifference");
			mConversion = info.GetString("Conversion");
			mMaxAxisPoints = info.GetInt32("MaxAxisPoints");
			mLowerLimit = info.GetSingle("LowerLimit");
			mUpperLimit = info.GetSingle("UpperLimit");
			mDisplayIdentifier = info.GetString("DisplayIdentifier");
			mIsReadOnly = info.GetBoolean("IsReadOnly");
			mFormat = info.GetString("Format");
			mDeposit = (System.Nullable<DEPOSIT>)info.GetValue("Deposit", typeof(System.Nullable<DEPOSIT>));
			mByteOrder = (System.Nullable<BYTE_ORDER>)info.GetValue("ByteOrder", typeof(System.Nullable<BYTE_ORDER>));
			mFunctionList = (System.Nullable<FunctionList>)info.GetValue("FunctionList", typeof(System.Nullable<FunctionList>));
			mRefMemorySegment = info.GetString("ReferenceMemorySegment");
			mUseGuardRails = info.GetBoolean("UseGuardRails");
			mAnnotation = (System.Nullable<Annotation>)info.GetValue("Annotation", typeof(System.Nullable<Annotation>));
			mExtendedLimits = (System.Nullable<ExtendedLimits>)info.GetValue("ExtendedLimits", typeof(System.Nullable<ExtendedLimits>));
			mCalibrationAccess = (System.Nullable<CALIBRATION_ACCESS>)info.GetValue("CalibrationAccess", typeof(System.Nullable<CALIBRATION_ACCESS>));
			// The writer stores the AddressExtension property, which already applied
			// GetValueOrDefault(0), so an unset extension comes back as 0 rather than null.
			mAddressExtension = (System.Nullable<int>)info.GetValue("AddressExtension", typeof(System.Nullable<int>));
			mFunctionValues = (System.Nullable<FunctionValues>)info.GetValue("FunctionValues", typeof(System.Nullable<FunctionValues>));
			mPath = info.GetString("Path");
			// Matrix shape, data type and conversion handlers are not serialized; they are rebuilt
			// here or must be set again after restore, so CanConvert and CanConvertBack start
			// false.
			mMatrixDim = new MatrixDim(1, mMaxAxisPoints, 1);
			mDataType = DATATYPE.UBYTE;
		}
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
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
		}

		#endregion
		#region Variable

		/// <summary>
		/// Get path to reference (split using string split with path spliter)
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public bool GetPath(out string[] path)
		{
			if (!string.IsNullOrWhiteSpace(this.Path))
			{
				// Empty segments are dropped, so "a||b|" yields { "a", "b" }; returns false with a
				// null array when Path is null, empty or whitespace.
				path = this.Path.Split(new string[] { AxisPoints.PATH_DELIMETER }, System.StringSplitOptions.RemoveEmptyEntries);
				return true;
			}
			else
			{
				path = null;
				return false;
			}
		}

		#endregion
		#region Conversion

		/// <summary>
		/// Set the conversion rational function handler
		/// </summary>
		/// <param name="coefficients"></param>
		/// <param name="handler"></param>
		/// <param name="backHandler"></param>
		public void SetConversionHandler(Coefficients coefficients, ConvertRationalFunctionHandler handler, ConvertBackRationalFunctionHandler backHandler)
		{
			// The back handler is stored for every coefficient shape, while the forward handler is
			// stored only for a general rational function; the three inverted shortcut cases
			// compute inline in Convert.
			mRationalFunction = coefficients;
			mRationalFunctionConvertBackHandler = backHandler;
			mCanConvert = true;

			// Order matters: gain-only and offset-only are tested before the combined gain+offset
			// case.
			if (coefficients.IsInversionGainOnly)
				mConversionType = CONVERSION_TYPE.GAIN_ONLY;
			else if (coefficients.IsInversionOffsetOnly)
				mConversionType = CONVERSION_TYPE.OFFSET_ONLY;
			else if (coefficients.IsInversionGainOffsetOnly)
				mConversionType = CONVERSION_TYPE.GAINOFFSET_ONLY;
			else
			{
				mRationalFunctionConversionHandler = handler;
				mConversionType = CONVERSION_TYPE.RAT_FUNC;
			}
		}
		/// <summary>
		/// Set the conversion comp table handler
		/// </summary>
		/// <param name="table"></param>
		/// <param name="handler"></param>
		public void SetConversionHandler(CompuTab table, ConvertTableHandler handler)
		{
			mCanConvert = true;
			mTable = table;
			mTableConversionHandler = handler;
			// The table itself decides between interpolated and non-interpolated lookup.
			mConversionType = table.ConversionType;
		}
		/// <summary>
		/// Set the conversion verbal table handler
		/// </summary>
		/// <param name="table"></param>
		/// <param name="handler"></param>
		public void SetConversionHandler(CompuVerbalTab table, ConvertVerbalTableHandler handler)
		{
			mCanConvert = true;
			mVTable = table;
			mVerbalTableHandler = handler;
			mConversionType = CONVERSION_TYPE.TAB_VERB;
		}
		/// <summary>
		/// Set the conversion formula handler
		/// </summary>
		/// <param name="formula"></param>
		/// <param name="handler"></param>
		public void SetConversionHandler(Formula formula, ConvertFormulaHandler handler)
		{
			mCanConvert = true;
			mFormula = formula;
			mFormulaConversionHandler = handler;
			mConversionType = CONVERSION_TYPE.FORM;
		}

		/// <summary>
		/// Converts a raw value to a physical one clamped to the limits, e.g. GAINOFFSET_ONLY with
		/// gain 0.5, offset 10, limits 0..50 turns 100 into 50 (60 clamped). Returns false with NaN
		/// when the handler fails, throws, or the type is TAB_VERB; a handler that was never set
		/// throws and is reported the same way.
		/// </summary>
		public bool Convert(double value, out double result)
		{
			try
			{
				switch (mConversionType)
				{
					case CONVERSION_TYPE.RAT_FUNC:
						if (mRationalFunctionConversionHandler.Invoke(mRationalFunction, value, out result))
						{
							// Handler output is clamped like every other numeric conversion.
							result = System.Math.Max(LowerLimit, System.Math.Min(UpperLimit, result));
							return true;
						}
						else
							break;
					case CONVERSION_TYPE.GAIN_ONLY:
						result = System.Math.Max(LowerLimit, System.Math.Min(UpperLimit, value * mRationalFunction.InversionGain));
						return true;
					case CONVERSION_TYPE.OFFSET_ONLY:
						result = System.Math.Max(LowerLimit, System.Math.Min(UpperLimit, value + mRationalFunction.InversionOffset));
						return true;
					case CONVERSION_TYPE.GAINOFFSET_ONLY:
						result = System.Math.Max(LowerLimit, System.Math.Min(UpperLimit, value * mRationalFunction.InversionGain + mRationalFunction.InversionOffset));
						return true;
					case CONVERSION_TYPE.FORM:
						if (mFormulaConversionHandler.Invoke(mFormula, value, out result))
						{
							result = System.Math.Max(LowerLimit, System.Math.Min(UpperLimit, result));
							return true;
						}
						else
							break;
					case CONVERSION_TYPE.TAB_NOINTP:
						if (mTableConversionHandler.Invoke(mTable, value, out result))
						{
							result = System.Math.Max(LowerLimit, System.Math.Min(UpperLimit, result));
							return true;
						}
						else
							break;
					case CONVERSION_TYPE.TAB_INTP:
						if (mTableConversionHandler.Invoke(mTable, value, out result))
						{
							result = System.Math.Max(LowerLimit, System.Math.Min(UpperLimit, result));
							return true;
						}
						else
							break;
					case CONVERSION_TYPE.NONE:
						// Without a conversion the raw value is passed through, still clamped to
						// the limits.
						result = System.Math.Max(LowerLimit, System.Math.Min(UpperLimit, value));
						return true;
				}

				result = double.NaN;
				return false;
			}
			catch
			{
				result = double.NaN;
				return false;
			}
		}
		/// <summary>
		/// Only verbal tables map an integer to a key/text pair; any other conversion type returns
		/// false with a default pair.
		/// </summary>
		public bool Convert(int value, out System.Collections.Generic.KeyValuePair<int, string> result)
		{
			try
			{
				switch (mConversionType)
				{
					case CONVERSION_TYPE.TAB_VERB:
						return mVerbalTableHandler.Invoke(mVTable, value, out result);
				}

				result = default(System.Collections.Generic.KeyValuePair<int, string>);
				return false;
			}
			catch
			{
				result = default(System.Collections.Generic.KeyValuePair<int, string>);
				return false;
			}
		}
		/// <summary>
		/// Clamps the physical value first, then encodes it to bytes in this entry's byte order.
		/// Formula and table conversions return false with a null result. The rational handler is
		/// used for all other types, including NONE, and needs function values or an increasing
		/// axis from a resolved record layout.
		/// </summary>
		public bool ConvertBack(double value, out byte[] result)
		{
			value = System.Math.Min(UpperLimit, System.Math.Max(LowerLimit, value));

			switch (mConversionType)
			{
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
					// Encodes with the function-values data type when present, otherwise with the
					// axis data type taken from the record layout.
					if (mRationalFunctionConvertBackHandler != null && (mFunctionValues.HasValue || mCanConvertBack) && mRationalFunctionConvertBackHandler.Invoke(mRationalFunction, mFunctionValues.HasValue ? mFunctionValues.Value.Datatype : mDataType, value, out result, IsLittleEndian))
						return true;
					else
					{
						result = null;
						return false;
					}
			}
		}
		/// <summary>
		/// Must be called before ConvertBack can succeed and before Datatype or
		/// NumberOfDataElements reflect the layout.
		/// </summary>
		public void ResolveRecordLayout(RecordLayout layout)
		{
			mRecordLayout = layout;

			// Function values in the layout supply the data type ConvertBack encodes to.
			if (mRecordLayout.HasValue && mRecordLayout.Value.FunctionValues.HasValue)
			{
				mCanConvertBack = true;
				mFunctionValues = mRecordLayout.Value.FunctionValues.Value;
			}


			// An increasing axis index order in any dimension also sets CanConvertBack, even
			// without function values.
			if (mRecordLayout.HasValue && ((mRecordLayout.Value.AxisPointsX.HasValue && mRecordLayout.Value.AxisPointsX.Value.IndexOrder == INDEX_ORDER.INDEX_INCR) || (mRecordLayout.Value.AxisPointsY.HasValue && mRecordLayout.Value.AxisPointsY.Value.IndexOrder == INDEX_ORDER.INDEX_INCR) || (mRecordLayout.Value.AxisPointsZ.HasValue && mRecordLayout.Value.AxisPointsZ.Value.IndexOrder == INDEX_ORDER.INDEX_INCR)))
			{
				mCanConvertBack = true;
			}

			// The first present axis, in X, Y, Z order, supplies the data type; with none present
			// the UBYTE default stays.
			if (mRecordLayout.HasValue && mRecordLayout.Value.AxisPointsX.HasValue)
			{
				mDataType = mRecordLayout.Value.AxisPointsX.Value.Datatype;
			}
			else if (mRecordLayout.HasValue && mRecordLayout.Value.AxisPointsY.HasValue)
			{
				mDataType = mRecordLayout.Value.AxisPointsY.Value.Datatype;
			}
			else if (mRecordLayout.HasValue && mRecordLayout.Value.AxisPointsZ.HasValue)
			{
				mDataType = mRecordLayout.Value.AxisPointsZ.Value.Datatype;
			}
		}
		/// <summary>
		/// Changes only the address; layout, conversion and path are kept.
		/// </summary>
		public void RemapAddress(int address)
		{
			mAddress = address;
		}

		#endregion
		/// <summary>
		/// Unlike the public AddressExtension, this explicit member keeps null when no extension
		/// was set.
		/// </summary>
		int? ObdaFen.Core.XCP.Interfaces.IXCPVariable.ECUAddressExtension { get { return mAddressExtension; } }
		public int? BitMask { get { return null; } }
		/// <summary>
		/// Interface callers get MSB_FIRST when no byte order was read.
		/// </summary>
		BYTE_ORDER ObdaFen.Core.XCP.Interfaces.IXCPVariable.ByteOrder { get { return mByteOrder.GetValueOrDefault(BYTE_ORDER.MSB_FIRST); } }
		public System.Nullable<MaxRefresh> MaxRefresh { get { return null; } }
		public System.Nullable<MatrixDim> MatrixDim { get { return mMatrixDim; } }
		public ConvertRationalFunctionHandler RationalFunctionConversion { get { return mRationalFunctionConversionHandler; } }
		public Coefficients RationalFunction { get { return mRationalFunction; } }
		public ConvertTableHandler TableConversion { get { return mTableConversionHandler; } }
		public CompuTab Table { get { return mTable; } }
		public ConvertVerbalTableHandler VerbalTableConversion { get { return mVerbalTableHandler; } }
		public CompuVerbalTab VerbalTable { get { return mVTable; } }
		public ConvertFormulaHandler FormulaConversion { get { return mFormulaConversionHandler; } }
		public Formula Formula { get { return mFormula; } }
		public CONVERSION_TYPE ConversionType { get { return mConversionType; } }
		/// <summary>
		/// Reports whether any conversion handler has been set, not the calibration access mode.
		/// </summary>
		public bool IsAccessible { get { return mCanConvert; } }
		/// <summary>
		/// Byte count of the current data type: UBYTE until ResolveRecordLayout sets another.
		/// </summary>
		public int NumberOfDataElements { get { return mDataType.GetNumberOfBytes(); } }
		public DATATYPE Datatype { get { return mDataType; } }
	}
}
