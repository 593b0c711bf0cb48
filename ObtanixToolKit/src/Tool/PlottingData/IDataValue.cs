/*
 * Plotted value that may be null, with a parameter status, a change event for each of the two, and
 * cloning.
 */
using Obtanix.DataAccess;
namespace Obtanix.ToolKit.Tool.PlottingData
{
	public interface IDataValue
	{
		event System.Action ValueChanged;
		event System.Action StatusChanged;
		System.Nullable<double> Value { get; }
		ParameterStatus Status { get; }
		IDataValue Clone();
	}
}
