/*
 * Validation rule that rejects null, empty or whitespace-only names, and any text containing a
 * character from Path.GetInvalidPathChars.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace ObdaFen.Common.Validation
{

	public class ValidFileNameValidationRule : ValidationRule
	{

		#region Methods

		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			try
			{
				var filename = value as string;

				if (string.IsNullOrWhiteSpace(filename))
					return new ValidationResult(false, "Filename cannot be null, empty, or blank.");

				// The message names the first offending character in the order of that array, not
				// its position in the name.
				if (Path.GetInvalidPathChars().Any(x => filename.Contains(x)))
					return new ValidationResult(false, string.Format("Filename contains an invalid character '{0}'.", Path.GetInvalidPathChars().FirstOrDefault(x => filename.Contains(x))));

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
