/*
 * Delegate that takes a device name with its device applications and returns a device name.
 */
using Obtanix.DataAccess;
namespace Obtanix.ToolKit.Tool
{
	public delegate DeviceName DeviceAssignmentRequestDelegate(DeviceName deviceName, DeviceApplications deviceApplications);
}
