/*
 * Time units from seconds to days, declared in ascending order.
 */
namespace Obtanix.ToolKit.Tool.Trending
{
	public enum TimeUnits
	{
		seconds,
		minutes,
		hours,
		days
	}
}
