/*
 * Horizontal or vertical orientation for XY chart grid lines.
 */
namespace Obtanix.ToolKit.Tool.XYChart
{
	public enum GridLineOrientation
	{
		Horizontal,
		Vertical,
	}
}
