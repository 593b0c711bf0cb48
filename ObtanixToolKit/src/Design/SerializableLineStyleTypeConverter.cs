/*
 * A type converter that shows every LineStyle value as an exclusive drop-down list of
 * SerializableLineStyle items. Values are converted to text with ToString, and text is parsed back
 * case-insensitively.
 */
namespace Obtanix.ToolKit.Design
{
   using System;
   using System.Collections;
   using System.ComponentModel;
   using System.Globalization;
   using Obtanix.ToolKit.LineStyles;

   public class SerializableLineStyleTypeConverter : StringConverter
   {
      /// <summary>
      /// Built on first request and then reused for the life of this converter instance.
      /// </summary>
      private StandardValuesCollection _values;

      public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
      {
         // Only strings can be converted from. Other source types are refused without deferring to
         // the base.
         return sourceType == typeof(string);
      }

      public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
      {
         return true;
      }

      public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
      {
         return true;
      }

      public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
      {
         if (destinationType == typeof(string))
         {
            // A null value throws here, because ToString is called on it.
            return value.ToString();
         }
         return base.ConvertTo(context, culture, value, destinationType);
      }

      public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
      {
         if (value is string && !string.IsNullOrEmpty((string)value))
         {
            try
            {
               var stringValue = (string)value;
               // Parsing ignores case, so "solid" gives a SerializableLineStyle wrapping
               // LineStyle.Solid. Enum.Parse also accepts numeric text.
               return new SerializableLineStyle((LineStyle)Enum.Parse(typeof(LineStyle), stringValue, true));
            }
            catch (Exception e)
            {
               // A name that is not a LineStyle member makes Enum.Parse throw, and that error is
               // wrapped here as a FormatException with the original as its inner exception.
               throw new FormatException(string.Format("Unable to convert {0} to the proper LineStyle enumeration value.", (string)value), e);
            }
         }
         // A null, empty or non-string value returns the bare enum LineStyle.Solid, not a
         // SerializableLineStyle as the parse path does.
         return LineStyle.Solid;
      }

      public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
      {
         if (_values == null)
         {
            var list = new ArrayList();
            // Enum.GetValues lists the members in order of their underlying values, which sets the
            // order of the drop-down list.
            foreach (LineStyle ls in Enum.GetValues(typeof(LineStyle)))
            {
               list.Add(new SerializableLineStyle(ls));
            }
            _values = new StandardValuesCollection(list);
         }

         return _values;
      }
   }
}
