/*
 * Contract for a view model given protocol properties, reporting whether they are valid.
 */
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Communications
{
	public interface IProtocolPropertiesViewModel
	{
		void SetProtocolProperties(IProtocolProperties protocolProperties);
		bool ArePropertiesValid { get; }
	}
}
