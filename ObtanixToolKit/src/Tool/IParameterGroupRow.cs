/*
 * Parameter-group row that takes part in value alignment, reports minimum and preferred widths,
 * and carries its identifier, parameter name and continuous-update flag.
 */
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.ParameterGroup;
using Obtanix.Localize;
namespace Obtanix.ToolKit.Tool
{
	public interface IParameterGroupRow :
		IValuePositioner
	{
		int MinimumWidth { get; }
		int PreferredWidth { get; }

		LocalizedString Identifier { get; set; }
		bool UpdateContinuously { get; set; }
		ParameterName ParameterName { get; set; }
	}
}
