/*
 * Marks a type whose number format can be read and replaced.
 */
namespace Obtanix.ToolKit.Tool
{
	public interface IFormatable
	{
		NumberFormat NumberFormat { get; set; }
	}
}
