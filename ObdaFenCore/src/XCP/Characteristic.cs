using System;
using System.Collections.Generic;
using ObdaFen.Core.XCP.Interfaces;

namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// CHARACTERISTIC of the description file: an adjustable object. Its data type comes from the
    /// record layout named by Deposit; conversion is set like AxisPoints and results are clamped to
    /// LowerLimit..UpperLimit.
    /// </summary>
    [Serializable]
    public class Characteristic : IXCPVariable
    {
        private const string PATH_DELIMETER = "|";

        private ConvertRationalFunctionHandler mRationalFunctionConversionHandler;
        private ConvertBackRationalFunctionHandler mRationalFunctionConvertBackHandler;
        private ConvertTableHandler mTableConversionHandler;
        private ConvertVerbalTableHandler mVerbalTableHandler;
        private ConvertFormulaHandler mFormulaConversionHandler;
        private Coefficients mRationalFunction;
        private CompuTab mTable;
        private CompuVerbalTab mVTable;
        private Formula mFormula;
        private CONVERSION_TYPE mConversionType = CONVERSION_TYPE.NONE;
        private DATATYPE mDataType = DATATYPE.UBYTE;
        private bool mCanConvert;
        private bool mCanConvertBack;

        public string Name { get; private set; }
        public string LongIdentifier { get; private set; }
        public CHARACTERISTIC_TYPE CharacteristicType { get; private set; }
        public int Address { get; private set; }
        public int? ECUAddress { get { return Address; } }
        public string Deposit { get; private set; }
        public float MaxDifference { get; private set; }
        public string Conversion { get; private set; }
        public float LowerLimit { get; private set; }
        public float UpperLimit { get; private set; }
        public BYTE_ORDER ByteOrder { get; set; }
        public string DisplayIdentifier { get; set; }
        public string Format { get; set; }
        public int? BitMask { get; set; }
        public FunctionList? FunctionList { get; set; }
        public int? Number { get; set; }
        public ExtendedLimits? ExtendedLimits { get; set; }
        public bool IsReadOnly { get; set; }
        public bool UsesGuardRails { get; set; }
        public MaxRefresh? MaxRefresh { get; set; }
        public DependentCharacteristic? DependentCharacteristic { get; set; }
        public VirtualCharacteristic? VirtualCharacteristic { get; set; }
        public string ComparisonQuantity { get; set; }
        public string ReferenceMemorySegment { get; set; }
        public int? ECUAddressExtension { get; set; }
        public CALIBRATION_ACCESS? CalibrationAccess { get; set; }
        public MatrixDim? MatrixDim { get; set; }
        public AxisDescription? XAxisDescription { get; set; }
        public AxisDescription? YAxisDescription { get; set; }
        public Annotation? Annotation { get; set; }
        public string Path { get; set; }
        public RecordLayout? RecordLayout { get; private set; }
        public FunctionValues? FunctionValues { get; private set; }
        public DATATYPE Datatype { get { return mDataType; } }
        public bool IsLittleEndian { get { return ByteOrder == BYTE_ORDER.MSB_LAST || ByteOrder == BYTE_ORDER.LITTLE_ENDIAN; } }

        public ConvertRationalFunctionHandler RationalFunctionConversion { get { return mRationalFunctionConversionHandler; } }
        public Coefficients RationalFunction { get { return mRationalFunction; } }
        public ConvertTableHandler TableConversion { get { return mTableConversionHandler; } }
        public CompuTab Table { get { return mTable; } }
        public ConvertVerbalTableHandler VerbalTableConversion { get { return mVerbalTableHandler; } }
        public CompuVerbalTab VerbalTable { get { return mVTable; } }
        public ConvertFormulaHandler FormulaConversion { get { return mFormulaConversionHandler; } }
        public Formula Formula { get { return mFormula; } }
        public CONVERSION_TYPE ConversionType { get { return mConversionType; } }
        public bool CanConvert { get { return mCanConvert; } }
        public bool CanConvertBack { get { return mCanConvertBack; } }
        public bool IsAccessible { get { return mCanConvert; } }
        public int NumberOfDataElements { get { return mDataType.GetNumberOfBytes(); } }

        public Characteristic(string name, string longIdentifier, CHARACTERISTIC_TYPE characteristicType, int address, string deposit,
            float maxDifference, string conversion, float lowerLimit, float upperLimit)
        {
            Name = name;
            LongIdentifier = longIdentifier;
            CharacteristicType = characteristicType;
            Address = address;
            Deposit = deposit;
            MaxDifference = maxDifference;
            Conversion = conversion;
            LowerLimit = lowerLimit;
            UpperLimit = upperLimit;
            ByteOrder = BYTE_ORDER.MSB_FIRST;
        }

        public bool GetPath(out string[] path)
        {
            if (!string.IsNullOrWhiteSpace(Path))
            {
                path = Path.Split(new string[] { PATH_DELIMETER }, StringSplitOptions.RemoveEmptyEntries);
                return true;
            }
            path = null;
            return false;
        }

        /// <summary>The record layout's function values give the data type written back to the slave.</summary>
        public void ResolveRecordLayout(RecordLayout layout)
        {
            RecordLayout = layout;
            if (layout.FunctionValues.HasValue)
            {
                FunctionValues = layout.FunctionValues.Value;
                mDataType = layout.FunctionValues.Value.Datatype;
                mCanConvertBack = true;
            }
        }

        public void RemapAddress(int address)
        {
            Address = address;
        }

        public void SetConversionHandler(Coefficients coefficients, ConvertRationalFunctionHandler handler, ConvertBackRationalFunctionHandler backHandler)
        {
            mRationalFunction = coefficients;
            mRationalFunctionConvertBackHandler = backHandler;
            mCanConvert = true;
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

        public void SetConversionHandler(CompuTab table, ConvertTableHandler handler)
        {
            mCanConvert = true;
            mTable = table;
            mTableConversionHandler = handler;
            mConversionType = table.ConversionType;
        }

        public void SetConversionHandler(CompuVerbalTab table, ConvertVerbalTableHandler handler)
        {
            mCanConvert = true;
            mVTable = table;
            mVerbalTableHandler = handler;
            mConversionType = CONVERSION_TYPE.TAB_VERB;
        }

        public void SetConversionHandler(Formula formula, ConvertFormulaHandler handler)
        {
            mCanConvert = true;
            mFormula = formula;
            mFormulaConversionHandler = handler;
            mConversionType = CONVERSION_TYPE.FORM;
        }

        private double Clamp(double value)
        {
            return Math.Max(LowerLimit, Math.Min(UpperLimit, value));
        }

        public bool Convert(double value, out double result)
        {
            try
            {
                switch (mConversionType)
                {
                    case CONVERSION_TYPE.RAT_FUNC:
                        if (mRationalFunctionConversionHandler(mRationalFunction, value, out result)) { result = Clamp(result); return true; }
                        break;
                    case CONVERSION_TYPE.GAIN_ONLY:
                        result = Clamp(value * mRationalFunction.InversionGain);
                        return true;
                    case CONVERSION_TYPE.OFFSET_ONLY:
                        result = Clamp(value + mRationalFunction.InversionOffset);
                        return true;
                    case CONVERSION_TYPE.GAINOFFSET_ONLY:
                        result = Clamp(value * mRationalFunction.InversionGain + mRationalFunction.InversionOffset);
                        return true;
                    case CONVERSION_TYPE.FORM:
                        if (mFormulaConversionHandler(mFormula, value, out result)) { result = Clamp(result); return true; }
                        break;
                    case CONVERSION_TYPE.TAB_NOINTP:
                    case CONVERSION_TYPE.TAB_INTP:
                        if (mTableConversionHandler(mTable, value, out result)) { result = Clamp(result); return true; }
                        break;
                    case CONVERSION_TYPE.NONE:
                        result = Clamp(value);
                        return true;
                }
            }
            catch
            {
            }
            result = double.NaN;
            return false;
        }

        public bool Convert(int value, out KeyValuePair<int, string> result)
        {
            if (mConversionType == CONVERSION_TYPE.TAB_VERB && mVerbalTableHandler != null)
                return mVerbalTableHandler(mVTable, value, out result);
            result = default(KeyValuePair<int, string>);
            return false;
        }

        public bool ConvertBack(double value, out byte[] result)
        {
            value = Clamp(value);
            switch (mConversionType)
            {
                case CONVERSION_TYPE.FORM:
                case CONVERSION_TYPE.TAB_INTP:
                case CONVERSION_TYPE.TAB_NOINTP:
                case CONVERSION_TYPE.TAB_VERB:
                    result = null;
                    return false;
                default:
                    if (mRationalFunctionConvertBackHandler != null && mRationalFunctionConvertBackHandler(mRationalFunction, mDataType, value, out result, IsLittleEndian))
                        return true;
                    result = null;
                    return false;
            }
        }
    }
}
