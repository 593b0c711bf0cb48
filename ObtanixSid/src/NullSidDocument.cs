/*
 * Stands in as an ISidDocument for an application with no loaded specification. It identifies
 * itself through the ApplicationIdentifier's string form, reports every Supports flag as false,
 * and hands out fresh empty collections. SecurityDescriptor, GroupDescriptors, the non-volatile
 * group members and IsMostSignificantByteFirst throw NotImplementedException instead of returning
 * a value.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    public class NullSidDocument : ISidDocument
    {
        public NullSidDocument(ApplicationIdentifier applicationId)
        {
            _applicationId = applicationId;
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Specification and ApplicationDescription both fall back to the identifier's ToString.
        /// </summary>
        public string Specification { get { return _applicationId.ToString(); } }
        public ApplicationIdentifier Identifier { get { return _applicationId; } }
        /// <summary>
        /// Null signals that no identifier address is known.
        /// </summary>
        public uint? IdentifierAddress { get { return null; } }

        public string ApplicationDescription { get { return _applicationId.ToString(); } }
        
        public NonVolatileProtocolType NonVolatileProtocol { get { return NonVolatileProtocolType.None; } }
        public XcpApplicationProtocolConfiguration XcpApplicationProtocolConfiguration
        {
            // Each read returns a new default configuration, so changes made to one instance are
            // not seen by the next read.
            get { return new XcpApplicationProtocolConfiguration(); }
        }
        /// <summary>
        /// Each collection getter builds a new empty instance, so anything a caller adds is lost
        /// and two reads never return the same object.
        /// </summary>
        public IDictionary ParameterDescriptors { get { return new Hashtable(); } }
        public IDictionary LookupTableDescriptors { get { return new Hashtable(); } }
        public IDictionary ArrayDescriptors { get { return new Hashtable(); } }
        /// <summary>
        /// Throws; SupportsServlinkSecurity and SupportsXcpSecurity report false.
        /// </summary>
        public SecurityDescriptor SecurityDescriptor { get { throw new NotImplementedException(); } }
        public bool SupportsServlinkSecurity { get { return false; } }
        public bool SupportsXcpSecurity { get { return false; } }
        /// <summary>
        /// Throws; SupportsGroups reports false.
        /// </summary>
        public IDictionary GroupDescriptors { get { throw new NotImplementedException(); } }
        public bool SupportsGroups { get { return false; } }
        public IDictionary FunctionDescriptors { get { return new Hashtable(); } }
        public IDictionary EventStatusDescriptors { get { return new Hashtable(); } }
        public IDictionary BitVectorEventDescriptors { get { return new Hashtable(); } }
        public IDictionary LogicManagerDescriptors { get { return new Hashtable(); } }
        public IDictionary EnumerationDescriptors { get { return new Hashtable(); } }
        public Dictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors { get { return new Dictionary<ParameterName, StructureParameterDescriptor>(); } }
        public IEnumerable<IParameterDescriptor> Settings { get { return new List<IParameterDescriptor>(); } }
        public IFunctionDescriptor NonVolatileGroupSaveFunction { get { throw new NotImplementedException(); } }
        public FunctionDescriptor NonVolatileGroupPrepareFunction { get { throw new NotImplementedException(); } }
        public bool StrictSpecificationCompatibility { get { return false; } }
        /// <summary>
        /// Settings policy flags are fixed: group combinations and strict conversion are allowed,
        /// while partial creation and creation from defaults are not.
        /// </summary>
        public bool AllowSettingsGroupCombinations { get { return true; } }
        public bool EnforceStrictSettingsConversion { get { return true; } }
        public bool AllowPartialSettingsCreation { get { return false; } }
        public bool AllowSettingsCreationFromDefaultValues { get { return false; } }
        /// <summary>
        /// Throws, like both non-volatile group function properties above.
        /// </summary>
        public UInt32[] NonVolatileGroupIds { get { throw new NotImplementedException(); } }
        public bool IsMostSignificantByteFirst { get { throw new NotImplementedException(); } }
        /// <summary>
        /// No IO lock or save commands exist, so both return null.
        /// </summary>
        public FunctionCommandDescriptor LockIOCommand { get { return null; } }
        public FunctionCommandDescriptor SaveValuesCommand { get { return null; } }

        /// <summary>
        /// The only state; every identifying property derives from it.
        /// </summary>
        private readonly ApplicationIdentifier _applicationId;
    }
}
