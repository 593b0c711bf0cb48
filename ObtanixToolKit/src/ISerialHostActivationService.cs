/*
 * Reports through one read-only flag whether the serial host is activated.
 */
namespace Obtanix.ToolKit
{
   public interface ISerialHostActivationService
   {
      bool HostActivated { get; }
   }
}
