/*
 * Provides the shared behaviour of array-valued data type descriptors, whose subclasses supply the
 * element type, the element count and the stream encoding. An optional expression decides which
 * type users see. Without one, values pass through in the device element type. With one, the
 * user-facing type becomes a single-precision float, and values are converted by evaluating the
 * expression toward the user and inverse-evaluating it toward the device. Multi-element values are
 * split, converted element by element and rejoined, while formatting, parse checks, comparison and
 * arithmetic are delegated to the user-facing numeric descriptor, so they act on converted values
 * rather than raw device values.
 */
namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using Obtanix.Utility;
    using System.Linq;
    using System.Runtime.Serialization;

    public abstract class BaseArrayDescriptor : IArrayDescriptor, INumericDescriptor, ICompoundDataTypeDescriptor, ISerializable
    {
        /// <summary>
        /// Null means there is no conversion expression. HasExpression tests this, and the public
        /// conversion paths in this class check it before evaluating.
        /// </summary>
        private ExpressionDescriptor _expression;
        private bool _isMonotonicRestricted;

        public abstract int Size { get; }
        public abstract IDataTypeDescriptor DeviceDataType { get; }
        public abstract void WriteValueToStream(TextValue value, DataStream dataStream);
        public abstract TextValue ReadValueFromStream(DataStream dataStream);
        public abstract void WriteServlinkTypeIdToStream(DataStream dataStream);

        protected BaseArrayDescriptor(ExpressionDescriptor expression, bool isMontonicrestricted)
        {
            this._expression = expression;
            this._isMonotonicRestricted = isMontonicrestricted;
        }

        /// <summary>
        /// Deserialization constructor. Each field is read in its own try block, so a stream
        /// lacking one entry, or holding it with another type, still loads the other field and
        /// leaves the failed one at its default (null expression, false flag).
        /// </summary>
        protected BaseArrayDescriptor(SerializationInfo info, StreamingContext context)
        {
            try
            {
                this._expression = (ExpressionDescriptor)info.GetValue("_expression", typeof(ExpressionDescriptor));
            }
            catch
            {
            }

            try
            {
                this._isMonotonicRestricted = info.GetBoolean("_isMonotonicRestricted");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the same two entry names the deserialization constructor reads, so renaming
        /// either one on only one side stops it from loading. Overrides should call this so both
        /// entries are present.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_expression", _expression);
            info.AddValue("_isMonotonicRestricted", _isMonotonicRestricted);
        }

        [Browsable(false)]
        public int ByteCount
        {
            // Size of the whole array in the device representation, even when an expression is
            // present: element byte count times element count. For example, 4-byte elements with
            // Size 10 give 40.
            get { return DeviceDataType.ByteCount*Size; }
        }

        [Browsable(false)]
        public IDataTypeDescriptor DataTypeDescriptor
        {
            // With an expression, the user-facing type is a new single-precision FloatDescriptor
            // built on each read, whatever the device element type is. Without one, it is the
            // device type itself.
            get
            {
                if (!HasExpression)
                {
                    return DeviceDataType;
                }

                return new FloatDescriptor(FloatDescriptor.PrecisionEnum.Single);
            }
        }

        public bool IsMonotonicRestricted
        {
            get { return _isMonotonicRestricted; }
            set
            {
                _isMonotonicRestricted = value;
            }
        }

        /// <summary>
        /// Null when the chosen data type does not implement INumericDescriptor, because of the
        /// as-cast.
        /// </summary>
        public INumericDescriptor DataTypeAsNumeric
        {
            get { return (DataTypeDescriptor as INumericDescriptor); }
        }

        protected bool HasExpression
        {
            get { return _expression != null; }
        }

        /// <summary>
        /// Converts a user value to device text. Null returns null. A value with several elements
        /// is split and each element is converted by a recursive call, then the results are joined
        /// in order. A single element is only re-formatted in the invariant culture when there is
        /// no expression; otherwise the expression is inverse-evaluated toward the device element
        /// type.
        /// </summary>
        public TextValue UserToDevice(TextValue userValue)
        {
            if(userValue == null)
            {
                return null;
            }

            if (userValue.ElementCount > 1)
            {
                // Elements yields null for null entries, the recursive call maps those to null,
                // and the joining constructor skips them, so the result can have fewer elements
                // than the input.
                return new TextValue(Array.ConvertAll(userValue.Elements, value => UserToDevice(value)));
            }

            if (!HasExpression)
            {
                return ToInvariantCulture(userValue);
            }

            return InverseEvaluateExpression(userValue, CultureInfo.InvariantCulture, DeviceDataType);
        }

        /// <summary>
        /// Mirrors UserToDevice in the other direction, element by element. Without an expression
        /// each element is formatted with the caller's format and culture; otherwise it is run
        /// through the expression.
        /// </summary>
        public TextValue DeviceToUser(TextValue deviceValue, string format, CultureInfo cultureInfo)
        {
            if(deviceValue == null)
            {
                return null;
            }

            if (deviceValue.ElementCount > 1)
            {
                return new TextValue(Array.ConvertAll(deviceValue.Elements, value => DeviceToUser(value, format, cultureInfo)));
            }

            if (!HasExpression)
            {
                return new TextValue(DataTypeAsNumeric.Format(deviceValue, format, cultureInfo));
            }

            return EvaluateExpression(deviceValue, format, cultureInfo);
        }

        public string Format(TextValue value, string numberFormat, IFormatProvider provider)
        {
            return DataTypeAsNumeric.Format(value, numberFormat, provider);
        }

        public string FormatValue(IFormattable value, CultureInfo cultureInfo)
        {
            return DataTypeAsNumeric.FormatValue(value, cultureInfo);
        }


        public string[] FormatValues(IFormattable[] values, CultureInfo cultureInfo)
        {
            string[] formatted = new string[values.Length];
            for(int i = 0; i < values.Length; ++i)
            {
                formatted[i] = FormatValue(values[i], cultureInfo);
            }

            return formatted;
        }

        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            return RangeLimit(DeviceDataType.DefaultMinimumRangeLimit());
        }

        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            return RangeLimit(DeviceDataType.DefaultMaximumRangeLimit());
        }

        /// <summary>
        /// Without an expression, the device limit is returned unchanged. With one, the device
        /// limit's constant is evaluated through the expression with no number format and the
        /// invariant culture, so the limit is stated in user units.
        /// </summary>
        private RangeLimitDescriptor RangeLimit(RangeLimitDescriptor deviceRangeLimit)
        {
            if (!HasExpression)
            {
                return deviceRangeLimit;
            }

            return new RangeLimitDescriptor(true, EvaluateExpression(deviceRangeLimit.ConstantValue, null, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Accepts either exactly Size elements or a single element. With Size 3, "1 2 3" and "5"
        /// pass the count check while "1 2" fails. Each element must then parse with the
        /// user-facing numeric type.
        /// </summary>
        public bool CanParse(TextValue inputValue)
        {
            if(inputValue.ElementCount != Size && inputValue.ElementCount != 1)
            {
                return false;
            }

            foreach(var element in inputValue.Elements)
            {
                if (!DataTypeAsNumeric.CanParse(element))
                {
                    return false;
                }
            }

            return true;

        }

        public bool IsPartialInputValid(TextValue inputValue)
        {
            return DataTypeAsNumeric.IsPartialInputValid(inputValue);
        }

        /// <summary>
        /// True when either limit differs from the default limits, which are in user units when an
        /// expression is present.
        /// </summary>
        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            return !DefaultMinimumRangeLimit().Equals(minimum) || !DefaultMaximumRangeLimit().Equals(maximum);
        }

        public int Compare(TextValue value1, TextValue value2)
        {
            return DataTypeAsNumeric.Compare(value1, value2);
        }

        /// <summary>
        /// Normalises single-element device text: it is converted to the device's primitive value
        /// and formatted back in the invariant culture, so the output uses invariant separators.
        /// </summary>
        private TextValue ToInvariantCulture(TextValue deviceValue)
        {
            IFormattable inputValue = (DeviceDataType as IBasicDataTypeDescriptor).ConvertToPrimitive(deviceValue) as IFormattable;
            return new TextValue((DeviceDataType as INumericDescriptor).FormatValue(inputValue, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Splits on single spaces, so two adjacent spaces produce an empty element that CanParse
        /// must then accept. Throws ArgumentException when the element count or any element is
        /// rejected.
        /// </summary>
        public TextValue CreateValue(string value)
        {
            TextValue newValue = TextValue.FromSpaceDelimited(value);
            if(!CanParse(newValue))
            {
                throw new ArgumentException("Invalid value");
            }

            return newValue;
        }

        public bool SupportsTextSearch
        {
            get { return false; }
        }

        /// <summary>
        /// Stricter than CanParse because it requires exactly Size elements, so a single-element
        /// value that CanParse accepts is rejected here unless Size is 1. Elements are converted
        /// through the user-facing type, which is the float descriptor when an expression is
        /// present.
        /// </summary>
        public System.IConvertible[] ConvertToPrimitive(TextValue value)
        {
            if(value.ElementCount != Size)
            {
                throw new ArgumentException("Specified value does not match size of array.");
            }

            return Array.ConvertAll(value.Elements, (elementValue) => DataTypeAsBasic.ConvertToPrimitive(elementValue));

        }

        private IBasicDataTypeDescriptor DataTypeAsBasic
        {
            get { return (DataTypeDescriptor as IBasicDataTypeDescriptor); }
        }

        /// <summary>
        /// This method and the five arithmetic methods below defer to the user-facing numeric type
        /// and return its formatted text.
        /// </summary>
        public string Increment(TextValue value, string numberFormat, CultureInfo cultureInfo, uint incrementPercentage)
        {
            return DataTypeAsNumeric.Increment(value, numberFormat, cultureInfo, incrementPercentage);
        }

        public string Decrement(TextValue value, string numberFormat, CultureInfo cultureInfo, uint decrementPercentage)
        {
            return DataTypeAsNumeric.Decrement(value, numberFormat, cultureInfo, decrementPercentage);
        }

        public string Add(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue addValue)
        {
            return DataTypeAsNumeric.Add(value, numberFormat, cultureInfo, addValue);
        }

        public string Subtract(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue subtractValue)
        {
            return DataTypeAsNumeric.Subtract(value, numberFormat, cultureInfo, subtractValue);
        }

        public string Multiply(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue multiplyValue)
        {
            return DataTypeAsNumeric.Multiply(value, numberFormat, cultureInfo, multiplyValue);
        }

        public string Divide(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue divideValue)
        {
            return DataTypeAsNumeric.Divide(value, numberFormat, cultureInfo, divideValue);
        }

        public uint MaximumPercentageChange
        {
            get
            {
                return DataTypeAsNumeric.MaximumPercentageChange;
            }
            set
            {
                DataTypeAsNumeric.MaximumPercentageChange = value;
            }
        }

        /// <summary>
        /// object.Equals treats two null expressions as equal, so two descriptors without
        /// expressions match here.
        /// </summary>
        protected bool IsEqualExpression(BaseArrayDescriptor other)
        {
            return object.Equals(_expression, other._expression);
        }

        /// <summary>
        /// Requires an expression to be present; the callers in this class check HasExpression
        /// first.
        /// </summary>
        protected TextValue EvaluateExpression(TextValue constantValue, string numberFormat, CultureInfo info)
        {
            return _expression.Evaluate(constantValue, numberFormat, info);
        }

        protected TextValue InverseEvaluateExpression(TextValue constantValue, CultureInfo info, IDataTypeDescriptor desc)
        {
            return _expression.InverseEvaluate(constantValue, info, desc);
        }
    }
}
