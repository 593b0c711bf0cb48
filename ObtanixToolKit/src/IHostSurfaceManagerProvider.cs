/*
 * Exposes a HostSurfaceManager through one read-only property.
 */
namespace Obtanix.ToolKit
{
    public interface IHostSurfaceManagerProvider
    {
        HostSurfaceManager HostSurfaceManager { get; }
    }
}
