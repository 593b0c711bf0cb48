/*
 * Builds the list of properties a property grid shows for an enumeration view descriptor, and
 * hands it to the base type descriptor at construction. Common entries come from base-class
 * factory helpers that take the descriptor type, while the identifier position and enumeration
 * entries use local factories. Which entries appear depends on two checks made once, when the type
 * descriptor is built: localization support for the Enumeration entry, and whether the view sits
 * inside a parameter group for the layout entries. The order of the Add calls is the order of the
 * resulting collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using Obtanix.Localize;

namespace Obtanix.ToolKit.Tool.EnumerationView
{
    internal class EnumerationViewDescriptorTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public EnumerationViewDescriptorTypeDescriptor(EnumerationViewDescriptor descriptor) :
            base(GetPropertyDescriptors(descriptor))
        {
        }

        private static PropertyDescriptorCollection GetPropertyDescriptors(EnumerationViewDescriptor descriptor)
        {
            var results = new List<PropertyDescriptor>();

            results.Add(CreateIdentifierPropertyDescriptor(typeof(EnumerationViewDescriptor)));
            results.Add(CreateUnitsPropertyDescriptor(typeof(EnumerationViewDescriptor)));
            // Both must hold: without an assigned localization add-in, or with an enumeration that
            // cannot localize, no Enumeration entry is offered.
            if (LocalizationProvider.AddInAssigned && descriptor.Enumeration.CanLocalize)
                results.Add(CreateEnumerationPropertyDescriptor());
            results.Add(CreateUpdateContinuouslyPropertyDescriptor(typeof(EnumerationViewDescriptor)));
            results.Add(CreateDevicePropertyDescriptor(typeof(EnumerationViewDescriptor)));
            results.Add(CreateParameterNamePropertyDescriptor(typeof(EnumerationViewDescriptor)));
            // Inside a parameter group the group sets each row's margin and height and clears its
            // size and location bindings, so identifier position, size and location are offered
            // only for free-standing views.
            if (!descriptor.IsParentedBy(typeof(ParameterGroupDescriptor)))
            {
                results.Add(CreateIdentifierPositionPropertyDescriptor());
                results.Add(CreateSizePropertyDescriptor(typeof(EnumerationViewDescriptor)));
                results.Add(CreateLocationPropertyDescriptor(typeof(EnumerationViewDescriptor)));
            }

            return new PropertyDescriptorCollection(results.ToArray());
        }

        private static PropertyDescriptor CreateIdentifierPositionPropertyDescriptor()
        {
            // Registered against EnumerationViewDescriptor under Layout, with a property type
            // taken from ToolControlViewModelBase.
            return CreatePropertyDescriptorDefaultDisplayName
            (
                typeof(EnumerationViewDescriptor), typeof(ToolControlViewModelBase.IdentifierPosition), "Layout",
                "IdentifierPosition", "Specifies the position of the Identifier text.", false, null
            );
        }
        private static PropertyDescriptor CreateEnumerationPropertyDescriptor()
        {
            return CreatePropertyDescriptorDefaultDisplayName
            (
                typeof(EnumerationViewDescriptor), typeof(LocalizedEnumeration), "Appearance", "Enumeration",
                "Localization indices for the enumeration.", false, null
            );
        }
    }
}
