/*
 * Holds colors as a packed 32-bit ARGB value plus an optional KnownColor, and converts them to and
 * from WPF colors, System.Drawing colors, HSL and CIE Lab. The HSL struct clamps its components.
 * SerializableColor's HSL constructor turns hue, saturation and lightness into bytes, and RGBtoHSL
 * goes the other way; LightVariant and DarkVariant chain the two to rescale lightness. Custom
 * serialization writes both fields, and OnDeserialization then recomputes the ARGB value from a
 * known color. GetRandomColor draws random HSL colors and keeps the first whose CIEDE2000 distance
 * from every used color, computed through RGBtoXYZ and RGBtoLab, is large enough, lowering that
 * threshold as attempts fail.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;
using Obtanix.Utility;
using Obtanix.ToolKit.Design;
using System.Drawing.Design;
using System.ComponentModel;

namespace Obtanix.ToolKit.ColorRepresentations
{
    /// <summary>
    /// Hue, saturation and luminance triple whose setters and constructor clamp out-of-range input
    /// to the nearest bound, so new HSL(400, -1, 0.5) holds 360, 0 and 0.5.
    /// </summary>
    public struct HSL
    {
        /// <summary>
        /// Left at its default, so all three components are zero.
        /// </summary>
        public static readonly HSL Empty;

        private double hue;      // default 0, range 0-360
        private double saturation; // default 0, range 0-1 
        private double luminance;      // default 0, range 0-1


        [Description("Hue component")]
        public double Hue
        {
            get { return this.hue; }
            set { this.hue = value > 360 ? 360 : value < 0 ? 0 : value; }
        }

        [Description("Saturation component")]
        public double Saturation
        {
            get { return this.saturation; }
            set { this.saturation = value > 1 ? 1 : value < 0 ? 0 : value; }
        }

        [Description("Luminance component")]
        public double Luminance
        {
            get { return this.luminance; }
            // This clamp is what caps LightVariant's tripled luminance at 1; any luminance of 0.34
            // or more becomes 1, which the HSL-to-RGB constructor turns into white.
            set { this.luminance = value > 1 ? 1 : value < 0 ? 0 : value; }
        }

        /// <summary>
        /// Constructs an HSL struct from double values for h, s and l.
        /// </summary>
        /// <param name="h">Hue component (0 to 360).</param>
        /// <param name="s">Saturation component (0 to 1).</param>
        /// <param name="l">Lightness component (0 to 1).</param>
        public HSL(double h, double s, double l)
        {
            this.hue = h > 360 ? 360 : h < 0 ? 0 : h;
            this.saturation = s > 1 ? 1 : s < 0 ? 0 : s;
            this.luminance = l > 1 ? 1 : l < 0 ? 0 : l;
        }

        /// <summary>
        /// Compares the three doubles exactly, with no tolerance.
        /// </summary>
        public static bool operator ==(HSL item1, HSL item2)
        {
            return (item1.Hue == item2.Hue && item1.Saturation == item2.Saturation && item1.Luminance == item2.Luminance);
        }

        public static bool operator !=(HSL item1, HSL item2)
        {
            return (item1.Hue != item2.Hue || item1.Saturation != item2.Saturation || item1.Luminance != item2.Luminance);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            // Reached only when obj is a boxed HSL, so the unboxing cast cannot fail.
            return this == (HSL)obj;
        }

        public override int GetHashCode()
        {
            // XOR of the component hashes; equal values give equal hashes because both operators
            // and this use the same three doubles.
            return Hue.GetHashCode() ^ Saturation.GetHashCode() ^ Luminance.GetHashCode();
        }
    }

    /// <summary>
    /// Defines a RGB color in terms of an Alpha, Red, Green, and Blue structure
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(SerializableColorConverter))]
    [Editor(typeof(SerializableColorEditor), typeof(UITypeEditor))]
    public class SerializableColor : ISerializable, IDeserializationCallback
    {
        /// <summary>
        /// default(KnownColor) is zero, and every member that checks this field treats zero as a
        /// plain ARGB color with no known color.
        /// </summary>
        private readonly KnownColor _knownColor = default(KnownColor);
        /// <summary>
        /// Packed as 0xAARRGGBB; the starting value uint.MaxValue makes a parameterless instance
        /// opaque white, with all four bytes at 255.
        /// </summary>
        private uint _argbColor = uint.MaxValue;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of SerializableColor
        /// </summary>
        public SerializableColor() { }

        /// <summary>
        /// Initializes a new instance of SerializableColor
        /// </summary>
        public SerializableColor(uint argbColor)
        {
            _argbColor = argbColor;
        }

        /// <summary>
        /// Initializes a new instance of SerializableColor
        /// </summary>
        public SerializableColor(SerializableColor otherColor)
            : this(otherColor._argbColor)
        {
            // Copies the known color too, so the copy is Equal to the original.
            _knownColor = otherColor._knownColor;
        }

        /// <summary>
        /// Initializes a new instance of SerializableColor
        /// </summary>
        public SerializableColor(byte alpha, byte red, byte green, byte blue)
        {
            _argbColor = CalculateArgbValue(alpha, red, green, blue);
        }

        /// <summary>
        /// Initializes a new instance of SerializableColor
        /// </summary>
        public SerializableColor(System.Windows.Media.Color color)
            : this(color.A, color.R, color.G, color.B)
        { }

        /// <summary>
        /// Initializes a new instance of SerializableColor
        /// </summary>
        public SerializableColor(System.Drawing.Color color)
            : this(color.A, color.R, color.G, color.B)
        {
            // ToKnownColor returns zero for a color built from plain ARGB, so only a real known
            // color is recorded here; DrawingColor and ToString can then return it by name.
            _knownColor = color.ToKnownColor();
        }

        /// <summary>
        /// Deserialization constructor. Data written without a _knownColor entry leaves the field
        /// at zero, so only the ARGB value is restored.
        /// </summary>
        public SerializableColor(SerializationInfo info, StreamingContext context)
        {
            _argbColor = info.GetUInt32("_argbColor");
            if (info.Exists("_knownColor"))
            {
                _knownColor = info.Get<KnownColor>("_knownColor");
            }
        }
        
        /// <summary>
        /// Writes the same two entry names that the deserialization constructor reads; renaming
        /// either one stops stored data from being read back.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_argbColor", _argbColor);
            info.AddValue("_knownColor", _knownColor);
        }

        /// <summary>
        /// Runs after the object graph is deserialized. For a known color it replaces the stored
        /// ARGB with the value Color.FromKnownColor gives now, so system colors match the current
        /// settings rather than the ones in place when the data was saved.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            try
            {
                if (_knownColor != default(KnownColor))
                {
                    Color color = Color.FromKnownColor(_knownColor);
                    _argbColor = this.CalculateArgbValue(color.A, color.R, color.G, color.B);
                }
            }
            catch
            {
                // If there is a problem, it is not a major concern
            }
        }

        public static SerializableColor FromKnownColor(KnownColor knownColor)
        {
            // Goes through the System.Drawing constructor so the known color is kept alongside its
            // ARGB value.
            return new SerializableColor(Color.FromKnownColor(knownColor));
        }

        /// <summary>
        /// Converts HSL to RGB: hue in degrees from 0 to 360, saturation and lightness from 0 to 1.
        /// Inputs are not clamped, so a channel above 255 makes Convert.ToByte throw
        /// OverflowException. The result never carries a known color.
        /// </summary>
        public SerializableColor(byte alpha, double hue, double saturation, double lightness)
        {
            // Gray: each channel is lightness times 255, formatted to two decimals, then rounded
            // by Convert.ToByte with halves going to the even value, so lightness 0.5 gives 127.5
            // and then 128.
            if (saturation == 0)
            {
                this._argbColor = CalculateArgbValue(alpha,
                    Convert.ToByte(Double.Parse(String.Format("{0:0.00}", (lightness*255)))),
                    Convert.ToByte(Double.Parse(String.Format("{0:0.00}", (lightness*255)))),
                    Convert.ToByte(Double.Parse(String.Format("{0:0.00}", (lightness*255)))));
                return;
            }

            // temp2 and temp1 are the highest and lowest channel levels for this lightness and
            // saturation; for example s 1 and l 0.5 give temp2 1.0 and temp1 0.
            double temp2 = lightness < 0.5 ? lightness*(1.0+saturation) : lightness+saturation-lightness*saturation;
            double temp1 = 2.0*lightness-temp2;

            // Hue as a fraction of a turn; red, green and blue sample it a third of a turn ahead,
            // at the hue, and a third behind.
            double hk = (hue/360.0);
            double[] t = new double[3];

            t[0] = hk + (1.0/3.0);
            t[1] = hk;
            t[2] = hk - (1.0/3.0);

            // Each offset is wrapped into 0 to 1 and then mapped piecewise: rising from temp1 over
            // the first sixth, temp2 up to one half, falling back to temp1 by two thirds, and
            // temp1 after that. With hue 0, s 1, l 0.5, red at 1/3 gets 1, green at 0 gets 0, and
            // blue at -1/3 wraps to 2/3 and gets 0, giving pure red.
            for (int i = 0; i < 3; ++i)
            {
                if (t[i] < 0)
                    t[i] = t[i]+1.0;
                if (t[i] > 1)
                    t[i] = t[i] - 1.0;

                if ((t[i]*6.0) < 1)
                    t[i] = temp1 + (temp2-temp1)*6.0*t[i];
                else if ((t[i]*2.0) < 1)
                    t[i] = temp2;
                else if ((t[i]*3.0) < 2)
                    t[i] = (temp1 + (temp2-temp1)*((2.0/3.0)-t[i])*6.0);
                else
                    t[i] = temp1;
            }

            // Same two-decimal formatting and rounding to bytes as in the gray case.
            this._argbColor = CalculateArgbValue(alpha,
                Convert.ToByte(Double.Parse(String.Format("{0:0.00}", (t[0]*255)))),
                Convert.ToByte(Double.Parse(String.Format("{0:0.00}", (t[1]*255)))),
                Convert.ToByte(Double.Parse(String.Format("{0:0.00}", (t[2]*255)))));
        }

        #endregion

        #region Public members

        /// <summary>
        /// Each channel getter shifts its byte of the packed value down and masks it; for
        /// 0x80FF4000, A is 0x80, R is 0xFF, G is 0x40 and B is 0.
        /// </summary>
        public byte A
        {
            get { return (byte)((_argbColor >> 24) & 0xFF); }
        }

        public byte R
        {
            get { return (byte)((_argbColor >> 16) & 0xFF); }
        }

        public byte G
        {
            get { return (byte)((_argbColor >> 8) & 0xFF); }
        }

        public byte B
        {
            get { return (byte)(_argbColor & 0xFF); }
        }

        public uint ArgbValue
        {
            get { return _argbColor; }
        }

        public bool IsOpaque
        {
            get { return this.A == 255; }
        }

        public System.Windows.Media.Color WpfColor
        {
            get { return System.Windows.Media.Color.FromArgb(this.A, this.R, this.G, this.B); }
        }

        /// <summary>
        /// A known color comes back through FromKnownColor, so it keeps its name; otherwise the
        /// color is rebuilt from the four bytes.
        /// </summary>
        public System.Drawing.Color DrawingColor
        {
            get
            {
                return _knownColor != default(KnownColor)
                    ? Color.FromKnownColor(_knownColor)
                    : Color.FromArgb(this.A, this.R, this.G, this.B);
            }
        }

        /// <summary>
        /// Returns a new zero-ARGB instance on each call; zero is also the value ToString prints as
        /// Transparent.
        /// </summary>
        public static SerializableColor Transparent
        {
            get { return new SerializableColor(0); }
        }

        /// <summary>
        /// Converts to HSL and triples the luminance, which the HSL setter caps at 1, so 0.2
        /// becomes 0.6 and 0.4 becomes white. Black would stay black when tripled, so it gets a
        /// fixed 0.333 instead, which gives gray 85. Alpha is kept and any known color is dropped.
        /// </summary>
        public SerializableColor LightVariant
        {
            get
            {
                HSL hsl = RGBtoHSL(R, G, B);
                if (R == 0 && G == 0 && B == 0)
                {
                    hsl.Luminance = 0.333;
                }
                else
                {
                    hsl.Luminance *= 3;
                }
                return new SerializableColor(this.A, hsl.Hue, hsl.Saturation, hsl.Luminance);
            }
        }

        /// <summary>
        /// Multiplies luminance by 0.333, so 0.6 becomes about 0.2; hue, saturation and alpha are
        /// kept.
        /// </summary>
        public SerializableColor DarkVariant
        {
            get
            {
                HSL hsl = RGBtoHSL(R, G, B);
                hsl.Luminance *= 0.333;
                return new SerializableColor(this.A, hsl.Hue, hsl.Saturation, hsl.Luminance);
            }
        }

        /// <summary>
        /// Color.Multiply scales alpha along with the color channels, so the original alpha is
        /// written back. Black scales to black, so it becomes a gray of 255 times the multiplier
        /// instead, truncated by the byte cast: 0.5 gives 127.
        /// </summary>
        public System.Windows.Media.Color MultiplyRgb(float multiplier)
        {
            System.Windows.Media.Color color = System.Windows.Media.Color.Multiply(this.WpfColor, multiplier);
            color.A = this.A;
            if (R == 0 && G == 0 && B == 0)
            {
                byte value = (byte)(255*multiplier);
                color = System.Windows.Media.Color.FromArgb(this.A, value, value, value);
            }
            return color;
        }

        #endregion

        #region Overridden Members

        /// <summary>
        /// Zero prints as Transparent, a known color as its enum name, and anything else as hex
        /// without leading-zero padding, so 0x00FF0000 prints #FF0000.
        /// </summary>
        public override string ToString()
        {
            if (_argbColor == uint.MinValue)
            {
                return "Transparent";
            }
            return _knownColor != default(KnownColor) ? _knownColor.ToString() : "#" + _argbColor.ToString("X");
        }

        public override bool Equals(object obj)
        {
            SerializableColor color = obj as SerializableColor;
            if (color == null)
            {
                return false;
            }
            // Both fields must match, so a known color and a plain color with the same ARGB value
            // are unequal.
            return _argbColor == color._argbColor && this._knownColor == color._knownColor;
        }

        public override int GetHashCode()
        {
            return _argbColor.GetHashCode() ^ _knownColor.GetHashCode();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Packs the bytes as 0xAARRGGBB: alpha 255, red 0x12, green 0x34 and blue 0x56 give
        /// 0xFF123456.
        /// </summary>
        private uint CalculateArgbValue(byte alpha, byte red, byte green, byte blue)
        {
            return (uint) ((red << 16) | (green << 8) | blue | (alpha << 24) & uint.MaxValue);
        }
        #endregion

        #region Random Color Hack !!!

        /// <summary>
        /// Draws opaque random colors until one is far enough from every used color; an empty
        /// usedColors list accepts the first draw. The required score starts at 1.0 and drops by
        /// 0.002 after each run of more than accuracy failed tries. Once it falls below 0.01, about
        /// 496 drops later, the loop gives up and returns the last candidate.
        /// </summary>
        public static SerializableColor GetRandomColor(List<ColorRatio> usedColors, int accuracy, SerializableColor backgroundColor)
        {
            double distanceDesired = 1.0;
            Random rando = new Random();
            int localAccuracy = 0;
            Color background = backgroundColor.DrawingColor;
            double h;
            double s;
            double l;
            SerializableColor newColor;
            while (true)
            {
                h = rando.NextDouble()*360; // any number between 0 and 360 is fine
                // Bright backgrounds (brightness above 0.75) take the square root of the draws,
                // pushing saturation and lightness toward 1, so 0.25 becomes 0.5. Dark ones (below
                // 0.25) square them, pushing toward 0, so 0.5 becomes 0.25. Other backgrounds use
                // the draws as they are.
                if (background.GetBrightness() > 0.75)
                {
                    s = Math.Sqrt(rando.NextDouble());
                    l = Math.Sqrt(rando.NextDouble());
                }
                else if (background.GetBrightness() < 0.25)
                {
                    s = Math.Pow(rando.NextDouble(), 2);
                    l = Math.Pow(rando.NextDouble(), 2);
                }
                else
                {
                    s = rando.NextDouble();
                    l = rando.NextDouble();
                }
                newColor = new SerializableColor(255, h, s, l);
                if (IsFarEnoughFromExistingColor(newColor, usedColors, distanceDesired))
                {
                    return newColor;
                }
                else
                {
                    localAccuracy++;
                }

                if (localAccuracy > accuracy)
                {
                    localAccuracy = 0;
                    distanceDesired -= 0.002;
                    if (distanceDesired < 0.01)
                    {
                        break;
                    }
                }
            }

            return newColor; // if we can't find a color far enough, return the last one
        }

        /// <summary>
        /// Rejects the color if, for any used color, the CIEDE2000 distance divided by 100 and then
        /// by that color's KeepAwayRatio is below distanceMin. A larger ratio demands more
        /// distance: a distance of 40 with ratio 2 scores 0.2.
        /// </summary>
        private static bool IsFarEnoughFromExistingColor(SerializableColor color, List<ColorRatio> usedColors, double distanceMin)
        {
            CIELab colorLab = RGBtoLab(color);
            foreach (ColorRatio usedColor in usedColors)
            {
                if ((CIELab.GetDistanceBetweenCie2000(colorLab, RGBtoLab(usedColor.Color)) / 100) / usedColor.KeepAwayRatio < distanceMin)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Converts through XYZ to CIE Lab against the D65 white point held in CIEXYZ.D65.
        /// </summary>
        private static CIELab RGBtoLab(SerializableColor color)
        {
            // XYZ and Lab are based on the D65 reference illuminant

            CIEXYZ color2CIEXYZ = RGBtoXYZ(color.R, color.G, color.B);
            CIELab cieLab = CIELab.Empty;

            // do Lab conversion
            cieLab.L = 116 * Fxyz(color2CIEXYZ.Y / CIEXYZ.D65.Y) - 16;
            cieLab.A = 500 * (Fxyz(color2CIEXYZ.X / CIEXYZ.D65.X) - Fxyz(color2CIEXYZ.Y / CIEXYZ.D65.Y));
            cieLab.B = 200 * (Fxyz(color2CIEXYZ.Y / CIEXYZ.D65.Y) - Fxyz(color2CIEXYZ.Z / CIEXYZ.D65.Z));

            return cieLab;
        }

        /// <summary>
        /// Lab companding: cube root above 0.008856 and a straight line below it.
        /// </summary>
        private static double Fxyz(double t)
        {
            return ((t > 0.008856) ? Math.Pow(t, (1.0 / 3.0)) : (7.787 * t + 16.0 / 116.0));
        }

        /// <summary>
        /// Removes the sRGB transfer curve from each channel and then applies the sRGB-to-XYZ
        /// matrix; white (255, 255, 255) gives linear 1, 1, 1 and a Y of about 1.0.
        /// </summary>
        private static CIEXYZ RGBtoXYZ(int red, int green, int blue)
        {
            // normalize red, green, blue values
            double rLinear = (double)red / 255.0;
            double gLinear = (double)green / 255.0;
            double bLinear = (double)blue / 255.0;

            // convert from sRGB to linear form
            double r = (rLinear > 0.04045) ? Math.Pow((rLinear + 0.055) / (1 + 0.055), 2.4) : (rLinear / 12.92);
            double g = (gLinear > 0.04045) ? Math.Pow((gLinear + 0.055) / (1 + 0.055), 2.4) : (gLinear / 12.92);
            double b = (bLinear > 0.04045) ? Math.Pow((bLinear + 0.055) / (1 + 0.055), 2.4) : (bLinear / 12.92);

            // converts
            return new CIEXYZ((r * 0.4124564 + g * 0.3575761 + b * 0.1804375),
                              (r * 0.2126729 + g * 0.7151522 + b * 0.0721750),
                              (r * 0.0193339 + g * 0.1191920 + b * 0.9503041));
        }

        /// <summary>
        /// Converts bytes to HSL with hue in degrees. Each component is rounded to at most two
        /// decimals by formatting and reparsing, then clamped by the HSL constructor. Pure red
        /// (255, 0, 0) gives hue 0, saturation 1 and luminance 0.5; pure blue gives hue 240.
        /// </summary>
        private static HSL RGBtoHSL(int red, int green, int blue)
        {
            double h = 0;
            double s = 0;
            double l = 0;

            double r = (double)red / 255;
            double g = (double)green / 255;
            double b = (double)blue / 255;

            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));

            // When all channels are equal there is no hue, so hue stays 0 and saturation is set to
            // 0 below.
            if (max == min)
            {
                h = 0;
            }
            else if (max == r && g >= b)
            {
                h = 60 * (g - b) / (max - min);
            }
            else if (max == r && g < b)
            {
                // Adding 360 keeps the hue positive when red is the maximum and blue exceeds
                // green; 255, 0, 128 gives about 330.
                h = 60 * (g - b) / (max - min) + 360;
            }
            else if (max == g)
            {
                h = 60 * (b - r) / (max - min) + 120;
            }
            else if (max == b)
            {
                h = 60 * (r - g) / (max - min) + 240;
            }

            l = (max + min) / 2;
            // Saturation divides the spread by max+min for dark colors and by 2-(max+min) for
            // light ones.
            if (l == 0 || max == min)
            {
                s = 0;
            }
            else if (0 < l && l <= 0.5)
            {
                s = (max - min) / (max + min);
            }
            else if (l > 0.5)
            {
                s = (max - min) / (2 - (max + min));
            }

            return new HSL(Double.Parse(String.Format("{0:0.##}", h)), Double.Parse(String.Format("{0:0.##}", s)), Double.Parse(String.Format("{0:0.##}", l)));
        }
        #endregion
    }

    /// <summary>
    /// Marks a property with the KnownColor it corresponds to; ToString gives the enum name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SystemColorNameAttribute : Attribute
    {
        private KnownColor _color;

        public SystemColorNameAttribute(KnownColor color)
        {
            _color = color;
        }

        public KnownColor Color
        {
            get { return _color; }
        }

        public override string ToString()
        {
            return _color.ToString();
        }
    }
}
