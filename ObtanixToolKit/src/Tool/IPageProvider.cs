/*
 * Internal lookup that returns a page for a given GUID.
 */
using System;
using Obtanix.ToolKit.ToolGraph;
namespace Obtanix.ToolKit.Tool
{
	internal interface IPageProvider
	{
		Page GetPage(Guid pageGuid);
	}
}
