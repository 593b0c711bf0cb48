/*
 * Backs a view comparing two settings files through a precomputed SettingsFileDifference. File
 * names, sorted value differences and the name-differences panel all read from that difference
 * object. The panel is built without a conversion result, so it does not offer mapping. A
 * composite value difference can be opened in its own parameter window using both files. Export
 * asks for an HTML file name, refuses an existing read-only file with a warning, and writes the
 * differences while a wait indicator shows.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Obtanix.Settings;
using Obtanix.WinFormsUtility;

namespace Obtanix.ToolKit.Settings
{
    public class SettingsComparisonViewModel
    {
        private readonly SettingsFile _file1;
        private readonly SettingsFile _file2;
        private readonly System.Windows.Window _owner;
        private readonly SettingsFileDifference _settingsFileDifference;
        private readonly IUserInteraction _userInteraction;
        private const string SettingsNotFoundMessage = "Settings not found in: {0}";
        /// <summary>
        /// Filled with the two file names; names A and B give "A_B Settings Differences".
        /// </summary>
        private const string DefaultExportFileName = "{0}_{1} Settings Differences";


        public SettingsComparisonViewModel(SettingsFileDifference settingsFileDifference, SettingsFile file1, SettingsFile file2, System.Windows.Window owner, IUserInteraction userInteraction)
        {
            _file1 = file1;
            _file2 = file2;
            _owner = owner;
            _userInteraction = userInteraction;
            _settingsFileDifference = settingsFileDifference;

            NameDifferencesPanelViewModel = new NameDifferencesPanelViewModel(_settingsFileDifference);
        }

        public NameDifferencesPanelViewModel NameDifferencesPanelViewModel { get; private set; }

        public string File1Name
        {
            // File 1 is the difference's other file and file 2 its reference file.
            get { return _settingsFileDifference.OtherFileName; }
        }

        public string File2Name
        {
            get { return _settingsFileDifference.ReferenceFileName; }
        }

        public IValueDifference SelectedValueDifference
        {
            get;
            set;
        }

        public void ViewDifferences()
        {
            if (SelectedValueDifference is CompositeSettingsValueDifference)
            {
                ((CompositeSettingsValueDifference) SelectedValueDifference).ShowParameterDifferenceWindow(_file1, _file2, File1Name, File2Name);
            }
        }

        /// <summary>
        /// True only for a composite difference, the one kind ViewDifferences can open.
        /// </summary>
        public bool CanViewDifferences()
        {
            return SelectedValueDifference != null && SelectedValueDifference is CompositeSettingsValueDifference;
        }

        public void Export()
        {
            var dialog = new SaveFileDialog();
            dialog.FileName = string.Format(DefaultExportFileName, File1Name, File2Name);
            dialog.DefaultExt = ".htm";
            dialog.Filter = "HTML documents (.htm)|*.htm";

            var result = dialog.ShowDialog();
            if (result == true)
                ExportDifferences(dialog.FileName);
        }

        /// <summary>
        /// Enabled when the reference side has unmatched settings or at least one value difference
        /// exists.
        /// </summary>
        public bool CanExport()
        {
            return _settingsFileDifference.HasUnmatchedReferenceSettings || _settingsFileDifference.ValueDifferences.Count > 0;
        }

        public IEnumerable<IValueDifference> ValueDifferences { get { return _settingsFileDifference.SortedValueDifferences; }}

        /// <summary>
        /// Saves the value differences to an html file.
        /// </summary>
        /// <param name="fileName">File name for the differences.</param>
        private void ExportDifferences(string fileName)
        {
            // Only an existing read-only file is refused; a new file name passes straight to the
            // export.
            if (File.Exists(fileName) && (File.GetAttributes(fileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                _userInteraction.WarnUser("ToolKit", "Cannot save the file '" + Path.GetFileName(fileName) + "'. The file exists and is marked Read-only. Save the file with a different file name or to another location.");
                return;
            }

            _userInteraction.Wait();
            // The application's decimal precision is passed to the export as text.
            _settingsFileDifference.Export(fileName, ApplicationProperties.Singleton.DecimalPrecision.ToString());
            _userInteraction.StopWaiting();
        }
    }
}
