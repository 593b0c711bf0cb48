/*
 * Lets observers track a container. Events report child descriptors being added or removed and the
 * container node changing, alongside the parameter-document user registry and its polling-group
 * provider.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolGraph;
namespace Obtanix.ToolKit.Tool
{
	public interface IContainerViewModel
	{
		event Action<IControlDescriptor> ChildAdded;
		event Action<IControlDescriptor> ChildRemoved;
		event Action<Node> ContainerNodeChanged;
		Node ContainerNode
		{
			get;
		}
		ParameterDocumentUserRegistry ParameterDocumentUserRegistry
		{
			get;
		}
		ParameterDocumentUserRegistry.PollingGroupProviderDelegate PollingGroupProvider
		{
			get;
		}
	}
}
