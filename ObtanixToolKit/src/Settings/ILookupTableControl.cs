/*
 * Formatable lookup table control with a minimum width, read-only flag and commit call.
 */
namespace Obtanix.ToolKit.Settings
{
	public interface ILookupTableControl : Tool.IFormatable
	{
		int GetMinimumTableWidth();
		bool ReadOnly { get; set; }
		bool CommitValue();
	}
}
