using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ObdaFen.Common.Interfaces;

namespace ObdaFen.Protocols.ToolKit
{
    /// <summary>
    /// Class for representing ToolKit data expressions.
    /// </summary>
    public sealed class ToolKitExpression : IDataSourceExpression
    {
        #region Const Fields

        /// <summary>
        /// Reference form: a name, then gain, then offset, separated by whitespace. Because of the
        /// end anchor the name may contain spaces: "Engine Speed 0.1 -40" gives reference "Engine
        /// Speed", gain 0.1 and offset -40.
        /// </summary>
        private const string EXPRESSION_REFERENCE_GAIN_OFFSET_REGEX = @"^([A-za-z\d\._\s]+)\s([-+]?[0-9]*\.?[0-9]+(?:[eE][-+]?[0-9]+)?)\s([-+]?[0-9]*\.?[0-9]+(?:[eE][-+]?[0-9]+)?)$";
        /// <summary>
        /// Plain form: exactly two numbers, e.g. "2.5 10" gives gain 2.5 and offset 10.
        /// </summary>
        private const string EXPRESSION_GAIN_OFFSET_REGEX = @"^([-+]?[0-9]*\.?[0-9]+(?:[eE][-+]?[0-9]+)?)\s([-+]?[0-9]*\.?[0-9]+(?:[eE][-+]?[0-9]+)?)$";

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Tries to parse expression text.
        /// </summary>
        /// <param name="value">The <see cref="string"/> expression.</param>
        /// <param name="expression">The expression.</param>
        /// <returns>Returns true if valid expression was parsed, otherwise returns false.</returns>
        public static bool TryParseExpressionText(string value, out ToolKitExpression expression)
        {
            // Check for reference gai noffset.
            if (Regex.IsMatch(value, EXPRESSION_REFERENCE_GAIN_OFFSET_REGEX))
            {
                // Splitting on the whole pattern returns its capture groups between empty strings;
                // once the empties are dropped, length 3 means name, gain and offset.
                var itemArray = Regex.Split(value, EXPRESSION_REFERENCE_GAIN_OFFSET_REGEX, RegexOptions.IgnorePatternWhitespace).Where(x => !string.IsNullOrEmpty(x)).ToArray();

                // Verify expression content.
                double gain;
                double offset;
                // When this check fails, the plain form is not tried; false is returned below.
                if (itemArray.Length == 3 && !string.IsNullOrEmpty(itemArray[0]) && double.TryParse(itemArray[1], NumberStyles.Float, CultureInfo.InvariantCulture, out gain) && double.TryParse(itemArray[2], NumberStyles.Float, CultureInfo.InvariantCulture, out offset))
                {
                    // Parsing never sets an exponent; it is always null here.
                    expression = new ToolKitExpression(gain, offset, null, itemArray[0]);
                    return true;
                }
            }

                // Check for gain offset.
            else if (Regex.IsMatch(value, EXPRESSION_GAIN_OFFSET_REGEX))
            {
                var itemArray = Regex.Split(value, EXPRESSION_GAIN_OFFSET_REGEX, RegexOptions.IgnorePatternWhitespace).Where(x => !string.IsNullOrEmpty(x)).ToArray();

                // Verify expression content.
                double gain;
                double offset;
                if (itemArray.Length == 2 && double.TryParse(itemArray[0], NumberStyles.Float, CultureInfo.InvariantCulture, out gain) && double.TryParse(itemArray[1], NumberStyles.Float, CultureInfo.InvariantCulture, out offset))
                {
                    expression = new ToolKitExpression(gain, offset);
                    return true;
                }
            }

            expression = null;
            return false;
        }

        #endregion

        #region Public Read Only Fields

        /// <summary>
        /// Gets whether the expression has a reference.
        /// </summary>
        public bool HasReference
        {
            get
            {
                // An empty reference counts as no reference.
                return !string.IsNullOrEmpty(Reference);
            }
        }

        /// <summary>
        /// Gets the reference of the expression.
        /// </summary>
        public string Reference { get; private set; }

        /// <summary>
        /// Gets the exponent of the expression.
        /// If there is no exponent null is returned.
        /// </summary>
        public double? Exponent { get; }

        /// <summary>
        /// Gets the gain of the expression.
        /// </summary>
        public double Gain { get; private set; }

        /// <summary>
        /// Gets the offset of the expression.
        /// </summary>
        public double Offset { get; private set; }

        #endregion

        #region Public Constructors

        /// <summary>
        /// Creates a new instance of the ToolKitExpression class.
        /// </summary>
        /// <param name="gain">The gain of the expression.</param>
        /// <param name="offset">The offset of the expression.</param>
        /// <param name="exponent">The exponent of the expression.</param>
        /// <param name="reference">The reference of the expression.</param>
        public ToolKitExpression(double gain, double offset, double? exponent = null, string reference = null)
        {
            Reference = reference;
            Exponent = exponent;
            Gain = gain;
            Offset = offset;
        }

        #endregion
    }
}
