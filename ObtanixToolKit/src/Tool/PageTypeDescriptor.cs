/*
 * Describes a page to the property grid with two entries: its localized Name and its Visibility
 * Configuration. The visibility value is not stored on the Page. It is read and written per page
 * through the pages view model's current view by DynamicPagePropertyDescriptor, a nested
 * descriptor that forwards to getter and setter delegates. Because those delegates are instance
 * methods that need the pages view model, the list is built after construction rather than passed
 * to the base constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using Obtanix.Localize;
using Obtanix.ToolKit;

namespace Obtanix.ToolKit.Tool
{
    internal class PageTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        private readonly PagesViewModel _pagesViewModel;

        /// <summary>
        /// The field must be assigned before GetPropertyDescriptors runs, since the visibility
        /// delegates it creates read _pagesViewModel.
        /// </summary>
        public PageTypeDescriptor(Page descriptor, PagesViewModel pagesViewModel)
        {
            _pagesViewModel = pagesViewModel;
            PropertyDescriptors = GetPropertyDescriptors(descriptor);
        }

        private PropertyDescriptorCollection GetPropertyDescriptors(Page descriptor)
        {
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
                                                    {
                                                        CreatePageNamePropertyDescriptor(),
                                                        CreateVisibilityConfigurationPropertyDescriptor()
                                                    }.ToArray());

        }

        /// <summary>
        /// Name is a LocalizedString with an empty description.
        /// </summary>
        private static PropertyDescriptor CreatePageNamePropertyDescriptor()
        {
            return CreatePropertyDescriptor(typeof (Page),
                                            typeof (LocalizedString),
                                            "Appearance",
                                            "Name",
                                            "Name",
                                            string.Empty,
                                            false,
                                            null,
                                            null,
                                            false);
        }

        private PropertyDescriptor CreateVisibilityConfigurationPropertyDescriptor()
        {
            // Attributes are assembled by hand here because this entry does not go through the
            // shared helpers; the editor attribute makes PageVisibilityConfigurationEditor the
            // UITypeEditor.
            var attributes = new List<Attribute>
                             {
                                 new CategoryAttribute("Appearance"),
                                 new DisplayNameAttribute("Visibility Configuration"),
                                 new DescriptionAttribute("Parameter value page visibility configuration."),
                                 new EditorAttribute(typeof (PageVisibilityConfigurationEditor), typeof (UITypeEditor))
                             };

            return new DynamicPagePropertyDescriptor<PagesVisibilityConfiguration>("VisibilityConfiguration",
                                                                                   GetVisibilityConfiguration,
                                                                                   SetPagesVisibilityConfiguration,
                                                                                   attributes.ToArray());
        }

        /// <summary>
        /// Without a pages view model the grid shows null; otherwise the current view supplies this
        /// page's configuration.
        /// </summary>
        private PagesVisibilityConfiguration GetVisibilityConfiguration(Page currentPage)
        {
            return _pagesViewModel == null ? null : _pagesViewModel.CurrentView.GetPagesVisibilityConfiguration(currentPage);
        }

        private void SetPagesVisibilityConfiguration(Page currentPage, PagesVisibilityConfiguration value)
        {
            // Writes through to the current view; the Page object itself is left unchanged.
            _pagesViewModel.CurrentView.UpdatePagesVisibilityConfiguration(currentPage, value);
        }

        /// <summary>
        /// A property descriptor whose value lives outside the component and is reached through a
        /// getter and setter taking the Page.
        /// </summary>
        private class DynamicPagePropertyDescriptor<TProperty> : PropertyDescriptor
        {
            private readonly Func<Page, TProperty> _getter;
            private readonly Action<Page, TProperty> _setter;
            private readonly string _propertyName;

            public DynamicPagePropertyDescriptor(String propertyName, Func<Page, TProperty> getter, Action<Page, TProperty> setter, Attribute[] attributes)
                : base(propertyName, attributes ?? new Attribute[] { })
            {
                _setter = setter;
                _getter = getter;
                _propertyName = propertyName;
            }

            public override bool Equals(object obj)
            {
                // Equality is by property name alone, so two instances with the same name compare
                // equal whatever their delegates; GetHashCode uses the same name, which keeps the
                // two consistent.
                DynamicPagePropertyDescriptor<TProperty> other = obj as DynamicPagePropertyDescriptor<TProperty>;
                return other != null && other._propertyName.Equals(_propertyName);
            }

            public override int GetHashCode()
            {
                return _propertyName.GetHashCode();
            }

            public override bool CanResetValue(object component)
            {
                // Reports that reset is unavailable; ResetValue itself would set
                // default(TProperty), which is null for PagesVisibilityConfiguration.
                return false;
            }

            public override Type ComponentType
            {
                get { return typeof (Page); }
            }

            public override object GetValue(object component)
            {
                // The component is cast to Page, so any other component type throws
                // InvalidCastException.
                return _getter((Page) component);
            }

            public override Type PropertyType
            {
                get { return typeof (TProperty); }
            }

            public override void ResetValue(object component)
            {
                SetValue(component, default(TProperty));
            }

            public override void SetValue(object component, object value)
            {
                _setter((Page)component, (TProperty)value);
            }

            public override bool ShouldSerializeValue(object component)
            {
                // Always reports the value as worth serializing, whatever it holds.
                return true;
            }

            public override bool IsReadOnly
            {
                get { return false; }
            }
        }
    }
}
