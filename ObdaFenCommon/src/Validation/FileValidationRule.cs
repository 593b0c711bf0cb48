/*
 * Validation rule that passes only when the string names an existing file. Directory paths fail
 * because File.Exists is false for them, and a non-string value is reported through the catch.
 */
using System;
using System.IO;
using System.Windows.Controls;

namespace ObdaFen.Common.Validation
{
	public class FileValidationRule : ValidationRule
	{

		#region Methods

		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			try
			{
				var filePath = (string)value;
				if (File.Exists(filePath))
					return new ValidationResult(true, null);
				else
					return new ValidationResult(false, "Invalid file path.");
			}
			catch (Exception ex)
			{
				return new ValidationResult(false, ex.Message);
			}
		}

		#endregion //Methods

	}

}
