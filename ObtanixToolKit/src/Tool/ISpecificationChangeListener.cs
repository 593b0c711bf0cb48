/*
 * Internal callback told of specification changes for device applications. It receives a
 * user-message report and an ISynchronizeInvoke object for marshalling calls onto another thread.
 */
using System.ComponentModel;
using Obtanix.DataAccess;
using Obtanix.ToolKit.ToolGraph;
namespace Obtanix.ToolKit.Tool
{
	internal interface ISpecificationChangeListener
	{
		void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, ISynchronizeInvoke synchronizingObject);
	}
}
