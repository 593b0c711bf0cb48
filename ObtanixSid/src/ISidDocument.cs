using System;
using System.Collections;
using System.Collections.Generic;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// A device application's service interface definition: its identity and its descriptors.
    /// </summary>
    public interface ISidDocument : IDisposable
    {
        string Specification { get; }
        ApplicationIdentifier Identifier { get; }
        uint? IdentifierAddress { get; }
        string ApplicationDescription { get; }
        NonVolatileProtocolType NonVolatileProtocol { get; }
        XcpApplicationProtocolConfiguration XcpApplicationProtocolConfiguration { get; }
        IDictionary ParameterDescriptors { get; }
        IDictionary LookupTableDescriptors { get; }
        IDictionary ArrayDescriptors { get; }
        SecurityDescriptor SecurityDescriptor { get; }
        bool SupportsServlinkSecurity { get; }
        bool SupportsXcpSecurity { get; }
        IDictionary GroupDescriptors { get; }
        bool SupportsGroups { get; }
        IDictionary FunctionDescriptors { get; }
        IDictionary LogicManagerDescriptors { get; }
        IDictionary EventStatusDescriptors { get; }
        Dictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors { get; }
        IEnumerable<IParameterDescriptor> Settings { get; }
        FunctionDescriptor NonVolatileGroupPrepareFunction { get; }
        bool StrictSpecificationCompatibility { get; }
        bool AllowSettingsGroupCombinations { get; }
        bool EnforceStrictSettingsConversion { get; }
        bool AllowPartialSettingsCreation { get; }
        bool AllowSettingsCreationFromDefaultValues { get; }
        bool IsMostSignificantByteFirst { get; }
    }
}
