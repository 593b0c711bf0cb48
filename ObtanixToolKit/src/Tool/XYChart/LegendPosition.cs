/*
 * Legend placement on an XY chart: right or bottom.
 */
namespace Obtanix.ToolKit.Tool.XYChart
{
	public enum LegendPosition
	{
		Right,
		Bottom,
	}
}
