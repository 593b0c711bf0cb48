/*
 * Supplies the properties of the value being edited, leaving out the one named Enumeration
 * whenever no localization add-in is assigned, so that property appears only when localization is
 * available.
 */
using System;
using System.ComponentModel;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The EnumerationRowConverter class hides the Enumeration property when no localization add-in is assigned.
    /// </summary>
    internal class EnumerationRowConverter : TypeConverter
    {
        /// <summary/>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary/>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection propertyDescriptorCollection = TypeDescriptor.GetProperties(value, attributes);
            // With an add-in assigned, the full property set is returned unchanged.
            if (LocalizationProvider.AddInAssigned)
            {
                return propertyDescriptorCollection;
            }
            PropertyDescriptorCollection filteredPropertyCollection = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor property in propertyDescriptorCollection)
            {
                // Only a property named exactly Enumeration is dropped; every other property is
                // kept.
                if (!property.Name.Equals("Enumeration"))
                {
                    filteredPropertyCollection.Add(property);
                }
            }
            return filteredPropertyCollection;
        }
    }
}
