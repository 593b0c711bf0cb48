/*
 * Two plotting styles for a trend chart: oscilloscope or strip chart.
 */
namespace Obtanix.ToolKit.Tool.Trending
{
	public enum PlottingStyle
	{
		Oscilloscope,
		StripChart
	}
}
