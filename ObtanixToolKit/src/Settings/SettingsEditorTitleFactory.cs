/*
 * Builds the settings editor's window title as "<name> - Settings Editor", where the name depends
 * on how the editor was opened. Each static factory method picks one private constructor and, for
 * defaults or partial settings, also sets a flag. Title recomputes the name on each read, so a
 * later change to the file's path shows up in it.
 */
using Obtanix.Settings;
using System.IO;
using System.Windows;
using Obtanix.Sid;

namespace Obtanix.ToolKit.Settings
{
    public class SettingsEditorTitleFactory
    {
        private const string DefaultTitle = "Settings Editor";
        private const string SettingsFileOpenTitle = "{0} - {1}";
        private readonly SettingsFile _settingsFile;
        private readonly SettingsView _settingsView;
        private readonly ISidDocument _sidDocument;
        private bool _createdFromDefaults;
        private bool _createdFromPartial;

        public static SettingsEditorTitleFactory CreatedWithDefaults(ISidDocument sidDocument)
        {
            return new SettingsEditorTitleFactory(sidDocument) { _createdFromDefaults = true };
        }

        public static SettingsEditorTitleFactory CreatedFromPartial(SettingsFile settingsFile)
        {
            return new SettingsEditorTitleFactory(settingsFile) { _createdFromPartial = true };
        }

        public static SettingsEditorTitleFactory CreatedFromFile(SettingsFile settingsFile)
        {
            return new SettingsEditorTitleFactory(settingsFile);
        }

        public static SettingsEditorTitleFactory CreatedFromSettingsView(SettingsView settingsView)
        {
            return new SettingsEditorTitleFactory(settingsView);
        }

        private SettingsEditorTitleFactory(SettingsFile settingsFile)
        {
            _settingsFile = settingsFile;
        }

        private SettingsEditorTitleFactory(SettingsView settingsView)
        {
            _settingsView = settingsView;
        }

        private SettingsEditorTitleFactory(ISidDocument sidDocument)
        {
            _sidDocument = sidDocument;
        }

        public string Title
        {
            get { return string.Format(SettingsFileOpenTitle, BuildFileName(), DefaultTitle); }
        }

        /// <summary>
        /// Checks sources in a fixed order: a settings view's specification, then the defaults
        /// flag, then the partial flag, then the file name from the path, and last the SID
        /// specification of a file with no path. For example a file saved as ...\x.wset gives
        /// "x.wset - Settings Editor".
        /// </summary>
        private string BuildFileName()
        {
            if (_settingsView != null)
                return _settingsView.Specification;
            if (_createdFromDefaults)
                return _sidDocument.Specification + " Default Settings";
            if (_createdFromPartial)
                return _settingsFile.SidSpecification + " Partial Settings";
            if (!string.IsNullOrWhiteSpace(_settingsFile.FilePath))
                return Path.GetFileName(_settingsFile.FilePath);
            return _settingsFile.SidDocument.Specification;
        }
    }
}
