/*
 * Supplies the property grid descriptors for a run button descriptor: text, text color, button
 * color, font size and image, then the command, its arguments, size and location. The button
 * entries come from inherited helpers keyed by RunButtonDescriptor with a boolean flag, while the
 * two command entries are built locally with a multiline string editor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Provides the property descriptors for a <see cref="RunButtonDescriptor"/>.
    /// </summary>
    internal class RunButtonTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        /// <summary>
        /// The static builder runs before the base constructor, which receives the collection it
        /// returns.
        /// </summary>
        public RunButtonTypeDescriptor(RunButtonDescriptor descriptor)
            : base(GetPropertyDescriptors(descriptor)) { }

        /// <summary>
        /// Provides the property descriptors for this type descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor to get the descriptor for.</param>
        private static PropertyDescriptorCollection GetPropertyDescriptors(RunButtonDescriptor descriptor)
        {
            return new PropertyDescriptorCollection(
                new List<PropertyDescriptor>
                {
                    CreateButtonTextPropertyDescriptor(typeof(RunButtonDescriptor), true),
                    CreateButtonTextColorPropertyDescriptor(typeof(RunButtonDescriptor), true),
                    CreateButtonColorPropertyDescriptor(typeof(RunButtonDescriptor), true),
                    CreateButtonFontSizePropertyDescriptor(typeof(RunButtonDescriptor), true),
                    CreateButtonImagePropertyDescriptor(typeof(RunButtonDescriptor), false),
                    CreateCommandPropertyDescriptor(),
                    CreateCommandArgumentsPropertyDescriptor(),
                    CreateSizePropertyDescriptor(typeof(RunButtonDescriptor)),
                    CreateLocationPropertyDescriptor(typeof(RunButtonDescriptor))
                }.ToArray());
        }

        /// <summary>
        /// Command is a string edited through MultilineStringEditor, registered as a UITypeEditor;
        /// null fills the slot where the static image descriptor passes a converter type.
        /// </summary>
        private static PropertyDescriptor CreateCommandPropertyDescriptor()
        {
            return CreatePropertyDescriptorCustomEditor(typeof(RunButtonDescriptor), typeof(string), typeof(MultilineStringEditor), typeof(UITypeEditor),
                "Data", "Command", "Command",
                "URI/Process to be run.", true, null, false);
        }

        /// <summary>
        /// CommandArguments uses the same editor and flags as Command; its description marks it as
        /// optional.
        /// </summary>
        private static PropertyDescriptor CreateCommandArgumentsPropertyDescriptor()
        {
            return CreatePropertyDescriptorCustomEditor(typeof(RunButtonDescriptor), typeof(string), typeof(MultilineStringEditor), typeof(UITypeEditor),
                "Data", "CommandArguments", "Command Arguments",
                "Process arguments (optional).", true, null, false);
        }
    }
}
