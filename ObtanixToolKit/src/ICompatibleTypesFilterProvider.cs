/*
 * Device associate supplying a predicate that decides which parameter descriptors count as
 * compatible.
 */
using System;
using Obtanix.Sid;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit
{
	public interface ICompatibleTypesFilterProvider : IDeviceAssociate
	{
		Func<IParameterDescriptor, bool> CompatibleDescriptorFilter { get; }
	}
}
