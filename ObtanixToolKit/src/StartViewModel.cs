/*
 * Backs the start page: two lists of recently used tool and settings files, plus commands that
 * call the delegates supplied by the host. The constructor builds both lists from the
 * application's recent-file lists. It reads the current developer-license state and listens for
 * license changes to show or hide the new-tool link. Dispose removes that license subscription.
 * PopulateFileLists can be called again to rebuild both lists.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Obtanix.ToolKit.Licensing;

namespace Obtanix.ToolKit
{
    public class StartViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Callbacks supplied by the host; the view model only calls them. The two string delegates
        /// take a file path.
        /// </summary>
        private readonly Action _createTool;
        private readonly Action _createNewSettings;
        private readonly Action _editSettings;
        private readonly Action<string> _openSettingsFile;
        private readonly Action<string> _openTool;
        private readonly ILicenseProvider _licenseProvider;
        /// <summary>
        /// Starts true and changes only through its setter.
        /// </summary>
        private bool _allowSettingsCreationFromDevice = true;

        /// <summary>
        /// Initializes the start view with the recently used tool and settings lists
        /// </summary>
        public StartViewModel(ILicenseProvider licenseProvider, Action createTool, Action createNewSettings, Action editSettings, Action<string> openSettingsFile, Action<string> openTool)
        {
            RecentToolsList = new ObservableCollection<FileMruItem>();
            RecentSettingsList = new ObservableCollection<FileMruItem>();
            _createTool = createTool;
            _createNewSettings = createNewSettings;
            _editSettings = editSettings;
            _openSettingsFile = openSettingsFile;
            _openTool = openTool;

            // The lists are filled before the license provider is stored, so this call must not
            // depend on it.
            PopulateFileLists();

            _licenseProvider = licenseProvider;
            _licenseProvider.LicenseAuthorizationChanged += LicenseAuthorizationChanged;
            // Replaces the field's initial true with the current license state.
            IsNewToolLinkVisible = _licenseProvider.IsDeveloperLicenseAuthorized;
        }

        public void Dispose()
        {
            _licenseProvider.LicenseAuthorizationChanged -= LicenseAuthorizationChanged;
        }

        public ObservableCollection<FileMruItem> RecentToolsList { get; private set; }

        public ObservableCollection<FileMruItem> RecentSettingsList { get; private set; }

        public bool AllowSettingsCreationFromDevice
        {
            get
            {
                return _allowSettingsCreationFromDevice;
            }
            set
            {
                _allowSettingsCreationFromDevice = value;
                SignalPropertyChanged("AllowSettingsCreationFromDevice");
            }
        }
        
        public bool IsNewToolLinkVisible
        {
            get { return _isNewToolLinkVisible; }
            set
            {
                _isNewToolLinkVisible = value;
                SignalPropertyChanged("IsNewToolLinkVisible");
            }
        }

        public FileMruItem SelectedToolFile { get; set; }

        public FileMruItem SelectedSettingsFile { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The initial value only matters until the constructor overwrites it.
        /// </summary>
        private bool _isNewToolLinkVisible = true;

        public void CreateNewToolFile()
        {
            _createTool();
        }

        public void CreateNewSettingsFromDeviceFile()
        {  
            _createNewSettings();
        }

        public void OpenToolFile()
        {
            // Passing null gives the open-tool callback no file name; a recent-file entry passes
            // its own path instead.
            _openTool(null);
        }

        public void EditSettingsFile()
        {
            _editSettings();
        }

        public void PopulateFileLists()
        {
            PopulateToolFileList();
            PopulateSettingsFileList();
        }

        private void PopulateToolFileList()
        {
            // Cleared first, so repeated calls rebuild the list rather than append duplicates.
            RecentToolsList.Clear();

            foreach (string filename in ApplicationProperties.Singleton.ToolMRUList)
            {
                // Each entry keeps the open-tool delegate, so selecting it opens that file through
                // the host.
                RecentToolsList.Add(new ToolFileMruItem(filename, _openTool));
            }
        }

        private void PopulateSettingsFileList()
        {
            RecentSettingsList.Clear();

            foreach (string filename in ApplicationProperties.Singleton.SettingsMRUList)
            {
                // Settings entries use the open-settings delegate instead.
                RecentSettingsList.Add(new SettingsFileMruItem(filename, _openSettingsFile));   
            }
        }

        private void SignalPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void LicenseAuthorizationChanged()
        {
            // Keeps the link in step with the license, and the setter raises the notification.
            IsNewToolLinkVisible = _licenseProvider.IsDeveloperLicenseAuthorized;
        }
    }
}
