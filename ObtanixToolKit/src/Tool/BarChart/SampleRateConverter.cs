using System;
using System.ComponentModel;
using System.Globalization;

namespace Obtanix.ToolKit.Tool.BarChart
{
  /// <summary>
  /// A Sample Rate must be between 10 and 250 therefore this class confirms that the number is within that range or throws an exception. 
  /// It also confirms the number is valid number.
  /// </summary>
  class SampleRateConverter : Int32Converter
  {
    /// <summary>
    /// This attempts to convert the value passed in and if an exception is thrown the value is not valid.
    /// </summary>
    public override bool IsValid(ITypeDescriptorContext context, object value)
    {
      // Returns false on any conversion failure. Only the base Int32Converter conversion is tried,
      // so a number outside the sample-rate range still counts as valid here.
      try
      {
        base.ConvertFrom(value);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Converts the value from the passed in value.
    /// </summary>
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      int sampleRate;

      try 
      { 
        sampleRate = (int)base.ConvertFrom(context, culture, value); 
      }
      catch (Exception ex)
      { 
        // Any conversion failure is rethrown with the rejected value in the message, and the
        // original exception kept as the inner exception.
        throw new Exception("'" + value + "' is not a valid value.", ex); 
      }

      AssertIsValidSampleRate(sampleRate);

      return sampleRate;
    }

    /// <summary>
    /// Asserts that the value passed in is within a valid range
    /// </summary>
    private static void AssertIsValidSampleRate(int value)
    {
      // Both ends are inclusive, so 10 and 250 are accepted and 9 or 251 throw.
      if (value < 10 || value > 250)
      {
        throw new Exception("'" + value + "' is outside of the valid range.  Sample rate must be between " + 10 + " and " + 250 + ".");
      }
    }
  }
}
