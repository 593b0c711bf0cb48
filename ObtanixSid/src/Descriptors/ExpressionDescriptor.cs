using System;
using System.Globalization;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Provides methods for
    /// evaluating and reverse evaluating expressions.
    /// </summary>
    [Serializable]
    public class ExpressionDescriptor
    {
        /// <summary>
        /// Constructor, takes an Xml node from the sid file 
        /// </summary>
        /// <param name="expressionNode">the base of the node from the sid file</param>
        public ExpressionDescriptor(XmlNode expressionNode)
        {
            string internalExpressionText = expressionNode.InnerText;

            // The expression is expected as "[name ...] multiplier offset" with single spaces
            // between terms. Only the last two terms are numbers, and everything before them is
            // the parameter name.
            string[] stringProtions = internalExpressionText.Split(new[] { ' ' });

            // InnerText is never null, so this check enforces only that at least two terms are
            // present. Repeated spaces produce empty terms, which shift the positions of the
            // numbers.
            if (internalExpressionText == null || stringProtions.Length < 2)
            {
                throw new ArgumentException("Expression contains too few terms.");
            }
           
          
            string offsetString = stringProtions[stringProtions.Length - 1];

            string multiplierString = stringProtions[stringProtions.Length - 2];

            _offset = XmlConvert.ToDouble(offsetString);

            _multiplier = XmlConvert.ToDouble(multiplierString);

            // A zero multiplier is rejected because InverseEvaluate divides by it.
            if (_multiplier == 0)
            {
                throw new ArgumentException("Multiplier in expression cannot be zero.");
            }

            // The search runs backward from just before the offset so that the multiplier found is
            // the last one, not an earlier copy of the same text inside the name.
            int multiplierStart = internalExpressionText.LastIndexOf(multiplierString,internalExpressionText.LastIndexOf(offsetString)-1);

            string paramNameString = internalExpressionText.Substring(0, multiplierStart).Trim();

            // When the expression holds only the two numbers, the parameter name stays null.
            if (paramNameString.Length > 0)
            {
                _paramName = new ParameterName(paramNameString);
            }
        }

        /// <summary>
        /// Constructor, format : paramName, unmodified multiplier, unmodified offset 
        /// </summary>
        /// <param name="paramName">the name of the parameters involved in the expression</param>
        public ExpressionDescriptor(string paramName) : this(paramName, 1.0, 0.0)
        {
        }

        /// <summary>
        /// the constructor takes in three parameters and returns an expression descriptor object
        /// </summary>
        /// <param name="paramName"> the name of the parameters involved in the expression</param>
        /// <param name="multiplier"> the factor applied to the base value</param>
        /// <param name="offset"> the offset added to the scaled value</param>
        public ExpressionDescriptor(string paramName, double multiplier, double offset)
        {
            // As with the XML form, a missing name is stored as null rather than as an empty
            // ParameterName.
            if (string.IsNullOrEmpty(paramName) == false)
            {
                _paramName = new ParameterName(paramName);
            }
            _multiplier = multiplier;
            _offset = offset;
        }

        /// <summary>
        /// Name of the parameter.
        /// </summary>
        public ParameterName ParameterName
        {
            get
            {
                return _paramName;
            }
        }

        /// <summary>
        /// Checks to see whether or not an object and an expression object are equal
        /// </summary>
        /// <param name="obj"> the object whos equality is being tested </param>
        /// <returns> returns whether or not the objects are equal </returns>
        public override bool Equals(object obj)
        {
            ExpressionDescriptor compExpressionDescriptor = obj as ExpressionDescriptor;

            if (compExpressionDescriptor == null)  
            {
                return false;
            }

            // Two null names count as equal. Doubles are compared exactly, so NaN never equals
            // itself.
            if ( (_paramName == null && compExpressionDescriptor._paramName == null)
                 || (_paramName!= null && _paramName.Equals(compExpressionDescriptor._paramName)))
            {
                if (_multiplier == compExpressionDescriptor._multiplier)
                {
                    if (_offset == compExpressionDescriptor._offset)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Adding 0.0 maps -0.0 to 0.0, which Equals treats as equal.
            return unchecked((_multiplier + 0.0).GetHashCode() * 31 + (_offset + 0.0).GetHashCode());
        }

        /// <summary>
        /// Gives the sum of the multiplicative product of the multiplier and baseValue, and the offset
        /// </summary>
        /// <param name="baseValue"> the base for the value </param>
        public double Evaluate(TextValue baseValue)
        {
            // Computes value × multiplier + offset. For example, 10 with multiplier 0.5 and offset
            // 2 gives 7.
            return baseValue.AsDouble() * _multiplier + _offset;
        }

        /// <summary>
        /// Gives the TextValue of the sum of the multiplicative product of the multiplier and the baseValue, and the offset
        /// </summary>
        /// <param name="baseValue"> the base for the value </param>
        /// <param name="numberFormat"> format of the number( int or float )</param>
        public TextValue Evaluate(TextValue baseValue, string numberFormat, CultureInfo cultureInfo)
        {
            // The "r" format round-trips the double exactly when no format is given.
            string format = String.IsNullOrEmpty(numberFormat) ? "r" : numberFormat;
            return new TextValue(Evaluate(baseValue).ToString(format, cultureInfo), cultureInfo);
            
        }

        /// <summary>
        /// Gives a TextValue of the base value that produces the computed value
        /// </summary>
        /// <param name="computedValue"> the computed value to be converted back to the base</param>
        /// <param name="cultureInfo"> cultureInfo... either Invariant or Current</param>
        /// <param name="baseDataTypeDescriptor"> max and min of the base</param>
        public TextValue InverseEvaluate(TextValue computedValue, CultureInfo cultureInfo,
                                         IDataTypeDescriptor baseDataTypeDescriptor)
        {
            //Convert to double so we don't loose precission.
            double dBase = (computedValue.AsDouble() - _offset)/_multiplier;
            double maxValue =
                baseDataTypeDescriptor.DefaultMaximumRangeLimit().ConstantValue.AsDouble();
            double minValue =
                baseDataTypeDescriptor.DefaultMinimumRangeLimit().ConstantValue.AsDouble();

            // The result is rounded for integer bases before the range check, so a value that
            // rounds to just inside the range is accepted. Math.Round uses banker's rounding, so
            // 2.5 becomes 2.
            if (baseDataTypeDescriptor is IntegerDescriptor)
            {
                dBase = Math.Round(dBase);
            }

            //Check to see if the base is valid.
            if (dBase < minValue || dBase > maxValue)
            {
                // Rejects values whose base would fall outside the base type's default range.
                throw new ArgumentOutOfRangeException();
            }
           
            return new TextValue(dBase.ToString("r", cultureInfo), cultureInfo);
        }



        private readonly ParameterName _paramName;
        private readonly double _multiplier;
        private readonly double _offset;
    }
}
