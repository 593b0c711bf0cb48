using System.Collections.Generic;

namespace Obtanix.Sid
{
    /// <summary>
    /// Receives the differences found by SidDocument.Compare.
    /// </summary>
    public interface ISidDifferencesCallback
    {
        void ParameterRemoved(IParameterDescriptor otherParameterDescriptor);
        void ParameterAdded(IParameterDescriptor referenceParameterDescriptor);
        void ParameterChanged(IParameterDescriptor referenceParameterDescriptor, IParameterDescriptor otherParameterDescriptor, IEnumerable<ParameterDifferenceType> differences);
    }
}
