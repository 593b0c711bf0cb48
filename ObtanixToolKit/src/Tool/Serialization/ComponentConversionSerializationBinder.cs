using System;

namespace Obtanix.ToolKit.Tool.Serialization
{
    public class ComponentConversionSerializationBinder : LegacySerializationBinder
    {
        public ComponentConversionSerializationBinder(int toolSerializationVersion) : base(toolSerializationVersion)
        {
        }

        /// <summary>
        /// Binds to a legacy type that no longer exists based on the type name and the assembly name
        /// </summary>
        /// <param name="assemblyName">The name of the assembly</param>
        /// <param name="typeName">The name of the type</param>
        public override Type BindToType(string assemblyName, string typeName)
        {
            var bindToType = base.BindToType(assemblyName, typeName);
            // Text and enumeration rows both bind to ParameterRowSerializationConverter, so stored
            // rows of either kind come back as converted rows. Every other type keeps the base
            // binding.
            if (bindToType == typeof(TextRowDescriptor) || bindToType == typeof(EnumerationRowDescriptor))
            {
                return typeof(ParameterRowSerializationConverter);
            }
            return bindToType;
        }
    }
}
