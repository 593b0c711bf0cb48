/*
 * Exposes the connection-configuring flag, whether configuring is allowed, and the networks.
 */
namespace Obtanix.ToolKit.Communications
{
	public interface IConnectionViewModel
	{
		bool ConfiguringConnection { get; set;}
		bool CanConfigureConnection { get; }
       NetworkCollection Networks { get; }
	}
}
