/*
 * Accepts positive whole multiples of 100, such as 100 or 300; 250, 0 and non-string values fail.
 */
using System.Windows.Controls;

namespace ObdaFen.Protocols.Validation
{
    public class J1939MessageRequestRateValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            int result;
            if (int.TryParse(value as string, out result) && result >= 100 && result % 100 == 0)
            {
                return new ValidationResult(true, null);
            }

            return new ValidationResult(false, "Invalid rate");
        }
    }
}
