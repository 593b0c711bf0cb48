using System.ComponentModel.Design;

namespace Obtanix.ToolKit
{
	/// <summary>
	/// Manages the design surfaces that host the tool's pages.
	/// </summary>
	public class HostSurfaceManager : DesignSurfaceManager
	{
	}
}
