// Tool components bound to a device parameter.
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess.Serialization
{
    public interface IParameterAssociate
    {
        ParameterName ParameterName { get; set; }
    }
}
