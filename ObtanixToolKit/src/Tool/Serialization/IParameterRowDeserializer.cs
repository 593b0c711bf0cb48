/*
 * Read-only view of a parameter row's deserialized data: bounds, location, size, tool parameter
 * name, identifier, units, enumeration and flags. It also has an OnDeserialized hook that receives
 * the document serialization context.
 */
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using System.Drawing;
using Obtanix.Localize;
namespace Obtanix.ToolKit.Tool.Serialization
{
	public interface IParameterRowDeserializer
	{
		Rectangle Bounds { get; }
		ToolParameterName ToolParameterName { get; }
		bool UpdateContinuously { get; }
		bool IsUnitsSetBySid { get; }
		LocalizedString Identifier { get; }
		LocalizedString Units { get; }
		LocalizedEnumeration Enumeration { get; }
		Point Location { get; }
		Size Size { get; }
		void OnDeserialized(DocumentSerializationContext toolContext);
	}
}
