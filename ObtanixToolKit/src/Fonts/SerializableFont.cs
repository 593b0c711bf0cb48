using System;
using System.Drawing;
using System.ComponentModel;
using Obtanix.ToolKit.Design;
using System.Windows;

namespace Obtanix.ToolKit.Fonts
{
    /// <summary>
    /// A serializable representation of a Font object.
    /// </summary>
    [Serializable()]
    [Editor(typeof(SerilaizableFontEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public class SerializableFont
    {
        /// <summary>
        /// The default size is in DIPs: 11 px equals 8.25 points.
        /// </summary>
        public const float DefaultFontSizeDIP = 11.0F;
        public const string DefaultFontFamilyName = "Microsoft Sans Serif";

		public SerializableFont()
			: this(DefaultFontFamilyName, new SerializableFontSize(DefaultFontSizeDIP, SerializableFontSize.Units.DipFontSize))
        {
        }

        /// <summary>
        /// CharSet used only if the font is transformed to WinForms font
        /// </summary>
        private readonly byte _gdiCharSet = 1;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fontFamily">The name of the font family.</param>
        public SerializableFont(string fontFamily, SerializableFontSize fontSize)
        {
            // This constructor leaves all style flags false and keeps the charset initializer of
            // 1.
            _fontFamily = fontFamily;
            _fontSize = fontSize;
        }

        /// <summary>
        /// Convenience constructor to get store a Winforms Font object as a SerializableFont
        /// </summary>
        /// <param name="font"></param>
        public SerializableFont(System.Drawing.Font font)
        {
            // WinForms sizes arrive in points and are stored as DIPs. For example, a 9 pt font is
            // stored as 12 DIPs. Sizes outside 1 to 128 points throw ArgumentOutOfRangeException.
            _fontSize = new SerializableFontSize(font.SizeInPoints, SerializableFontSize.Units.GdiFontSize);
            _fontFamily = font.FontFamily.Name;
            _italic = font.Italic;
            _strikethrough = font.Strikeout;
			_bold = font.Bold;
            _underline = font.Underline;
            // The charset is kept only for rebuilding WinFormsFont. Equals does not compare it.
            _gdiCharSet = font.GdiCharSet;
        }

        #region Properties

        private readonly string _fontFamily;
        private readonly SerializableFontSize _fontSize;
        private readonly bool _italic;
        private readonly bool _strikethrough;
        private readonly bool _bold;
        private readonly bool _underline;

        /// <summary>
        /// Family name from FontFamily
        /// </summary>
        public string FontFamily
        {
            get { return _fontFamily;}
        }

        /// <summary>
        /// Font size as either Points (GDI font size) or Pixels (DIP font size)
        /// </summary>
        public SerializableFontSize FontSize
        {
            get { return _fontSize; }
        }

        public bool Bold
        {
            get { return _bold; }
        }

        /// <summary>
        /// Italic boolean from Font
        /// </summary>
        public bool Italic
        {
            get { return _italic; }
        }

        /// <summary>
        /// Strikeout boolean from Font
        /// </summary>
        public bool Strikethrough
        {
            get { return _strikethrough; }
        }

        /// <summary>
        /// Underline boolean from Font
        /// </summary>
        public bool Underline
        {
            get { return _underline; }
        }

        /// <summary>
        /// Generate a Winforms Font object from this SerializableFont
        /// </summary>
        [Browsable(false)]
        public System.Drawing.Font WinFormsFont
        {
            get
            {
                // Creates a new Font on every read. Font is IDisposable, so the caller owns the
                // returned object.
                return new System.Drawing.Font(_fontFamily, _fontSize.AsPoints, WinFormsFontStyle, GraphicsUnit.Point, _gdiCharSet);
            }
        }

        /// <summary>
        /// Resolves Bold, Italic, Strikeout, and Underline into a Winforms FontStyle
        /// </summary>
        [Browsable(false)]
        public System.Drawing.FontStyle WinFormsFontStyle
        {
            get
            {
                System.Drawing.FontStyle style = System.Drawing.FontStyle.Regular;
				if (_bold)
				{
					style = style | System.Drawing.FontStyle.Bold;
				}
                if (_italic)
                {
                    style = style | System.Drawing.FontStyle.Italic;
                }
                if (_strikethrough)
                {
                    style = style | System.Drawing.FontStyle.Strikeout;
                }
                if (_underline)
                {
                    style = style | System.Drawing.FontStyle.Underline;
                }

                return style;
            }
        }

        #endregion

        #region Object Overrides

        public override string ToString()
        {
            // The size is shown in points. For example, the default font gives "Microsoft Sans
            // Serif 8.25".
            return string.Format("{0} {1}", _fontFamily, _fontSize.AsPoints);
        }

        public override bool Equals(object obj)
        {
            SerializableFont other = obj as SerializableFont;
            if (other == null)
            {
                return false;
            }
            else
            {
                // Family names are compared ordinally and case-sensitively. The charset takes no
                // part in equality.
                return _fontFamily.Equals(other._fontFamily)
                    && _fontSize.Equals(other._fontSize)
                    && _bold == other._bold
                    && _italic == other._italic
                    && _strikethrough == other._strikethrough
                    && _underline == other._underline;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
    }

    /// <summary>
    /// Lets a property grid edit a font size as text. The text is read and written in points.
    /// </summary>
    public class SerializableFontSizeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string)) 
                return true;
 
            return base.CanConvertFrom(context,sourceType);
        }
 
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                String s = (value as String).Trim(); 

                // Blank text throws here instead of falling through to the base converter.
                if (s.Length == 0)
                    throw new ArgumentOutOfRangeException("Font Size", "Value cannot be empty"); 
                    
                // its string type only so far
                double v = 0;

                // Parses with the current culture and treats the number as points. For example,
                // "12" gives 16 DIPs. Text that does not parse falls to the base converter, which
                // throws NotSupportedException.
                if (Double.TryParse(s, out v))
                    return new SerializableFontSize(v, SerializableFontSize.Units.GdiFontSize);
            }
 
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
           if (destinationType == null) throw new ArgumentNullException("destinationType"); 
 
           // Uses ToString, so the text is the size in points.
           if (destinationType == typeof(string)) return value.ToString();

            // For all else return its standard form
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// A serializable representation of a font size, stored in device independent
    /// pixels (96 per inch) and convertible to points (72 per inch).
    /// </summary>
    [Serializable()]
    [System.ComponentModel.TypeConverter(typeof(SerializableFontSizeConverter))]
	public class SerializableFontSize
	{
		private const float PointsPerLogicalInch = 72;
		private const float PixelsPerInch = 96;

		#region Constructors
		/// <summary>
		/// Keeps the field initializer of 11 DIPs.
		/// </summary>
		public SerializableFontSize()
		{
		}

		/// <summary>
		/// Always stores DIPs. Only point input is range-checked here. A DIP value is stored as
		/// given and is checked only when it is read as points.
		/// </summary>
		public SerializableFontSize(float fontSize, Units units)
		{   
            if ((units == Units.GdiFontSize))            
                _deviceIndepndtPixels = PointToDip(fontSize);            
            else            
                _deviceIndepndtPixels = fontSize;            
        }

		/// <summary>
		/// The double is narrowed to float before the unit conversion.
		/// </summary>
		public SerializableFontSize(double fontSize, Units units) : this((float)fontSize,units)
		{
		} 
		#endregion
		
		#region Properties
        /// <summary>
        /// Font size in device independent pixels.
        /// </summary>
        private readonly float _deviceIndepndtPixels = SerializableFont.DefaultFontSizeDIP;

        /// <summary>
        /// Font size as Points on a 72 DPI device (all fonts are in terms of 72dpi)
        /// </summary>
        public float AsPoints
		{
            get 
			{ 
				return DipToPoint(_deviceIndepndtPixels); 
			}
        }

		/// <summary>
		/// Raw font units in pixels (WPF)
		/// </summary>
		public float AsPixels
		{
			get
			{
				return _deviceIndepndtPixels;
			}
		}
		#endregion

		private float PointToDip(float fontSizePoints)
		{
			// The limits are in points. 128 pt maps to 128 / 72 * 96 ≈ 170.67 DIPs, the upper
			// limit that DipToPoint accepts.
			if (fontSizePoints < 1 || fontSizePoints > 128)
			{
				throw new ArgumentOutOfRangeException("Font Size", fontSizePoints, "Value must be between 1 and 128");
			}

			return (fontSizePoints / PointsPerLogicalInch) * PixelsPerInch;
		}

		private float DipToPoint(float fontSizePixels)
		{
			// 170.666672 is 128 points in DIPs. The lower limit here is 1 DIP (0.75 pt), while
			// PointToDip requires at least 1 pt (about 1.33 DIPs).
			if (fontSizePixels < 1 || fontSizePixels > 170.666672)
			{
				throw new ArgumentOutOfRangeException("Font Size", fontSizePixels, "Value must be between 1 and 170");
			}

			return (fontSizePixels * PointsPerLogicalInch) / PixelsPerInch;
		}

		#region Font size units enum

		public enum Units
		{
			/// <summary>
			/// GdiFontSize as defined for WinForms text drawing (value as points)
			/// </summary>
            GdiFontSize,

			/// <summary>
			/// DipFontSize as defined for WPF text drawing (value as pixels)
			/// </summary>
			DipFontSize
		}

		#endregion

		#region Object overrides
		public override string ToString()
        {
            return AsPoints.ToString();
        }

        public override bool Equals(object obj)
        {
            SerializableFontSize other = obj as SerializableFontSize;
            if (other == null)
            {
                return false;
            }
			else
			{
				// Compares the stored DIP floats exactly. Sizes built from different units are
				// equal only if the conversion yields the identical float.
				return _deviceIndepndtPixels == other._deviceIndepndtPixels;
			}
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
		#endregion
	}
}
