/*
 * Service told, through a single call, that the Sid file locations changed.
 */
namespace Obtanix.ToolKit
{
   public interface ISidFileLocationService
   {
      void SidFileLocationsChanged();
   }
}
