using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Filters that say which parameter descriptors a component accepts, and the matching descriptors of a device.
    /// </summary>
    public static class CompatibleParameterDescriptorsProvider
    {
        /// <summary>Accepts descriptors that are of the given descriptor type.</summary>
        public static Func<IParameterDescriptor, bool> FilterOnDataType(Type descriptorType)
        {
            return descriptor => descriptorType.IsInstanceOfType(descriptor);
        }

        /// <summary>Accepts basic parameter descriptors whose data type descriptor is of one of the given types.</summary>
        public static Func<IParameterDescriptor, bool> FilterOnDataTypeDescriptor(params Type[] dataTypeDescriptorTypes)
        {
            return descriptor =>
            {
                var parameterDescriptor = descriptor as ParameterDescriptor;
                return parameterDescriptor != null
                    && dataTypeDescriptorTypes.Any(type => type.IsInstanceOfType(parameterDescriptor.DataTypeDescriptor));
            };
        }

        /// <summary>Accepts lookup table descriptors that also pass the given test.</summary>
        public static Func<IParameterDescriptor, bool> FilterOnLookupTableType(Func<IParameterDescriptor, bool> lookupTableFilter)
        {
            return descriptor => descriptor is LookupTableDescriptor && lookupTableFilter(descriptor);
        }

        /// <summary>
        /// The descriptors of the provider's device that its filter accepts; none when the device or its SID is unknown.
        /// </summary>
        public static IEnumerable<IParameterDescriptor> GetCompatibleParameterDescriptors(ICompatibleTypesFilterProvider filterProvider, IServiceProvider serviceProvider)
        {
            var deviceApplications = serviceProvider.GetService(typeof(DeviceApplications)) as DeviceApplications;
            DesignedDeviceApplication device = deviceApplications == null ? null : deviceApplications.Find(filterProvider.DeviceName);
            return device == null ? Enumerable.Empty<IParameterDescriptor>() : Descriptors(device.SidDocument).Where(filterProvider.CompatibleDescriptorFilter).ToList();
        }

        /// <summary>
        /// The basic parameter descriptors of the device whose data type descriptor is of one of the given types.
        /// </summary>
        public static IEnumerable<IParameterDescriptor> GetCompatibleParameterDescriptors(DesignedDeviceApplication device, Type[] dataTypeDescriptorTypes)
        {
            return device == null ? Enumerable.Empty<IParameterDescriptor>() : Descriptors(device.SidDocument).Where(FilterOnDataTypeDescriptor(dataTypeDescriptorTypes)).ToList();
        }

        private static IEnumerable<IParameterDescriptor> Descriptors(ISidDocument sidDocument)
        {
            if (sidDocument == null)
                return Enumerable.Empty<IParameterDescriptor>();
            IDictionary[] dictionaries =
            {
                sidDocument.ParameterDescriptors, sidDocument.ArrayDescriptors, sidDocument.LookupTableDescriptors,
                sidDocument.FunctionDescriptors, sidDocument.LogicManagerDescriptors, sidDocument.EventStatusDescriptors
            };
            return dictionaries.Where(d => d != null).SelectMany(d => d.Values.OfType<IParameterDescriptor>())
                .Concat(sidDocument.StructureParameterDescriptors == null ? Enumerable.Empty<IParameterDescriptor>() : sidDocument.StructureParameterDescriptors.Values.Cast<IParameterDescriptor>());
        }
    }
}
