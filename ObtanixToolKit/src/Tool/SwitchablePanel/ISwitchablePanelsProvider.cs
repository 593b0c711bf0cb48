/*
 * Exposes the switchable panels as a List, so code holding this interface can read the panels and,
 * through the List type, change them.
 */
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid.Block;
using Obtanix.Sid.Descriptors;
using Obtanix.Sid.ParameterConfiguration;
using Obtanix.ToolKit.ToolGraph;
using System.Collections.Generic;
namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
	public interface ISwitchablePanelsProvider
	{
		List<SwitchablePanel> Panels { get; }
	}
}
