/*
 * Pairs a timestamp with a double reading, where NaN marks a missing value and Invalid pairs
 * DateTime.MaxValue with NaN. Equality compares both fields but treats two NaN values as equal.
 */
using System;
using System.Globalization;

namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
    public struct ParameterValueSample: IEquatable<ParameterValueSample>
    {
        /// <summary>
        /// Serves as a "no sample" marker; IsInvalid matches it only when Time is also
        /// DateTime.MaxValue.
        /// </summary>
        public static readonly ParameterValueSample Invalid = new ParameterValueSample(DateTime.MaxValue, double.NaN);
        private DateTime _time;
        private double _value;

        public ParameterValueSample(DateTime time, double value)
        {
            _time = time;
            _value = value;
        }

        /// <summary>
        /// False for any NaN value, including NaN samples that carry a real time.
        /// </summary>
        public bool HasValue { get { return !Double.IsNaN(_value); } }

        public bool IsInvalid { get { return Equals(ParameterValueSample.Invalid); } }

        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }

        public double Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public override bool Equals(object obj)
        {
            return obj is ParameterValueSample && Equals((ParameterValueSample) obj);
        }

        // ReSharper disable once BaseObjectGetHashCodeCallInGetHashCode
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{Time={0}, Value={1}}}", _time, _value);
        }

        #region IEquatable<ParameterValueSample> Members

        public bool Equals(ParameterValueSample other)
        {
            // NaN never equals NaN under ==, so the second test lets two NaN values match; for
            // example, Invalid.Equals(Invalid) is true.
            return other._time == _time && (other._value == _value || Double.IsNaN(_value) && Double.IsNaN(other._value));
        }

        #endregion
    }
}
