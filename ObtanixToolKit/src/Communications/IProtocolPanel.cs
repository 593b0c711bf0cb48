/*
 * Internal contract for a protocol panel whose properties can be refreshed on request.
 */
namespace Obtanix.ToolKit.Communications
{
	interface IProtocolPanel
	{
		void RefreshProperties();
	}
}
