/*
 * Delegates the check to J1939Address.TryParseValidDestinationAddress on the value's text;
 * non-string values arrive as null, and the parsed address is discarded.
 */
using ObdaFen.Protocols.J1939;
using System.Windows.Controls;

namespace ObdaFen.Protocols.Validation
{
    public class J1939MessageDestinationAddressValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            int result;
            if (J1939Address.TryParseValidDestinationAddress(value as string, out result))
            {
                return new ValidationResult(true, null);
            }

            return new ValidationResult(false, "Invalid destination address");
        }
    }
}
