/*
 * Generic callback that passes only the sender whose property changed.
 */
namespace Obtanix.ToolKit.Tool
{
	public delegate void PropertyChangedHandler<T>(T sender);
}
