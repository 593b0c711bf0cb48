/*
 * Builds the property grid entries for a numeric view descriptor and passes them to the base type
 * descriptor at construction. The list starts with identifier, number format and units, then adds
 * entries depending on the descriptor: an Enumeration entry when localization is available, four
 * spin-button entries when the value is writable, and layout entries when the view is not inside a
 * parameter group. Shared entries come from base-class helpers keyed by NumericViewDescriptor; the
 * spin-button and enumeration entries come from local factories that all use the
 * default-display-name factory. The order of the Add calls fixes the order of the collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool.NumericView
{
    internal class NumericViewDescriptorTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public NumericViewDescriptorTypeDescriptor(NumericViewDescriptor descriptor) :
            base(GetPropertyDescriptors(descriptor))
        {
        }

        private static PropertyDescriptorCollection GetPropertyDescriptors(NumericViewDescriptor descriptor)
        {
            var results = new List<PropertyDescriptor>();

            results.Add(CreateIdentifierPropertyDescriptor(typeof(NumericViewDescriptor)));
            results.Add(CreateNumberFormatPropertyDescriptor(typeof(NumericViewDescriptor)));
            results.Add(CreateUnitsPropertyDescriptor(typeof(NumericViewDescriptor)));
            // Both the add-in and the enumeration's ability to localize are required; if either is
            // missing the entry is left out.
            if (LocalizationProvider.AddInAssigned && descriptor.Enumeration.CanLocalize)
                results.Add(CreateEnumerationPropertyDescriptor());

            // For a read-only descriptor all four spin-button entries are omitted together, so the
            // grid shows none of the increment settings.
            if (!descriptor.ReadOnly)
            {
                results.Add(CreateAllowFastIncrementPropertyDescriptor());
                results.Add(CreateAllowSlowIncrementPropertyDescriptor());
                results.Add(CreateFastIncrementPercentagePropertyDescriptor());
                results.Add(CreateSlowIncrementPercentagePropertyDescriptor());
            }
            results.Add(CreateUpdateContinuouslyPropertyDescriptor(typeof(NumericViewDescriptor)));
            results.Add(CreateDevicePropertyDescriptor(typeof(NumericViewDescriptor)));
            results.Add(CreateParameterNamePropertyDescriptor(typeof(NumericViewDescriptor)));

            // Inside a parameter group the group sets each row's height and margin and clears its
            // size and location bindings, so these layout entries appear only for free-standing
            // views.
            if (!descriptor.IsParentedBy(typeof(ParameterGroupDescriptor)))
            {
                // Unlike the enumeration view, identifier position here comes from the shared base
                // helper with the descriptor type passed in.
                results.Add(CreateIdentifierPositionPropertyDescriptor(typeof(NumericViewDescriptor)));
                results.Add(CreateSizePropertyDescriptor(typeof(NumericViewDescriptor)));
                results.Add(CreateLocationPropertyDescriptor(typeof(NumericViewDescriptor)));
            }
            return new PropertyDescriptorCollection(results.ToArray());
        }

        /// <summary>
        /// Grouped under Behavior with a bool type; it differs from the slow variant only in its
        /// name and description.
        /// </summary>
        private static PropertyDescriptor CreateAllowFastIncrementPropertyDescriptor()
        {
            return CreatePropertyDescriptorDefaultDisplayName
            (
                typeof(NumericViewDescriptor), typeof(bool), "Behavior", "AllowFastIncrement",
                "Determines if the fast increment spin buttons are visible.", false, false
            );
        }
        private static PropertyDescriptor CreateAllowSlowIncrementPropertyDescriptor()
        {
            return CreatePropertyDescriptorDefaultDisplayName
            (
                typeof(NumericViewDescriptor), typeof(bool), "Behavior", "AllowSlowIncrement",
                "Determines if the slow increment spin buttons are visible.", false, false
            );
        }
        /// <summary>
        /// Typed uint under Behavior; the final argument is 10u here and 1u for the slow
        /// percentage, a ratio of ten to one between the two entries.
        /// </summary>
        private static PropertyDescriptor CreateFastIncrementPercentagePropertyDescriptor()
        {
            return CreatePropertyDescriptorDefaultDisplayName
            (
                typeof(NumericViewDescriptor), typeof(uint), "Behavior", "FastIncrementPercentage",
                "Defines the speed that the fast spin button will increment/decrement the value, expressed as a percentage.", 
                false, 10u
            );
        }
        private static PropertyDescriptor CreateSlowIncrementPercentagePropertyDescriptor()
        {
            return CreatePropertyDescriptorDefaultDisplayName
            (
                typeof(NumericViewDescriptor), typeof(uint), "Behavior", "SlowIncrementPercentage",
                "Defines the speed that the slow spin button will increment/decrement the value, expressed as a percentage.", 
               false, 1u
            );
        }
        /// <summary>
        /// Same entry as the enumeration view's, but registered against NumericViewDescriptor so it
        /// belongs to the numeric view type.
        /// </summary>
        private static PropertyDescriptor CreateEnumerationPropertyDescriptor()
        {
            return CreatePropertyDescriptorDefaultDisplayName
            (
                typeof(NumericViewDescriptor), typeof(LocalizedEnumeration), "Appearance", "Enumeration",
                "Localization indices for the enumeration.", false, null
            );
        }
    }
}
