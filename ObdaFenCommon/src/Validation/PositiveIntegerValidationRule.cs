/*
 * Validation rule for non-negative integers written as text; non-string values make the cast throw
 * and are reported through the catch.
 */
using System;
using System.Windows.Controls;

namespace ObdaFen.Common.Validation
{
	public class PositiveIntegerValidationRule : ValidationRule
	{

		#region Methods

		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			try
			{
				int candidate;
				if (!int.TryParse((string)value, out candidate))
					return new ValidationResult(false, "Not a valid integral value.");

				// Zero passes; only values below zero, such as -1, are rejected. Text beyond the
				// int range, like 3000000000, fails parsing instead.
				if (candidate < 0)
					return new ValidationResult(false, string.Format("Integral value {0} is not a postive number.", candidate));

				return new ValidationResult(true, null);
			}
			catch (Exception ex)
			{
				return new ValidationResult(false, ex.Message);
			}
		}

		#endregion //Methods

	}
}
