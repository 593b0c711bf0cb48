/*
 * Describes a bindable value source: it gives its names, its binding direction and which value
 * shapes it carries, and offers one typed getter per shape plus untyped getters and setters chosen
 * by a ValueDescription.
 */
using System;
using System.Collections.Generic;

namespace ObdaFen.Core.Interfaces
{
    /// <summary>
    /// Flag values are distinct powers of two from 1 to 16, so one ValueDescription can combine
    /// shapes, for example Scalar | Vector1D = 9.
    /// </summary>
    [Flags]
    public enum ValueDescription
    {
        Scalar = 1,
        Enumeration = 2,
        Text = 4,
        Vector1D = 8,
        Vector2D = 0x0010
    }

    public interface IMotoSimControlBindable
    {
        string Name { get; }
        string FullName { get; }
        string DisplayName { get; }
        bool IsEnabled { get; set; }

        ControlBindingDirection Direction { get; }
        ValueDescription ValueDescription { get; set; }
        bool Supports(ValueDescription type);

        /// <summary>
        /// Each GetValue overload returns a bool success flag and hands the value back through its
        /// out parameter.
        /// </summary>
        bool GetValue(out double value);
        bool GetValue(out KeyValuePair<int, string> value);
        bool GetValue(out string value);
        bool GetValue(out List<double> value);
        bool GetValue(out List<KeyValuePair<double, double>> value);
        bool GetValue(ValueDescription type, out object value);

        void SetValue(object value);
        void SetValue(ValueDescription type, object value);

        bool GetSampleTime(out double hz);

        /// <summary>
        /// The array is passed by ref, so the callee may replace the caller's array rather than
        /// only fill it.
        /// </summary>
        bool CopyNRecentValues(ref double[] values);
    }

    public enum ControlBindingDirection
    {
        OneWay = 0,
        OneWayToSource = 1,
        TwoWay = 2
    }
}
