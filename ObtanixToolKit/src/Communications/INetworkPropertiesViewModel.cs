/*
 * Contract for a view model given an INetwork and a loading flag, reporting validity and raising a
 * change event.
 */
using System;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Communications
{
	public interface INetworkPropertiesViewModel
	{
		void SetNetworkProperties(INetwork network, bool loadingApplication);
		bool ArePropertiesValid { get; }

		event Action NetworkPropertyChanged;
	}
}
