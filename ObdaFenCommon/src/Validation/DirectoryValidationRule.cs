/*
 * Validation rule that passes only when the string names an existing directory. Directory.Exists
 * returns false rather than throwing for null or malformed paths, so the catch mainly covers
 * non-string values.
 */
using System;
using System.IO;
using System.Windows.Controls;

namespace ObdaFen.Common.Validation
{
	public class DirectoryValidationRule : ValidationRule
	{

		#region Methods

		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			try
			{
				var directoryPath = (string)value;
				if (Directory.Exists(directoryPath))
					return new ValidationResult(true, null);
				else
					return new ValidationResult(false, "Invalid/Missing directory.");
			}
			catch (Exception ex)
			{
				return new ValidationResult(false, ex.Message);
			}
		}

		#endregion //Methods
	}

}
