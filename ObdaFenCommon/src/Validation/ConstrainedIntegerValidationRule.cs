/*
 * Validation rule that accepts text parsing as an int within optional inclusive minimum and
 * maximum bounds; an unset bound is not checked.
 */
using System;
using System.Windows.Controls;

namespace ObdaFen.Common.Validation
{
	public class ConstrainedIntegerValidationRule : ValidationRule
	{

		#region Properties

		public int? MinimumConstraint { get; set; }
		public int? MaximumConstraint { get; set; }

		#endregion //Properties
		#region Methods

		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			try
			{
				int candidateValue;
				// A non-string value makes the cast throw and falls into the catch. Null parses as
				// false and gives "Not a valid number." The minimum is checked before the maximum,
				// so with a minimum of 5, "3" reports the minimum constraint.
				if (int.TryParse((string)value, out candidateValue))
				{
					if (MinimumConstraint.HasValue && candidateValue < MinimumConstraint.Value)
						return new ValidationResult(false, string.Format("Does not meet minimum constraint {0}.", MinimumConstraint.Value));
					else if (MaximumConstraint.HasValue && candidateValue > MaximumConstraint.Value)
						return new ValidationResult(false, string.Format("Does not meet maximum constraint {0}.", MaximumConstraint.Value));


					return new ValidationResult(true, null);
				}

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
