using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// A named item of a SID document: a parameter, array, lookup table, structure, function, event status or logic manager.
    /// </summary>
    public interface IParameterDescriptor
    {
        ParameterName Name { get; }
        bool IsHidden { get; }
    }
}
