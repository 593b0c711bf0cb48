/*
 * Collects the kinds of change reported for parameters present on both sides of a SID comparison.
 * ParameterChanged is the only supported callback; a report of an added or removed parameter
 * throws NotSupportedException.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obtanix.Sid
{
    internal class SidDifferenceCallback : ISidDifferencesCallback
    {
        private List<ParameterDifferenceType> _differences = new List<ParameterDifferenceType>();
        /// <summary>
        /// Distinct runs on each enumeration, so repeated kinds collapse and kinds added by later
        /// calls still appear.
        /// </summary>
        public IEnumerable<ParameterDifferenceType> Differences { get { return _differences.Distinct(); } }

        public void ParameterRemoved(IParameterDescriptor otherParameterDescriptor)
        {
            throw new System.NotSupportedException();
        }

        public void ParameterAdded(IParameterDescriptor referenceParameterDescriptor)
        {
            throw new System.NotSupportedException();
        }

        public void ParameterChanged(IParameterDescriptor referenceParameterDescriptor, IParameterDescriptor otherParameterDescriptor, IEnumerable<ParameterDifferenceType> differences)
        {
            _differences.AddRange(differences);
        }
    }
}
