/*
 * Validation rule that fails for null, for an empty string, and for any value that is not a
 * string, since the as cast yields null for those.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ObdaFen.Common.Validation
{

	public class IsNotEmptyStringValidationRule : ValidationRule
	{

		#region Methods

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			if (!string.IsNullOrEmpty(value as string))
				return new ValidationResult(true, null);

			return new ValidationResult(false, "Value is null or empty.");
		}

		#endregion //Methods
	}

}
