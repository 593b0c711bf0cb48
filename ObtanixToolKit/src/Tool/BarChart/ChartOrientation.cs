/*
 * Two-valued enum choosing a vertical or horizontal bar chart layout.
 */
namespace Obtanix.ToolKit.Tool.BarChart
{
	public enum ChartOrientation
	{
		Vertical,
		Horizontal,
	}
}
