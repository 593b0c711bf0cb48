/*
 * Holds the two settings file paths chosen for a comparison and lets the user pick each one
 * through an open-file dialog. Both browse commands share BrowseForSettingsFile, which starts in
 * the settings directory until a path has been chosen and returns the previous value on cancel.
 * CanSelectOk keeps OK unavailable until both paths are filled, and the view then sets
 * DialogResult.
 */
using System.ComponentModel;
using Microsoft.Win32;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Settings
{
    internal class SettingsComparisonFileSelectionViewModel : DialogViewModel, INotifyPropertyChanged
    {
        // Privated Fields
        string _settingsFile1Name;
        string _settingsFile2Name;

        // Events
        public event PropertyChangedEventHandler PropertyChanged;

        // Ctor
        public SettingsComparisonFileSelectionViewModel(System.Windows.Window view, System.Windows.Window owner) : base(view, owner)
        {
        }

        // Properties
        public string SettingsFile1Name
        {
            get { return _settingsFile1Name; }
            set
            {
                _settingsFile1Name = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SettingsFile1Name"));
                }
            }
        }

        public string SettingsFile2Name
        {
            get { return _settingsFile2Name; }
            set
            {
                _settingsFile2Name = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SettingsFile2Name"));
                }
            }
        }

        // Public Methods
        public bool CanSelectOk()
        {
            // Whitespace-only names count as missing, so this returns false until both paths have
            // visible text.
            return !string.IsNullOrWhiteSpace(SettingsFile1Name) && !string.IsNullOrWhiteSpace(SettingsFile2Name);
        }

        public void SelectOk()
        {
            //Sets the DialogResult = true in the View
        }

        public void BrowseForSettingsFile1()
        {
            SettingsFile1Name = BrowseForSettingsFile(SettingsFile1Name, "File1");
        }

        public void BrowseForSettingsFile2()
        {
            SettingsFile2Name = BrowseForSettingsFile(SettingsFile2Name, "File2");
        }

        // Private Methods
        private string BrowseForSettingsFile(string initialSettingsFileName, string titleFileName)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // The label fills the title; for example, "File1" gives "Select File1 for
            // comparison.".
            openFileDialog.Title = string.Format("Select {0} for comparison.", titleFileName);
            openFileDialog.Filter = SettingsManagerService.SettingsFileFilter;
            // Once a path is chosen, it is passed as the initial directory on the next browse;
            // before that, the dialog starts in the settings directory.
            openFileDialog.InitialDirectory = string.IsNullOrWhiteSpace(initialSettingsFileName)
                                                  ? ApplicationProperties.Singleton.SettingsFileDirectory
                                                  : initialSettingsFileName;

            // Any result other than true keeps the earlier name. The caller still assigns that
            // name back, so PropertyChanged fires even when nothing changed.
            if (openFileDialog.ShowDialog() != true)
            {
                return initialSettingsFileName;
            }

            return openFileDialog.FileName;
        }
    }
}
