/*
 * A XAML markup extension that returns every value of the enum type given by constructor argument
 * or EnumType property, for example as a list's items.
 */
using System;
using System.Windows.Markup;

namespace Obtanix.ToolKit.WpfUtility
{
   [MarkupExtensionReturnType(typeof(object[]))]
   public class EnumerationExtension : MarkupExtension
   {
      public EnumerationExtension()
      {
      }

      public EnumerationExtension(Type enumType)
      {
         EnumType = enumType;
      }

      /// <summary>
      /// Lets XAML pass the type positionally, so the constructor form and the property form both
      /// fill EnumType.
      /// </summary>
      [ConstructorArgument("enumType")]
      public Type EnumType { get; set; }

      public override object ProvideValue(IServiceProvider serviceProvider)
      {
         if (EnumType == null)
            throw new ArgumentException("The enum type is not set");

         return Enum.GetValues(EnumType);
      }
   }
}
