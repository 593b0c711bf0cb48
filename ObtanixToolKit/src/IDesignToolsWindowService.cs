/*
 * Service that creates a DesignToolsViewModel on request.
 */
using Obtanix.ToolKit.Design;

namespace Obtanix.ToolKit
{
	public interface IDesignToolsWindowService
	{
		DesignToolsViewModel CreateDesignToolsViewModel();
	}
}
