/*
 * Export layout choices: hierarchical or tabular.
 */
namespace Obtanix.ToolKit.Settings
{
	public enum ExportFormat
	{
		Hierarchical,
		Tabular
	}
}
