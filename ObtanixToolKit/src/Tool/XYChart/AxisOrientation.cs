/*
 * Horizontal or vertical orientation for an XY chart axis.
 */
namespace Obtanix.ToolKit.Tool.XYChart
{
	public enum AxisOrientation
	{
		Horizontal,
		Vertical,
	}
}
