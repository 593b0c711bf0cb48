/*
 * Callback contract that a parser calls as it finds symbols, with one method for each kind:
 * arrays, single data items, enumeration values and definitions, possible strings, and
 * event-status definitions.
 */
using System.Collections.Specialized;
using System.Diagnostics.Contracts;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ObjectFile
{
    /// <summary>
    /// IObjectFileParserListener defines a set of functions
    /// that are called for each symbol discovered in the object
    /// file.
    /// </summary>
    public interface IObjectFileParserListener
    {
        /// <summary>
        /// Receives the size of each dimension together with the initial values as strings.
        /// </summary>
        void OnArray(
            string name,
            uint address,
            IDataType type,
            int[] dimensionSizes,
            string[] initialValues);

        void OnDataItem(
            string name,
            uint address,
            IDataType type,
            string initialValue);

        void OnEnumeration(
            string name,
            string enumName,
            IDataType type,
            uint address,
            string initialValue);

        /// <summary>
        /// Receives an enumeration's name with its members collected in a ListDictionary.
        /// </summary>
        void OnEnumerationDefinition(
            string name,
            ListDictionary enumerations);

        /// <summary>
        /// Called for a symbol that may hold text, with each character's initial value passed
        /// separately along with the size.
        /// </summary>
        void OnPotentialString(
            string name,
            uint address,
            IDataType type,
            string[] characterInitialValues,
            int size);

        void OnEventsStatusDefinition(
            EventStatusDescriptor eventStatusDescriptor,
            uint address);

    }
}
