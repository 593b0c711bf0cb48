/*
 * Backs the options dialog. The constructor copies current settings from
 * ApplicationProperties.Singleton and the localization provider into bindable properties, and
 * edits stay here and in the FileLocation rows until SaveOptions writes them back. The SID file
 * directories are held as one semicolon-joined Path, which is split again when edited or saved.
 * SaveOptions applies the plain values, then the file locations, then the language, and finally
 * notifies the SID file location service if its directories were confirmed. The theme is the
 * exception: it reaches the theme switcher as soon as it is selected.
 */
namespace Obtanix.ToolKit
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq.Expressions;
    using System.Windows;
    using System.Windows.Forms;

    using Obtanix.Localize;
    using Obtanix.ToolKit.Tool;
    using Obtanix.ToolKit.WpfUtility;
    using Obtanix.Utility;

    public class OptionsViewModel : DialogViewModel, INotifyPropertyChanged
    {
        #region Fields

        private bool _useDefaultPort;

        private bool _alwaysPromptForViews;

        private bool _useFullParameterNameAsDefaultIdentifier;

        private int _toolMruCount;

        private int _settingsMruCount;

        private FileLocation[] _fileLocations;        

        private System.Globalization.CultureInfo[] _cultures;

        private CultureInfo _selectedCulture;

        private bool _canSetToolProperties;

        private FileLocation _selectedFileLocation;

        /// <summary>
        /// May be null if no switcher is registered. The Themes and SelectedTheme getters then fall
        /// back to an empty list and an empty string.
        /// </summary>
        private IThemeSwitcher _themeSwitcher;

        /// <summary>
        /// Resolved from the service provider and may be null, in which case SaveOptions skips the
        /// change notification.
        /// </summary>
        private readonly ISidFileLocationService _sidFileLocationService;

        private readonly Window _owner;

        private readonly IServiceProvider _serviceProvider;

        #endregion

        #region Constructors

        public OptionsViewModel(Window view, Window owner, IServiceProvider serviceProvider)
            : base(view, owner)
        {
            // Runs before the service fields are assigned, since it needs only
            // ApplicationProperties.
            PopulateFileLocations();

            _serviceProvider = serviceProvider;
            // Holds the view argument, not the owner argument, so the dialogs opened by
            // ModifyFileLocation are owned by the options window itself.
            _owner = view;

            UseDefaultPort = ApplicationProperties.Singleton.UseDefaultPort;
            AlwaysPromptForViews = ApplicationProperties.Singleton.AlwaysPromptForViews;
            UseFullParameterNameAsDefaultIdentifier = ApplicationProperties.Singleton.UseFullParameterNameAsDefaultIdentifier;
            ToolMruCount = ApplicationProperties.Singleton.ToolMruCount.Value;
            SettingsMruCount = ApplicationProperties.Singleton.SettingsMruCount.Value;

            InitializeToolProperties();

            _sidFileLocationService = (ISidFileLocationService)serviceProvider.GetService(typeof(ISidFileLocationService));
            _themeSwitcher = (IThemeSwitcher)serviceProvider.GetService(typeof(IThemeSwitcher));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set only when the SID folder dialog is confirmed with OK, even if the list comes back
        /// unchanged. SaveOptions reads it to decide whether to notify the SID file location
        /// service.
        /// </summary>
        public bool SidFileLocationsChanged { get; private set; }

        public bool UseDefaultPort
        {
            get
            {
                return _useDefaultPort;
            }

            set
            {
                _useDefaultPort = value;
                SignalPropertyChanged(() => UseDefaultPort);
            }
        }

        public bool AlwaysPromptForViews
        {
            get
            {
                return _alwaysPromptForViews;
            }

            set
            {
                _alwaysPromptForViews = value;
                SignalPropertyChanged(() => AlwaysPromptForViews);
            }
        }

        public bool UseFullParameterNameAsDefaultIdentifier
        {
            get
            {
                return _useFullParameterNameAsDefaultIdentifier;
            }

            set
            {
                _useFullParameterNameAsDefaultIdentifier = value;
                SignalPropertyChanged(() => UseFullParameterNameAsDefaultIdentifier);
            }
        }

        public int ToolMruCount
        {
            get
            {
                return _toolMruCount;
            }

            set
            {
                _toolMruCount = value;
                SignalPropertyChanged(() => ToolMruCount);
            }
        }

        public int SettingsMruCount
        {
            get
            {
                return _settingsMruCount;
            }

            set
            {
                _settingsMruCount = value;
                SignalPropertyChanged(() => SettingsMruCount);
            }
        }

        public ICollection<string> Themes
        {
            get
            {
                if (_themeSwitcher == null)
                {
                    return new string[0];
                }

                return _themeSwitcher.Themes;
            }
        }

        public string SelectedTheme
        {
            get
            {
                if (_themeSwitcher == null)
                {
                    return string.Empty;
                }

                return _themeSwitcher.CurrentTheme;
            }
            // Unlike the other settings, the theme is applied at once rather than in SaveOptions,
            // and nothing here reverts it if the dialog is cancelled.
            set
            {
                // Apply the selected theme
                _themeSwitcher.CurrentTheme = value;
            }
        }

        public FileLocation[] FileLocations
        {
            get { return _fileLocations; }
            set
            {
                _fileLocations = value;
                SignalPropertyChanged(() => FileLocations);
            }
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Builds one row per editable location. Each row is tagged with the ApplicationProperties
        /// name that SetFileLocationProperties later uses as its key. The SID row stores all SID
        /// directories in one semicolon-joined Path.
        /// </summary>
        private void PopulateFileLocations()
        {
            FileLocations = new[]
            {
                new FileLocation(ApplicationProperties.UserSidFilePaths, CombineDirectories(ApplicationProperties.Singleton.SidFileDirectories)),
                new FileLocation(ApplicationProperties.ToolDocumentFilePath, ApplicationProperties.Singleton.ToolDocumentFileDirectory),
                new FileLocation(ApplicationProperties.SettingsFilePath, ApplicationProperties.Singleton.SettingsFileDirectory),
                new FileLocation(ApplicationProperties.ApplicationFilePath, ApplicationProperties.Singleton.ApplicationFileDirectory),
                new FileLocation(ApplicationProperties.DataLogFilePath, ApplicationProperties.Singleton.DataLogFileDirectory)
            };
        }

        /// <summary>
        /// Appends each directory followed by ';' and then trims the trailing separator. For
        /// example, ["C:\a", "D:\b"] becomes "C:\a;D:\b;" and then "C:\a;D:\b". An empty list gives
        /// an empty string.
        /// </summary>
        private string CombineDirectories(List<string> directories)
        {
            string combinedDirectories = string.Empty;
            foreach (string directory in directories)
            {
                combinedDirectories += directory + ";";
            }

            combinedDirectories = combinedDirectories.TrimEnd(';');

            return combinedDirectories;
        }

        private List<string> SplitDirectories(string combinedDirectories)
        {
            var splitDirectories = new List<string>(combinedDirectories.Split(';'));
            // Splitting an empty string yields one empty entry, so "" becomes an empty list rather
            // than [""]. List.Remove drops only the first empty entry it finds.
            splitDirectories.Remove(String.Empty);
            return splitDirectories;
        }

        /// <summary>
        /// When no resource locales exist, Cultures and SelectedCulture stay null and
        /// CanSetToolProperties is false. SetLanguageProperties checks the same availability flag
        /// before using SelectedCulture.
        /// </summary>
        private void InitializeToolProperties()
        {
            if (!LocalizationProvider.ResourceLocalesAvailable)
            {
                CanSetToolProperties = false;
                return;
            }

            CanSetToolProperties = true;

            // Language Settings
            Cultures = LocalizationProvider.ResourceLocales;
            SelectedCulture = LocalizationProvider.CurrentCulture;
        }

        public System.Globalization.CultureInfo[] Cultures
        {
            get
            {
                return _cultures;
            }

            set
            {
                _cultures = value;
                SignalPropertyChanged(() => Cultures);
            }
        }

        public CultureInfo SelectedCulture
        {
            get
            {
                return _selectedCulture;
            }

            set
            {
                _selectedCulture = value;
                SignalPropertyChanged(() => SelectedCulture);
            }
        }

        public bool CanSetToolProperties
        {
            get
            {
                return _canSetToolProperties;
            }

            set
            {
                _canSetToolProperties = value;
                SignalPropertyChanged(() => CanSetToolProperties);
            }
        }

        public FileLocation SelectedFileLocation
        {
            get { return _selectedFileLocation; }
            set
            {
                _selectedFileLocation = value;
                SignalPropertyChanged(() => SelectedFileLocation);
            }
        }

        /// <summary>
        /// ModifyFileLocation reads SelectedFileLocation directly, so it should run only when this
        /// returns true.
        /// </summary>
        public bool CanModifyFileLocation()
        {
            return SelectedFileLocation != null;
        }

        /// <summary>
        /// The SID row opens the multi-folder FoldersView dialog, and every other row uses a
        /// single-folder FolderBrowserDialog. Either way only the row's Path changes, which raises
        /// PropertyChanged for the list. Nothing reaches ApplicationProperties until SaveOptions
        /// runs.
        /// </summary>
        public void ModifyFileLocation()
        {
            if (SelectedFileLocation.FileType.Equals(ApplicationProperties.UserSidFilePaths))
            {
                var foldersView = new FoldersView();
                var foldersViewModel = new FoldersViewModel(foldersView, _owner, _serviceProvider, "SID Files");
                foldersViewModel.Title = "SID File Directories";
                foldersViewModel.DescriptionText = string.Format(
                    "Select the folder paths that will be used to store SID Files.  \n\n{0} is always searched first.",
                    ToolKitApplication.SidFileCacheDirectory);
                // The folders editor works on a list, so the stored semicolon string is split here
                // and joined again on OK.
                foldersViewModel.Directories = new ObservableCollection<string>(SplitDirectories(SelectedFileLocation.Path));
                foldersView.DataContext = foldersViewModel;
                foldersView.Owner = _owner;
                var result = foldersView.ShowDialog();
                if (result == true)
                {
                    SidFileLocationsChanged = true;
                    SelectedFileLocation.Path = CombineDirectories(new List<string>(foldersViewModel.Directories));
                }
            }
            else
            {
                var folderDialog = new FolderBrowserDialog();
                folderDialog.SelectedPath = SelectedFileLocation.Path;
                folderDialog.Description = "Select the folder path that will be used to store " + SelectedFileLocation.FileType + ".";

                // Compares against the Windows Forms result enum returned by FolderBrowserDialog.
                // Cancelling leaves Path as it was.
                if (folderDialog.ShowDialog() == DialogResult.OK)
                {
                    SelectedFileLocation.Path = folderDialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// The SID service is notified last, after SetFileLocationProperties has stored the new
        /// directory list in ApplicationProperties.
        /// </summary>
        public void SaveOptions()
        {
            ApplicationProperties.Singleton.UseDefaultPort = UseDefaultPort;
            ApplicationProperties.Singleton.AlwaysPromptForViews = this.AlwaysPromptForViews;
            ApplicationProperties.Singleton.UseFullParameterNameAsDefaultIdentifier = this.UseFullParameterNameAsDefaultIdentifier;
            ApplicationProperties.Singleton.ToolMruCount = this.ToolMruCount;
            ApplicationProperties.Singleton.SettingsMruCount = this.SettingsMruCount;

            SetFileLocationProperties();
            SetLanguageProperties();

            if (SidFileLocationsChanged && _sidFileLocationService != null)
            {
                _sidFileLocationService.SidFileLocationsChanged();
            }
        }

        /// <summary>
        /// Rows with an empty Path are skipped, leaving that stored setting unchanged. The SID row
        /// is split back into a list for SidFileDirectories. Every other row is written through
        /// SetProperty with its FileType as the key.
        /// </summary>
        private void SetFileLocationProperties()
        {
            foreach (var fileLocation in FileLocations)
            {
                if (!String.IsNullOrEmpty(fileLocation.Path))
                {
                    if (fileLocation.FileType.Equals(ApplicationProperties.UserSidFilePaths))
                    {
                        ApplicationProperties.Singleton.SidFileDirectories = SplitDirectories(fileLocation.Path);
                    }
                    else
                    {
                        ApplicationProperties.Singleton.SetProperty(fileLocation.FileType, fileLocation.Path);
                    }
                }
            }
        }

        private void SetLanguageProperties()
        {
            // Nothing is written when localization is unavailable or the chosen culture already
            // equals the current one.
            if (!LocalizationProvider.ResourceLocalesAvailable || LocalizationProvider.CurrentCulture.Equals(SelectedCulture))
            {
                return;
            }

            // Update the localization provider and application properties with the new culture
            LocalizationProvider.CurrentCulture = SelectedCulture;
            ApplicationProperties.Singleton.CurrentCulture = LocalizationProvider.CurrentCulture;
        }

        /// <summary>
        /// Takes the property as a lambda such as () =&gt; UseDefaultPort rather than a name
        /// string, and hands it to the Notify extension on the event.
        /// </summary>
        private void SignalPropertyChanged(Expression<Func<object>> property)
        {
            PropertyChanged.Notify(property);
        }

        #endregion

        /// <summary>
        /// One row of the file locations list. FileType serves both as the label used in dialog
        /// text and as the key used when saving. Path is the editable value, and it raises
        /// PropertyChanged so the list refreshes when ModifyFileLocation replaces it.
        /// </summary>
        public class FileLocation : INotifyPropertyChanged
        {
            #region Fields

            private string _path;

            #endregion

            #region Constructors

            public FileLocation(string fileType, string path)
            {
                FileType = fileType;
                Path = path;
            }
            
            #endregion

            #region Properties
            public string FileType { get; set; }
            public string Path
            {
                get { return _path; }
                set
                {
                    _path = value;
                    SignalPropertyChanged(() => Path);
                }
            }
            #endregion

            #region Events

            public event PropertyChangedEventHandler PropertyChanged;

            #endregion

            #region Methods

            private void SignalPropertyChanged(Expression<Func<object>> property)
            {
                PropertyChanged.Notify(property);
            }

            #endregion
        }
    }
}
