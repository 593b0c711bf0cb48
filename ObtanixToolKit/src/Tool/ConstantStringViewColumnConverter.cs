/*
 * Supplies the properties of the value being edited, leaving out the one named ConstantStrings
 * whenever no localization add-in is assigned, so the designer lists it only when localization is
 * available.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics.CodeAnalysis;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The ConstantStringViewColumnConverter class hides the ConstantStrings property when no localization add-in is assigned.
    /// </summary>
    internal class ConstantStringViewColumnConverter : TypeConverter
    {
        /// <summary/>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary/>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // The value's full property set is fetched first and returned unchanged when an add-in
            // is assigned.
            PropertyDescriptorCollection propertyDescriptorCollection = TypeDescriptor.GetProperties(value, attributes);
            if (LocalizationProvider.AddInAssigned)
            {
                return propertyDescriptorCollection;
            }
            // Without an add-in, a new collection receives every property except ConstantStrings;
            // the name comparison is exact and case-sensitive.
            PropertyDescriptorCollection filteredPropertyCollection = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor property in propertyDescriptorCollection)
            {
                if (!property.Name.Equals("ConstantStrings"))
                {
                    filteredPropertyCollection.Add(property);
                }
            }
            return filteredPropertyCollection;
        }
    }
}
