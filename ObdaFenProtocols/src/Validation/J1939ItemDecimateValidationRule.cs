/*
 * Accepts only text that parses as an integer of 1 or more; non-string values fail because the
 * cast yields null.
 */
using System.Windows.Controls;

namespace ObdaFen.Protocols.Validation
{
    public class J1939ItemDecimateValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            int result;
            if (int.TryParse(value as string, out result) && result >= 1)
            {
                return new ValidationResult(true, null);
            }

            return new ValidationResult(false, "Invalid decimation value");
        }
    }
}
