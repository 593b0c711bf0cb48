/*
 * Contract for a descriptor that can hold child nodes. It reports whether a given shared node may
 * be placed under it, produces a shallow node copy, and exposes a display name.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.ToolKit.Tool;
namespace Obtanix.ToolKit.Tool
{
	public interface IContainerControlDescriptor
	{
		bool CanParent(Obtanix.ToolKit.ToolGraph.Node sharedNode);
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId="return", Justification="Per design spec.")]
		Obtanix.ToolKit.ToolGraph.Node ShallowCopy();
		string DisplayName
		{
			get;
		}
	}
}
