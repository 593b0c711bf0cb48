/*
 * View of a parameter-group row that can drop its size and location bindings.
 */
namespace Obtanix.ToolKit.Tool.ParameterGroup
{
	public interface IParameterGroupRowView
	{
		void ClearSizeLocationBindings();
	}
}
