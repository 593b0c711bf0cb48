/*
 * Validation rule that accepts any text double.TryParse can read. Null fails as not a number,
 * while a non-string value makes the cast throw and is reported through the catch.
 */
using System;
using System.Windows.Controls;

namespace ObdaFen.Common.Validation
{
	public class NumericValidationRule : ValidationRule
	{

		#region Methods

		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			try
			{
				double candidate;
				if (double.TryParse((string)value, out candidate))
					return new ValidationResult(true, null);

				return new ValidationResult(false, "Not a valid number.");
			}
			catch (Exception ex)
			{
				return new ValidationResult(false, ex.Message);
			}
		}

		#endregion //Methods

	}

}
