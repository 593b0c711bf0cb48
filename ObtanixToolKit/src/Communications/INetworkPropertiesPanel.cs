/*
 * Contract for a panel given network properties and a loading flag, with an update call and a
 * change event.
 */
using System;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Communications
{
	public interface INetworkPropertiesPanel
	{
		void SetNetworkProperties(INetworkProperties network, bool loadingApplication);
		void UpdateNetworkProperties();

		event Action NetworkPropertyChanged;
	}
}
