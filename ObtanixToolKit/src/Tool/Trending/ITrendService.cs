/*
 * Service that adds a tool parameter to trending together with its descriptor, label, units and
 * localized enumeration.
 */
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.Trending;
namespace Obtanix.ToolKit.Tool.Trending
{
	public interface ITrendService
	{
		void Add(ToolParameterName toolParameterName, ParameterDescriptor descriptor, LocalizedString label, LocalizedString units, LocalizedEnumeration localizedEnumeration);
	}
}
