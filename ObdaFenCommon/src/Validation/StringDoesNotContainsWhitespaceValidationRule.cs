/*
 * Validation rule that passes a non-empty string with no whitespace characters. Null, empty and
 * non-string values also fail, with the same whitespace message.
 */
using System.Linq;
using System.Windows.Controls;

namespace ObdaFen.Common.Validation
{

	public class StringDoesNotContainsWhitespaceValidationRule : ValidationRule
	{

		#region Methods

		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			var candidate = value as string;
			if (!string.IsNullOrEmpty(candidate) && !candidate.ToCharArray().Any(x => char.IsWhiteSpace(x)))
				return new ValidationResult(true, null);

			return new ValidationResult(false, "Value contains whitespace(s).");
		}

		#endregion //Methods

	}

}
