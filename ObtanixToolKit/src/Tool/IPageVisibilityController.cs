/*
 * Disposable holder of a callback that receives a page GUID and a visibility flag.
 */
using System;
namespace Obtanix.ToolKit.Tool
{
	public interface IPageVisibilityController : IDisposable
	{
		Action<Guid, bool> PageVisibilityChanged
		{
			get;
			set;
		}
	}
}
