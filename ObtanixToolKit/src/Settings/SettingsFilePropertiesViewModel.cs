/*
 * Builds the text shown in the settings file properties dialog from the file's name, description,
 * specification and format version.
 */
using Obtanix.Settings;

namespace Obtanix.ToolKit.Settings
{
    internal class SettingsFilePropertiesViewModel : WpfUtility.DialogViewModel
    {
        // Private Fields
        private const string PropertiesTextTemplate = "File Name:\t\t{0}\nSID Description:\t\t{1}\nSID Specification:\t\t{2}\nFormat Version:\t\t{3}";

        // Constructors
        public SettingsFilePropertiesViewModel(System.Windows.Window view, System.Windows.Window owner, SettingsFile settingsFile) : base(view, owner)
        {
            InitializePropertiesText(settingsFile);
        }

        // Public Properties
        public string PropertiesText { get; private set; }

        // Private Methods
        private void InitializePropertiesText(SettingsFile settingsFile)
        {
            // Keeps the part after the last backslash, so a path ending in \Pump.xml gives
            // Pump.xml; a path with no backslash is kept whole because LastIndexOf returns -1. A
            // null path gives an empty name and the fixed version 22 instead of the file's
            // Version.
            string fileName = settingsFile.FilePath != null ? settingsFile.FilePath.Substring(settingsFile.FilePath.LastIndexOf('\\') + 1) : string.Empty;
            int version = settingsFile.FilePath != null ? settingsFile.Version : 22;
            PropertiesText = string.Format(PropertiesTextTemplate, fileName, settingsFile.ApplicationDescription, settingsFile.SidSpecification, version);
        }
    }
}
