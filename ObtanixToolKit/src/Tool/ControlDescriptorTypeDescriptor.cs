/*
 * Serves a fixed PropertyDescriptorCollection to TypeDescriptor consumers in place of the
 * reflected properties of a component. Static helpers build each PropertyDescriptor with
 * TypeDescriptor.CreateProperty on a given component type and attach category, display name and
 * description attributes, plus smart tag, default value, type converter, read-only, editor or
 * system color attributes when asked for. A derived type can gather these descriptors into a
 * collection and pass it to the constructor or assign it through the protected setter.
 * GetProperties then returns that same collection whatever attribute filter is given. A private
 * wrapper can strip value-changed notifications from any descriptor it wraps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Base type descriptor that serves a fixed PropertyDescriptorCollection in place of reflected
    /// properties, so only the listed properties are shown and serialized.
    /// </summary>
    class ControlDescriptorTypeDescriptor : CustomTypeDescriptor
    {
        public ControlDescriptorTypeDescriptor(PropertyDescriptorCollection propertyDescriptors)
        {
            // The reference is kept as given, so every GetProperties call returns this same
            // collection instance.
            PropertyDescriptors = propertyDescriptors;
        }

        /// <summary>
        /// Derived types using this constructor must set PropertyDescriptors, or GetProperties
        /// returns null.
        /// </summary>
        public ControlDescriptorTypeDescriptor()
        {
        }

        /// <summary>
        /// The protected setter lets a derived type built with the parameterless constructor assign
        /// the collection after base construction.
        /// </summary>
        public PropertyDescriptorCollection PropertyDescriptors { get; protected set; }

        //---------------------------------------------------------------------
        /// <summary>
        /// When called (held in place by being subscribed to <see cref="TypeDescriptionProvider.GetTypeDescriptor(Type, object)"/>)
        /// returns a custom type descriptor to the callee, this one being derived from CustomTypeDescriptor serving up our custom PropertyDescriptorCollection. 
        /// </summary>
        /// <returns></returns>
        public override PropertyDescriptorCollection GetProperties()
        {
            // No parent descriptor is passed to the base constructor, so nothing is merged in from
            // elsewhere and only this collection is reported.
            return PropertyDescriptors;
        }

        /// <summary>
        /// Attribute filters are ignored; the same fixed set is returned for every call.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Delegating keeps both overloads consistent, so a derived type that overrides only
            // the parameterless GetProperties changes both.
            return GetProperties();
        }

        /// <summary>
        /// Each Create method builds a descriptor for a property by name on the given descriptor
        /// type; the name must match a property that type actually has.
        /// </summary>
        protected static PropertyDescriptor CreateIdentifierPropertyDescriptor(Type descriptorType)
        {
            // The trailing true is includeInSmartTag, so Identifier is marked with a
            // SmartTagAttribute.
            return CreatePropertyDescriptorDefaultDisplayName(descriptorType, typeof(LocalizedString), "Appearance", "Identifier",
                "A more descriptive name for the parameter.", true);
        }

        protected static PropertyDescriptor CreateIdentifierPositionPropertyDescriptor(Type descriptorType)
        {
            // The property type is an enum nested in ToolControlViewModelBase, and this property
            // is not placed in the smart tag.
            return CreatePropertyDescriptorDefaultDisplayName(descriptorType, typeof(ToolControlViewModelBase.IdentifierPosition),
                "Layout", "IdentifierPosition", "Specifies the position of the Identifier text.");
        }

        protected static PropertyDescriptor CreateNumberFormatPropertyDescriptor(Type descriptorType)
        {
            return CreatePropertyDescriptorDefaultDisplayName(descriptorType, typeof(NumberFormat), "Appearance", "NumberFormat",
                "Number format for the selected value");
        }

        protected static PropertyDescriptor CreateUnitsPropertyDescriptor(Type descriptorType)
        {
            // Units has the same property type and category as Identifier but is not marked for
            // the smart tag.
            return CreatePropertyDescriptorDefaultDisplayName(descriptorType, typeof(LocalizedString), "Appearance", "Units",
                "Engineering units for the parameter.");
        }

        protected static PropertyDescriptor CreateUpdateContinuouslyPropertyDescriptor(Type descriptorType)
        {
            // The full overload is used so the display name can differ from the property name,
            // with a space added.
            return CreatePropertyDescriptor(descriptorType, typeof(bool), "Behavior", "UpdateContinuously", "Update Continuously", "If set to True, causes the parameter value to be updated at a predefined rate.",
                true);
        }

        protected static PropertyDescriptor CreateReverseLogicPropertyDescriptor(Type descriptorType)
        {
            // The display name equals the property name here, so only the smart tag flag needs the
            // full overload.
            return CreatePropertyDescriptor(descriptorType, typeof(bool), "Behavior", "ReverseLogic", "ReverseLogic", "If set to True, checked means false and unchecked means true.",
                true);
        }

        /// <summary>
        /// Device and parameter name are edited through custom UITypeEditors and are never read
        /// only here.
        /// </summary>
        protected static PropertyDescriptor CreateDevicePropertyDescriptor(Type descriptorType)
        {
            // The named argument skips includeInSmartTag and typeConverterType, which keep their
            // defaults false and null, so no SmartTagAttribute or TypeConverterAttribute is added.
            bool isReadOnly = false; 
            // DeviceNameEditor is registered against the UITypeEditor base type, and the property
            // shows as "Device" in the Data category.
            return CreatePropertyDescriptorCustomEditor(descriptorType, typeof(DeviceName), typeof(DeviceNameEditor), typeof(UITypeEditor),
                "Data", "DeviceName", "Device", "The name of the device that provides the parameter.", isReadOnly: isReadOnly);
        }

        protected static PropertyDescriptor CreateParameterNamePropertyDescriptor(Type descriptorType)
        {
            bool isReadOnly = false;
            // Unlike the device descriptor, includeInSmartTag is true here, so the parameter name
            // also gets a SmartTagAttribute.
            return CreatePropertyDescriptorCustomEditor(descriptorType, typeof(ParameterName), typeof(FilteredParameterDescriptorEditor), typeof(UITypeEditor),
                "Data", "ParameterName", "Parameter Name",
                "The name of the parameter associated with this component. The name is hiearchical and the parts of the name are separated with a period ('.').  " +
                "Periods within a name are represented with two periods ('..'). Parameter names are defined by the device application.", true, isReadOnly: isReadOnly);
        }

        protected static PropertyDescriptor CreateSizePropertyDescriptor(Type descriptorType)
        {
            // Size and Point here are the System.Drawing types imported at the top of the file.
            return CreatePropertyDescriptorDefaultDisplayName(descriptorType, typeof(Size), "Layout", "Size", "The size of the control in pixels.");
        }

        protected static PropertyDescriptor CreateLocationPropertyDescriptor(Type descriptorType)
        {
            return CreatePropertyDescriptorDefaultDisplayName(descriptorType, typeof(Point), "Layout", "Location",
                "The coordinates of the upper-left corner of the control relative to the upper left corner of its container.");
        }

        /// <summary>
        /// The button helpers default includeInSmartTag to false, so the caller decides whether
        /// each property gets a SmartTagAttribute.
        /// </summary>
        protected static PropertyDescriptor CreateButtonTextPropertyDescriptor(Type descriptorType, bool includeInSmartTag = false)
        {
            return CreatePropertyDescriptor(descriptorType, typeof(LocalizedString), "Appearance", "ButtonText", "Button Text", "Text for the button.", includeInSmartTag);
        }

        protected static PropertyDescriptor CreateButtonTextColorPropertyDescriptor(Type descriptorType, bool includeInSmartTag = false)
        {
            // The property name is "TextColor", which differs from the helper name, and that
            // string must match the component's actual property.
            return CreatePropertyDescriptor(descriptorType, typeof(SerializableColor), "Appearance", "TextColor", "Text Color", "Color of the button text.", includeInSmartTag);
        }

        protected static PropertyDescriptor CreateButtonColorPropertyDescriptor(Type descriptorType, bool includeInSmartTag = false)
        {
            return CreatePropertyDescriptor(descriptorType, typeof(SerializableColor), "Appearance", "ButtonColor", "Button Color", "Color of the button.", includeInSmartTag);
        }

        protected static PropertyDescriptor CreateButtonFontSizePropertyDescriptor(Type descriptorType, bool includeInSmartTag = false)
        {
            return CreatePropertyDescriptor(descriptorType, typeof(SerializableFontSize), "Appearance", "FontSize", "Font Size",
                "The font point size for the text on the button.", includeInSmartTag);
        }

        protected static PropertyDescriptor CreateButtonImagePropertyDescriptor(Type descriptorType, bool includeInSmartTag = false)
        {
            bool isReadOnly = false;
            // Image is edited through ImagePropertyEditor, and the smart tag flag is passed
            // straight through from the caller.
            return CreatePropertyDescriptorCustomEditor(descriptorType, typeof(Image), typeof(ImagePropertyEditor), typeof(UITypeEditor),
                "Appearance", "Image", "Image", "The image displayed on the button.", includeInSmartTag, isReadOnly: isReadOnly);
        }

        /// <summary>
        /// Adds a SystemColorNameAttribute carrying the default color to the usual category, name
        /// and description attributes.
        /// </summary>
        protected static PropertyDescriptor CreateColoredPropertyDescriptor(Type descriptorType, string category, string propertyName, 
            string displayName, string description, KnownColor defaultColor, bool includeInSmartTag = false)
        {
            // No default value, converter or read-only flag is passed, so the list holds category,
            // display name, description and, if asked, a SmartTagAttribute.
            var attributes = CreatePropertyAttributes(category, displayName, description, includeInSmartTag);
            // The color attribute is appended after the standard ones.
            attributes.Add(new SystemColorNameAttribute(defaultColor));
            // The property type is always SerializableColor, whichever color is given as the
            // default.
            return TypeDescriptor.CreateProperty(descriptorType, propertyName, typeof (SerializableColor), attributes.ToArray());
        }

        protected static PropertyDescriptor CreatePropertyDescriptor(Type componentType, Type propertyType, 
            string category, string propertyName, string displayName, string description, bool includeInSmartTag = false, object defaultValue = null,
            Type typeConverterType = null, bool isReadOnly = false)
        {
            var attributes = CreatePropertyAttributes(category, displayName, description, includeInSmartTag, defaultValue, typeConverterType, isReadOnly);
            // The attribute array is attached to the new descriptor for the named property of
            // componentType.
            return TypeDescriptor.CreateProperty(componentType, propertyName, propertyType, attributes.ToArray());
        }

        /// <summary>
        /// Category, display name and description are always added; the other attributes only when
        /// asked for. A null default value adds no DefaultValueAttribute, so null cannot serve as a
        /// default.
        /// </summary>
        protected static List<Attribute> CreatePropertyAttributes(string category, string displayName, string description, 
            bool includeInSmartTag = false, object defaultValue = null, Type typeConverterType = null, bool isReadOnly = false)
        {
            var attributes = new List<Attribute>();
            attributes.Add(new CategoryAttribute(category));
            attributes.Add(new DisplayNameAttribute(displayName));
            attributes.Add(new DescriptionAttribute(description));
            // For example, a false flag adds nothing, so the property gets no SmartTagAttribute.
            if (includeInSmartTag)
                attributes.Add(new SmartTagAttribute());
            // A boxed value such as false is not null, so DefaultValueAttribute(false) is added;
            // only a null argument adds nothing.
            if (defaultValue != null)
                attributes.Add(new DefaultValueAttribute(defaultValue));
            if(typeConverterType != null)
                attributes.Add(new TypeConverterAttribute(typeConverterType));
            // With isReadOnly false no ReadOnlyAttribute is added at all, rather than
            // ReadOnlyAttribute(false).
            if(isReadOnly)
                attributes.Add(new ReadOnlyAttribute(true));
            return attributes;
        }

        /// <summary>
        /// Display name equals the property name, for example "Size" shows as "Size".
        /// </summary>
        protected static PropertyDescriptor CreatePropertyDescriptorDefaultDisplayName(Type componentType, Type propertyType, 
            string category, string propertyName, string description, bool includeInSmartTag = false, object defaultValue = null,
            bool suppressPropertyChanged = false)
        {
            // propertyName is passed twice, once as the name and once as the display name.
            PropertyDescriptor descriptor = CreatePropertyDescriptor(componentType, propertyType, category, propertyName, propertyName, description, includeInSmartTag, defaultValue);
            // Wrapping happens only when suppressPropertyChanged is true, and no helper in this
            // class passes true.
            return suppressPropertyChanged ? new NoChangeEventsPropertyDescriptor(descriptor) : descriptor;
        }

        /// <summary>
        /// Hands everything to the wrapped descriptor but raises and accepts no value-changed notifications.
        /// </summary>
        private class NoChangeEventsPropertyDescriptor : PropertyDescriptor
        {
            private readonly PropertyDescriptor _inner;

            /// <summary>
            /// The base(inner) constructor copies the name and attributes of the wrapped
            /// descriptor, so category, display name and the rest carry over unchanged.
            /// </summary>
            public NoChangeEventsPropertyDescriptor(PropertyDescriptor inner) : base(inner)
            {
                _inner = inner;
            }

            /// <summary>
            /// Type information, read-only state, value access, reset and serialization checks are
            /// all forwarded unchanged to the wrapped descriptor.
            /// </summary>
            public override Type ComponentType => _inner.ComponentType;
            public override Type PropertyType => _inner.PropertyType;
            public override bool IsReadOnly => _inner.IsReadOnly;
            /// <summary>
            /// Reporting false tells consumers of the descriptor not to expect change notifications
            /// for this property.
            /// </summary>
            public override bool SupportsChangeEvents => false;
            public override bool CanResetValue(object component) => _inner.CanResetValue(component);
            public override object GetValue(object component) => _inner.GetValue(component);
            public override void ResetValue(object component) => _inner.ResetValue(component);
            public override void SetValue(object component, object value) => _inner.SetValue(component, value);
            public override bool ShouldSerializeValue(object component) => _inner.ShouldSerializeValue(component);
            /// <summary>
            /// Handlers are dropped without being stored, which matches the empty
            /// RemoveValueChanged below.
            /// </summary>
            public override void AddValueChanged(object component, EventHandler handler) { }
            public override void RemoveValueChanged(object component, EventHandler handler) { }
        }

        /// <summary>
        /// Builds its own attribute list because it takes an editor and no default value.
        /// </summary>
        protected static PropertyDescriptor CreatePropertyDescriptorCustomEditor(Type componentType, Type propertyType, 
            Type editorType, Type editorBaseType, string category, string propertyName, string displayName, string description, 
            bool includeInSmartTag = false, Type typeConverterType = null, bool isReadOnly = false)
        {
            var attributes = new List<Attribute>();
            attributes.Add(new CategoryAttribute(category));
            attributes.Add(new DisplayNameAttribute(displayName));
            attributes.Add(new DescriptionAttribute(description));
            // The editor type and its base type both come from the caller; every caller in this
            // class passes UITypeEditor as the base.
            attributes.Add(new EditorAttribute(editorType, editorBaseType));
            if (includeInSmartTag)
                attributes.Add(new SmartTagAttribute());
            if (typeConverterType != null)
                attributes.Add(new TypeConverterAttribute(typeConverterType));
            if (isReadOnly)
                attributes.Add(new ReadOnlyAttribute(true));
            // Every attribute here is built directly in this method, and none comes from
            // CreatePropertyAttributes.
            return TypeDescriptor.CreateProperty(componentType, propertyName, propertyType, attributes.ToArray());
        }

    }
}
