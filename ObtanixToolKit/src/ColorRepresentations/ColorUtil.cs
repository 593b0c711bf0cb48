using System;
using System.Drawing;

namespace Obtanix.ToolKit.ColorRepresentations
{
	/// <summary>
	/// Colour arithmetic in HSL (hue in degrees, saturation and luminance from 0 to 1) on System.Drawing colours.
	/// </summary>
	public static class ColorUtil
	{
		public struct HSL
		{
			public double Hue;
			public double Saturation;
			public double Luminance;
		}

		public static HSL RGB_to_HSL(Color color)
		{
			return new HSL { Hue = color.GetHue(), Saturation = color.GetSaturation(), Luminance = color.GetBrightness() };
		}

		public static Color HSL_to_RGB(HSL hsl, int alpha = 255)
		{
			double l = hsl.Luminance, s = hsl.Saturation;
			double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
			double p = 2 * l - q;
			double h = hsl.Hue / 360;
			return Color.FromArgb(alpha, ToByte(HueToChannel(p, q, h + 1.0 / 3)), ToByte(HueToChannel(p, q, h)), ToByte(HueToChannel(p, q, h - 1.0 / 3)));
		}

		/// <summary>Multiplies the saturation, e.g. by 0.5 to halve it (kept within 0..1).</summary>
		public static Color ModifySaturation(Color color, double factor)
		{
			HSL hsl = RGB_to_HSL(color);
			hsl.Saturation = Clamp(hsl.Saturation * factor);
			return HSL_to_RGB(hsl, color.A);
		}

		public static Color SetBrightness(Color color, double luminance)
		{
			HSL hsl = RGB_to_HSL(color);
			hsl.Luminance = Clamp(luminance);
			return HSL_to_RGB(hsl, color.A);
		}

		/// <summary>Multiplies the luminance (kept within 0..1).</summary>
		public static Color ModifyBrightness(Color color, double factor)
		{
			HSL hsl = RGB_to_HSL(color);
			hsl.Luminance = Clamp(hsl.Luminance * factor);
			return HSL_to_RGB(hsl, color.A);
		}

		private static double HueToChannel(double p, double q, double t)
		{
			if (t < 0) t += 1;
			if (t > 1) t -= 1;
			if (t < 1.0 / 6) return p + (q - p) * 6 * t;
			if (t < 0.5) return q;
			if (t < 2.0 / 3) return p + (q - p) * (2.0 / 3 - t) * 6;
			return p;
		}

		private static double Clamp(double value)
		{
			return Math.Max(0, Math.Min(1, value));
		}

		private static int ToByte(double value)
		{
			return (int)Math.Round(Clamp(value) * 255);
		}
	}
}
