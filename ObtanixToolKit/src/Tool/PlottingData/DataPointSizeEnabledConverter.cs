/*
 * Decides for a WPF multi-binding whether the data-point size setting is enabled. values[0] is the
 * show-points flag and values[1] is the point count. A single point always enables it, more than
 * one point needs show-points on, and zero points disables it. A failed cast or a missing entry
 * yields null.
 */
using System;

namespace Obtanix.ToolKit.Tool.PlottingData
{
    public class DataPointSizeEnabledConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                bool showPoints = (bool) values[0];
                int numDataPoints = (int) values[1];

                if (numDataPoints == 1)
                    return true;
                else if (numDataPoints > 1 && showPoints)
                    return true;
                else
                    return false;
            }
            catch 
            {
                return null;
            }
        }
        /// <summary>
        /// The binding is one-way, so nothing is converted back.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
