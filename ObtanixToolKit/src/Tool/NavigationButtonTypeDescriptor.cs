/*
 * Builds the property list for a navigation button descriptor: text, text color, button color,
 * font size, image, the target page, size and location. As a side effect, the constructor stores
 * the pages view model on the descriptor itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit;

namespace Obtanix.ToolKit.Tool
{
    internal class NavigationButtonTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public NavigationButtonTypeDescriptor(NavigationButtonDescriptor descriptor, PagesViewModel pagesViewModel) : 
            base(GetPropertyDescriptors(descriptor))
        {
            // Runs after the base constructor, so GetPropertyDescriptors has already built the
            // list before the descriptor receives the pages view model.
            descriptor.PagesViewModel = pagesViewModel;
        }

        private static PropertyDescriptorCollection GetPropertyDescriptors(NavigationButtonDescriptor descriptor)
        {
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
                                                    {
                                                        CreateButtonTextPropertyDescriptor(typeof (NavigationButtonDescriptor), true),
                                                        CreateButtonTextColorPropertyDescriptor(typeof (NavigationButtonDescriptor), true),
                                                        CreateButtonColorPropertyDescriptor(typeof (NavigationButtonDescriptor), true),
                                                        CreateButtonFontSizePropertyDescriptor(typeof (NavigationButtonDescriptor), true),
                                                        CreateButtonImagePropertyDescriptor(typeof (NavigationButtonDescriptor), false),
                                                        CreatePagePropertyDescriptor(),
                                                        CreateSizePropertyDescriptor(typeof (NavigationButtonDescriptor)),
                                                        CreateLocationPropertyDescriptor(typeof (NavigationButtonDescriptor))
                                                    }.ToArray());
        }

        /// <summary>
        /// The target page is stored as the Guid property PageGuid in the Behavior category and
        /// shown as "Page"; PageEditor is its UITypeEditor and PageGuidConverter is passed
        /// alongside it.
        /// </summary>
        private static PropertyDescriptor CreatePagePropertyDescriptor()
        {
            return CreatePropertyDescriptorCustomEditor(typeof (NavigationButtonDescriptor),
                                                        typeof (Guid),
                                                        typeof (PageEditor),
                                                        typeof (UITypeEditor),
                                                        "Behavior",
                                                        "PageGuid",
                                                        "Page",
                                                        "The page navigated to when the button is selected.",
                                                        true,
                                                        typeof (PageGuidConverter),
                                                        false);
        }
    }
}
