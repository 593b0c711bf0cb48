/*
 * Passes the version to DocumentSerializationContext and reports ShouldConvertComponents as true
 * for every instance of this context.
 */
using Obtanix.DataAccess.Serialization;

namespace Obtanix.ToolKit.Tool.Serialization
{
    public class ComponentConversionContext : DocumentSerializationContext
    {
        public ComponentConversionContext(int version) : base(version)
        {
        }

        public override bool ShouldConvertComponents
        {
            get
            {
                return true;
            }
        }
    }
}
