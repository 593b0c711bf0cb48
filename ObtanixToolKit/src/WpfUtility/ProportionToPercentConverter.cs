/*
 * A converter that maps a double within a configurable range to a percentage, and maps a
 * percentage back into that range. The range is held in a RangeAttribute, and its minimum and
 * maximum can be replaced one at a time from XAML. Both directions return the input unchanged when
 * any cast or calculation throws.
 */
namespace Obtanix.ToolKit.WpfUtility
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public class ProportionToPercentConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Minimum and Maximum must hold boxed doubles. The properties and both conversions cast
        /// them to double, so a range built from ints makes those casts throw.
        /// </summary>
        private RangeAttribute _range;

        public ProportionToPercentConverter()
        {
            // This default range makes the conversion an identity: for example, 42 becomes 42.
            this._range = new RangeAttribute(0d, 100d);
        }

        public ProportionToPercentConverter(RangeAttribute range)
        {
            this._range = range;
        }

        public double RangeMinimum
        {
            get { return (double)this._range.Minimum; }
            // RangeAttribute is replaced whole, keeping the other bound. Each setter reads the
            // current opposite bound, so setting them in either order works.
            set { this._range = new RangeAttribute(value, (double)this._range.Maximum); }
        }

        public double RangeMaximum
        {
            get { return (double)this._range.Maximum; }
            set { this._range = new RangeAttribute((double)this._range.Minimum, value); }
        }

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                double min = (double)this._range.Minimum;
                double max = (double)this._range.Maximum;
                // For example, with min 10, max 20 and value 15, the result is (15 - 10) / 10 *
                // 100 = 50. If min equals max, double division gives infinity or NaN rather than
                // an exception.
                double result = (((double)value - min) / (max - min)) * 100;

                // A string target gets a rounded whole number with a percent sign, so 49.6 becomes
                // "50%". Any other target gets the raw double.
                if (targetType == typeof(string))
                {
                    return result.ToString("f0") + "%";
                }
                else
                {
                    return result;
                }
            }
            catch
            {
                // A value that is not a boxed double, such as a boxed int, fails the cast and is
                // passed through unchanged.
                return value;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                double min = (double)this._range.Minimum;
                double max = (double)this._range.Maximum;

                // This is the inverse mapping: 50 with range 10 to 20 gives 50 / 100 * 10 + 10 =
                // 15. The value must be a double, so a string such as "50%" fails the cast and is
                // returned as is.
                return ((double)value / 100.0) * (max - min) + min;
            }
            catch
            {
                return value;
            }
        }
    }
}
