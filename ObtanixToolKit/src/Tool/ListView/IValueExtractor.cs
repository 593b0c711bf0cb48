/*
 * Extracts the text value of one event attribute from an event-status parameter and its structure.
 */
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
namespace Obtanix.ToolKit.Tool.ListView
{
	public interface IValueExtractor
	{
		TextValue ExtractValue(IEventStatusParameter param, IStructure eventStatusStructure, IEventAttributeDescriptor attribute);
	}
}
