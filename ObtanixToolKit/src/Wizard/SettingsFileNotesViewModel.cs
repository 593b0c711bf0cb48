/*
 * Holds the notes text for a settings file, as a settable property.
 */
namespace Obtanix.ToolKit.Wizard
{
    internal class SettingsFileNotesViewModel
    {
        public string SettingsFileNotesText { get; set; }
    }
}
