/*
 * Builds the property list for an offline editor button descriptor. Alongside the shared button
 * appearance entries, device, size and location, it adds an editor title and two boolean Data
 * flags. All three extra entries are made by private helpers and placed in fixed positions in the
 * list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    internal class OfflineEditorButtonTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        public OfflineEditorButtonTypeDescriptor(OfflineEditorButtonDescriptor descriptor) : 
            base(GetPropertyDescriptors(descriptor))
        {}

        /// <summary>
        /// Returns the allowed properties for <see cref="OfflineEditorButtonDescriptor"/>.
        /// </summary>
        /// <returns>The allowed properties for <see cref="OfflineEditorButtonDescriptor"/>.</returns>
        private static PropertyDescriptorCollection GetPropertyDescriptors(OfflineEditorButtonDescriptor descriptor)
        {
            // The editor title follows the button text, and the two flags follow the device entry,
            // in the order they are listed.
            return new PropertyDescriptorCollection(new List<PropertyDescriptor>
                                                    {
                                                        CreateButtonTextPropertyDescriptor(typeof (OfflineEditorButtonDescriptor), true),
                                                        CreateEditorTitlePropertyDescriptor(),
                                                        CreateButtonTextColorPropertyDescriptor(typeof (OfflineEditorButtonDescriptor), true),
                                                        CreateButtonColorPropertyDescriptor(typeof (OfflineEditorButtonDescriptor), true),
                                                        CreateButtonFontSizePropertyDescriptor(typeof (OfflineEditorButtonDescriptor), true),
                                                        CreateButtonImagePropertyDescriptor(typeof (OfflineEditorButtonDescriptor), false),
                                                        CreateDevicePropertyDescriptor(typeof (OfflineEditorButtonDescriptor)),
                                                        CreateExecuteLockIOAndResetPropertyDescriptor(),
                                                        CreateExecuteSaveValuesPropertyDescriptor(),
                                                        CreateSizePropertyDescriptor(typeof (OfflineEditorButtonDescriptor)),
                                                        CreateLocationPropertyDescriptor(typeof (OfflineEditorButtonDescriptor))
                                                    }.ToArray());
        }

        /// <summary>
        /// Uses the default-display-name helper, so unlike the flag entries no separate display
        /// name is passed; the property is a LocalizedString in Appearance.
        /// </summary>
        private static PropertyDescriptor CreateEditorTitlePropertyDescriptor()
        {
            return CreatePropertyDescriptorDefaultDisplayName(typeof(OfflineEditorButtonDescriptor),
                                                              typeof(LocalizedString),
                                                              "Appearance",
                                                              "EditorTitle",
                                                              "Title for the editor.",
                                                              true,
                                                              null);
        }

        /// <summary>
        /// Exposes only the stored bool; running Lock I/O and Reset when settings load is up to
        /// whatever reads ExecuteLockIOAndReset.
        /// </summary>
        private static PropertyDescriptor CreateExecuteLockIOAndResetPropertyDescriptor()
        {
            return CreatePropertyDescriptor(typeof(OfflineEditorButtonDescriptor),
                                             typeof(bool),
                                             "Data",
                                             "ExecuteLockIOAndReset",
                                             "Execute Lock I/O and Reset",
                                             "Determines if the Lock I/O and Reset commands will be called when loading the settings.",
                                             true,
                                             null,
                                             null,
                                             false);
        }

        /// <summary>
        /// Built with the same arguments as the Lock I/O entry except for name, display name and
        /// description.
        /// </summary>
        private static PropertyDescriptor CreateExecuteSaveValuesPropertyDescriptor()
        {
            return CreatePropertyDescriptor(typeof(OfflineEditorButtonDescriptor),
                                             typeof(bool),
                                             "Data",
                                             "ExecuteSaveValues",
                                             "Execute Save Values",
                                             "Determines if the Save Values command will be called when loading the settings.",
                                             true,
                                             null,
                                             null,
                                             false);
        }
    }
}
