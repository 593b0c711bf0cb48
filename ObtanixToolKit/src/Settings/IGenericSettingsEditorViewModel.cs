/*
 * Exposes the SettingsFile that a generic settings editor works on.
 */
using Obtanix.Settings;

namespace Obtanix.ToolKit.Settings
{
   public interface IGenericSettingsEditorViewModel
   {
      SettingsFile SettingsFile { get; }
   }
}
