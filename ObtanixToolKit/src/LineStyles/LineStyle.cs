/*
 * Named line dash patterns, from solid through long dash.
 */
namespace Obtanix.ToolKit.LineStyles
{
	public enum LineStyle
	{
		Solid,
		Dash,
		Dot,
		DashDot,
		DashDotDot,
		LongDash
	}
}
