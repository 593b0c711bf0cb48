/*
 * Resolves settings pages, a single page and a settings view from GUIDs, and declares a two-valued
 * default-values selection enum.
 */
namespace Obtanix.ToolKit.Settings
{
	public interface ISettingsPagesService
	{
		Obtanix.ToolKit.Tool.PageCollection GetSettingsPages(System.Guid[] pageGuids);
		Obtanix.ToolKit.Tool.Page GetSettingsPage(System.Guid pageGuid);
		Obtanix.ToolKit.Settings.SettingsView GetSettingsView(System.Guid[] guid);
	}
	public enum UseDefaultValuesSelection
	{
		Continue = 0,
		Add = 1
	}
}
