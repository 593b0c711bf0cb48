using System;
using System.Windows.Media;

namespace ObdaFen.Common.Extensions
{
    /// <summary>
    /// Reads a color written by Color.ToString() ("#AARRGGBB") or a named color.
    /// </summary>
    public static class ColorExtensions
    {
        public static bool TryParse(string text, out Color color)
        {
            color = default(Color);
            try
            {
                var value = ColorConverter.ConvertFromString(text);
                if (value == null)
                    return false;
                color = (Color)value;
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
