using ObdaFen.Core.CAN;
using System;
using System.Windows.Controls;

/// <summary>
/// Application's Namespace
/// </summary>
namespace ObdaFen.Core.Validation
{
    /// <summary>
    /// This rule validates the text entried for CAN message indentifiers (arbitration IDs)
    /// Accepted values are non-negative values only (could be any base)
    /// </summary>
    public class ExtendedCANMessageIdentifierRule : ValidationRule
    {
        /// <summary>
        /// Validate entered value 
        /// </summary>
        /// <param name="value"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            try
            {
                // Parsing is used only to check the text; any exception it throws, including a
                // null value's ToString, becomes the validation message.
                uint parsedValue = CANExtensions.ParseExtendedIdentifier(value.ToString());
                return new ValidationResult(true, null);
            }
            catch (Exception e)
            {
                return new ValidationResult(false, e.Message);
            }
        }
    }

    /// <summary>
    /// Validation rule to verify text entered for Fifo Capacity 
    /// </summary>
    public class FifoCapacityRule : ValidationRule
    {
        /// <summary>
        /// Validate entered value 
        /// </summary>
        /// <param name="value"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            try
            {
                int fifoVal;
                if (int.TryParse(value.ToString(), out fifoVal))
                {
                    // A value of -1 is accepted as a special case alongside any value of 2 or
                    // more, while 0, 1 and other negative values are rejected.
                    if (fifoVal >= 2 || fifoVal == -1)
                    {
                        return new ValidationResult(true, null);
                    }

                }

                return new ValidationResult(false, "Invalid format");
            }
            catch
            {
                // A null value throws at ToString and falls into this handler, so it gets the same
                // message as bad text.
                return new ValidationResult(false, "Invalid format");
            }
        }
    }

    /// <summary>
    /// This rule validates the text entried for CAN message indentifiers (arbitration IDs)
    /// Accepted values are non-negative values only (could be any base)
    /// </summary>
    public class StandardCANMessageIdentifierRule : ValidationRule
    {
        /// <summary>
        /// Validate entered value 
        /// </summary>
        /// <param name="value"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            try
            {
                // The check differs from the extended rule only in the parser it calls, so the
                // allowed range is whatever ParseStandardIdentifier accepts.
                uint parsedValue = CANExtensions.ParseStandardIdentifier(value.ToString());
                return new ValidationResult(true, null);
            }
            catch (Exception e)
            {
                return new ValidationResult(false, e.Message);
            }
        }
    }

}
